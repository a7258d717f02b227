// Stand-in for other mods of the host game whose key viewers this mod patches when they are installed: only the
// types, the key check (CheckKey) that it patches, and the static replay-input callbacks (OnStartInputs, OnKeyPressed,
// OnKeyReleased, OnEndInputs) that it calls while a replay plays. They read the key straight from the engine's input;
// a replay's keys are shown held and counted.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace JipperResourcePack.Keyviewer
{
    public class KeyViewer : MonoBehaviour
    {
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static readonly Dictionary<KeyCode, int> Presses = new Dictionary<KeyCode, int>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckKey(KeyCode keyCode) => Input.GetKey(keyCode);

        public static void OnStartInputs() => Held.Clear();
        public static void OnEndInputs() => Held.Clear();
        public static void OnKeyPressed(KeyCode keyCode) { Held.Add(keyCode); Presses[keyCode] = Presses.TryGetValue(keyCode, out var n) ? n + 1 : 1; }
        public static void OnKeyReleased(KeyCode keyCode) => Held.Remove(keyCode);
    }
}

namespace LineKeyViewer
{
    public class KeyInputManager : MonoBehaviour
    {
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static readonly Dictionary<KeyCode, int> Presses = new Dictionary<KeyCode, int>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckKey(KeyCode keyCode) => Input.GetKey(keyCode);

        public static void OnStartInputs() => Held.Clear();
        public static void OnEndInputs() => Held.Clear();
        public static void OnKeyPressed(KeyCode keyCode) { Held.Add(keyCode); Presses[keyCode] = Presses.TryGetValue(keyCode, out var n) ? n + 1 : 1; }
        public static void OnKeyReleased(KeyCode keyCode) => Held.Remove(keyCode);
    }
}
