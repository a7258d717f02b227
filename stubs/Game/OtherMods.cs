// Stand-in for other mods of the host game whose key viewers this mod patches when they are installed: only the
// types and the key check (CheckKey) that it patches. They read the key straight from the engine's input.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace JipperResourcePack.Keyviewer
{
    public class KeyViewer : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckKey(KeyCode keyCode) => Input.GetKey(keyCode);
    }
}

namespace LineKeyViewer
{
    public class KeyInputManager : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckKey(KeyCode keyCode) => Input.GetKey(keyCode);
    }
}
