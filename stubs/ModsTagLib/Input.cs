// Stand-in for ModsTagLib's key input (Win32.VirtualKeys, DataProcess, InputManager): Windows
// virtual-key codes, their mapping to the engine's KeyCode, and key states read through
// UnityEngine.Input plus states forced by the mod.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using ModsTagLib.Win32;

namespace ModsTagLib.Win32
{
    /// <summary>
    /// Windows virtual-key codes (VK_ names without the prefix; digits are D0-D9).
    /// </summary>
    public enum VirtualKeys : byte
    {
        NONE = 0x00, LBUTTON = 0x01, RBUTTON = 0x02, CANCEL = 0x03, MBUTTON = 0x04, XBUTTON1 = 0x05, XBUTTON2 = 0x06,
        BACK = 0x08, TAB = 0x09, CLEAR = 0x0C, RETURN = 0x0D, SHIFT = 0x10, CONTROL = 0x11, MENU = 0x12, PAUSE = 0x13,
        CAPITAL = 0x14, ESCAPE = 0x1B, SPACE = 0x20, PRIOR = 0x21, NEXT = 0x22, END = 0x23, HOME = 0x24,
        LEFT = 0x25, UP = 0x26, RIGHT = 0x27, DOWN = 0x28, SELECT = 0x29, PRINT = 0x2A, EXECUTE = 0x2B, SNAPSHOT = 0x2C,
        INSERT = 0x2D, DELETE = 0x2E, HELP = 0x2F,
        D0 = 0x30, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 0x41, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LWIN = 0x5B, RWIN = 0x5C, APPS = 0x5D, SLEEP = 0x5F,
        NUMPAD0 = 0x60, NUMPAD1, NUMPAD2, NUMPAD3, NUMPAD4, NUMPAD5, NUMPAD6, NUMPAD7, NUMPAD8, NUMPAD9,
        MULTIPLY = 0x6A, ADD = 0x6B, SEPARATOR = 0x6C, SUBTRACT = 0x6D, DECIMAL = 0x6E, DIVIDE = 0x6F,
        F1 = 0x70, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
        NUMLOCK = 0x90, SCROLL = 0x91,
        LSHIFT = 0xA0, RSHIFT = 0xA1, LCONTROL = 0xA2, RCONTROL = 0xA3, LMENU = 0xA4, RMENU = 0xA5,
        OEM_1 = 0xBA, OEM_PLUS = 0xBB, OEM_COMMA = 0xBC, OEM_MINUS = 0xBD, OEM_PERIOD = 0xBE, OEM_2 = 0xBF, OEM_3 = 0xC0,
        OEM_4 = 0xDB, OEM_5 = 0xDC, OEM_6 = 0xDD, OEM_7 = 0xDE, OEM_102 = 0xE2,
    }
}

namespace ModsTagLib.Unity
{
    public static class DataProcess
    {
        public static bool GetBit(byte b, int index) => ((b >> index) & 1) != 0;

        // VirtualKeys -> KeyCode (normal, extended); KeyCode -> (VirtualKeys, extended).
        private static readonly Dictionary<VirtualKeys, KeyCode> s_toKey = new Dictionary<VirtualKeys, KeyCode>();
        private static readonly Dictionary<VirtualKeys, KeyCode> s_toKeyExt = new Dictionary<VirtualKeys, KeyCode>();
        private static readonly Dictionary<KeyCode, (VirtualKeys, bool)> s_toVk = new Dictionary<KeyCode, (VirtualKeys, bool)>();

        static DataProcess()
        {
            for (int i = 0; i < 26; i++) Map((VirtualKeys)('A' + i), ((char)('A' + i)).ToString());
            for (int i = 0; i < 10; i++)
            {
                Map((VirtualKeys)((int)VirtualKeys.D0 + i), "Alpha" + i);
                Map((VirtualKeys)((int)VirtualKeys.NUMPAD0 + i), "Keypad" + i);
            }
            for (int i = 1; i <= 15; i++) Map((VirtualKeys)((int)VirtualKeys.F1 + i - 1), "F" + i);
            Map(VirtualKeys.LBUTTON, "Mouse0"); Map(VirtualKeys.RBUTTON, "Mouse1"); Map(VirtualKeys.MBUTTON, "Mouse2");
            Map(VirtualKeys.XBUTTON1, "Mouse3"); Map(VirtualKeys.XBUTTON2, "Mouse4");
            Map(VirtualKeys.BACK, "Backspace"); Map(VirtualKeys.TAB, "Tab"); Map(VirtualKeys.CLEAR, "Clear");
            Map(VirtualKeys.RETURN, "Return"); Map(VirtualKeys.RETURN, "KeypadEnter", true);
            Map(VirtualKeys.PAUSE, "Pause"); Map(VirtualKeys.CAPITAL, "CapsLock"); Map(VirtualKeys.ESCAPE, "Escape");
            Map(VirtualKeys.SPACE, "Space"); Map(VirtualKeys.PRIOR, "PageUp"); Map(VirtualKeys.NEXT, "PageDown");
            Map(VirtualKeys.END, "End"); Map(VirtualKeys.HOME, "Home"); Map(VirtualKeys.LEFT, "LeftArrow");
            Map(VirtualKeys.UP, "UpArrow"); Map(VirtualKeys.RIGHT, "RightArrow"); Map(VirtualKeys.DOWN, "DownArrow");
            Map(VirtualKeys.SNAPSHOT, "Print"); Map(VirtualKeys.INSERT, "Insert"); Map(VirtualKeys.DELETE, "Delete");
            Map(VirtualKeys.HELP, "Help"); Map(VirtualKeys.LWIN, "LeftWindows"); Map(VirtualKeys.RWIN, "RightWindows");
            Map(VirtualKeys.APPS, "Menu"); Map(VirtualKeys.MULTIPLY, "KeypadMultiply"); Map(VirtualKeys.ADD, "KeypadPlus");
            Map(VirtualKeys.SUBTRACT, "KeypadMinus"); Map(VirtualKeys.DECIMAL, "KeypadPeriod"); Map(VirtualKeys.DIVIDE, "KeypadDivide");
            Map(VirtualKeys.NUMLOCK, "Numlock"); Map(VirtualKeys.SCROLL, "ScrollLock");
            Map(VirtualKeys.LSHIFT, "LeftShift"); Map(VirtualKeys.RSHIFT, "RightShift");
            Map(VirtualKeys.LCONTROL, "LeftControl"); Map(VirtualKeys.RCONTROL, "RightControl");
            Map(VirtualKeys.LMENU, "LeftAlt"); Map(VirtualKeys.RMENU, "RightAlt");
            Map(VirtualKeys.OEM_1, "Semicolon"); Map(VirtualKeys.OEM_PLUS, "Equals"); Map(VirtualKeys.OEM_COMMA, "Comma");
            Map(VirtualKeys.OEM_MINUS, "Minus"); Map(VirtualKeys.OEM_PERIOD, "Period"); Map(VirtualKeys.OEM_2, "Slash");
            Map(VirtualKeys.OEM_3, "BackQuote"); Map(VirtualKeys.OEM_4, "LeftBracket"); Map(VirtualKeys.OEM_5, "Backslash");
            Map(VirtualKeys.OEM_6, "RightBracket"); Map(VirtualKeys.OEM_7, "Quote"); Map(VirtualKeys.OEM_102, "Less");
            // The shifted character of the '=' key reads as the same key.
            if (Enum.TryParse("Plus", out KeyCode plus)) s_toVk[plus] = (VirtualKeys.OEM_PLUS, false);
        }

        // By name, so a KeyCode the engine does not have is left out.
        private static void Map(VirtualKeys vk, string keyCode, bool extended = false)
        {
            if (!Enum.TryParse(keyCode, out KeyCode kc)) return;
            (extended ? s_toKeyExt : s_toKey)[vk] = kc;
            s_toVk[kc] = (vk, extended);
        }

        /// <summary>
        /// The virtual key of kc and whether it is the extended form (KeypadEnter is RETURN,
        /// extended); (NONE, false) when kc has no virtual key.
        /// </summary>
        public static (VirtualKeys, bool) ConvertFormsKey(KeyCode kc)
            => s_toVk.TryGetValue(kc, out var r) ? r : (VirtualKeys.NONE, false);

        /// <summary>
        /// The KeyCode of vk (its extended form when extended and there is one); None when unmapped.
        /// </summary>
        public static KeyCode ConvertFormsKey(this VirtualKeys vk, bool extended)
        {
            if (extended && s_toKeyExt.TryGetValue(vk, out var e)) return e;
            return s_toKey.TryGetValue(vk, out var k) ? k : KeyCode.None;
        }

        internal static IEnumerable<KeyValuePair<VirtualKeys, KeyCode>> Mapped(bool extended)
            => extended ? s_toKeyExt : s_toKey;
    }

    /// <summary>
    /// Key states by virtual key. The live state is a copy of UnityEngine.Input taken on the main
    /// thread each frame (Refresh), so the input thread can read it; a forced state is set by the
    /// mod (replayed keys). An instance detects a key's press edge.
    /// </summary>
    public class InputManager
    {
        private static readonly bool[] s_live = new bool[256];
        private static readonly bool[] s_force = new bool[256];

        public static void SetForce(byte vk, bool v) => Volatile.Write(ref s_force[vk], v);
        public static void SetForce(VirtualKeys vk, bool v) => SetForce((byte)vk, v);
        public static bool GetForce(VirtualKeys vk) => Volatile.Read(ref s_force[(byte)vk]);

        /// <summary>
        /// Whether the key is held (as of the last frame).
        /// </summary>
        public static bool GetUpdate(VirtualKeys vk) => Volatile.Read(ref s_live[(byte)vk]);

        /// <summary>
        /// Main thread, once a frame: copies the engine's key states.
        /// </summary>
        internal static void Refresh()
        {
            var now = new bool[256];
            foreach (var p in DataProcess.Mapped(false)) now[(byte)p.Key] |= UnityEngine.Input.GetKey(p.Value);
            foreach (var p in DataProcess.Mapped(true)) now[(byte)p.Key] |= UnityEngine.Input.GetKey(p.Value);
            for (int i = 0; i < 256; i++) Volatile.Write(ref s_live[i], now[i]);
        }

        private bool m_last;

        /// <summary>
        /// True when the key went down since the previous Update of this instance.
        /// </summary>
        public bool Pressed { get; private set; }

        public void Update(VirtualKeys vk)
        {
            bool now = GetUpdate(vk);
            Pressed = now && !m_last;
            m_last = now;
        }
    }
}
