/*
 * Reworks scrConductor's song clock so that during camera export, song position comes from
 * Time.time measured against Var.TimeSong instead of the conductor's own timing. Scrub and start
 * hooks set TimeSong whenever the song is repositioned or restarted, and the calibration getter
 * returns zero. Prefix_Update reports progress and ends the export after the configured wait once
 * success is flagged.
 */
using Newtonsoft.Json.Linq;
using ReplayLoader;
using UnityEngine;

namespace Replay.ReplayExport.Patches
{
    public static class __scrConductor
    {
        public static void Prefix_Update()
        {
            global::Replay.ReplayExport.Core.BasicMethod.SetExportText();
            // After the portal flags success, each frame's deltaTime accumulates until
            // Config.WaitingTime is reached.
            if (Var.IsPlaying && Var.IsExportingSuccess)
            {
                Var.WaitingTime += Time.deltaTime;
                if (Var.WaitingTime >= Config.WaitingTime)
                {
                    Core.BasicMethod.ReplayExportEnd();
                }
            }
            else if (Var.IsPlaying && Var.IsExporting && Core.ExportRender.IsExceptioned)
            {
                Core.BasicMethod.ReplayExportException();
            }
        }
        public static bool Prefix_get_calibration_i(ref float __result)
        {
            if (!Var.IsExportingCamera) { return true; }
            __result = 0;
            // Returning false skips the original getter, so the calibration offset does not shift
            // timing.
            return false;
        }
        public static bool Prefix_get_songposition_minusi(ref double __result, scrConductor __instance)
        {
            if (Var.IsExportingCamera)
            {
                // Computes the position from Time.time in place of the original getter.
                __result = (Time.time - Var.TimeSong) * __instance.song.pitch - __instance.addoffset;
                return false;
            }
            return true;
        }
        public static void Prefix_ScrubMusicToTile(scrConductor __instance, int tileID)
        {
            Var.TimeSong = Time.time - ADOBase.lm.listFloors[tileID].entryTimePitchAdj - __instance.addoffset / __instance.song.pitch;
        }
        public static void Prefix_ScrubMusicToTime(scrConductor __instance, double newTime)
        {
            // Chosen so the position getter yields newTime: with newTime 10, pitch 2 and addoffset
            // 1, TimeSong is now minus 5.5, and 5.5*2 - 1 = 10.
            Var.TimeSong = Time.time - newTime / __instance.song.pitch - __instance.addoffset / __instance.song.pitch;
        }
        public static void Prefix_StartMusicCo(scrConductor __instance, float ___buffer, double ___dspTimeSong)
        {
            // With the old conductor the start is set 0.1 seconds past the buffer and the rest is
            // skipped.
            Var.TimeSong = Time.time + ___buffer + 0.1;
            if (GCS.d_oldConductor)
            {
                return;
            }
            Var.TimeSong = Time.time + ___buffer;
            if (__instance.fastTakeoff)
            {
                Var.TimeSong -= __instance.adjustedCountdownTicks * __instance.crotchetAtStart / __instance.song.pitch;
            }
            SkipIntroBehavior skipIntroBehavior = Persistence.skipIntroBehavior;
            __instance.skipOffset = (skipIntroBehavior == SkipIntroBehavior.ContinueFromFail && scrController.deaths > 0) || (skipIntroBehavior == SkipIntroBehavior.Enabled && __instance.addoffset > GCS.longIntroThresholdSec && !RDC.auto);
            // The skip is cancelled when the scheduled start, less the offset and plus any
            // separate countdown, lies past dspTime plus the buffer.
            if (___dspTimeSong - __instance.addoffset / __instance.song.pitch + (__instance.separateCountdownTime ? (__instance.crotchetAtStart / __instance.song.pitch) * __instance.adjustedCountdownTicks : 0.0) > __instance.dspTime + ___buffer)
            {
                __instance.skipOffset = false;
            }
            if (__instance.skipOffset)
            {
                // With the skip in force, TimeSong moves earlier by the offset converted to real
                // seconds.
                Var.TimeSong -= __instance.addoffset / __instance.song.pitch;
            }
        }
    }
}
