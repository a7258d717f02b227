using ModsTagLib.Unity;
using ModsTagLib;
using UnityEngine;
using Discord;
using ModsTagLib.Sharp;
using System.IO;
using Replay.Replay;
using Replay._Core.SaveLoad;

namespace Replay.SelectScene
{
    internal static class Load
    {
        /// <summary>
        /// Empty until Start runs; GetPath called earlier resolves against an empty base.
        /// </summary>
        private static string _Path = "";

        public static string GetPath() { return _Path; }
        /// <summary>
        /// Creates the export folder before returning a path inside it.
        /// </summary>
        public static string GetPath(string path)
        {
            new ModsTagLib.Path(_Path).CreateDirectory();
            return ModsTagLib.Path.Combine(_Path, path);
        }

        internal static void Start()
        {
            // Replay exports go in ReplayExport under the mod folder.
            _Path = ModsTagLib.Path.Combine(Starter.instance.ModEntry.Path, "ReplayExport");
        }

        internal static void Awake() { }

        internal static void Patch(StarterPatch pch) { }

        internal static void UpdateSafe(double deltaTime) { }

        internal static void TUserUpdate() { }

        internal static void Save() { }

        internal static void Exit() { }
    }
}
