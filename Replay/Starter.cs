/*
 * Mod entry point and options panel. __Bootstrap checks the mod id, creates the one Starter and
 * checks the ModsTagLib.Unity version. The overridden hooks then hand off to the Record, Replay,
 * ReplayExport and SelectScene loaders in that order, with SelectScene left out of Save. Patch
 * builds the game patch list only for builds that VersionBind.j allows; EnabledMod applies
 * attribute patches and starts the modules; DisabledMod ends playback, leaves the scene and
 * unpatches. OptionsGUI draws an immediate-mode panel whose tab and replay-editor file live in
 * static fields, so they persist between draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Path = System.IO.Path;
using System.Reflection;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using ModsTagLib;
using ModsTagLib.Win32;
using ModsTagLib.Unity;
using ModsTagLib.Unity.ModLayout;
using ModsTagLib.NewtonsoftJson.Linq;
using ModsTagLib.Time;

using UnityModManagerNet;

using HarmonyLib;

using Replay._Core;
using Replay._ModSupport;
using Replay._Core.SaveLoad;

namespace Replay
{
    public class Starter : ModsTagLib.Unity.Starter
    {
        public static int ScreenX 
            => Screen.width;
        public static int ScreenY
            => Screen.height;
        public static Vector2 ScreenSize
            => new Vector2(Screen.width, Screen.height);

        /// <summary>
        /// Null means follow the game: CurrentLanguage then falls back to DefaultLanguage. The
        /// {Auto} button in ONone sets it back to null.
        /// </summary>
        private static Language m_CurrentLanguage = null;
        internal static Language[] Languages = new Language[0];
        /// <summary>
        /// Picks the loaded language whose Name equals the string form of RDString.language, else
        /// the first loaded one. At least one language must have been loaded by Awake before this
        /// is read.
        /// </summary>
        internal static Language DefaultLanguage
        {
            get
            {
                foreach (var lang in Languages)
                    if (lang.Name == RDString.language.ToString())
                        return lang;

                return Languages[0];
            }
        }
        public static Language CurrentLanguage { get => m_CurrentLanguage ?? DefaultLanguage; set => m_CurrentLanguage = value; }

        /// <summary>
        /// Created with the mod id when first needed and then reused across enable and disable
        /// cycles, since nothing resets it to null.
        /// </summary>
        internal static Harmony Harmony = null;

        /// <summary>
        /// True when the mod is not listed in NoRenderMod and the loader finds it installed by that
        /// id.
        /// </summary>
        internal static bool FindModSupport(string name) 
            => !global::Replay.ReplayExport.Config.NoRenderMod.Contains(name) && UnityModManager.FindMod(name) != null;

        public static Starter instance;

        /// <summary>
        /// Throws for any id other than Replay and keeps the first Starter if called again. When
        /// CheckLibVersion fails, it only marks the name with a red "!" and logs an error; loading
        /// goes on.
        /// </summary>
        public static void __Bootstrap(UnityModManager.ModEntry me)
        {
            if (me.Info.Id != "Replay")            
                throw new ArgumentException("Mod ID Not Equals \"Replay\"");

            me.Info.DisplayName = "Replay";

            if (instance == null)
                instance = new Starter(me);
            // Same required version as in GenerateName. Both literals must change together, or the
            // name that DebugCheck sets disagrees with this check.
            Version ver = new Version(2, 5, 1);
            if (!CheckLibVersion(ver))
            {
                me.Info.DisplayName = "<color=#ff0000>!</color>Replay";
                instance.Log.ERROR($"请使用ModsTagLib.Unity版本 ({ver})");
            }
        }

        private Starter(UnityModManager.ModEntry me) : base(me)
            => Log.MethodType = ModLog.ALL_IN;

        /// <summary>
        /// Ensures the three data folders exist under Application.dataPath. It runs again on panel
        /// open and close, so folders deleted while the game runs are recreated.
        /// </summary>
        private void CheckDirectory()
        {
            if (!Directory.Exists(Path.Combine(Application.dataPath, "ReplayExports")))
                Directory.CreateDirectory(Path.Combine(Application.dataPath, "ReplayExports"));
            if (!Directory.Exists(Path.Combine(Application.dataPath, "Replays")))
                Directory.CreateDirectory(Path.Combine(Application.dataPath, "Replays"));
            if (!Directory.Exists(Path.Combine(Application.dataPath, "Screenshot")))
                Directory.CreateDirectory(Path.Combine(Application.dataPath, "Screenshot"));
        }

        /// <summary>
        /// Two flags give four names: debug adds a grey [DebugMode] suffix and a failed version
        /// check adds a red "!" prefix. For example, debug on with a failed check gives "!Replay
        /// [DebugMode]".
        /// </summary>
        private string GenerateName()
        {
            Version ver = new Version(2, 5, 1);
            return GlobalVar.FT__Debug
                ? (CheckLibVersion(ver) ? "Replay <color=#7f7f7f>[DebugMode]</color>" : "<color=#ff0000>!</color>Replay <color=#7f7f7f>[DebugMode]</color>")
                : (CheckLibVersion(ver) ? "Replay" : "<color=#ff0000>!</color>Replay");
        }

        /// <summary>
        /// Debug mode turns on debug logging and renames the id to *Replay. Runs on enable and on
        /// each F2 toggle, and refreshes the display name each time.
        /// </summary>
        internal void DebugCheck()
        {
            if (GlobalVar.FT__Debug)
            {
                Log.AllowDebug = true;
                ModEntry.Info.Id = "*Replay";
            }
            else
            {
                Log.AllowDebug = false;
                ModEntry.Info.Id = "Replay";
            }
            ModEntry.Info.DisplayName = GenerateName();
        }

        internal void GarbageCollection()
        {
            CompileDebug("Run GC.Collect()");
            ModLog.WaitWrite();
            GC.Collect();
        }
        
        internal void CompileDebug(string str)
        {
        }
        /// <summary>
        /// Setup that does not depend on enable state: languages, patcher, scene hook, folders, mod
        /// bridges, then each module's Awake.
        /// </summary>
        protected override void Awake()
        {
            // Every top-level key of Lang.j except "_" becomes one Language built from its value;
            // the first one appended is DefaultLanguage's fallback.
            foreach (var i in JExtend.Load(GetPath("Lang.j")))
                if (i.Key != "_")
                    Languages = Languages.AddEnd(new(i.Value.ToObject()));

            if (Harmony == null)
                Harmony = new Harmony(ModEntry.Info.Id);

            ReplayUtils.RegisterExtension();

            // When the editor scene finishes loading while scnReplayIntro is still loaded, that
            // scene is unloaded asynchronously.
            SceneManager.sceneLoaded += (arg0, mode) =>
            {
                if (arg0.name == "scnEditor")
                    if (SceneManager.GetSceneByName("scnReplayIntro").isLoaded)
                        SceneManager.UnloadSceneAsync("scnReplayIntro");
            };

            CheckDirectory();
            new CoverAPI();
            new JALibAPI();
            new JipperResourcePackAPI();
            new LineKeyViewerAPI();
            new OverlayerAPI();
            global::Replay.Record.Load.Awake();
            global::Replay.Replay.Load.Awake();
            global::Replay.ReplayExport.Load.Awake();
            global::Replay.SelectScene.Load.Awake();
        }

#pragma warning disable IDE0060
        /// <summary>
        /// Adds nothing, module patches included, unless VersionBind.j marks this release number
        /// and application version as supported. Otherwise up to three game patches come from
        /// Patch.j, then each module appends its own patches to the same Pch list.
        /// </summary>
        protected override void Patch()
        {
            if (!JExtend.Load(GetPath("VersionBind.j")).GetObject("VersionContents").GetObject(GlobalVar.I04_GameVersion.ToString()).GetValue<bool>(Application.version))
            {
                Log.ERROR($"VersionBind[\"{GlobalVar.I04_GameVersion}\"].{Application.version} not support this version, try upgrade or demote version, or wait develope support version");
                return;
            }

            // Patch.j is keyed by STR_FixedVersion; when that entry has no properties, the shared
            // "_" entry is used. Each flag defaults to false, so a patch is added only when its
            // key is true.
            JObject patch = JExtend.Load(GetPath("Patch.j"));
            JObject _Patches = patch.GetObject(GlobalVar.STR_FixedVersion);

            if (_Patches.Count == 0)
                _Patches = patch.GetObject("_");

            if (_Patches.GetValue("global::scrCountdown.Update", false))
                Pch.Add(BasePatch.New(typeof(global::Replay._Patches.__scrCountdown), typeof(scrCountdown), "Update", PatchTypes.Prefix));
            if (_Patches.GetValue("global::scrFailBar.DidFail", false))
                Pch.Add(BasePatch.New(typeof(global::Replay._Patches.__scrFailBar), typeof(scrFailBar), "DidFail", PatchTypes.Prefix));
            if (_Patches.GetValue("global::scrBarMaker.Start", false))
                Pch.Add(BasePatch.New(typeof(global::Replay._Patches.__scrBarMaker), typeof(scrBarMaker), "Start", PatchTypes.Prefix));

            global::Replay.Record.Load.Patch(Pch);
            global::Replay.Replay.Load.Patch(Pch);
            global::Replay.ReplayExport.Load.Patch(Pch);
            global::Replay.SelectScene.Load.Patch(Pch);
        }

        protected override void EnabledMod()
        {
            if (SceneManager.GetActiveScene().name != "scnSplash")
                Functions.Menu.ReplayMenuPatches.InitFirstSettingPatch();

            if (Harmony == null)
                Harmony = new Harmony(ModEntry.Info.Id);
            // Applies every attribute-declared Harmony patch in this assembly, separately from the
            // Pch list built in Patch. The patcher exists before DebugCheck can rename the id.
            Harmony.PatchAll(Assembly.GetExecutingAssembly());
            DebugCheck();
            global::Replay.Record.Load.Start();
            global::Replay.Replay.Load.Start();
            global::Replay.ReplayExport.Load.Start();
            global::Replay.SelectScene.Load.Start();
            // After the export config is loaded, whose NoRenderMod sets the found mods' toggles.
            APIController.I_Init();
        }

        protected override void DisabledMod()
        {
            // Undoes DebugCheck's *Replay id, so that UnpatchAll below uses the plain id the
            // patcher was created with.
            ModEntry.Info.DisplayName = "Replay";
            ModEntry.Info.Id = "Replay";

            if (global::Replay.Replay.Var.IsPlaying)
                global::Replay.Replay.Core.BasicMethod.Reset();

            // Leaving the replay intro scene stops its coroutines, tells the bridges the select
            // screen was exited and loads the level select; any other scene is restarted instead.
            if (SceneManager.GetActiveScene().name == "scnReplayIntro")
            {
                scnReplayIntro.scnReplayIntro.Instance?.StopAllCoroutines(); // 保险
                APIController.I_SendState(APIController.ReplayState.ExitReplaySelect);
                SceneManager.LoadScene("scnLevelSelect");
            }
            else ADOBase.RestartScene();

            // Only when a game controller exists: cancels the progress display and wipes the
            // screen to black towards the right.
            if (scrController.instance != null)
            {
                global::Replay.Replay.Var.ProgressDisplayerCancel = true;
                scrUIController.instance.WipeToBlack(WipeDirection.Right, null);
            }
            
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Functions.Menu.ReplayMenuPatches._created = false;
            Harmony.UnpatchAll(ModEntry.Info.Id);
        }
        /// <summary>
        /// Key input and state update first, then at most one bridge update, in the priority
        /// export, playback, intro scene, recording. For example, while exporting with IsPlaying
        /// also true, only I_UpdateReplayExport runs.
        /// </summary>
        protected override void Update(double tick)
        {
            KeyIO.Update();
            StateClass.Update();
            // The mod bridges get the update of the part that runs this frame.
            if (global::Replay.ReplayExport.Var.IsExporting) APIController.I_UpdateReplayExport();
            else if (global::Replay.Replay.Var.IsPlaying) APIController.I_UpdateReplay();
            else if (SceneManager.GetActiveScene().name == "scnReplayIntro") APIController.I_UpdateReplayIntro();
            else if (KeyIO.I_Start) APIController.I_UpdateRecord();
        }

        /// <summary>
        /// Forwards the tick to KeyIO.TUpdate, a separate path from the KeyIO.Update call in
        /// Update.
        /// </summary>
        protected override void TInputUpdate(double tick)
            => KeyIO.TUpdate(tick);

        protected override void OpenGUI() {
            
            CheckDirectory();
            GraphicInstance.StyleType = GUILInstance.UIType.Fix;
        }
        protected override void OptionGUI() => OptionsGUI.MainEntry();
        protected override void CloseGUI() {
            
            CheckDirectory();
            OptionsGUI._registerKey = false;
        }

        protected override void Save()
        {   
            global::Replay.Record.Load.Save();
            global::Replay.Replay.Load.Save();
            global::Replay.ReplayExport.Load.Save();
        }

        /// <summary>
        /// Writes the message and stack trace to
        /// ModEntry.Path/Exception/&lt;ExceptionIn&gt;_&lt;tick&gt;, a file with no extension,
        /// creating the folder if needed. A PatchMode failure also returns the panel to the None
        /// tab.
        /// </summary>
        protected override void ExceptionReload(Exception e, ExceptionIn e_in)
        {
            string path = Path.Combine(ModEntry.Path, "Exception"); // never use the ModEntry.Logger.Path
            if (e_in == ExceptionIn.PatchMode)
                OptionsGUI.WTFEXCEPTION();
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, e_in.ToString() + '_' + TimeInstance.GTick.I_Tick().ToString()),
                $"{e.Message}\n{e.StackTrace}");
        }
    }

    internal static class OptionsGUI
    {
        internal enum SelectType { None, Record, Replay, Export, OtherModShow, ReplayEditor, Develop }
        private static SelectType _select = SelectType.None;
        /// <summary>
        /// A non-null _replayinfo switches the editor tab from the file picker to the data view;
        /// _replaypath and _replayerror describe the last pick.
        /// </summary>
        internal static PlayingPackage _replayinfo;
        internal static string _replaypath = "";
        internal static string _replayerror = "";
        internal static int _replayinfo_TilesIndex, _replayinfo_KeysIndex;
        internal static bool _registerKey = false;
        private static GUIStyle _title;
        internal static void WTFEXCEPTION() => _select = SelectType.None;
        private static readonly InputManager DebugToggle = new InputManager();

        /// <summary>
        /// Compares by ToString, so values match by name. The current value is drawn as "[name]"
        /// and others as " name ". For example, original None with target Record returns Record
        /// only when clicked, and None otherwise.
        /// </summary>
        public static T SelectButton<T>(T original, T target, string name) where T : Enum
        {
            if (GUIL.ButtonLarge(
                (original.ToString() == target.ToString() ? ('[' + name + ']') : (' ' + name + ' ')))
            )
                original = target;
            GUIL.SpaceChar(1);
            return original;
        }

        public static bool BigButton(string name)
        {
            bool clicked = GUIL.ButtonLarge((' ' + name + ' '));
            GUIL.SpaceChar(1);
            return clicked;
        }

        /// <summary>
        /// Display width where chars above 255 count as two, e.g. "Ab中" gives 1 + 1 + 2 = 4.
        /// </summary>
        internal static int __GetLength(this string name)
        {
            int width = 0;
            foreach (var ch in name)
                width += ch > 255 ? 2 : 1;
            return width;
        }


        internal static GUIStyle _registerKeyButton;
        /// <summary>
        /// Styles are built once, on the first call inside GUI code where GUI.skin is available,
        /// then reused. Develop is also checked against the debug flag here.
        /// </summary>
        internal static void MainEntry() 
        {
            DebugToggle.Update(VirtualKeys.F2);
            if (DebugToggle.Pressed)
            {
                GlobalVar.FT__Debug = !GlobalVar.FT__Debug;
                Starter.instance.DebugCheck();
            }
            if (_title == null)
            {
                _title = new(GUI.skin.label) { fontStyle = FontStyle.Bold };
                _registerKeyButton = new(GUI.skin.button);
                _registerKeyButton.normal.textColor = Color.red;
                _registerKeyButton.hover.textColor = Color.red;
                _registerKeyButton.focused.textColor = Color.red;
                _registerKeyButton.active.textColor = Color.red;
            }
            GUIL.BeginHorizontal();
                GUIL.Label("Base With Replay 1.4.1-preview");
            GUIL.EndHorizontal();

            GUIL.String();
            GUIL.BeginHorizontal();
                _select = SelectButton(_select, SelectType.None, Lang["S0"]);
                _select = SelectButton(_select, SelectType.Record, Lang["S1"]);
                _select = SelectButton(_select, SelectType.Replay, Lang["S2"]);
                _select = SelectButton(_select, SelectType.Export, Lang["S3"]);
                _select = SelectButton(_select, SelectType.OtherModShow, Lang["S4"]);
                _select = SelectButton(_select, SelectType.ReplayEditor, Lang["S5"]);
                // With debug off, the Develop tab is hidden, and a selection left on it falls back
                // to None.
                if (GlobalVar.FT__Debug)
                    _select = SelectButton(_select, SelectType.Develop, "开发者设置");
                else if (_select == SelectType.Develop)
                    _select = SelectType.None;
            GUIL.EndHorizontal();

            GUIL.String();

            if (_select == SelectType.None)
                ONone();
            if (_select == SelectType.Record)
                global::Replay.Record.ModuleGUI.Main(Lang);
            if (_select == SelectType.Replay)
                global::Replay.Replay.ModuleGUI.Main(Lang);
            if (_select == SelectType.Export)
                global::Replay.ReplayExport.ModuleGUI.Main(Lang);
            if (_select == SelectType.OtherModShow)
                OOtherModShow();
            if (_select == SelectType.ReplayEditor)
                OReplayEditor();
            if (_select == SelectType.Develop && GlobalVar.FT__Debug)
                Develop.ModuleGUI.Main();
        }

        /// <summary>
        /// Language buttons set an explicit choice; {Auto} clears it so that the game's language is
        /// followed again.
        /// </summary>
        private static void ONone()
        {
            GUIL.BeginHorizontal();
                GUIL.Label("Lang");
                foreach (var lab in Starter.Languages)
                    if (BigButton(lab.Name))
                        Starter.CurrentLanguage = lab;
                if (BigButton(" {Auto} "))
                    Starter.CurrentLanguage = null;
                GUIL.Space();
            GUIL.EndHorizontal();

            DebugGUI.DrawPlayingDebug(Starter.CurrentLanguage.File);
        }

        /// <summary>
        /// Lists key viewers once CompatKeyViewers is filled; each id needs a KeyToggle entry, or
        /// the indexer throws. An entry whose Success is false shows "!" with its id and cannot
        /// change, because targetFlag repeats its state.
        /// </summary>
        private static void OOtherModShow()
        {
            GUIL.BeginHorizontal();
                GUIL.Label("<color=aqua><b>!</b></color> is not toggle");
            GUIL.EndHorizontal();
            GUIL.BeginHorizontal();
                GUIL.String(512);
            GUIL.EndHorizontal();
            if (Functions.Menu.ReplayMenuPatches.CompatKeyViewers == null && !APIController.StoppedModThread)
            {
                GUIL.BeginHorizontal();
                    GUIL.Label(Lang["S4_Loading"]);
                GUIL.EndHorizontal();
                return;
            }
            foreach (var i in Functions.Menu.ReplayMenuPatches.CompatKeyViewers)
            {
                GUIL.BeginHorizontal();
                bool targetFlag;
                if (GlobalVar.KeyToggle[i.Info.Id].Success)
                {
                    targetFlag = GUIL.Toggle(GlobalVar.KeyToggle[i.Info.Id].Enabled);
                    GUIL.Label(i.Info.DisplayName);
                }
                else
                {
                    GUIL.Label("<color=aqua><b>!</b></color> " + i.Info.Id);
                    targetFlag = GlobalVar.KeyToggle[i.Info.Id].Enabled;
                }

                // A change is mirrored into NoRenderMod, removed when enabled and added when
                // disabled. During playback, the mod's start or end input callback runs at once.
                if (GlobalVar.KeyToggle[i.Info.Id].Enabled != targetFlag)
                {
                    if (targetFlag)
                    {
                        global::Replay.ReplayExport.Config.NoRenderMod.Remove(i.Info.Id);
                        if (global::Replay.Replay.Var.IsPlaying)
                            GlobalVar.KeyToggle[i.Info.Id].A_OnStartInputs?.Invoke();
                    }
                    else
                    {
                        global::Replay.ReplayExport.Config.NoRenderMod.Add(i.Info.Id);
                        if (global::Replay.Replay.Var.IsPlaying)
                            GlobalVar.KeyToggle[i.Info.Id].A_OnEndInputs?.Invoke();
                    }
                    GlobalVar.KeyToggle[i.Info.Id].Enabled = targetFlag;
                }
                GUIL.Space();
                GUIL.EndHorizontal();
            }
        }
        /// <summary>
        /// Two states keyed on _replayinfo: with no file it shows the path, the last error and a
        /// picker; with a file it shows the data view, Save and Exit.
        /// </summary>
        private static void OReplayEditor()
        {
            GUIL.BeginHorizontal();
                GUIL.Label(_replaypath ?? "");
            GUIL.EndHorizontal();
            if (_replayinfo is null)
            {
                // The message of the last load that failed (Select.CantFindPath or CantLoad).
                if (_replayerror.Length != 0)
                {
                    GUIL.BeginHorizontal();
                        GUIL.Label(_replayerror);
                    GUIL.EndHorizontal();
                }
                GUIL.BeginHorizontal();
                if (GUIL.Button(Lang["S5_SelectFile"]))
                {
                    // Single-file picker for .rgf files, starting in the recording save path; an
                    // empty result or an empty path does nothing.
                    var replayFile = SFB.StandaloneFileBrowser.OpenFilePanel(
                        Lang["_ReplayMod"],
                        global::Replay.Record.Config.SavePath,
                        "rgf",
                        false
                    );
                    if (replayFile.Length != 0)
                        if (!string.IsNullOrEmpty(replayFile[0]))
                            try
                            {
                                _replayerror = "";
                                _replayinfo = new PlayingPackage(replayFile[0], SaveLoad.Load(replayFile[0]));
                            }
                            catch (Exception e)
                            {
                                _replayerror = e.Message;
                            }
                            finally
                            {
                                // Runs even when loading throws, so the label shows the file that
                                // failed next to its message.
                                _replaypath = replayFile[0];
                            }
                }
                GUIL.Space();
                GUIL.EndHorizontal();
                return;
            }
            DebugGUI.DrawDataDebug(_replayinfo, Starter.CurrentLanguage.File);
            GUIL.BeginHorizontal();
            if (GUIL.Button(Lang["S5_Save"]))
            {
                // Only the file name is passed on, split on both separator kinds, e.g.
                // "C:\Replays\a.rgf" gives "a.rgf". Afterwards the tab returns to the picker.
                var i = _replaypath.Split('/', '\\');
                SaveLoad.Save(_replayinfo.Info, i[i.Length - 1]);
                _replayinfo = null;
                _replaypath = "";
            }
            GUIL.Space();
            GUIL.EndHorizontal();
            GUIL.BeginHorizontal();
            if (GUIL.Button(Lang["S5_Exit"]))
            {
                _replayinfo = null;
                _replaypath = "";
            }
            GUIL.Space();
            GUIL.EndHorizontal();
        }

        private static Language.KVPair Lang
            => Starter.CurrentLanguage.OptionGUI;
    }
}
