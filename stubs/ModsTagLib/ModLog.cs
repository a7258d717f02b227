// Stand-in for ModsTagLib.ModLog: a mod's log, written to Log.txt in the mod folder and/or the
// console as MethodType says; DEBUG lines only while AllowDebug is set.
using System;
using System.IO;

namespace ModsTagLib
{
    public class ModLog
    {
        public const int FILE = 1;
        public const int CONSOLE = 2;
        public const int ALL_IN = FILE | CONSOLE;

        private static readonly object s_lock = new object();
        private readonly string m_name;
        private readonly string m_file;

        /// <summary>
        /// Where lines go: FILE, CONSOLE or both (ALL_IN).
        /// </summary>
        public int MethodType { get; set; } = FILE;
        public bool AllowDebug { get; set; }

        public ModLog(string name, string folder)
        {
            m_name = name;
            m_file = System.IO.Path.Combine(folder, "Log.txt");
        }

        public void INFO(string s) => Write("INFO", s);
        public void WARN(string s) => Write("WARN", s);
        public void ERROR(string s) => Write("ERROR", s);
        public void FAIL(Exception e) => Write("FAIL", e.ToString());

        public void DEBUG(string s)
        {
            if (AllowDebug) Write("DEBUG", s);
        }

        private void Write(string level, string s)
        {
            var line = $"[{DateTime.Now:HH:mm:ss.fff}] [{m_name}] [{level}] {s}";
            lock (s_lock)
            {
                if ((MethodType & CONSOLE) != 0)
                    Console.WriteLine(line);
                if ((MethodType & FILE) != 0)
                    File.AppendAllText(m_file, line + Environment.NewLine);
            }
        }

        /// <summary>
        /// Returns once every line logged so far is written; files are written at once, so only the
        /// console is flushed.
        /// </summary>
        public static void WaitWrite()
        {
            lock (s_lock)
                Console.Out.Flush();
        }
    }
}
