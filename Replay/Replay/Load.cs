/*
 * Sets up the replay module: Start fixes the data folder as Data_Replay under the mod entry path
 * and loads the config from Config.json there, and Save writes it back to that same file. Patch
 * builds one DynamicPatch named "Replay" and registers each game hook by pairing a patch class
 * with a game type, a method name and a prefix or postfix. Start has to run before GetPath or
 * Save, because until then paths resolve against an empty base. Awake, UpdateSafe, TUserUpdate and
 * Exit have empty bodies.
 */
using ModsTagLib.Unity;

namespace Replay.Replay
{
    internal static class Load
    {
        /// <summary>
        /// Empty until Start runs; GetPath called before Start resolves against an empty base.
        /// </summary>
        private static string _Path = "";

        /// <summary>
        /// Returns the base folder as it is, without creating it, unlike the overload below.
        /// </summary>
        public static string GetPath() { return _Path; }
        /// <summary>
        /// Creates the data folder before returning a path inside it.
        /// </summary>
        public static string GetPath(string path)
        {
            // Runs on every call, so the load in Start and each Save both ask for the folder to
            // exist before Config.json is touched.
            new ModsTagLib.Path(_Path).CreateDirectory();
            return ModsTagLib.Path.Combine(_Path, path);
        }

        /// <summary>
        /// Holds the hook set built in Patch and stays null until Patch runs.
        /// </summary>
        internal static DynamicPatch DP;

        internal static void Start()
        {
            // Config lives in Data_Replay/Config.json under the mod folder; it is loaded here,
            // once the path is known.
            _Path = ModsTagLib.Path.Combine(Starter.instance.ModEntry.Path, "Data_Replay");
            // GetPath asks for Data_Replay to be created first, so on a first run the folder
            // exists before the load looks for Config.json.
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
            // Each call builds a fresh DynamicPatch and overwrites DP, dropping the reference to
            // any earlier one.
            DP = new DynamicPatch(Starter.instance, "Replay");
            // The patch classes name each body by kind and target, such as Prefix_Hit in
            // __scrController for Hit, so a line here and its body change together; global:: makes
            // Discord resolve from the root namespace rather than from inside Replay.
            DP.Add(BasePatch.New(typeof(Patches.__ActivityManager), typeof(global::Discord.ActivityManager), "UpdateActivity", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__ADOBase), typeof(ADOBase), "GoToCalibration", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__ffxCameraPlus), typeof(ffxCameraPlus), "StartEffect", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__PauseMedals), typeof(PauseMedals), "Init", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__PauseMenu), typeof(PauseMenu), "Update", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__PauseMenu), typeof(PauseMenu), "RefreshLayout", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__PauseMenu), typeof(PauseMenu), "UpdateCursorVisibility", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__PauseMenu), typeof(PauseMenu), "OnEnable", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scnEditor), typeof(scnEditor), "Awake", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scnEditor), typeof(scnEditor), "SwitchToEditMode", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scnGame), typeof(scnGame), "Play", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scnGame), typeof(scnGame), "Update", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrPressToStart), typeof(scrPressToStart), "ShowText", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrPressToStart), typeof(scrPressToStart), "HideText", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrConductor), typeof(scrConductor), "Update", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrConductor), typeof(scrConductor), "StartMusicCo", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrConductor), typeof(scrConductor), "SetupConductorWithLevelData", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "Awake", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "Start", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "Start_Rewind", PatchTypes.Postfix));
            // FailAction, ValidInputWasTriggered, QuitToMainMenu and Hit are prefixes whose bool
            // return can stop the game's own method during a replay.
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "FailAction", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "ValidInputWasTriggered", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "QuitToMainMenu", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "Hit", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "TogglePauseGame", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "TogglePauseGame", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "PlayerControl_Enter", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "Checkpoint_Enter", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrHitErrorMeter), typeof(scrHitErrorMeter), "UpdateLayout", PatchTypes.Postfix));
            // GetHitMargin is a postfix, so the game computes its margin first and the hook then
            // overwrites the result for replayed hits.
            DP.Add(BasePatch.New(typeof(Patches.__scrMisc), typeof(scrMisc), "GetHitMargin", PatchTypes.Postfix));
            DP.Add(BasePatch.New(typeof(Patches.__scrMistakesManager), typeof(scrMistakesManager), "SaveCustom", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrPlanet), typeof(scrPlanet), "SwitchChosen", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrPlanet), typeof(scrPlanet), "Update_RefreshAngles", PatchTypes.Prefix));
            // These three prefixes can skip the game's own method: difficulty changes during a
            // replay, a wipe flagged by a quit, and every WipeFromBlack, which the hook draws
            // itself.
            DP.Add(BasePatch.New(typeof(Patches.__scrUIController), typeof(scrUIController), "DifficultyArrowPressed", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrUIController), typeof(scrUIController), "WipeToBlack", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__scrUIController), typeof(scrUIController), "WipeFromBlack", PatchTypes.Prefix));
            DP.Add(BasePatch.New(typeof(Patches.__SoundEffect), typeof(SoundEffect), "Awake", PatchTypes.Prefix));
        }

        /// <summary>
        /// Both per-frame hooks have empty bodies, so no per-frame work runs from here.
        /// </summary>
        internal static void UpdateSafe(double deltaTime) { }

        internal static void TUserUpdate() { }

        /// <summary>
        /// Writes only the keys that the JObject getter emits.
        /// </summary>
        internal static void Save()
        {
            // Writes to the same Data_Replay/Config.json that Start loads, going through GetPath
            // so the folder is created first.
            JExtend.Save(Config.JObject, GetPath("Config.json"));
        }

        /// <summary>
        /// Empty: exiting neither saves nor removes the hooks, so settings are written only through
        /// Save.
        /// </summary>
        internal static void Exit() { }
    }
}
