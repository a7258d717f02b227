using System;
using System.IO;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// The mod is loaded once for every mod test, the way the example host loads it (the loader
    /// starts a mod once per process). Each test that changes settings or files restores them.
    /// </summary>
    public static class Mod
    {
        private static bool s_loaded;

        public static void Load()
        {
            if (s_loaded)
                return;
            s_loaded = true;
            ModHost.Load();
        }

        /// <summary>What one options-GUI pass prints after the given clicks were queued.</summary>
        public static string Gui(params string[] clicks)
        {
            Load();
            var output = new StringWriter();
            StandIn.GuiOut = output;
            try
            {
                ModHost.Gui(clicks);
            }
            finally
            {
                StandIn.GuiOut = null;
            }
            return output.ToString();
        }
    }
}
