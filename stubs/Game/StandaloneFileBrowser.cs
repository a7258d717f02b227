// Stand-in for the host game's native file panels (open file / open folder). There is no desktop here: each panel
// returns the next answer that the host scripted in ScriptedPaths, or an empty array (cancelled) when none is queued.
using System.Collections.Generic;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        /// <summary>Answers of the next panels, in order: the paths the user "picks" (an empty array is a cancel).</summary>
        public static readonly Queue<string[]> ScriptedPaths = new Queue<string[]>();

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
            => Next(multiselect);

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
            => Next(multiselect);

        private static string[] Next(bool multiselect)
        {
            if (ScriptedPaths.Count == 0)
                return new string[0];
            var paths = ScriptedPaths.Dequeue() ?? new string[0];
            return multiselect || paths.Length <= 1 ? paths : new[] { paths[0] };
        }
    }
}
