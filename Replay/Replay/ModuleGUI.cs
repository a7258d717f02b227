/*
 * Draws the replay settings panel as six rows, each a switch bound to one Config toggle followed
 * by its translated label. Every Switch call returns the possibly changed value, which is written
 * straight back to Config on the same frame.
 */
using GUIL = ModsTagLib.Unity.ModLayout.GUIL;

namespace Replay.Replay
{
    internal static class ModuleGUI
    {
        /// <summary>
        /// One switch per saved toggle; labels are read from the language table under S2_ keys.
        /// </summary>
        internal static void Main(_Core.Language.KVPair self)
        {
            // Each Begin/EndHorizontal pair keeps one switch and its label on a single line, and
            // the pairs must stay balanced.
            GUIL.BeginHorizontal();
            // The switch is drawn first, so it sits to the left of its label.
            Config.ShowInputTiming = GUIL.Switch(Config.ShowInputTiming);
            GUIL.Label(self["S2_ShowInputTiming"]);
            GUIL.EndHorizontal();
            GUIL.BeginHorizontal();
            Config.HideReplayUI = GUIL.Switch(Config.HideReplayUI);
            GUIL.Label(self["S2_HideReplayUI"]);
            GUIL.EndHorizontal();
            GUIL.BeginHorizontal();
            Config.HideReplayProcessBar = GUIL.Switch(Config.HideReplayProcessBar);
            GUIL.Label(self["S2_HideReplayProcessBar"]);
            GUIL.EndHorizontal();
            GUIL.BeginHorizontal();
            Config.MoveErrorMeter = GUIL.Switch(Config.MoveErrorMeter);
            GUIL.Label(self["S2_MoveErrorMeter"]);
            GUIL.EndHorizontal();
            GUIL.BeginHorizontal();
            Config.UseLastWriteSort = GUIL.Switch(Config.UseLastWriteSort);
            GUIL.Label(self["S2_UseLastWriteSort"]);
            GUIL.EndHorizontal();
            GUIL.BeginHorizontal();
            Config.EarlyJudge = GUIL.Switch(Config.EarlyJudge);
            GUIL.Label(self["S2_EarlyJudge"]);
            GUIL.EndHorizontal();
        }
    }
}
