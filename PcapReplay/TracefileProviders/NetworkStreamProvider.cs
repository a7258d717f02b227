/*
 * Fetches a trace over plain HTTP on port 80 and hands back the response body as the stream. Open
 * sends an HTTP/1.0 GET for the URI from the parameter map. It waits up to Timeout seconds to
 * connect and again to read the headers, leaving the stream positioned at the body. SetParameter
 * must come before Open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Replay.TracefileProviders {
    class NetworkStreamProvider : ITraceProvider {
        protected Dictionary<String, String> mParam;
        protected Stream mStream;

        /// <summary>
        /// Reads mStream directly, so it needs a successful Open first.
        /// </summary>
        public bool CanSeek {
            get { return mStream.CanSeek; }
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

        public bool Open() {
            String uri;
            String timeout;
            Int32 i_timeout;

            if (!mParam.TryGetValue("URI", out uri))
                return false;

            if (!mParam.TryGetValue("Timeout", out timeout))
                timeout = "15";
            // A missing or non-numeric Timeout falls back to 15 seconds.
            if (!Int32.TryParse(timeout, out i_timeout))
                i_timeout = 15;

            TcpClient tcp = new TcpClient();
            Byte[] hdr;
            try {
                // The URI has no scheme and is split at its first slash, so "h/a/b" connects to
                // host "h" and requests "/a/b". With no slash, IndexOf returns -1, Substring
                // throws and Open returns false.
                hdr = Encoding.UTF8.GetBytes("GET "+uri.Substring(uri.IndexOf('/'))+" HTTP/1.0\r\n\r\n");
                tcp.Connect(uri.Substring(0, uri.IndexOf('/')), 80);
            } catch {
                tcp.Close();
                return false;
            }
            TimeSpan timeout_span = new TimeSpan(0,0,i_timeout);
            DateTime timestamp = DateTime.Now.Add(timeout_span);
            // Spins until the socket reports a connection or the deadline passes.
            while (!tcp.Connected && DateTime.Now.CompareTo(timestamp) < 0) {
                // wait for connection to establish.
            }
            if (!tcp.Connected) {
                tcp.Close();
                return false;
            }

            mStream = tcp.GetStream();
            mStream.Write(hdr, 0, hdr.Length);

            // This skips the response headers up to the blank line, leaving the stream at the
            // start of the body. The status line is not checked. A read that waits past the
            // timeout, or an end of stream before the blank line, fails the open.
            mStream.ReadTimeout = i_timeout * 1000;
            // The deadline restarts here and bounds the wait for headers, together with
            // ReadTimeout on each single read.
            timestamp = DateTime.Now.Add(timeout_span);
            try {
                int b;
                while (DateTime.Now.CompareTo(timestamp) < 0 && (b = mStream.ReadByte()) != -1) {
                    if (b == '\r' && mStream.ReadByte() == '\n' && mStream.ReadByte() == '\r' && mStream.ReadByte() == '\n') {
                        // Reads of the body after this wait without a time limit.
                        mStream.ReadTimeout = Timeout.Infinite;
                        return true;
                    }
                }
            } catch (IOException) { }

            // The stream owns the socket, so closing it closes the connection.
            Close();
            return false;
        }

        public void SetParameter(Dictionary<string, string> param) {
            this.mParam = param;
        }

        public Dictionary<string, string> ParameterMap() {
            Dictionary<String, String> ret = new Dictionary<string, string>();
            ret.Add("URI", "example.com/trace.cap");
            ret.Add("Timeout", "15");
            return ret;
        }

        public override string ToString() {
            return "NetworkStream Provider";
        }
    }
}
