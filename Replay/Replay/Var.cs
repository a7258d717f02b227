/*
 * Holds the replay module's shared state as static fields that the patch classes read and write,
 * and most hooks check IsPlaying before anything else. Paused is the replay's own pause flag,
 * flipped in Prefix_TogglePauseGame, while IsPaused and IsPlanetDied freeze input, angles and
 * audio.
 */
using DG.Tweening;
using Replay.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Replay.Replay
{
    internal static class Var
    {
        internal static bool IsLoading;
        internal static bool IsPlaying;
        /// <summary>
        /// Reads the exporter state, so it cannot be set from here.
        /// </summary>
        internal static bool IsExporting => ReplayExport.Var.IsExporting;
        internal static bool IsPlayingWithEditor;
        internal static bool Paused;
        internal static bool IsResetLevel;
        internal static bool IsPaused;
        internal static bool IsPlanetDied;
        internal static bool IsDeathCam;
        /// <summary>
        /// One-shot: Prefix_Start clears it after forcing the start tile.
        /// </summary>
        internal static bool ForcePlay;
        internal static bool ForceMove;
        internal static bool Reloaded;
        internal static bool SongLoading;
        /// <summary>
        /// When true, GetHitMargin returns the recorded margin and the game's Hit is allowed to
        /// run.
        /// </summary>
        internal static bool ReplayHit;
        /// <summary>
        /// Set when quitting to the main menu and cleared by the next WipeToBlack, which it skips.
        /// </summary>
        internal static bool ProgressDisplayerCancel;
        internal static int OfficialStartAt;
        internal static float PatchedPitch;
        /// <summary>
        /// Keyed by an int; entries are added elsewhere.
        /// </summary>
        internal static Dictionary<int, BallBorder> BallBorders = new Dictionary<int, BallBorder>();
        internal static _Core.PlayingPackage Current;

        internal static bool Camera_Mode = true;
        internal static Vector3 Camera_LastRotate;
        internal static float Camera_LastZoom;
        internal static Tween ToolTween;
        internal static Tween MeterTween;
        internal static RectTransform ReplayToolUI;
        internal static RectTransform ErrorMeter;
        internal static float ShowingCursorTime;
        internal static bool Hided;
    }
}
