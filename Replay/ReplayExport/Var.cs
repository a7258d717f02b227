/*
 * Shared state for the export hooks: status flags, the wait counter, the progress start time, the
 * song reference time, and the overlay's preview and text. IsPlaying and Current forward to the
 * replay module's own Var.
 */
using Replay._Core;
using Replay.ReplayExport.Core;
using TMPro;
using UnityEngine.UI;

namespace Replay.ReplayExport
{
    internal static class Var
    {
        internal static bool IsExporting = false;
        internal static bool IsExportingCamera = false;
        internal static bool IsExportingSuccess = false;
        internal static float WaitingTime = 0;
        internal static float ExportStartTime;
        internal static double TimeSong = 0;
        internal static RawImage Preview = null;
        internal static TextMeshProUGUI ExportText = null;
        internal static ExportCamera CurrentCamera = null;
        internal static bool IsPlaying
            => global::Replay.Replay.Var.IsPlaying;
        internal static PlayingPackage Current
            => global::Replay.Replay.Var.Current;
    }
}
