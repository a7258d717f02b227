/*
 * Before the editor resets its scene, clears the recorded replay info unless a replay is playing.
 */
using Replay.Record.Core;
using HarmonyLib;
using Replay._Core;

using Replay.ReplayExport;

namespace Replay.Record.Patches
{
    public static class __scnEditor
    {
        public static void Prefix_ResetScene()
        {
            if (Replay.Var.IsPlaying) return;
            BasicMethod.FastResetReplayInfo();
        }
    }
}
