/*
 * During export the pause toggle is blocked, since a false prefix skips the original, and landing
 * on the portal flags export success.
 */
using Newtonsoft.Json.Linq;
using ReplayLoader;
using UnityEngine;
using UnityEngine.UI;

namespace Replay.ReplayExport.Patches
{
    public static class __scrController
    {
        public static void Postfix_Update()
        {
        }
        public static bool Prefix_TogglePauseGame()
            => !Var.IsExporting;
        public static void Prefix_OnLandOnPortal()
            => Core.BasicMethod.ExportWait();
    }
}
