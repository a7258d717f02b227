// Stand-in for ModsTagLib.Unity.Starter, the base of a mod (not served): it wires the loader's
// callbacks to the mod's lifecycle methods, runs the input thread while the mod is enabled, applies
// the mod's patches, and hands every exception of a lifecycle method to ExceptionReload.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using HarmonyLib;
using ModsTagLib.Time;
using UnityModManagerNet;

namespace ModsTagLib.Unity
{
    public abstract class Starter
    {
        public enum ExceptionIn { Awake, PatchMode, EnabledMod, DisabledMod, Update, TInputUpdate, OpenGUI, OptionGUI, CloseGUI, Save }

        /// <summary>
        /// The starter constructed last (set before Awake runs).
        /// </summary>
        public static Starter instance;
        /// <summary>
        /// A Harmony instance under the id of the last constructed starter's mod, for patching by hand.
        /// </summary>
        public static Harmony Harmony;

        private static readonly List<Starter> s_starters = new List<Starter>();

        public readonly UnityModManager.ModEntry ModEntry;
        public readonly ModLog Log;
        public readonly GUILInstance GraphicInstance = new GUILInstance();
        public readonly StarterPatch Pch;
        internal readonly List<DynamicPatch> DynamicPatches = new List<DynamicPatch>();

        private bool m_enabled;
        private volatile bool m_inputRunning;
        private Thread m_inputThread;

        protected Starter(UnityModManager.ModEntry modEntry)
        {
            ModEntry = modEntry;
            Log = new ModLog(modEntry.Info.Id, modEntry.Path);
            Pch = new StarterPatch(this);
            instance = this;
            Harmony = new Harmony(modEntry.Info.Id);
            lock (s_starters) s_starters.Add(this);

            modEntry.OnToggle = (_, value) => { Toggle(value); return true; };
            modEntry.OnUpdate = (_, dt) =>
            {
                InputManager.Refresh();
                Run(() => Update(dt * 1000d), ExceptionIn.Update);
            };
            modEntry.OnGUI = _ =>
            {
                GUILInstance.Current = GraphicInstance;
                Run(OptionGUI, ExceptionIn.OptionGUI);
            };
            modEntry.OnShowGUI = _ => Run(OpenGUI, ExceptionIn.OpenGUI);
            modEntry.OnHideGUI = _ => Run(CloseGUI, ExceptionIn.CloseGUI);
            modEntry.OnSaveGUI = _ => Run(Save, ExceptionIn.Save);
        }

        private bool m_awoken;

        // Awake and Patch run once, at the first enable, after the mod's own constructor has run.
        private void WakeUp()
        {
            if (m_awoken) return;
            m_awoken = true;
            Run(Awake, ExceptionIn.Awake);
            Run(Patch, ExceptionIn.PatchMode);
        }

        protected virtual void Awake() { }
        /// <summary>
        /// Adds the mod's patches to Pch.
        /// </summary>
        protected virtual void Patch() { }
        protected virtual void EnabledMod() { }
        protected virtual void DisabledMod() { }
        /// <summary>
        /// Main thread, each frame; tick is the frame's time in milliseconds.
        /// </summary>
        protected virtual void Update(double tick) { }
        /// <summary>
        /// Input thread, about every millisecond while the mod is enabled; tick is the time since
        /// the previous call in milliseconds.
        /// </summary>
        protected virtual void TInputUpdate(double tick) { }
        protected virtual void OpenGUI() { }
        protected virtual void OptionGUI() { }
        protected virtual void CloseGUI() { }
        protected virtual void Save() { }
        protected virtual void ExceptionReload(Exception e, ExceptionIn e_in) { }

        /// <summary>
        /// file in the mod folder.
        /// </summary>
        public string GetPath(string file) => System.IO.Path.Combine(ModEntry.Path, file);

        /// <summary>
        /// Whether this library is at least version v.
        /// </summary>
        public static bool CheckLibVersion(Version v) => v <= typeof(Starter).Assembly.GetName().Version;

        /// <summary>
        /// The API of another mod built on this library (found by its mod id), or null.
        /// </summary>
        public static ReflectionCall FindAPI(string name)
        {
            lock (s_starters)
            {
                var s = s_starters.LastOrDefault(x => x.ModEntry.Info.Id == name);
                return s == null ? null : new ReflectionCall(s.GetType().Assembly);
            }
        }

        private void Toggle(bool value)
        {
            if (value == m_enabled) return;
            if (value)
            {
                WakeUp();
                Run(Pch.Patch, ExceptionIn.PatchMode);
                Run(EnabledMod, ExceptionIn.EnabledMod);
                StartInput();
            }
            else
            {
                // The input thread still runs here, so DisabledMod can stop it through its lock.
                Run(DisabledMod, ExceptionIn.DisabledMod);
                StopInput();
                Run(() =>
                {
                    Pch.Unpatch();
                    foreach (var dp in DynamicPatches) dp.Unpatch();
                }, ExceptionIn.PatchMode);
            }
            m_enabled = value;
        }

        private void StartInput()
        {
            m_inputRunning = true;
            m_inputThread = new Thread(InputLoop) { IsBackground = true, Name = ModEntry.Info.Id + " input" };
            m_inputThread.Start();
        }

        private void StopInput()
        {
            m_inputRunning = false;
            if (m_inputThread != null && m_inputThread != Thread.CurrentThread)
                m_inputThread.Join(1000);
            m_inputThread = null;
        }

        // A background thread, so it never keeps the host from quitting. An exception stops it,
        // since it would come back every millisecond.
        private void InputLoop()
        {
            var gt = TimeInstance.GTick;
            long last = gt.I_Tick();
            while (m_inputRunning)
            {
                Thread.Sleep(1);
                long now = gt.I_Tick();
                double tick = (now - last) / 10000d;
                last = now;
                if (!Run(() => TInputUpdate(tick), ExceptionIn.TInputUpdate))
                {
                    Log.ERROR("input thread stopped");
                    return;
                }
            }
        }

        private bool Run(Action a, ExceptionIn e_in)
        {
            try
            {
                a();
                return true;
            }
            catch (Exception e)
            {
                Log.ERROR($"exception in {e_in}");
                Log.FAIL(e);
                try { ExceptionReload(e, e_in); }
                catch (Exception e2) { Log.FAIL(e2); }
                return false;
            }
        }

        /// <summary>
        /// Calls static methods of a mod's assembly by path: "Namespace::Type.Method".
        /// </summary>
        public class ReflectionCall
        {
            private readonly Assembly m_assembly;

            internal ReflectionCall(Assembly assembly) => m_assembly = assembly;

            /// <summary>
            /// The method's result, or null when it is not found or throws.
            /// </summary>
            public object TryInvokeAPI(string path, params object[] args)
            {
                try
                {
                    int sep = path.IndexOf("::", StringComparison.Ordinal);
                    string member = path.Substring(sep + 2);
                    int dot = member.LastIndexOf('.');
                    string typeName = (sep > 0 ? path.Substring(0, sep) + "." : "") + member.Substring(0, dot);
                    var type = m_assembly.GetType(typeName)
                        ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
                    var method = type?.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(m => m.Name == member.Substring(dot + 1) && m.GetParameters().Length == args.Length);
                    return method?.Invoke(null, args);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The mod only declares a field of this type and never uses it.
        /// </summary>
        public class FastCalliBuffer { }
    }
}
