/*
 * Draws an immediate-mode debug panel through GUIL layout calls that shows replay state and edits
 * some of it. DrawPlayingDebug runs only when GlobalVar.FT__Debug is set and a replay is playing.
 * It lists runtime flags and KeyIO timing values, then hands Replay.Var.Current to DrawDataDebug.
 * DrawDataDebug edits the package's metadata; in debug mode it also steps through tiles and keys
 * with Index, and TileData and KeyData edit the selected entry. Each call redraws every row, so
 * any state that must last between GUI passes, such as key capture in _registerKey, lives in
 * static fields.
 */
using ModsTagLib.Unity;
using ModsTagLib.Unity.ModLayout;

using Replay._Core;
using Replay._Core.SaveLoad;

using SFB;

using System;
using System.Runtime.CompilerServices;

using UnityEngine;

namespace Replay
{
    internal static class DebugGUI
    {
        /// <summary>
        /// Size passed to LabelChar for the runtime-state rows in DrawPlayingDebug; DataSize is the
        /// same for the package data rows, which keeps each group's labels aligned.
        /// </summary>
        private const int PlayingSize = 32;
        private const int DataSize = 13;

        /// <summary>
        /// True while KeyData is waiting for a key press; it is static so capture mode survives
        /// from one GUI pass to the next, and it is shared by whichever key entry is on screen.
        /// </summary>
        private static bool _registerKey;

        /// <summary>
        /// <para>returns 'curr' moved by the buttons and clamped to 0..length-1</para>
        /// <para>returns -1 when length is 0</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int Index(int length, int curr)
        {
            // Turns the length into the last valid index, so an empty array gives -1 and returns
            // before any buttons are drawn.
            length--;
            if (0 > length)
                return length;
            // All four buttons are drawn on every call, and a click changes curr before the clamp
            // below; "<<" and ">>" jump to the ends.
            if (GUIL.Button(" << "))
                curr = 0;
            if (GUIL.Button(" < "))
                curr--;
            if (GUIL.Button(" > "))
                curr++;
            if (GUIL.Button(" >> "))
                curr = length;
            // Clamping also covers values typed into the index field, e.g. length 5 (last index 4)
            // and curr 4 with ">" clicked gives 5, which returns 4; a typed -3 returns 0.
            if (curr > length)
                return length;
            if (curr < 0)
                return 0;
            return curr;
        }
        /// <summary>
        /// Draws one editable row per TileInfo field and returns the edited value, which the caller
        /// must assign back for the edits to take effect.
        /// </summary>
        private static TileInfo TileData(TileInfo ti, Language.KVPair lang)
        {
            GUIL.BeginIndent();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["TileInfo+SeqID"], DataSize);
            ti.SeqID = GUIL.I32Field(ti.SeqID);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["TileInfo+CtrlInfo"], DataSize);
            ti.CtrlInfo = GUIL.ByteField(ti.CtrlInfo);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["TileInfo+HitAngleRatio"], DataSize);
            // The slider and the numeric field both write HitAngleRatio in the same pass, the
            // field last; the slider is given -16..16 in 0.25 steps, while the field is given
            // -32..32 with 15 decimals, so values outside the slider's span can be typed.
            ti.HitAngleRatio = GUILEx.HorizontalSliderPlus(ti.HitAngleRatio, new GUILEx.LimitSlider<double>(-16, 16, 0.25));
            ti.HitAngleRatio = GUIL.F64Field(ti.HitAngleRatio, new LimitFormat<double>(-32, 32, "f15"));
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["TileInfo+HitMargin"], DataSize);
            // The button label is the current HitMargin; a click steps it forward, or backward
            // while Left Shift is held, wrapping around the valid range.
            if (GUIL.Button(ti.HitMargin.ToString()))
            {
                if (Input.GetKey(KeyCode.LeftShift))
                    ti.HitMargin--;
                else
                    ti.HitMargin++;
                // Wraps both ways, e.g. stepping up from CountOfHitMargin - 1 reaches
                // CountOfHitMargin and becomes 0, and stepping down from 0 reaches -1 and becomes
                // CountOfHitMargin - 1.
                if (ti.HitMargin == HitMargin.CountOfHitMargin)
                    ti.HitMargin = 0;
                if (ti.HitMargin < 0)
                    ti.HitMargin = HitMargin.CountOfHitMargin - 1;
            }
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["TileInfo+HitTiming"], DataSize);
            // Both timing components get fields over the full float range with 8 decimals, and the
            // Vector2 is rebuilt from both on every pass.
            ti.HitTiming = new Vector2(
                GUIL.F32Field(ti.HitTiming.x, new LimitFormat<float>(float.MinValue, float.MaxValue, "f8")),
                GUIL.F32Field(ti.HitTiming.y, new LimitFormat<float>(float.MinValue, float.MaxValue, "f8")));
            GUIL.EndHorizontal();

            GUIL.EndIndent();
            return ti;
        }
        /// <summary>
        /// Draws the editable KeyInfo fields, including a click-to-capture key button, and returns
        /// the edited value for the caller to store.
        /// </summary>
        private static KeyInfo KeyData(KeyInfo ki, Language.KVPair lang)
        {
            GUIL.BeginIndent();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["KeyInfo+Key"], DataSize);
            // The typed number is cast through byte, so only its low 8 bits survive, e.g. 300
            // becomes 44 before it is stored as a virtual key.
            ki.Key = (ModsTagLib.Win32.VirtualKeys)(byte)GUIL.I32Field((byte)ki.Key);
            // Key capture has two states: a button showing the key name enters listening mode, and
            // while listening the button ends it without a change.
            if (!_registerKey)
            {
                if (GUIL.Button(ki.Key.ToString()))
                    _registerKey = true;
            }
            else
            {
                if (GUIL.Button("Lisening..."))
                    _registerKey = false;
                // A key press ends listening and is stored unless Escape was pressed this frame;
                // Escape neither stores a key nor clears _registerKey, so listening continues.
                if (!Input.GetKeyDown(KeyCode.Escape) && Event.current.isKey && Event.current.type == EventType.KeyDown && Event.current.keyCode != KeyCode.None)
                {
                    _registerKey = false;
                    // The Unity key code is mapped to the first element of ConvertFormsKey's
                    // result, which is stored as the virtual key.
                    ki.Key = DataProcess.ConvertFormsKey(Event.current.keyCode).Item1;
                }
            }
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["KeyInfo+Time"], DataSize);
            ki.Time = GUIL.I64Field(ki.Time);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["KeyInfo+P_R"], DataSize);
            ki.P_R = GUIL.Switch(ki.P_R);
            GUIL.EndHorizontal();

            GUIL.EndIndent();
            return ki;
        }
        /// <summary>
        /// Shows live replay variables while a replay plays, followed by the data panel for the
        /// package being played.
        /// </summary>
        internal static void DrawPlayingDebug(Language.KVPair lang)
        {
            if (!GlobalVar.FT__Debug)
                return;

            if (Replay.Var.IsPlaying)
            {
                GUIL.BeginHorizontal();
                GUIL.LabelChar("Trigger", PlayingSize);
                // Shows the three hit checks as text each pass, so their values follow the current
                // frame.
                GUIL.LabelChar(Replay.Core.BasicMethod.IsHitNow_B1().ToString(), 6);
                GUIL.LabelChar(Replay.Core.BasicMethod.IsHitNow_B2().ToString(), 6);
                GUIL.LabelChar(Replay.Core.BasicMethod.IsHitNow_B3().ToString(), 6);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("Camera_LastRotate", PlayingSize);
                // Most rows below drop the field's return value, so they only display the
                // variable; ShowingCursorTime, O_KeyOffset and StartTime are the ones written back
                // and so editable.
                GUIL.F32Field(Replay.Var.Camera_LastRotate.x);
                GUIL.F32Field(Replay.Var.Camera_LastRotate.y);
                GUIL.F32Field(Replay.Var.Camera_LastRotate.z);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("Camera_LastZoom", PlayingSize);
                GUIL.F32Field(Replay.Var.Camera_LastZoom);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("Camera_Mode", PlayingSize);
                GUIL.Switch(Replay.Var.Camera_Mode);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("ForceMove", PlayingSize);
                GUIL.Switch(Replay.Var.ForceMove);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("ForcePlay", PlayingSize);
                GUIL.Switch(Replay.Var.ForcePlay);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("Hided", PlayingSize);
                GUIL.Switch(Replay.Var.Hided);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("IsDeathCam", PlayingSize);
                GUIL.Switch(Replay.Var.IsDeathCam);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("IsLoading", PlayingSize);
                GUIL.Switch(Replay.Var.IsLoading);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("IsPaused", PlayingSize);
                GUIL.Switch(Replay.Var.IsPaused);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("IsPlanetDied", PlayingSize);
                GUIL.Switch(Replay.Var.IsPlanetDied);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("IsPlaying", PlayingSize);
                GUIL.Switch(Replay.Var.IsPlaying);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("IsResetLevel", PlayingSize);
                GUIL.Switch(Replay.Var.IsResetLevel);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("OfficialStartAt", PlayingSize);
                GUIL.I32Field(Replay.Var.OfficialStartAt);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("PatchedPitch", PlayingSize);
                GUIL.F32Field(Replay.Var.PatchedPitch);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("Paused", PlayingSize);
                GUIL.Switch(Replay.Var.Paused);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("ProgressDisplayerCancel", PlayingSize);
                GUIL.Switch(Replay.Var.ProgressDisplayerCancel);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("Reloaded", PlayingSize);
                GUIL.Switch(Replay.Var.Reloaded);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("ReplayHit", PlayingSize);
                GUIL.Switch(Replay.Var.ReplayHit);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("ShowingCursorTime", PlayingSize);
                // Written back, so a typed value replaces the live cursor time at once.
                Replay.Var.ShowingCursorTime = GUIL.F32Field(Replay.Var.ShowingCursorTime);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("SongLoading", PlayingSize);
                GUIL.Switch(Replay.Var.SongLoading);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("O_Start", PlayingSize);
                GUIL.Switch(KeyIO.O_Start);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("O_Paused", PlayingSize);
                GUIL.Switch(KeyIO.O_Paused);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("O_PauseTime", PlayingSize);
                GUIL.I64Field(KeyIO.O_PauseTime);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("O_KeyOffset", PlayingSize);
                // Written back, so changing the key offset here changes KeyIO's live value during
                // playback.
                KeyIO.O_KeyOffset = GUIL.I64Field(KeyIO.O_KeyOffset);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("O_MoveViewOffset", PlayingSize);
                GUIL.I64Field(KeyIO.O_MoveViewOffset);
                GUIL.EndHorizontal();

                GUIL.BeginHorizontal();
                GUIL.LabelChar("StartTime", PlayingSize);
                KeyIO.StartTime = GUIL.I64Field(KeyIO.StartTime);
                GUIL.EndHorizontal();

                // The same editor used elsewhere for package data, applied here to the package
                // being played.
                DrawDataDebug(Replay.Var.Current, lang);
            }
        }
        /// <summary>
        /// Sets the package's Modify flag every time it is drawn, before and regardless of any
        /// edit; metadata rows are always shown, while the tile, key and timing rows appear only in
        /// debug mode.
        /// </summary>
        internal static void DrawDataDebug(PlayingPackage package, Language.KVPair lang)
        {
            package.Info.Modify = true;

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["LevelPath"], DataSize);
            if (GUIL.Button(lang["__SelectFile"]))
            {
                // Opens a single-selection file dialog starting at the save path and filtered to
                // the adofai extension; an empty result or empty first path leaves LevelPath
                // unchanged, and the text field after it can still edit the path by hand.
                var paths = StandaloneFileBrowser.OpenFilePanel(lang["__ReplayMod"], Record.Config.SavePath, "adofai", false);
                if (paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
                    package.Info.LevelPath = paths[0];
            }
            package.Info.LevelPath = GUIL.TextField(package.Info.LevelPath);
            // Adds space after the text field before the row closes; the preview image row does
            // the same.
            GUIL.Space();
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["PreviewImagePath"], DataSize);
            if (GUIL.Button(lang["__SelectFile"]))
            {
                // Same dialog as for the level path but with an empty extension filter.
                var paths = StandaloneFileBrowser.OpenFilePanel(lang["__ReplayMod"], Record.Config.SavePath, "", false);
                if (paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
                    package.Info.PreviewImagePath = paths[0];
            }
            package.Info.PreviewImagePath = GUIL.TextField(package.Info.PreviewImagePath);
            GUIL.Space();
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["KeyOffset"], DataSize);
            package.Info.KeyOffset = GUIL.I64Field(package.Info.KeyOffset);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["RedPlanet"], DataSize);
            package.Info.RedPlanet = GUILEx.ColorField(package.Info.RedPlanet, null, 1);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["BluePlanet"], DataSize);
            package.Info.BluePlanet = GUILEx.ColorField(package.Info.BluePlanet, null, 1);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["ArtistName"], DataSize);
            package.Info.ArtistName = GUIL.TextField(package.Info.ArtistName);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["AuthorName"], DataSize);
            package.Info.AuthorName = GUIL.TextField(package.Info.AuthorName);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["SongName"], DataSize);
            package.Info.SongName = GUIL.TextField(package.Info.SongName);
            GUIL.EndHorizontal();

            // Everything below is debug-only; without the debug flag the panel ends after the
            // metadata rows.
            if (!GlobalVar.FT__Debug)
                return;

            GUIL.BeginHorizontal();
            // The index can be typed into the field and then moved by Index's buttons in the same
            // pass, and Index clamps the result to the tile array.
            GUIL.LabelChar(lang["Tiles"] + "[", DataSize);
            package.TileIndex = GUIL.I32Field(package.TileIndex);
            GUIL.Label("]: ");
            GUIL.SpaceChar(2);
            package.TileIndex = Index(package.Info.Tiles.Length, package.TileIndex);
            GUIL.EndHorizontal();
            // Skipped for an empty array, where Index has returned -1 and there is no tile to
            // edit.
            if (package.Info.Tiles.Length > 0)
                package.Tile = TileData(package.Tile, lang);

            GUIL.BeginHorizontal();
            // Same typed-then-clamped index handling as for tiles, applied to the key array.
            GUIL.LabelChar(lang["Keys"] + "[", DataSize);
            package.KeyIndex = GUIL.I32Field(package.KeyIndex);
            GUIL.Label("]: ");
            GUIL.SpaceChar(2);
            package.KeyIndex = Index(package.Info.Keys.Length, package.KeyIndex);
            GUIL.EndHorizontal();
            // Skipped for an empty key array for the same reason as tiles.
            if (package.Info.Keys.Length > 0)
                package.Key = KeyData(package.Key, lang);

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["Pitch"], DataSize);
            // This row and those below it drop the field's return value, so they only display the
            // package values.
            GUIL.F32Field(package.Info.Pitch);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["Speed"], DataSize);
            GUIL.F32Field(package.Info.Speed);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["AllTile"], DataSize);
            GUIL.I32Field(package.Info.AllTile);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["StartTile"], DataSize);
            GUIL.I32Field(package.Info.StartTile);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["EndTile"], DataSize);
            GUIL.I32Field(package.Info.EndTile);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["BPM"], DataSize);
            GUIL.F32Field(package.Info.BPM);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["Difficulty"], DataSize);
            // Difficulty is shown as a plain label rather than a field.
            GUIL.LabelChar(package.Info.Difficulty.ToString(), DataSize);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["IsAsyncInput"], DataSize);
            GUIL.Switch(package.Info.IsAsyncInput);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["IsOfficialLevel"], DataSize);
            GUIL.Switch(package.Info.IsOfficialLevel);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["Modify"], DataSize);
            // Always shows true here, since Modify was set at the start of this method.
            GUIL.Switch(package.Info.Modify);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["PathDataHash"], DataSize);
            GUIL.I32Field(package.Info.PathDataHash);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["PlayTime"], DataSize);
            GUIL.I64Field(package.Info.PlayTime);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.LabelChar(lang["Time"], DataSize);
            GUIL.I64Field(package.Info.Time);
            GUIL.EndHorizontal();
        }
    }
}
