/*
 * Connects the replay to other UnityModManager mods. Each APIController subclass adds itself to a
 * shared static list when it is constructed. I_Init then starts a background thread that looks for
 * each named mod every two seconds and calls OnSuccess on every mod it finds, and it calls Init on
 * each controller. The replay drives the controllers through the static I_ methods, which pass
 * updates, state changes and key events to every registered controller. Key viewer mods get a
 * KeyInput in GlobalVar.KeyToggle and a Harmony prefix on CheckKey, so that during a replay they
 * read keys from the arrays in JALibAPI.Patch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

using HarmonyLib;
using ModsTagLib.LibraryInternal;
using UnityEngine;
using UnityModManagerNet;

using Starter = ModsTagLib.Unity.Starter;
using VirtualKeys = ModsTagLib.Win32.VirtualKeys;

namespace Replay._ModSupport
{
    /// <summary>
    /// 用于第三方API的设计基类
    /// </summary>
    public abstract class APIController
    {
        /// <summary>
        /// 回放状态列表，可用于让第三方MOD配合回放
        /// </summary>
        public enum ReplayState : int
        {
            /// <summary>
            /// 开始录制
            /// </summary>
            RecordStart,
            /// <summary>
            /// 结束录制
            /// </summary>
            RecordEnd,
            /// <summary>
            /// 开始回放
            /// </summary>
            ReplayStart,
            /// <summary>
            /// 暂停回放
            /// </summary>
            ReplayPause,
            /// <summary>
            /// 继续回放
            /// </summary>
            ReplayContinue,
            /// <summary>
            /// 结束回放
            /// </summary>
            ReplayEnd,
            /// <summary>
            /// 开始回放导出
            /// </summary>
            ReplayExportStart,
            /// <summary>
            /// 结束回放导出
            /// </summary>
            ReplayExportEnd,
            /// <summary>
            /// 加载回放进入选择界面
            /// </summary>
            LoadReplaySelect,
            /// <summary>
            /// 退出回放选择界面
            /// </summary>
            ExitReplaySelect
        }

        /// <summary>
        /// Every constructed controller, in construction order; the I_ methods and the lookup
        /// thread all walk this list.
        /// </summary>
        private static readonly List<APIController> m_ctrl = new List<APIController>();
        /// <summary>
        /// The last state passed to I_SendState. It stays at RecordStart, the enum's zero value,
        /// until a state is sent.
        /// </summary>
        private static ReplayState m_ls;

        /// <summary>
        /// Set when the lookup thread exits, which happens only after every controller's mod has
        /// been found.
        /// </summary>
        internal static bool StoppedModThread = false;

        /// <summary>
        /// Mod id passed to UnityModManager.FindMod; also the key in GlobalVar.KeyToggle and the
        /// name matched by FindWithName and GetWithName.
        /// </summary>
        protected readonly string Name;

        /// <summary>
        /// Set by the lookup thread once the mod is found. After that the controller is skipped, so
        /// its OnSuccess runs at most once.
        /// </summary>
        protected bool Success = false;
        /// <summary>
        /// When set, I_SendKeyInfo also calls the virtual-key overload of SendKeyInfo.
        /// </summary>
        protected bool UseVirtualKey = false;

        /// <summary>
        /// Null until the lookup thread finds the mod.
        /// </summary>
        protected UnityModManager.ModEntry ModEntry;

        /// <summary>
        /// Registers the controller with a null Name.
        /// </summary>
        private APIController()
        {
            m_ctrl.Add(this);
        }

        public APIController(string name)
        {
            m_ctrl.Add(this);
            Name = name;
        }

        /// <summary>
        /// On each pass the thread tries FindMod for every controller not yet found. On a hit it
        /// stores the entry, sets Success and calls OnSuccess, all on this thread. An exception
        /// from FindMod leaves the controller for the next pass. An exception from OnSuccess does
        /// not, because Success is already set by then.
        /// </summary>
        static void I_AsyncGetMod()
        {
            Thread ModThread = new Thread(() =>
            {
                while (true)
                {
                    int count = 0;
                    foreach (var it in m_ctrl)
                    {
                        if (it.Success)
                        {
                            continue;
                        }
                        count++;
                        try
                        {
                            UnityModManager.ModEntry _me = UnityModManager.FindMod(it.Name);
                            if (_me == null)
                            {
                                continue;
                            }
                            it.ModEntry = _me;
                            it.Success = true;
                            it.OnSuccess();
                        }
                        catch { }
                    }
                    // The options tab lists the key viewers found so far (those whose OnSuccess gave
                    // them a key toggle), an empty list while none is.
                    global::Replay.Functions.Menu.ReplayMenuPatches.CompatKeyViewers = m_ctrl.Where(c => c.Success && GlobalVar.KeyToggle.ContainsKey(c.Name)).Select(c => c.ModEntry).ToList();
                    // count is taken before each lookup, so the thread stops only on the pass
                    // after the last mod is found. With one mod absent for good, every pass counts
                    // 1 and the thread never stops.
                    if (count == 0)
                    {
                        break;
                    }
                    Thread.Sleep(2000);
                }

                Starter.instance.Log.INFO("Get Mod Thread Success, Stopped and Dropped...");
                StoppedModThread = true;
            });
            // The lookup may never end while a mod is missing, so it must not keep the game from quitting.
            ModThread.IsBackground = true;
            ModThread.Start();
        }

        /// <summary>
        /// Gives a found key viewer its toggle: the replay's keys go to the static callbacks of
        /// replayInput (KeyInput). A mod kept in NoRenderMod starts switched off.
        /// </summary>
        protected void AddKeyInput(Type replayInput)
        {
            // Runs on the lookup thread from OnSuccess. A second call with the same Name replaces
            // the earlier toggle in the copy.
            var input = new KeyInput(Name, replayInput) { Enabled = !ReplayExport.Config.NoRenderMod.Contains(Name) };
            // A new dictionary, so the main thread never reads one that is being written.
            GlobalVar.KeyToggle = new Dictionary<string, KeyInput>(GlobalVar.KeyToggle) { [Name] = input };
        }

        internal static ReplayState LastState => m_ls;

        /// <summary>
        /// Guards I_Init so a second call returns at once.
        /// </summary>
        private static bool m_inited;

        // Internal use only
        internal static void I_Init()
        {
            // Once per process: a later enable keeps the controllers and the mods already found.
            if (m_inited)
            {
                return;
            }
            m_inited = true;
            // The thread is started before the Init loop, so a controller's OnSuccess may run
            // before or after its Init.
            I_AsyncGetMod();
            foreach (var it in m_ctrl)
            {
                it.Init();
            }
        }
        /// <summary>
        /// Each I_Update method calls the matching hook on every registered controller, found or
        /// not, in registration order.
        /// </summary>
        internal static void I_UpdateReplayIntro()
        {
            foreach (var it in m_ctrl)
            {
                it.UpdateReplayIntro();
            }
        }
        internal static void I_UpdateRecord()
        {
            foreach (var it in m_ctrl)
            {
                it.UpdateRecord();
            }
        }
        internal static void I_UpdateReplay()
        {
            foreach (var it in m_ctrl)
            {
                it.UpdateReplay();
            }
        }

        internal static void I_UpdateReplayExport()
        {
            foreach (var it in m_ctrl)
            {
                it.UpdateReplayExport();
            }
        }

        /// <summary>
        /// m_ls is updated after every controller has handled the state, so LastState read inside
        /// SendState still returns the previous state.
        /// </summary>
        internal static void I_SendState(ReplayState state)
        {
            foreach (var it in m_ctrl)
            {
                it.SendState(state);
            }
            m_ls = state;
        }
        /// <summary>
        /// Each controller gets the key code of every key event, and the virtual key as well when
        /// its UseVirtualKey flag is set.
        /// </summary>
        internal static void I_SendKeyInfo(VirtualKeys vk, UnityEngine.KeyCode kc, bool p_r)
        {
            foreach (var it in m_ctrl)
            {
                if (it.UseVirtualKey)
                {
                    it.SendKeyInfo(vk, p_r);
                }
                it.SendKeyInfo(kc, p_r);
            }
        }

        /// <summary>
        /// Linear search by Name; when names repeat, the first match wins.
        /// </summary>
        internal static bool FindWithName(string name)
        {
            foreach (var it in m_ctrl)
            {
                if (it.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when no controller has this Name.
        /// </summary>
        internal static APIController GetWithName(string name)
        {
            foreach (var it in m_ctrl)
            {
                if (it.Name == name)
                {
                    return it;
                }
            }
            return null;
        }

        /// <summary>
        /// Called once per process, from I_Init, for each controller registered by then.
        /// </summary>
        protected abstract void Init();

        /// <summary>
        /// Called on the lookup thread, after ModEntry has been set.
        /// </summary>
        protected virtual void OnSuccess() { }

        /// <summary>
        /// 实际的模组内容可以写到这里
        /// </summary>
        protected virtual void UpdateReplayIntro() { }

        /// <summary>
        /// 当进入录制时调用
        /// </summary>
        protected virtual void UpdateRecord() { }
        /// <summary>
        /// 当进入回放时调用
        /// </summary>
        protected virtual void UpdateReplay() { }

        /// <summary>
        /// 当进入回放导出时调用
        /// </summary>
        protected virtual void UpdateReplayExport() { }

        /// <summary>
        /// 有回放事件发生
        /// </summary>
        protected virtual void SendState(ReplayState state) { }

        /// <summary>
        /// 把按键信息传递给接口
        /// </summary>
        protected virtual void SendKeyInfo(VirtualKeys vk, bool s) { }
        /// <summary>
        /// 把按键信息传递给接口
        /// </summary>
        protected virtual void SendKeyInfo(UnityEngine.KeyCode kc, bool s) { }
    }

    /// <summary>
    /// Drives the Cover mod through its reflective API. During a replay it locks Cover's key
    /// viewer. During an export it sets the screen to the export resolution and turns sync on, then
    /// resets the screen to 0,0 and turns sync off afterwards.
    /// </summary>
    sealed class CoverAPI : APIController
    {
        private Starter.ReflectionCall RAPI;
        private Starter.FastCalliBuffer FAPI;

        public CoverAPI() : base("Cover") { }

        // init do nothing.

        protected override void Init() { }

        protected override void OnSuccess()
        {
            RAPI = Starter.FindAPI("Cover");
            // Without the handle, SendState returns early for every state.
            if (RAPI == null)
            {
                Starter.instance.Log.ERROR("Cover.Starter is <color=red>null</color>!!!");
                return;
            }
        }

        protected override void SendState(ReplayState state)
        {
            // reflection
            if (RAPI == null)
            {
                return;
            }
            switch (state)
            {
                case ReplayState.ReplayStart:
                    RAPI.TryInvokeAPI("Cover.KeyViewer.Core::API.LockKey");
                    break;
                case ReplayState.ReplayEnd:
                    RAPI.TryInvokeAPI("Cover.KeyViewer.Core::API.UnLockKey");
                    break;
                case ReplayState.ReplayExportStart:
                    RAPI.TryInvokeAPI("Cover._Core::API.SetScreen", ReplayExport.Config.Resolution.x, ReplayExport.Config.Resolution.y);
                    RAPI.TryInvokeAPI("Cover._Core::API.SyncEnabled");
                    break;
                case ReplayState.ReplayExportEnd:
                    RAPI.TryInvokeAPI("Cover._Core::API.SetScreen", 0, 0);
                    RAPI.TryInvokeAPI("Cover._Core::API.SyncDisabled");
                    break;
                default:
                    break;
            }
        }
    }

    class JALibAPI : APIController
    {
        /// <summary>
        /// Sets UseVirtualKey so that both SendKeyInfo overloads receive each key event.
        /// </summary>
        internal JALibAPI() : base("JALib") => UseVirtualKey = true;


        protected override void Init() { }

        protected override void SendKeyInfo(VirtualKeys vk, bool s)
        {
            // The byte cast keeps the index within the 256 slots of vks.
            JALibAPI.Patch.vks[(byte)vk] = s;
        }
        protected override void SendKeyInfo(UnityEngine.KeyCode kc, bool s)
        {
            // kc indexes kcs directly; it holds every code up to 4096, which CheckKey reads there.
            JALibAPI.Patch.kcs[(int)kc] = s;
        }

        /// <summary>
        /// Key state arrays shared by every patched key viewer: SendKeyInfo writes them, and
        /// Pre_CheckKey reads them.
        /// </summary>
        internal static class Patch
        {
            internal static bool[] vks = new bool[256];
            internal static bool[] kcs = new bool[4097];

            /// <summary>
            /// While a replay plays, the result is the stored replayed state, and returning false
            /// skips the original CheckKey. Otherwise the result is false and the original runs.
            /// Codes above 4096 read vks at the code minus 4096, so 4161 reads vks[65]; codes up to
            /// 4096 read kcs.
            /// </summary>
            private static bool Pre_CheckKey(ref bool __result, KeyCode keyCode)
            {
                __result = Replay.Var.IsPlaying &&
                    ((int)keyCode > 4096 ? vks[(int)keyCode - 4096] : kcs[(int)keyCode]);
                return !Replay.Var.IsPlaying;
            }
        }
    }

    sealed class JipperResourcePackAPI : APIController
    {
        internal JipperResourcePackAPI() : base("JipperResourcePack") { }

        /// <summary>
        /// Root of the overlay canvas built in Init.
        /// </summary>
        public GameObject obj;

        /// <summary>
        /// Builds a screen-space overlay canvas that survives scene loads, with its anchors and
        /// pivot at the bottom-left corner.
        /// </summary>
        protected override void Init()
        {
            obj = new GameObject();
            GameObject.DontDestroyOnLoad(obj);
            obj.SetActive(true);

            var cvs = obj.AddComponent<Canvas>();
            cvs.renderMode = RenderMode.ScreenSpaceOverlay;

            var recttrs = obj.GetOrAddComponent<RectTransform>();
            recttrs.anchorMin = Vector3.zero;
            recttrs.anchorMax = Vector3.zero;
            recttrs.anchoredPosition = Vector3.zero;
            recttrs.pivot = Vector3.zero;
        }

        /// <summary>
        /// Registers the key toggle, then patches CheckKey so the viewer reads replayed keys.
        /// </summary>
        protected override void OnSuccess()
        {
            AddKeyInput(typeof(JipperResourcePack.Keyviewer.KeyViewer));
            Bind();
        }

        void Bind()
        {
            // The prefix is the shared JALibAPI.Patch.Pre_CheckKey, so this viewer reads the same
            // arrays that JALibAPI fills.
            var method_addr = AccessTools.Method(typeof(JipperResourcePack.Keyviewer.KeyViewer), "CheckKey");
            Starter.Harmony.Patch(
                original: method_addr,
                prefix: new HarmonyMethod(typeof(JALibAPI.Patch).GetMethod("Pre_CheckKey", AccessTools.all)));
        }
    }

    /// <summary>
    /// Holds one key viewer's four static callbacks, found by name, both as MethodInfo and as
    /// delegates. The static methods call each enabled, successful entry in the current
    /// GlobalVar.KeyToggle through MethodInfo.Invoke with a null target.
    /// </summary>
    public class KeyInput
    {
        public static void SandKeyPressed(KeyCode keyCode)
        {
            // The dictionary is read once. AddKeyInput swaps in a new dictionary rather than
            // editing this one, so the loop always sees a fixed set.
            var ctrl = GlobalVar.KeyToggle;
            foreach (var it in ctrl.Values)
            {
                if (it.Enabled && it.Success)
                {
                    it.OnKeyPressed.Invoke(null, new object[] { keyCode });
                }
            }
        }

        public static void SandKeyReleased(KeyCode keyCode)
        {
            var ctrl = GlobalVar.KeyToggle;
            foreach (var it in ctrl.Values)
            {
                if (it.Enabled && it.Success)
                {
                    it.OnKeyReleased.Invoke(null, new object[] { keyCode });
                }
            }
        }

        public static void SendStartInputs()
        {
            var ctrl = GlobalVar.KeyToggle;
            foreach (var it in ctrl.Values)
            {
                if (it.Enabled && it.Success)
                {
                    it.OnStartInputs.Invoke(null, new object[] { });
                }
            }
        }

        public static void SandEndInputs()
        {
            var ctrl = GlobalVar.KeyToggle;
            foreach (var it in ctrl.Values)
            {
                if (it.Enabled && it.Success)
                {
                    it.OnEndInputs.Invoke(null, new object[] { });
                }
            }
        }

        // - Common -

        public MethodInfo OnKeyPressed;
        public MethodInfo OnKeyReleased;
        public MethodInfo OnStartInputs;
        public MethodInfo OnEndInputs;

        // - Read delegate -

        public System.Action<KeyCode> A_OnKeyPressed;
        public System.Action<KeyCode> A_OnKeyReleased;
        public System.Action A_OnStartInputs;
        public System.Action A_OnEndInputs;


        // - Custom infomation -

        public string Name;
        public bool Enabled;
        public bool Success;

        /// <summary>
        /// Leaves every callback null and Success false, so the static senders skip this entry.
        /// </summary>
        internal KeyInput(string name)
        {
            Name = name;
            Success = false;
            Enabled = true;
        }

        public KeyInput(string name, Type replayInput)
        {
            Name = name;
            OnKeyPressed = replayInput.GetMethod("OnKeyPressed", AccessTools.all);
            OnKeyReleased = replayInput.GetMethod("OnKeyReleased", AccessTools.all);
            OnStartInputs = replayInput.GetMethod("OnStartInputs", AccessTools.all);
            OnEndInputs = replayInput.GetMethod("OnEndInputs", AccessTools.all);

            // Passing false for throwOnBindFailure makes CreateDelegate return null instead of
            // throwing when the found method's signature does not match the delegate type.
            A_OnKeyPressed = (Action<KeyCode>)Delegate.CreateDelegate(typeof(Action<KeyCode>), OnKeyPressed, false);
            A_OnKeyReleased = (Action<KeyCode>)Delegate.CreateDelegate(typeof(Action<KeyCode>), OnKeyReleased, false);
            A_OnStartInputs = (Action)Delegate.CreateDelegate(typeof(Action), OnStartInputs, false);
            A_OnEndInputs = (Action)Delegate.CreateDelegate(typeof(Action), OnEndInputs, false);

            Enabled = true;
            Success = true;
        }
    }


    /// <summary>
    /// Same pattern as the JipperResourcePack controller, applied to the LineKeyViewer mod's
    /// KeyInputManager.
    /// </summary>
    class LineKeyViewerAPI : APIController
    {
        internal LineKeyViewerAPI() : base("LineKeyViewer") { }

        protected override void Init() { }

        protected override void OnSuccess()
        {
            AddKeyInput(typeof(LineKeyViewer.KeyInputManager));
            Bind();
        }

        void Bind()
        {
            var method_addr = AccessTools.Method(typeof(LineKeyViewer.KeyInputManager), "CheckKey");
            Starter.Harmony.Patch(
                original: method_addr,
                prefix: new HarmonyMethod(typeof(JALibAPI.Patch).GetMethod("Pre_CheckKey", AccessTools.all)));
        }
    }

    /// <summary>
    /// Only registers the Overlayer name. Finding the mod sets Success and nothing else. Because it
    /// never calls AddKeyInput, it is left out of CompatKeyViewers.
    /// </summary>
    sealed class OverlayerAPI : APIController
    {
        public OverlayerAPI() : base("Overlayer") { }

        protected override void Init() { }
    }
}
