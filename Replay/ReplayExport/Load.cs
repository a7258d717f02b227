/*
 * Holds the export module's data folder, loads and saves its Config.json there, and builds the
 * dynamic patch set that hooks scrController, scrConductor, scrFloor and scrCamera. Start fixes
 * the folder under the mod's path and reads the config, and Save writes the same file back. Patch
 * only registers the hooks, which take effect when BasicMethod.PrePlay calls DP.Patch.
 */
using JipperResourcePack;
using ModsTagLib.Unity;
using Replay.Functions.Core;
using Replay.ReplayExport.Core;
using Replay.ReplayExport.Patches;
using Replay.UI;
using ReplayLoader;
using SkyHook;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Path = ModsTagLib.Path;

namespace Replay.ReplayExport
{
    internal static class Load
    {
        internal static DynamicPatch DP;
        private static string _Path = "";

        public static string GetPath()
            => _Path;

        public static string GetPath(string path)
        {
            // The folder is created before each combined path is returned, so callers can write
            // straight into it.
            new Path(_Path).CreateDirectory();
            return Path.Combine(_Path, path);
        }

        internal static void Start()
        {
            _Path = Path.Combine(Starter.instance.ModEntry.Path, "Data_ReplayExport");

            // The config is loaded only after _Path is set, since GetPath builds on it.
            Config.JObject = JExtend.Load(GetPath("Config.json"));
        }

        internal static void Awake()
        { }

        internal static void Patch(StarterPatch pch)
        {
            // Each entry names the handler class, the game type and the method to hook. The
            // handler classes name their methods after kind and target, as in
            // Prefix_TogglePauseGame, and property getters are hooked by accessor names such as
            // get_calibration_i.
            DP = new(Starter.instance, "ReplayExport");
            DP.Add(BasePatch.New
                (typeof(ReplayExport.Patches.__scrController), typeof(scrController),
                "Update", PatchTypes.Postfix));
            DP.Add(BasePatch.New
                (typeof(ReplayExport.Patches.__scrController), typeof(scrController),
                "TogglePauseGame", PatchTypes.Prefix));
            DP.Add(BasePatch.New
                (typeof(ReplayExport.Patches.__scrController), typeof(scrController),
                "OnLandOnPortal", PatchTypes.Prefix));
            DP.Add(BasePatch.New
                (typeof(ReplayExport.Patches.__scrConductor), typeof(scrConductor),
                "get_calibration_i", PatchTypes.Prefix));
            DP.Add(BasePatch.New
                (typeof(ReplayExport.Patches.__scrConductor), typeof(scrConductor),
                "get_songposition_minusi", PatchTypes.Prefix));
            DP.Add(BasePatch.New
                (typeof(ReplayExport.Patches.__scrConductor), typeof(scrConductor),
                "ScrubMusicToTile", PatchTypes.Prefix));
            DP.Add(BasePatch.New
                (typeof(ReplayExport.Patches.__scrConductor), typeof(scrConductor),
                "ScrubMusicToTime", PatchTypes.Prefix));
            DP.Add(BasePatch.New
                (typeof(ReplayExport.Patches.__scrConductor), typeof(scrConductor),
                "StartMusicCo", PatchTypes.Prefix));
            // The scrFloor entry is a transpiler, which rewrites Update's instructions instead of
            // running before or after it.
            DP.Add(BasePatch.New
                (typeof(ReplayExport.Patches.__scrFloor), typeof(scrFloor),
                "Update", PatchTypes.Transpiler));
            DP.Add(BasePatch.New
                (typeof(__scrCamera), typeof(scrCamera),
                "UpdateCustomFrameRateScreen", PatchTypes.Prefix));
        }

        internal static void UpdateSafe(double deltaTime)
        { }
        internal static void TUserUpdate()
        { }

        internal static void Save()
        {
            JExtend.Save(Config.JObject, GetPath("Config.json"));
        }

        internal static void Exit()
        {
        }
    }
}
