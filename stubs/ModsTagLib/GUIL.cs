// Stand-in for ModsTagLib's IMGUI layout helpers (GUILInstance, ModLayout.GUIL/GUILEx, the limits,
// Using): rows, labels, buttons and fields drawn through the engine's GUILayout. Numeric fields are
// text fields that parse (an unparsable text keeps the old value) and clamp to their limit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace ModsTagLib.Unity
{
    public class GUILInstance
    {
        /// <summary>
        /// Fix: a fixed character width of 10 px; Auto: scaled with the screen height (10 px at 1080).
        /// </summary>
        public enum UIType { Auto, Fix }

        internal static GUILInstance Current;

        public UIType StyleType { get; set; } = UIType.Auto;

        private GUIStyle m_transparent;
        /// <summary>
        /// A style without background (made from the label style when first read, inside OnGUI).
        /// </summary>
        public GUIStyle transparent_window => m_transparent ??= new GUIStyle(GUI.skin.label);

        internal float CharWidth => StyleType == UIType.Fix ? 10f : Math.Max(6f, Screen.height / 108f);
    }
}

namespace ModsTagLib.Unity.ModLayout
{
    public class Limit<T> where T : IComparable<T>
    {
        public readonly T Min;
        public readonly T Max;
        private readonly bool m_hasMax;

        /// <summary>
        /// How the field shows the value (ToString format), null for the plain form.
        /// </summary>
        public string Format { get; protected set; }

        /// <summary>
        /// Only a lower bound.
        /// </summary>
        public Limit(T min) => Min = min;

        public Limit(T min, T max)
        {
            Min = min;
            Max = max;
            m_hasMax = true;
        }

        public T Clamp(T v) => v.CompareTo(Min) < 0 ? Min : m_hasMax && v.CompareTo(Max) > 0 ? Max : v;
    }

    public class LimitFormat<T> : Limit<T> where T : IComparable<T>
    {
        public LimitFormat(T min, T max, string format) : base(min, max) => Format = format;
    }

    /// <summary>
    /// Bounds, slider step and field format in one; casts to the Limit or LimitSlider it holds.
    /// </summary>
    public class LimitFinal<T> : GUILEx.LimitSlider<T> where T : IComparable<T>
    {
        public LimitFinal(T min, T max, T step, string format) : base(min, max, step)
            => Format = string.IsNullOrEmpty(format) ? null : format;
    }

    public static class Using
    {
        /// <summary>
        /// A vertical group for the length of a using block (the engine's BeginVertical here takes no
        /// style, so style is not drawn).
        /// </summary>
        public sealed class Vertical : IDisposable
        {
            public Vertical(GUIStyle style) => GUILayout.BeginVertical();
            public void Dispose() => GUILayout.EndVertical();
        }
    }

    public static class GUIL
    {
        private static int s_indent;

        /// <summary>
        /// The width of one character in pixels.
        /// </summary>
        public static float WSize => GUILInstance.Current?.CharWidth ?? 10f;

        /// <summary>
        /// Starts a row; rows inside BeginIndent/EndIndent start with two characters of space a level.
        /// </summary>
        public static void BeginHorizontal()
        {
            GUILayout.BeginHorizontal();
            if (s_indent > 0) GUILayout.Space(s_indent * 2 * WSize);
        }

        public static void EndHorizontal() => GUILayout.EndHorizontal();
        public static void BeginIndent() => s_indent++;
        public static void EndIndent() => s_indent = Math.Max(0, s_indent - 1);

        /// <summary>
        /// Ends the current row and starts the next.
        /// </summary>
        public static void NextLine()
        {
            EndHorizontal();
            BeginHorizontal();
        }

        /// <summary>
        /// Flexible space: pushes what follows in the row to the far end.
        /// </summary>
        public static void Space() => GUILayout.FlexibleSpace();
        public static void SpaceChar(int n) => GUILayout.Space(n * WSize);
        public static void SpacePixel(float px) => GUILayout.Space(px);

        /// <summary>
        /// A separator line, across the whole width or width pixels long.
        /// </summary>
        public static void String() => GUILayout.Label("", GUI.skin.box, GUILayout.Height(2), GUILayout.ExpandWidth(true));
        public static void String(int width) => GUILayout.Label("", GUI.skin.box, GUILayout.Height(2), GUILayout.Width(width));

        public static void Label(string s) => GUILayout.Label(s, GUILayout.ExpandWidth(false));

        /// <summary>
        /// richText false shows tags such as &lt;color&gt; as plain text.
        /// </summary>
        public static void Label(string s, bool richText)
            => GUILayout.Label(s, new GUIStyle(GUI.skin.label) { richText = richText }, GUILayout.ExpandWidth(false));

        /// <summary>
        /// A label width characters wide.
        /// </summary>
        public static void LabelChar(string s, int width) => GUILayout.Label(s, GUILayout.Width(width * WSize));

        public static bool Button(string s) => GUILayout.Button(s, GUILayout.ExpandWidth(false));
        public static bool ButtonLarge(string s) => GUILayout.Button(s, GUILayout.ExpandWidth(false), GUILayout.Height(WSize * 3));
        public static bool Toggle(bool v) => GUILayout.Toggle(v, "", GUILayout.ExpandWidth(false));

        /// <summary>
        /// A button showing ON or OFF that flips the value when clicked.
        /// </summary>
        public static bool Switch(bool v) => GUILayout.Button(v ? "ON" : "OFF", GUILayout.Width(WSize * 5)) ? !v : v;

        public static string TextField(string s) => GUILayout.TextField(s ?? "", GUILayout.ExpandWidth(true));

        public static byte ByteField(byte v) => Field(v, null, byte.TryParse);
        public static byte ByteField(byte v, Limit<byte> l) => Field(v, l, byte.TryParse);
        public static int I32Field(int v) => Field(v, null, int.TryParse);
        public static int I32Field(int v, Limit<int> l) => Field(v, l, int.TryParse);
        public static long I64Field(long v) => Field(v, null, long.TryParse);
        public static float F32Field(float v) => Field(v, null, float.TryParse);
        public static float F32Field(float v, LimitFormat<float> l) => Field(v, l, float.TryParse);
        public static double F64Field(double v, LimitFormat<double> l) => Field(v, l, double.TryParse);

        private static T Field<T>(T v, Limit<T> l, TryParseFn<T> parse) where T : IComparable<T>, IFormattable
        {
            string shown = v.ToString(l?.Format, CultureInfo.InvariantCulture);
            string text = GUILayout.TextField(shown, GUILayout.Width(WSize * 12));
            if (text != shown && parse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var n))
                v = n;
            return l == null ? v : l.Clamp(v);
        }

        internal delegate bool TryParseFn<T>(string s, NumberStyles style, IFormatProvider provider, out T v);

        /// <summary>
        /// One button a value; the current one is shown in brackets.
        /// </summary>
        public static void DrawEnum<T>(ref T v) where T : struct, Enum
            => DrawEnum(ref v, x => x.ToString());

        public static void DrawEnum<T>(ref T v, Func<T, string> name) where T : struct, Enum
        {
            var values = (T[])Enum.GetValues(typeof(T));
            DrawEnum(ref v, values.Select(name).ToArray(), values);
        }

        public static void DrawEnum<T>(ref T v, string[] names, T[] values) where T : struct, Enum
        {
            var picked = v;
            for (int i = 0; i < values.Length; i++)
            {
                bool current = EqualityComparer<T>.Default.Equals(values[i], v);
                if (GUILayout.Button(current ? "[" + names[i] + "]" : " " + names[i] + " ", GUILayout.ExpandWidth(false)))
                    picked = values[i];
            }
            v = picked;
        }
    }

    public static class GUILEx
    {
        public class LimitSlider<T> : Limit<T> where T : IComparable<T>
        {
            public readonly T Step;

            public LimitSlider(T min, T max, T step) : base(min, max) => Step = step;
        }

        /// <summary>
        /// A slider with a step button on each side; a value moved by them snaps to the step. An
        /// untouched value is returned as it is, so a finer or wider one typed beside it stays.
        /// </summary>
        public static double HorizontalSliderPlus(double v, LimitSlider<double> l)
        {
            double was = v;
            if (GUILayout.Button("-", GUILayout.ExpandWidth(false))) v -= l.Step;
            float s = GUILayout.HorizontalSlider((float)v, (float)l.Min, (float)l.Max, GUILayout.Width(WSize * 20));
            if (s != (float)v) v = s;
            if (GUILayout.Button("+", GUILayout.ExpandWidth(false))) v += l.Step;
            if (v == was) return v;
            if (l.Step > 0) v = l.Min + Math.Round((v - l.Min) / l.Step) * l.Step;
            return l.Clamp(v);
        }

        public static int HorizontalSliderPlus(int v, LimitSlider<int> l)
            => (int)Math.Round(HorizontalSliderPlus((double)v, new LimitSlider<double>(l.Min, l.Max, l.Step)));

        /// <summary>
        /// Fields for r, g, b (0..1), and a as well unless mode is 0; style is the labels' style.
        /// </summary>
        public static Color ColorField(Color c, GUIStyle style, int mode)
        {
            var l = new LimitFormat<float>(0f, 1f, "f3");
            GUILayout.Label("R", style ?? GUI.skin.label); c.r = GUIL.F32Field(c.r, l);
            GUILayout.Label("G", style ?? GUI.skin.label); c.g = GUIL.F32Field(c.g, l);
            GUILayout.Label("B", style ?? GUI.skin.label); c.b = GUIL.F32Field(c.b, l);
            if (mode != 0) { GUILayout.Label("A", style ?? GUI.skin.label); c.a = GUIL.F32Field(c.a, l); }
            return c;
        }

        private static float WSize => GUIL.WSize;
    }
}
