// Stand-in for the Unity engine's immediate-mode GUI: each pass prints what is drawn and answers with the
// clicks and entries the host queued (StandIn.Click / Enter / KeyEvent).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType { KeyDown = 4, KeyUp = 5, Repaint = 7 }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
    }

    public enum FontStyle { Normal, Bold }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public FontStyle fontStyle { get; set; }
        public bool richText { get; set; } = true;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor };
            hover = new GUIStyleState { textColor = other.hover.textColor };
            focused = new GUIStyleState { textColor = other.focused.textColor };
            active = new GUIStyleState { textColor = other.active.textColor };
            fontStyle = other.fontStyle;
            richText = other.richText;
        }
    }

    public class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
    }

    /// <summary>Sizes are taken and ignored: nothing is laid out here.</summary>
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    /// <summary>
    /// Prints one line per horizontal group, controls joined by " | ": a label as its text, a button "[#n text]",
    /// a toggle "[#n x] text" or "[#n  ] text", a text field "#n{value}", a slider "#n&lt;value&gt;". Interactive
    /// controls are numbered from #0 in each pass.
    /// </summary>
    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) => Imgui.Put(text);
        /// <summary>
        /// The style is ignored and the text is printed as given, rich-text tags included; Unity
        /// draws the label with that style.
        /// </summary>
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Imgui.Put(text);
        public static bool Button(string text, params GUILayoutOption[] options) => Button(text, GUI.skin.button, options);

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            int n = Imgui.Next();
            Imgui.Put("[#" + n + " " + text + "]");
            return Imgui.Clicked(n, text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            int n = Imgui.Next();
            if (Imgui.Clicked(n, text)) value = !value;
            Imgui.Put("[#" + n + " " + (value ? "x" : " ") + "] " + text);
            return value;
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            int n = Imgui.Next();
            text = Imgui.Entered(n) ?? text;
            Imgui.Put("#" + n + "{" + text + "}");
            return text;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            int n = Imgui.Next();
            if (Imgui.Entered(n) is string s && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                value = Math.Max(Math.Min(leftValue, rightValue), Math.Min(Math.Max(leftValue, rightValue), v));
            Imgui.Put("#" + n + "<" + value.ToString(CultureInfo.InvariantCulture) + ">");
            return value;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) => Imgui.Begin();
        public static void EndHorizontal() => Imgui.End();
        /// <summary>
        /// Vertical groups, spaces and size options do nothing here, so only horizontal groups
        /// shape the printed lines; in Unity they all take part in layout.
        /// </summary>
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
    }

    // One pass's state. Queued actions are served one a pass, in order; an action stays queued until a
    // control takes it.
    internal static class Imgui
    {
        internal static readonly Queue<object> Actions = new Queue<object>();
        internal static readonly Queue<KeyCode> Keys = new Queue<KeyCode>();
        private static int _next, _depth;
        private static bool _taken;
        private static List<string> _line = new List<string>();

        private static System.IO.TextWriter Out => StandIn.GuiOut ?? Console.Out;

        internal static void Pass(Action draw)
        {
            _next = _depth = 0;
            _taken = false;
            _line.Clear();
            // Each pass is a single event: one queued key makes it a KeyDown, otherwise it is a
            // Repaint; Unity calls OnGUI once for layout and again for each input event and
            // repaint.
            Event.current = Keys.Count > 0 ? new Event { type = EventType.KeyDown, keyCode = Keys.Dequeue() } : new Event { type = EventType.Repaint };
            try
            {
                draw();
            }
            finally
            {
                if (_depth > 0) { _depth = 1; End(); }
                if (_taken) Actions.Dequeue();
                Event.current = null;
            }
        }

        internal static int Next() => _next++;

        internal static void Put(string s)
        {
            if (_depth > 0) _line.Add(s ?? "");
            else Out.WriteLine(s);
        }

        internal static void Begin() => _depth++;

        internal static void End()
        {
            if (_depth == 0 || --_depth > 0) return;
            if (_line.Count > 0) Out.WriteLine(string.Join(" | ", _line));
            _line.Clear();
        }

        private static string Plain(string s) => Regex.Replace(s ?? "", "<[^>]*>", "").Trim();

        internal static bool Clicked(int n, string text)
        {
            if (_taken || Actions.Count == 0) return false;
            object a = Actions.Peek();
            return _taken = a is int i ? i == n : a is string s && Plain(s) == Plain(text);
        }

        internal static string Entered(int n)
        {
            if (_taken || Actions.Count == 0 || !(Actions.Peek() is KeyValuePair<int, string> e) || e.Key != n) return null;
            _taken = true;
            return e.Value;
        }
    }
}
