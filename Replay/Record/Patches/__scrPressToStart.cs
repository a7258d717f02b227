using Replay.Record.Core;

namespace Replay.Record.Patches
{
    public static class __scrPressToStart
    {
        /// <summary>
        /// The text shows once a level is set up to start. A run that scnGame.Play has just begun
        /// (no hits yet) goes on; any other, as for official levels that start without scnGame, is
        /// replaced by a new run from the current floor.
        /// </summary>
        public static void Postfix_ShowText()
        {
            if (Replay.Var.IsPlaying) return;
            if (Var.States != CustomControllerStates.Recording || Var.Tiles.Count != 0)
                BasicMethod.StartRecord(scrController.instance?.currentSeqID ?? 0);
        }
    }
}
