using Replay._Core;
using Replay.Record.Core;
using UnityEngine;

namespace Replay.Record.Patches
{
    public static class __scrConductor
    {
        /// <summary>
        /// Each frame: the save key marks the run to be saved (at once if it has ended), and a save
        /// that is due waits until the input thread holds no key, so the last releases are in the
        /// file.
        /// </summary>
        public static void Prefix_Update()
        {
            if (Replay.Var.IsPlaying || Var.States == CustomControllerStates.None) return;
            if (Config.SaveByPressedKey != KeyCode.None && Input.GetKeyDown(Config.SaveByPressedKey) && !Var.IsSave)
            {
                Var.ForceSave = true;
                if (Var.States != CustomControllerStates.Recording)
                    Var.SaveWait = true;
            }
            if (Var.SaveWait && !(KeyIO.I_Start && KeyIO.GetKeyPressed()))
                BasicMethod.Save();
        }
    }
}
