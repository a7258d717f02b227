// Stand-in for Unity Mod Manager (the loader that hosts the mod): one entry per mod with its info,
// folder and the callbacks the mod library sets; the host program does the loader's part.
using System;
using System.Collections.Generic;

namespace UnityModManagerNet
{
    public static class UnityModManager
    {
        /// <summary>
        /// Every loaded mod; the host adds the entries.
        /// </summary>
        public static readonly List<ModEntry> modEntries = new List<ModEntry>();

        /// <summary>
        /// The entry whose Info.Id equals id, or null.
        /// </summary>
        public static ModEntry FindMod(string id)
        {
            lock (modEntries)
                return modEntries.Find(e => e.Info.Id == id);
        }

        public class ModInfo
        {
            public string Id { get; set; }
            public string DisplayName { get; set; }
        }

        public class ModEntry
        {
            public readonly ModInfo Info;
            /// <summary>
            /// The mod folder, ending with a directory separator.
            /// </summary>
            public readonly string Path;
            public bool Enabled;

            public Func<ModEntry, bool, bool> OnToggle;
            public Action<ModEntry, float> OnUpdate;
            public Action<ModEntry> OnGUI;
            public Action<ModEntry> OnShowGUI;
            public Action<ModEntry> OnHideGUI;
            public Action<ModEntry> OnSaveGUI;

            public ModEntry(ModInfo info, string path)
            {
                Info = info;
                var sep = System.IO.Path.DirectorySeparatorChar.ToString();
                Path = path.EndsWith(sep) || path.EndsWith("/") ? path : path + sep;
            }
        }
    }
}
