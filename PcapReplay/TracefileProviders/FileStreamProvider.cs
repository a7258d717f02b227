/*
 * Opens a local file for reading as the trace stream, driven by a parameter map holding a Path and
 * an Open mode. SetParameter must come before Open, and ParameterMap supplies defaults with an
 * empty Path and mode "R".
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Replay.TracefileProviders {
    class FileStreamProvider : ITraceProvider {
        protected FileStream mStream;
        protected String mFileName;
        protected Dictionary<String, String> mParam;

        public bool CanSeek {
            get { return mStream != null && mStream.CanSeek; }
        }

        public void Close() {
            if (mStream != null)
                mStream.Close();
            mStream = null;
        }

        public bool IsOpened() {
            return mStream != null;
        }

        public Stream GetStream() {
            return mStream;
        }

        /// <summary>
        /// Only mode "R" is accepted, and a missing Open entry counts as "R". Any exception,
        /// including one from an empty Path or from SetParameter not having run, is swallowed and
        /// reported as false.
        /// </summary>
        public bool Open() {
            try {
                String open_mode;
                if (!mParam.TryGetValue("Open", out open_mode))
                    open_mode = "R";

                if (open_mode == "R")
                    mStream = File.OpenRead(mFileName);
                else
                    return false;
            } catch {
                return false;
            }
            return mStream != null;
        }

        public void SetParameter(Dictionary<String, String> param) {
            String fname;
            if (!param.TryGetValue("Path", out fname))
                fname = "";
            this.mFileName = fname;

            this.mParam = param;
        }

        public Dictionary<string, string> ParameterMap() {
            Dictionary<String, String> ret = new Dictionary<String, String>();
            ret.Add("Path", "");
            ret.Add("Open", "R");
            return ret;
        }

        public override string ToString() {
            return "FileStream Provider";
        }
    }
}
