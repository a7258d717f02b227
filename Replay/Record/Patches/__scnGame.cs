using Replay.Record.Core;

namespace Replay.Record.Patches
{
    public static class __scnGame
    {
        /// <summary>
        /// Play starts a custom level, or the editor's test play, from tile seqID: a new run begins.
        /// </summary>
        public static void Prefix_Play(int seqID)
        {
            if (Replay.Var.IsPlaying) return;
            BasicMethod.StartRecord(seqID);
        }
    }
}
