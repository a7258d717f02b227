using System;
using System.Diagnostics;
using DG.Tweening;
using UnityEngine;

namespace Replay.Functions.Core
{
    /// <summary>
    /// Helpers for the option tabs and the replay tool bar.
    /// </summary>
    public static class ReplayUtils
    {
        /// <summary>
        /// Slides target's anchored position to endValue in duration seconds and returns the tween,
        /// so the caller can set it up further or kill it.
        /// </summary>
        public static Tween DOAnchorPos(RectTransform target, Vector2 endValue, float duration)
            => target.DOAnchorPos(endValue, duration);

        /// <summary>
        /// Opens folder in the system's file browser: the shell opens it on Windows, xdg-open on
        /// Unix.
        /// </summary>
        public static void OpenInWinFileBrowser(string folder)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", "\"" + folder + "\"");
            else
                Process.Start(folder);
        }
    }
}
