using Replay.Record.Core;

namespace Replay.Record.Patches
{
    /// <summary>
    /// Recording hooks on the controller; none of them records while a replay is playing.
    /// </summary>
    public static class __scrController
    {
        public static void Prefix_ValidInputWasTriggered()
        {
            if (Replay.Var.IsPlaying) return;
            BasicMethod.RecordInputKeys();
        }

        public static void Prefix_Hit(bool autoHit)
        {
            if (Replay.Var.IsPlaying) return;
            BasicMethod.RecordHit(autoHit);
        }

        /// <summary>
        /// With no-fail the planet is moved on instead, so only a real death ends the run.
        /// </summary>
        public static void Prefix_FailAction(scrController __instance)
        {
            if (Replay.Var.IsPlaying || __instance.noFail) return;
            BasicMethod.EndRecord(CustomControllerStates.Failed);
        }

        /// <summary>
        /// Runs inside the last Hit, after that hit's tile has been recorded.
        /// </summary>
        public static void Prefix_OnLandOnPortal()
        {
            if (Replay.Var.IsPlaying) return;
            BasicMethod.EndRecord(CustomControllerStates.Completed);
        }
    }
}
