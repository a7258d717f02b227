// Stand-in for ModsTagLib.Path: a path kept as its segments (split at '/' and '\'), with the
// folder-creating and joining the mod needs.
using System.Collections.Generic;
using System.IO;

namespace ModsTagLib
{
    public class Path
    {
        private readonly List<string> m_segments = new List<string>();
        private readonly bool m_rooted;
        private readonly string m_folder;
        private bool m_isFile;

        public Path(string path) : this(path, false) { }

        /// <summary>
        /// isFile: the path names (or, after AddEnd, will name) a file, so ToString ends without a
        /// separator; a folder path ends with one.
        /// </summary>
        public Path(string path, bool isFile)
        {
            path ??= "";
            m_rooted = path.StartsWith("/") || path.StartsWith("\\");
            foreach (var s in path.Split('/', '\\'))
                if (s.Length != 0) m_segments.Add(s);
            m_isFile = isFile;
            m_folder = Join(m_segments);
        }

        public int Count => m_segments.Count;

        public string this[int index] => m_segments[index];

        /// <summary>
        /// Adds name as the last segment; it names a file.
        /// </summary>
        public void AddEnd(string name)
        {
            foreach (var s in name.Split('/', '\\'))
                if (s.Length != 0) m_segments.Add(s);
            m_isFile = true;
        }

        /// <summary>
        /// Creates the folder this path was made with (the segments before any AddEnd).
        /// </summary>
        public void CreateDirectory()
        {
            if (m_folder.Length != 0)
                Directory.CreateDirectory(m_folder);
        }

        public static string Combine(string a, string b) => System.IO.Path.Combine(a ?? "", b ?? "");

        private string Join(List<string> segments)
        {
            var s = string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), segments);
            return m_rooted ? System.IO.Path.DirectorySeparatorChar + s : s;
        }

        public override string ToString()
        {
            var s = Join(m_segments);
            return m_isFile || s.Length == 0 ? s : s + System.IO.Path.DirectorySeparatorChar;
        }
    }
}
