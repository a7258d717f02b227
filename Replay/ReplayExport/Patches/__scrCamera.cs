/*
 * While exporting, each custom-frame-rate screen update first allocates one more render to
 * ExportRender; otherwise the hook does nothing.
 */
using HarmonyLib;
using Newtonsoft.Json.Linq;
using Replay.ReplayExport.Core;
using System.Reflection.Emit;
using UnityEngine;

namespace Replay.ReplayExport.Patches
{
    public static class __scrCamera
    {
        public static void Prefix_UpdateCustomFrameRateScreen()
        {
            if (!Var.IsExporting)
            { return; }
            Core.ExportRender.AllocRenderCount(1);
        }
    }
}
