using System;
using Replay._Core;
using Replay._ModSupport;
using Replay.Replay;
using Replay.Replay.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Replay.UI
{
    /// <summary>
    /// Drives the in-game bar of ReplayUI while a replay plays: the time labels, the position
    /// slider, back and forward 10 s, pause and pitch. The slider runs over the replay's seqIDs,
    /// and every jump restarts the level through ReplayStartAt.
    /// </summary>
    internal static class ReplayViewingTool
    {
        private static PlayingPackage _package;
        /// <summary>
        /// The song pitch the level was set up with; times are read at this pitch, so the labels
        /// keep counting seconds of the recording when the pitch is changed.
        /// </summary>
        private static float _pitch;
        private static bool _dragging;

        internal static void Init(PlayingPackage package)
        {
            var ui = ReplayUI.Instance; var floors = scrLevelMaker.instance.listFloors;
            _package = package; _pitch = scrConductor.instance.song.pitch; _dragging = false; KeyIO.O_Multiply = 1; KeyIO.O_MoveViewOffset = 0;
            // Listeners are replaced, so a restart of the same level does not stack them.
            Bind(ui.Back10s, () => Move(-10)); Bind(ui.Go10s, () => Move(10)); Bind(ui.Pause, TogglePause);
            Bind(ui.PitchDown, () => ChangePitch(-0.1)); Bind(ui.PitchUp, () => ChangePitch(0.1));
            ui.PositionSlider.minValue = package.Info.StartTile; ui.PositionSlider.maxValue = package.Info.EndTile;
            // While the handle is held the slider is left alone; letting go jumps to its tile.
            ReplaySlider.OnMouseDown = () => _dragging = true;
            ReplaySlider.OnMouseUp = () => { _dragging = false; Seek((int)Math.Round(ui.PositionSlider.value)); };
            ui.EndTime.text = Format(floors[package.Info.EndTile].entryTimePitchAdj - floors[package.Info.StartTile].entryTimePitchAdj);
            UpdateTime();
        }

        /// <summary>
        /// Flips the replay's own pause. Time and audio stay frozen while paused or after the
        /// planet has died; listeners of the mod API are told of the change.
        /// </summary>
        internal static void TogglePause()
        {
            Var.IsPaused = !Var.IsPaused; var frozen = Var.IsPaused || Var.IsPlanetDied;
            scrController.instance.audioPaused = frozen; Time.timeScale = frozen ? 0f : 1f;
            APIController.I_SendState(Var.IsPaused ? APIController.ReplayState.ReplayPause : APIController.ReplayState.ReplayContinue);
        }

        /// <summary>
        /// Per frame: the time since the replay's start tile, the pitch factor, and the slider on
        /// the current tile. Does nothing until Init ran for the replay that plays.
        /// </summary>
        internal static void UpdateTime()
        {
            var ui = ReplayUI.Instance; if (ui is null || _package is null || _package != Var.Current) return;
            ui.CurrentTime.text = Format(Now() - scrLevelMaker.instance.listFloors[_package.Info.StartTile].entryTimePitchAdj);
            ui.PitchText.text = KeyIO.O_Multiply.ToString("0.0") + "x";
            if (!_dragging) ui.PositionSlider.value = scrController.instance.currentSeqID;
        }

        private static void Bind(Button button, UnityAction action)
        {
            button.onClick.RemoveAllListeners(); button.onClick.AddListener(action);
        }

        /// <summary>
        /// The level time in seconds at the set-up pitch, on the same scale as the floors'
        /// entryTimePitchAdj.
        /// </summary>
        private static double Now() => scrConductor.instance.songposition_minusi / _pitch;

        private static string Format(double seconds) => TimeSpan.FromSeconds(Math.Max(0, seconds)).ToString(@"m\:ss");

        /// <summary>
        /// Jumps to the last tile entered at or before now plus seconds.
        /// </summary>
        private static void Move(double seconds)
        {
            var target = Now() + seconds;
            Seek(Math.Max(0, scrLevelMaker.instance.listFloors.FindLastIndex(f => f.entryTimePitchAdj <= target)));
        }

        /// <summary>
        /// Restarts playback at seqID. The keys are recorded from the replay's start tile, so the
        /// key clock is moved back by the time between that tile and the new one; the level
        /// restarts at the set-up pitch, so the rate goes back to 1.
        /// </summary>
        private static void Seek(int seqID)
        {
            var info = _package.Info; var floors = scrLevelMaker.instance.listFloors;
            seqID = Mathf.Clamp(seqID, info.StartTile, info.EndTile);
            KeyIO.O_MoveViewOffset = (long)((floors[info.StartTile].entryTimePitchAdj - floors[seqID].entryTimePitchAdj) * TimeSpan.TicksPerSecond);
            SetRate(1); BasicMethod.ReplayStartAt(seqID);
        }

        /// <summary>
        /// Steps the playback rate by delta, between 0.1 and 2.
        /// </summary>
        private static void ChangePitch(double delta) => SetRate(Math.Round(Math.Min(2, Math.Max(0.1, KeyIO.O_Multiply + delta)), 1));

        /// <summary>
        /// The song pitch follows the rate, and the key clock run so far is rescaled so the next
        /// keys keep their place at the new rate.
        /// </summary>
        private static void SetRate(double rate)
        {
            KeyIO.O_RunningTime = (long)(KeyIO.O_RunningTime * KeyIO.O_Multiply / rate); KeyIO.O_Multiply = rate;
            scrConductor.instance.song.pitch = (float)(_pitch * rate);
        }
    }
}
