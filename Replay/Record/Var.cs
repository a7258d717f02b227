using ModsTagLib.Unity.Threading;
using Replay._Core.SaveLoad;
using System.Collections.Generic;
using UnityEngine;
using Replay._Core;

namespace Replay.Record
{
    /// <summary>
    /// The recorder's own state of the run: Recording from the level's start until the planet dies,
    /// lands on the portal, or the level is left or restarted first.
    /// </summary>
    internal enum CustomControllerStates
    {
        None,
        Recording,
        Failed,
        Completed,
        Left
    }

    internal static class Var
    {
        /// <summary>
        /// Recorded tiles and key inputs, queued in the order they occurred.
        /// </summary>
        internal static Queue<TileInfo> Tiles;
        internal static Queue<KeyInfo> Keys;
        internal static int CachedStartTile;
        internal static CustomControllerStates States;
        internal static bool IsSave;
        internal static bool SaveWait;
        internal static bool ForceSave;
        /// <summary>
        /// for <see cref="scrController.ValidInputWasTriggered"/> patch 's unique behaviour, 
        /// <br>saving the inputing key</br>
        /// </summary>
        internal static KeyCode[] LimitedKeys;
        /// <summary>
        /// 保存输入线程捕获的按键
        /// </summary>
        internal static ushort[] LimitedKeysAsync;
        /// <summary>
        /// Shared between the game thread and the input thread.
        /// </summary>
        internal static ThreadLock Lock = new ThreadLock(2);
        internal static ReplayInfo SaveInfo;
    }
}
