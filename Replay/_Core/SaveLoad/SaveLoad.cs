/*
 * Saves a replay as a GZip-compressed ReplayInfo dump, reads it back, and derives an integer
 * replay id from level path, path-data hash and preview image path. Both Save and Load log any
 * failure and rethrow an exception carrying only localized text.
 */
using ModsTagLib;
using Replay.Record;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Replay._Core.SaveLoad
{
    public static class SaveLoad
    {
        /// <summary>
        /// Each string's hash is hashed again as decimal text, then the three parts are summed; int
        /// addition wraps on overflow.
        /// </summary>
        public static int GetId(ReplayInfo rpl)
            => rpl.LevelPath.GetHashCode().ToString().GetHashCode() +
               rpl.PathDataHash.ToString().GetHashCode() +
               rpl.PreviewImagePath.GetHashCode().ToString().GetHashCode();

        /// <summary>
        /// Same formula as the overload above, so equal inputs give equal ids.
        /// </summary>
        public static int GetId(string levelPath, int pathDataHash, string previewImagePath)
            => levelPath.GetHashCode().ToString().GetHashCode() +
               pathDataHash.ToString().GetHashCode() +
               previewImagePath.GetHashCode().ToString().GetHashCode();

        public static void Save(ReplayInfo rpl, string name)
        {
            try
            { 
                // An id of -1 is kept; any other value is replaced by the computed id.
                if (rpl.ReplayId != -1) rpl.ReplayId = GetId(rpl);
                var p = new ModsTagLib.Path(Config.SavePath, true);
                p.CreateDirectory();
                p.AddEnd(name);

                var myDumps = rpl.Dump();
                using (var ms = new MemoryStream())
                {
                    using (var gzip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress))
                    {
                        gzip.Write(myDumps, 0, myDumps.Length);
                    }
                    // The GZip stream is disposed first so its final block and footer reach ms
                    // before ToArray.
                    var compressedDumps = ms.ToArray();
                    File.WriteAllBytes(p.ToString(), compressedDumps);
                }
            }
            catch (Exception e)
            {
                // The cause is logged here because the rethrown exception keeps only the message.
                Starter.instance.Log.FAIL(e);
                throw new Exception(Starter.CurrentLanguage.Record["SaveFail"]);
            }
        }

        public static ReplayInfo Load(string path)
        {
            // A missing file fails before the try, with its own message and no log entry.
            if (!File.Exists(path)) throw new Exception(Starter.CurrentLanguage.Select["CantFindPath"]);
            try
            {
                using (var ms = new System.IO.MemoryStream(File.ReadAllBytes(path)))
                using (var gzip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress))
                using (var newStream = new System.IO.MemoryStream())
                {
                    gzip.CopyTo(newStream);
                    var result = new ReplayInfo();
                    result.Load(newStream.ToArray());
                    return result;
                }
            }
            catch (Exception e)
            {
                Starter.instance.Log.FAIL(e);
                // Any read, decompress or parse error surfaces as this one message.
                throw new Exception(Starter.CurrentLanguage.Select["CantLoad"]);
            }
        }
    }
}
