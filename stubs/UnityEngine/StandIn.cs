// Stand-in for the Unity engine (a plain replacement, no native engine): StandIn is the host's handle on it.
// The host steps frames, sets input, runs IMGUI passes and scripts their clicks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class StandIn
    {
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Where IMGUI passes print (null: the console).</summary>
        public static TextWriter GuiOut { get; set; }

        /// <summary>Every live game object of the loaded scenes (and DontDestroyOnLoad), in creation order.</summary>
        public static IEnumerable<GameObject> AllObjects => objects.ToArray();

        /// <summary>
        /// One frame: Time advances, key edges move on, then Start (first time) and Update on every active
        /// enabled script, coroutines, LateUpdate, OnPostRender on the scripts of enabled cameras, tweens, and
        /// last the objects given to Object.Destroy are destroyed.
        /// </summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Input.NextFrame();
            var scripts = Scripts();
            foreach (var s in scripts)
                if (Live(s) && !s.started)
                {
                    s.started = true;
                    s.Send("Start");
                }
            foreach (var s in scripts) if (Live(s)) s.Send("Update");
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
                else if (Ready(c)) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var s in Scripts()) if (Live(s) && s.started) s.Send("LateUpdate");
            foreach (var cam in Object.FindObjectsOfType<Camera>().Where(c => c.enabled))
                foreach (var s in cam.gameObject.GetComponents<MonoBehaviour>()) if (Live(s)) s.Send("OnPostRender");
            DG.Tweening.DOTween.Step();
            foreach (var o in destroyQueue.ToArray()) Object.DestroyImmediate(o);
            destroyQueue.Clear();
        }

        private static MonoBehaviour[] Scripts() => objects.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
        private static bool Live(MonoBehaviour s) => !s.destroyed && s.enabled && s.gameObject.activeInHierarchy;

        private static bool Ready(Coroutine c)
        {
            try
            {
                return c.Ready();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                c.done = true;
                return false;
            }
        }

        /// <summary>One IMGUI pass: Event.current is the queued key event (else Repaint), draw runs, what it draws is printed.</summary>
        public static void OnGUI(Action draw) => Imgui.Pass(draw);

        /// <summary>Holds or releases a key (mouse buttons are KeyCode.Mouse0..).</summary>
        public static void SetKey(KeyCode key, bool down) => Input.Set(key, down);

        /// <summary>The next IMGUI pass gets a KeyDown event for this key.</summary>
        public static void KeyEvent(KeyCode key) => Imgui.Keys.Enqueue(key);

        /// <summary>
        /// Queues a click on the first button or toggle whose text, trimmed and without rich-text tags, is this.
        /// Queued clicks and entries are served one a pass, in order, each staying queued until a control takes it.
        /// </summary>
        public static void Click(string text) => Imgui.Actions.Enqueue(text);

        /// <summary>Queues a click on the button or toggle numbered index in its pass.</summary>
        public static void Click(int index) => Imgui.Actions.Enqueue(index);

        /// <summary>Queues a value for the text field or slider (parsed) numbered index in its pass.</summary>
        public static void Enter(int index, string value) => Imgui.Actions.Enqueue(new KeyValuePair<int, string>(index, value));
    }
}
