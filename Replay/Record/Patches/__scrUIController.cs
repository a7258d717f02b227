using Replay.Record.Core;

namespace Replay.Record.Patches
{
    public static class __scrUIController
    {
        /// <summary>
        /// A wipe leaves or restarts the level: a save that is due is written and the run is reset.
        /// The wipe itself always runs.
        /// </summary>
        public static void Prefix_WipeToBlack()
        {
            if (Replay.Var.IsPlaying) return;
            BasicMethod.ResetReplayInfo();
        }
    }
}
