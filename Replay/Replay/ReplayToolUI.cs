using DG.Tweening;
using ModsTagLib;
using ModsTagLib.NewtonsoftJson.Linq;
using ModsTagLib.Unity;
using Replay.Record;
using Replay.UI;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.UI.GridLayoutGroup;
using GUIL = ModsTagLib.Unity.ModLayout.GUIL;

namespace Replay.Replay
{
    /// <summary>
    /// Replay toggles; only the six booleans in JObject are saved, so SaveByPressedKey and
    /// SaveEverytime are lost on restart.
    /// </summary>
    public static class Config
    {
        public static bool ShowInputTiming;
        public static bool HideReplayUI;
        public static bool HideReplayProcessBar;
        public static bool MoveErrorMeter;
        public static bool UseLastWriteSort;
        public static bool EarlyJudge;
        public static KeyCode SaveByPressedKey;
        public static bool SaveEverytime;

        public static JObject JObject
        {
            get
            {
                var obj = new JObject();
                obj.Add("ShowInputTiming", ShowInputTiming);
                obj.Add("HideReplayUI", HideReplayUI);
                obj.Add("HideReplayProcessBar", HideReplayProcessBar);
                obj.Add("MoveErrorMeter", MoveErrorMeter);
                obj.Add("UseLastWriteSort", UseLastWriteSort);
                obj.Add("EarlyJudge", EarlyJudge);
                return obj;
            }
            // A missing key falls back to false, so an old or partial config still loads.
            set
            {
                ShowInputTiming = value.GetValue<bool>("ShowInputTiming", false);
                HideReplayUI = value.GetValue<bool>("HideReplayUI", false);
                HideReplayProcessBar = value.GetValue<bool>("HideReplayProcessBar", false);
                MoveErrorMeter = value.GetValue<bool>("MoveErrorMeter", false);
                UseLastWriteSort = value.GetValue<bool>("UseLastWriteSort", false);
                EarlyJudge = value.GetValue<bool>("EarlyJudge", false);
            }
        }
    }

    internal static class Load
    {
        /// <summary>
        /// Empty until Start runs; GetPath called before Start resolves against an empty base.
        /// </summary>
        private static string _Path = "";

        public static string GetPath() { return _Path; }
        /// <summary>
        /// Creates the data folder before returning a path inside it.
        /// </summary>
        public static string GetPath(string path)
        {
            new ModsTagLib.Path(_Path).CreateDirectory();
            return ModsTagLib.Path.Combine(_Path, path);
        }

        internal static DynamicPatch DP;

        internal static void Start()
        {
            // Config lives in Data_Replay/Config.json under the mod folder; it is loaded here,
            // once the path is known.
            _Path = ModsTagLib.Path.Combine(Starter.instance.ModEntry.Path, "Data_Replay");
            Config.JObject = JExtend.Load(GetPath("Config.json"));
        }

        internal static void Awake()
        { }

        /// <summary>
        /// Registers every game hook under the name "Replay". A method may get both a prefix and a
        /// postfix, as TogglePauseGame does; each needs a matching method in its patch class.
        /// </summary>
        internal static void Patch(StarterPatch pch)
        {
            DP = new DynamicPatch(Starter.instance, "Replay");
            DP.Add(BasePatch.New(typeof(Patches.__ActivityManager), typeof(global::Discord.ActivityManager)!, @"UpdateActivity", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__ADOBase), typeof(ADOBase)!, @"GoToCalibration", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__ffxCameraPlus), typeof(ffxCameraPlus)!, @"StartEffect", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__PauseMedals), typeof(PauseMedals)!, @"Init", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__PauseMenu), typeof(PauseMenu)!, @"Update", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__PauseMenu), typeof(PauseMenu)!, @"RefreshLayout", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__PauseMenu), typeof(PauseMenu)!, @"UpdateCursorVisibility", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__PauseMenu), typeof(PauseMenu)!, @"OnEnable", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scnEditor), typeof(scnEditor)!, @"Awake", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scnEditor), typeof(scnEditor)!, @"SwitchToEditMode", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scnGame), typeof(global::scnGame)!, @"Play", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scnGame), typeof(scnGame)!, @"Update", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrPressToStart), typeof(scrPressToStart)!, @"ShowText", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrPressToStart), typeof(scrPressToStart)!, @"HideText", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrConductor), typeof(scrConductor)!, @"Update", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrConductor), typeof(scrConductor)!, @"StartMusicCo", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrConductor), typeof(scrConductor)!, @"SetupConductorWithLevelData", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController)!, @"Awake", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController)!, @"Start", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController)!, @"Start_Rewind", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController)!, @"FailAction", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController)!, @"ValidInputWasTriggered", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController)!, @"QuitToMainMenu", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController)!, @"Hit", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController)!, @"TogglePauseGame", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController)!, @"TogglePauseGame", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController)!, @"PlayerControl_Enter", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController)!, @"Checkpoint_Enter", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrHitErrorMeter), typeof(scrHitErrorMeter)!, @"UpdateLayout", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrMisc), typeof(scrMisc)!, @"GetHitMargin", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrMistakesManager), typeof(scrMistakesManager)!, @"SaveCustom", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrPlanet), typeof(scrPlanet)!, @"SwitchChosen", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrPlanet), typeof(scrPlanet)!, @"Update_RefreshAngles", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrUIController), typeof(scrUIController)!, @"DifficultyArrowPressed", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrUIController), typeof(scrUIController)!, @"WipeToBlack", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrUIController), typeof(scrUIController)!, @"WipeFromBlack", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__SoundEffect), typeof(SoundEffect)!, @"Awake", PatchTypes.Prefix));
        }

        internal static void UpdateSafe(double deltaTime) { }

        internal static void TUserUpdate() { }

        /// <summary>
        /// Writes only the keys that the JObject getter emits.
        /// </summary>
        internal static void Save()
        {
            JExtend.Save(Config.JObject, GetPath("Config.json"));
        }

        internal static void Exit() { }
    }

    internal static class ModuleGUI
    {
        /// <summary>
        /// One switch per saved toggle; labels are read from the language table under S2_ keys.
        /// </summary>
        internal static void Main(_Core.Language.KVPair self)
        {
            GUIL.BeginHorizontal();
            Config.ShowInputTiming = GUIL.Switch(Config.ShowInputTiming);
            GUIL.Label(self["S2_ShowInputTiming"]);
            GUIL.EndHorizontal();
            GUIL.BeginHorizontal();
            Config.HideReplayUI = GUIL.Switch(Config.HideReplayUI);
            GUIL.Label(self["S2_HideReplayUI"]);
            GUIL.EndHorizontal();
            GUIL.BeginHorizontal();
            Config.HideReplayProcessBar = GUIL.Switch(Config.HideReplayProcessBar);
            GUIL.Label(self["S2_HideReplayProcessBar"]);
            GUIL.EndHorizontal();
            GUIL.BeginHorizontal();
            Config.MoveErrorMeter = GUIL.Switch(Config.MoveErrorMeter);
            GUIL.Label(self["S2_MoveErrorMeter"]);
            GUIL.EndHorizontal();
            GUIL.BeginHorizontal();
            Config.UseLastWriteSort = GUIL.Switch(Config.UseLastWriteSort);
            GUIL.Label(self["S2_UseLastWriteSort"]);
            GUIL.EndHorizontal();
            GUIL.BeginHorizontal();
            Config.EarlyJudge = GUIL.Switch(Config.EarlyJudge);
            GUIL.Label(self["S2_EarlyJudge"]);
            GUIL.EndHorizontal();
        }
    }

    internal static class Var
    {
        internal static bool IsLoading;
        internal static bool IsPlaying;
        /// <summary>
        /// Reads the exporter state, so it cannot be set from here.
        /// </summary>
        internal static bool IsExporting => ReplayExport.Var.IsExporting;
        internal static bool IsPlayingWithEditor;
        internal static bool Paused;
        internal static bool IsResetLevel;
        internal static bool IsPaused;
        internal static bool IsPlanetDied;
        internal static bool IsDeathCam;
        internal static bool ForcePlay;
        internal static bool ForceMove;
        internal static bool Reloaded;
        internal static bool SongLoading;
        internal static bool ReplayHit;
        internal static bool ProgressDisplayerCancel;
        internal static int OfficialStartAt;
        internal static float PatchedPitch;
        /// <summary>
        /// Keyed by an int; entries are added elsewhere.
        /// </summary>
        internal static Dictionary<int, BallBorder> BallBorders = new Dictionary<int, BallBorder>();
        internal static _Core.PlayingPackage Current;

        internal static bool Camera_Mode = true;
        internal static Vector3 Camera_LastRotate;
        internal static float Camera_LastZoom;
        internal static Tween ToolTween;
        internal static Tween MeterTween;
        internal static RectTransform ReplayToolUI;
        internal static RectTransform ErrorMeter;
        internal static float ShowingCursorTime;
        internal static bool Hided;
    }
}
