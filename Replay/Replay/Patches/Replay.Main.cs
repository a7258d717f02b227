/*
 * Harmony patches that turn the game into a replay viewer while Var.IsPlaying is set, reading and
 * writing the shared static state in Var. Replay setup runs in one of two places. For official
 * levels it runs when the start prompt is shown; for custom levels it runs in the scnGame.Play
 * prefix when Var.ForcePlay is set. A ForceMove play only rebuilds the hit markers. Once setup is
 * done, the conductor's per-frame prefix plays back every recorded hit that is due and hides the
 * cursor and replay UI after a few idle seconds. The camera patches switch between the level's own
 * camera effects and a mouse-driven free camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ModsTagLib.Unity;
using Replay._Core;
using Replay.Functions.Core;
using Replay.Replay;
using Replay.Replay.Core;
using Replay.Replay.Patches;
using Replay.ReplayExport;
using Replay.UI;
using TMPro;
using UnityEngine;
using ReplayExportPatches = Replay.ReplayExport.Patches;

namespace Replay.Replay.Patches
{
    public static class __scrPressToStart
    {
        /// <summary>
        /// Runs after the start prompt appears, as a Harmony postfix that receives the prompt's
        /// private text field. It does the full replay setup only for official levels; custom
        /// levels get the same steps in __scnGame.Prefix_Play.
        /// </summary>
        public static void Postfix_ShowText(UnityEngine.UI.Text ___text)
        {
            if (!Var.IsPlaying || !Var.Current.Info.IsOfficialLevel)
                return;
            // With an invalid tile index nothing below runs; the replay is restarted at its
            // recorded start tile instead.
            if (BasicMethod.CheckInvalidIndex())
            {
                Starter.instance.Log.ERROR($"invalid replay index {Var.Current.TileIndex}, tile length: {Var.Current.Info.Tiles.Length}");
                BasicMethod.ReplayStartAt(Var.Current.Info.StartTile);
                return;
            }
            scrController.instance.noFail = false;
            // Both planets are made unhittable so live key presses register nothing; hits come
            // only from BasicMethod.ReplayHit in the conductor update.
            scrController.instance.chosenPlanet.hittable = false;
            scrController.instance.chosenPlanet.other.hittable = false;
            scrController.instance.mistakesManager.Reset();
            // The cursor is freed so the replay controls can be clicked.
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            scnEditor.instance?.floorButtonCanvas.TryGetGameObject()?.SetActive(false);
            var planetColor = scrController.instance.chosenPlanet;
            // Both the chosen planet and its partner get the colours stored in the replay.
            BasicMethod.SetPlanetColor(planetColor, Var.Current.Info.RedPlanet, Var.Current.Info.BluePlanet);
            BasicMethod.SetPlanetColor(planetColor.other, Var.Current.Info.RedPlanet, Var.Current.Info.BluePlanet);
            scrUIController.instance.txtCountdown.GetComponent<scrCountdown>().CancelGo();
            ReplayViewingTool.Init(Var.Current);
            scrConductor.instance.song.volume = 1;
            scrUIController.instance.difficultyContainer.TryGetGameObject()?.SetActive(false);
            GCS.difficulty = Var.Current.Info.Difficulty;
            ___text.text = Starter.CurrentLanguage.Replay["PressKeyToStart"];
            Var.IsLoading = false;
            Var.IsPlanetDied = false;
            // IsPaused is forced to true right before ReplayViewingTool.TogglePause, so that call
            // always starts from the same flag value whatever an earlier replay left.
            Var.IsPaused = true;
            ReplayViewingTool.TogglePause();
            GCS.hitMarginLimit = HitMarginLimit.None;
            Var.SongLoading = false;
            // Markers are rebuilt from scratch on every setup. BallBorder.Reset runs only once
            // after a reload, because the Reloaded flag is cleared right after it.
            Var.BallBorders.Clear();
            if (Var.Reloaded)
            {
                BallBorder.Reset();
                Var.Reloaded = false;
            }
            // Pre-creates timing markers for up to 50 tiles ahead, built from each tile's recorded
            // HitTiming and HitMargin. For example, with TileIndex 10 the ids 10 through 59 are
            // considered. Ids that BasicMethod.CanGet rejects against Tiles.Length are skipped,
            // and so are ids that already have a marker.
            if (Config.ShowInputTiming)
                for (int j = 0; j < 50; j++)
                {
                    // The setting is read again on each pass, and the loop stops as soon as it is
                    // false.
                    if (!Config.ShowInputTiming)
                        break;
                    int tileID = Var.Current.TileIndex + j;
                    if (!BasicMethod.CanGet(Var.Current.Info.Tiles.Length, tileID))
                        continue;
                    if (Var.BallBorders.TryGetValue(tileID, out var ballBorder))
                        continue;
                    var current = Var.Current.Info.Tiles[tileID];
                    ballBorder = BallBorder.Create(current.HitTiming, current.HitMargin);
                    Var.BallBorders[tileID] = ballBorder;
                }
            ReplayUI.Instance.TryGetGameObject()?.SetActive(true);
            // The export subsystem starts last, after all replay state above is in place.
            ReplayExport.Core.BasicMethod.Start();
        }

        /// <summary>
        /// When the prompt hides in an official-level replay, ForcePlay is cleared so the next
        /// scnGame.Play skips the ForcePlay branch of __scnGame.Prefix_Play.
        /// </summary>
        public static void Postfix_HideText()
        {
            if (!Var.IsPlaying || !Var.Current.Info.IsOfficialLevel)
                return;
            Var.ForcePlay = false;
        }
    }

    public static class __SoundEffect
    {
        /// <summary>
        /// Every SoundEffect gets the controller's sound effect at index 2 on Awake. There is no
        /// IsPlaying check, so this also applies outside replays.
        /// </summary>
        public static void Prefix_Awake(SoundEffect __instance) => __instance.Sound = ADOBase.gc.soundEffects[2];
    }

    public static class __ADOBase
    {
        /// <summary>
        /// As a prefix, returning false skips the original, so calibration cannot be opened during
        /// a replay.
        /// </summary>
        public static bool Prefix_GoToCalibration() => !Var.IsPlaying;
    }

    public static class __ffxCameraPlus
    {
        /// <summary>
        /// When Camera_Mode is on, the level's camera effect runs normally. When it is off, the
        /// effect is skipped and only its target rotation (targetRot plus camAngle, on Z) and zoom
        /// are recorded. Those values are restored when B turns Camera_Mode back on.
        /// </summary>
        public static bool Prefix_StartEffect(ffxCameraPlus __instance)
        {
            if (Var.Camera_Mode)
                return true;
            Var.Camera_LastRotate = new UnityEngine.Vector3(0, 0, __instance.targetRot + __instance.vfx.camAngle);
            Var.Camera_LastZoom = __instance.targetZoom;
            return false;
        }
    }

    public static class __PauseMedals
    {
        /// <summary>
        /// Pause-menu medals are shown only outside replays.
        /// </summary>
        public static void Postfix_Init(PauseMedals __instance) => __instance.gameObject.SetActive(!Var.IsPlaying);
    }

    public static class __ActivityManager
    {
        /// <summary>
        /// The Discord activity is rewritten only during a replay and only for the activity whose
        /// large image key matches. Official levels show just the song name; custom levels show
        /// "artist - song".
        /// </summary>
        public static void Prefix_UpdateActivity(ref Discord.Activity activity)
        {
            if (!Var.IsPlaying || activity.Assets.LargeImage != "planets_icon_stars")
                return;
            activity.Details = Starter.CurrentLanguage.Basic["Replay"];
            if (Var.Current.Info.IsOfficialLevel)
                activity.State = Starter.CurrentLanguage.Replay["Replaying"] + ": " + Var.Current.Info.SongName;
            else
                activity.State = Starter.CurrentLanguage.Replay["Replaying"] + ": " + Var.Current.Info.ArtistName + " - " + Var.Current.Info.SongName;
        }
    }

    public static class __PauseMenu
    {
        /// <summary>
        /// Each frame the controller's paused flag is copied from Var.Paused, which keeps the
        /// game's pause state in step with the replay's.
        /// </summary>
        public static void Prefix_Update()
        {
            if (!Var.IsPlaying)
                return;
            if (scrController.instance.paused != Var.Paused)
                scrController.instance.paused = Var.Paused;
        }

        /// <summary>
        /// During a replay the pause menu keeps only the continue and quit buttons. Buttons that
        /// are not PauseButton are dropped as well.
        /// </summary>
        public static void Postfix_RefreshLayout(ref GeneralPauseButton[] ___pauseButtons)
        {
            if (!Var.IsPlaying)
                return;
            ___pauseButtons = ___pauseButtons
                .Where(
                    b => b is PauseButton pb
                        && pb.rdString is "pauseMenu.continue" or "pauseMenu.quit")
                .ToArray();
        }
        
        public static void Postfix_UpdateCursorVisibility()
        {
            if (!Var.IsPlaying)
                return;
            // Cursor visibility follows the idle auto-hide state kept in Var.Hided by
            // __scrConductor.Prefix_Update.
            Cursor.visible = !Var.Hided;
            Cursor.lockState = CursorLockMode.None;
        }
        
        public static void Postfix_OnEnable()
        {
            if (!Var.IsPlaying)
                return;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }

    public static class __scnEditor
    {
        /// <summary>
        /// Coroutine started by Postfix_Awake. It waits frame by frame until scrController exists,
        /// opens the first custom level path, waits one more frame, and then plays. If no replay is
        /// active, it only logs an error.
        /// </summary>
        public static System.Collections.IEnumerator Awake()
        {
            while (scrController.instance == null)
                yield return new WaitForEndOfFrame();
            if (Var.IsPlaying)
            {
                scnEditor.instance.OpenLevel(GCS.customLevelPaths[0]);
                yield return new WaitForEndOfFrame();
                scnEditor.instance.Play();
            }
            else
                Starter.instance.Log.ERROR("Why is false???");
        }

        /// <summary>
        /// Besides starting the loader coroutine, this empties the Testing tab's shortcuts and
        /// registers only two Escape shortcuts, "ExitPlayMode" and "ExitPlayModeAtTile".
        /// </summary>
        public static void Postfix_Awake(scnEditor __instance, Dictionary<ADOFAI.Editor.Actions.EditorTabKey, List<ADOFAI.EditorConstants.EditorKeyShortcut>> ___shortcutsDictionary)
        {
            __instance.StartCoroutine(Awake());
            var shortcuts = ___shortcutsDictionary[ADOFAI.Editor.Actions.EditorTabKey.Testing];
            shortcuts.Clear();
            shortcuts.Add(new ADOFAI.EditorConstants.EditorKeyShortcut("ExitPlayMode", KeyCode.Escape, KeyCode.None, true, false, false, ADOFAI.Editor.KeyModifier.None, true));
            shortcuts.Add(new ADOFAI.EditorConstants.EditorKeyShortcut("ExitPlayModeAtTile", KeyCode.Escape, KeyCode.None, true, false, false, ADOFAI.Editor.KeyModifier.None, true));
        }
        
        /// <summary>
        /// The original runs unchanged for a switch to the editor, outside replays, or while
        /// loading. While an export is running and has not yet succeeded, leaving play mode is
        /// blocked. Otherwise the level paths are cleared and a quit to menu is started, and the
        /// original still runs.
        /// </summary>
        public static bool Prefix_SwitchToEditMode(bool clsToEditor)
        {
            if (clsToEditor || !Var.IsPlaying || Var.IsLoading)
                return true;
            if (Var.IsExporting && !ReplayExport.Var.IsExportingSuccess)
                return false;
            GCS.customLevelPaths = null;
            scnEditor.instance.TryQuitToMenu();
            return true;
        }
    }
    
    public static class __scnGame
    {
        public static void Prefix_Update()
        {
            // Outside export, the camera object is re-enabled each frame and B toggles
            // Camera_Mode.
            if (Var.IsPlaying && !Var.IsExporting)
            {
                scrCamera.instance.camobj.enabled = true;
                if (UnityEngine.Input.GetKeyDown(KeyCode.B))
                {
                    Var.Camera_Mode = !Var.Camera_Mode;
                    if (Var.Camera_Mode)
                    {
                        // Turning Camera_Mode on restores the rotation and zoom last recorded by
                        // __ffxCameraPlus.Prefix_StartEffect.
                        scrCamera.instance.timer = 10000f;
                        scrCamera.instance.transform.localEulerAngles = Var.Camera_LastRotate;
                        scrCamera.instance.zoomSize = Var.Camera_LastZoom;
                    }
                    else
                    {
                        // Turning Camera_Mode off saves the current view, then kills the camera
                        // tweens held in static fields found by reflection. A field that is
                        // missing or holds no Tween yields null and is skipped by the
                        // null-conditional calls.
                        Var.Camera_LastRotate = scrCamera.instance.transform.localEulerAngles;
                        Var.Camera_LastZoom = scrCamera.instance.zoomSize;
                        var moveTween = typeof(ffxCameraPlus).GetField("moveTween", HarmonyLib.AccessTools.all);
                        var rotTween = typeof(ffxCameraPlus).GetField("rotationTween", HarmonyLib.AccessTools.all);
                        var zoomTween = typeof(ffxCameraPlus).GetField("zoomTween", HarmonyLib.AccessTools.all);
                        var tween1 = moveTween?.GetValue(null) as DG.Tweening.Tween;
                        var tween2 = rotTween?.GetValue(null) as DG.Tweening.Tween;
                        var tween3 = zoomTween?.GetValue(null) as DG.Tweening.Tween;
                        tween1?.Kill();
                        tween2?.Kill();
                        tween3?.Kill();
                        scrCamera.instance.transform.localEulerAngles = new(0, 0, 0);
                    }
                    // The scrCamera component runs only in Camera_Mode, so that it does not fight
                    // the manual camera below.
                    scrCamera.instance.enabled = Var.Camera_Mode;
                }
            }
            // This free-camera block runs whenever Camera_Mode is off, outside the IsPlaying check
            // above. It clears any rotation on the camera object and on its parent, then applies
            // mouse drag and wheel zoom.
            if (!Var.Camera_Mode)
            {
                if (scrCamera.instance.camobj.transform.localEulerAngles != Vector3.zero)
                    scrCamera.instance.camobj.transform.localEulerAngles = new(0, 0, 0);
                if (scrCamera.instance.transform.parent.localEulerAngles != Vector3.zero)
                    scrCamera.instance.transform.parent.localEulerAngles = new(0, 0, 0);

                var position = scrCamera.instance.transform.position;
                // The pan step scales with zoom. With orthographicSize 5, distPerPixel is 0.1, so
                // a Mouse X of 1 moves x by 0.2 (horizontal is doubled) and a Mouse Y of 1 moves y
                // by 0.1. The camera moves opposite to the mouse.
                float distPerPixel = scrCamera.instance.camobj.orthographicSize / 50f;
                if (UnityEngine.Input.GetMouseButton(0))
                    scrCamera.instance.transform.position = new(
                        position.x - UnityEngine.Input.GetAxis("Mouse X") * distPerPixel * 2,
                        position.y - UnityEngine.Input.GetAxis("Mouse Y") * distPerPixel,
                        position.z
                    );
                float wheel = UnityEngine.Input.GetAxisRaw("Mouse ScrollWheel");
                // Each wheel unit changes the size by 10. For example, size 5 with a wheel value
                // of 0.1 becomes 4. The size never goes below 1.
                scrCamera.instance.camobj.orthographicSize -= wheel * 10;
                if (scrCamera.instance.camobj.orthographicSize < 1)
                    scrCamera.instance.camobj.orthographicSize = 1;
            }
        }

        /// <summary>
        /// With ForcePlay set, the level start is redirected to the replay's StartTile through the
        /// ref seqID, the checkpoint and the controller's current seq id. ForcePlay is cleared
        /// first, so this branch fires only once per request.
        /// </summary>
        public static void Prefix_Play(ref int seqID)
        {
            if (Var.IsPlaying && Var.ForcePlay)
            {
                Var.ForcePlay = false;
                seqID = Var.Current.Info.StartTile;
                GCS.checkpointNum = Var.Current.Info.StartTile;
                scrController.instance.currentSeqID = Var.Current.Info.StartTile;
                if (!Var.Current.Info.IsOfficialLevel)
                {
                    // If the level path hash differs from the one recorded in the replay, the
                    // replay cannot match the level. The game is reset, its audio is stopped, the
                    // screen wipes to black, a notice is shown, and setup is abandoned.
                    if (global::Replay._Core.ReplayUtils.GetPathHash() != Var.Current.Info.PathDataHash)
                    {
                        BasicMethod.Reset();
                        BasicMethod.DisableAllEffects(false);
                        ADOBase.audioManager.StopLoadingMP3File();
                        GCS.worldEntrance = null;
                        GCS.checkpointNum = 0;
                        GCS.currentSpeedTrial = 1f;
                        if (scrController.instance.pauseMenu.gameObject.activeSelf)
                            scrController.instance.TogglePauseGame();
                        scrController.deaths = 0;
                        scrController.instance.enabled = false;
                        scrController.instance.paused = true;
                        scrConductor.instance.hasSongStarted = false;
                        scrConductor.instance.KillAllSounds();
                        scrConductor.instance.song.Stop();
                        Var.ProgressDisplayerCancel = true;
                        scrUIController.instance.WipeToBlack(WipeDirection.FromRightCorner, null, null);
                        GlobalLanguage.OK = Starter.CurrentLanguage.Basic["Ok"];
                        GlobalLanguage.No = Starter.CurrentLanguage.Basic["No"];
                        ReplayUI.Instance.ShowNotification(Starter.CurrentLanguage.Basic["Replay"], Starter.CurrentLanguage.Select["LevelDiff"], delegate
                        {
                            scrSfx.instance.PlaySfx(HitSound.Shaker);
                            return true;
                        }, null, RDString.language);
                        ReplayLoader.Loader.UpdateLayoutNextFrame();
                        return;
                    }
                    // From here the steps mirror __scrPressToStart.Postfix_ShowText, minus the
                    // prompt text and plus the streamed-song check below.
                    if (BasicMethod.CheckInvalidIndex())
                    {
                        Starter.instance.Log.ERROR($"invalid replay index {Var.Current.TileIndex}, tile length: {Var.Current.Info.Tiles.Length}");
                        BasicMethod.ReplayStartAt(Var.Current.Info.StartTile);
                        return;
                    }
                    scrController.instance.noFail = false;
                    scrController.instance.chosenPlanet.hittable = false;
                    scrController.instance.chosenPlanet.other.hittable = false;
                    scrController.instance.mistakesManager.Reset();
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                    scnEditor.instance?.floorButtonCanvas.TryGetGameObject()?.SetActive(false);
                    var planetColor = scrController.instance.chosenPlanet;
                    BasicMethod.SetPlanetColor(planetColor, Var.Current.Info.RedPlanet, Var.Current.Info.BluePlanet);
                    BasicMethod.SetPlanetColor(planetColor.other, Var.Current.Info.RedPlanet, Var.Current.Info.BluePlanet);
                    scrUIController.instance.txtCountdown.GetComponent<scrCountdown>().CancelGo();
                    ReplayViewingTool.Init(Var.Current);
                    scrConductor.instance.song.volume = 1;
                    scrUIController.instance.difficultyContainer.TryGetGameObject()?.SetActive(false);
                    GCS.difficulty = Var.Current.Info.Difficulty;
                    Var.IsLoading = false;
                    Var.IsPlanetDied = false;
                    Var.IsPaused = true;
                    ReplayViewingTool.TogglePause();
                    GCS.hitMarginLimit = HitMarginLimit.None;
                    Var.SongLoading = false;
                    // For a custom level with a songURL while YoutubeStreamAPI is enabled,
                    // scnGame's private currentSongKey is read by reflection. If it differs from
                    // newSongKey, SongLoading is set and a coroutine waits for the song.
                    if (!Var.Current.Info.IsOfficialLevel
                        && YoutubeStreamAPI.Enabled
                        && !string.IsNullOrEmpty((string)scnGame.instance.levelData.songSettings["songURL"]))
                    {
                        var field = typeof(scnGame).GetField("currentSongKey", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                        if (YoutubeStreamAPI.newSongKey != (string)field.GetValue(scnGame.instance))
                        {
                            Var.SongLoading = true;
                            scnEditor.instance.StartCoroutine(BasicMethod.WaitSongLoading(field));
                        }
                    }
                    Var.BallBorders.Clear();
                    if (Var.Reloaded)
                    {
                        BallBorder.Reset();
                        Var.Reloaded = false;
                    }
                    if (Config.ShowInputTiming)
                        for (int j = 0; j < 50; j++)
                        {
                            if (!Config.ShowInputTiming)
                                break;
                            int tileID = Var.Current.TileIndex + j;
                            if (!BasicMethod.CanGet(Var.Current.Info.Tiles.Length, tileID))
                                continue;
                            if (Var.BallBorders.TryGetValue(tileID, out var ballBorder))
                                continue;
                            var current = Var.Current.Info.Tiles[tileID];
                            ballBorder = BallBorder.Create(current.HitTiming, current.HitMargin);
                            Var.BallBorders[tileID] = ballBorder;
                        }
                    ReplayUI.Instance.TryGetGameObject()?.SetActive(true);
                    ReplayExport.Core.BasicMethod.Start();
                }
            }
            else if (Var.IsPlaying && Var.ForceMove)
            {
                BasicMethod.Reset();
                Var.IsLoading = false;
                Var.IsPlanetDied = false;
                Var.SongLoading = false;
                Var.BallBorders.Clear();
                if (Var.Reloaded)
                {
                    BallBorder.Reset();
                    Var.Reloaded = false;
                }
                if (Config.ShowInputTiming)
                    for (int j = 0; j < 50; j++)
                    {
                        if (!Config.ShowInputTiming)
                            break;
                        int tileID = Var.Current.TileIndex + j;
                        if (!BasicMethod.CanGet(Var.Current.Info.Tiles.Length, tileID))
                            continue;
                        if (Var.BallBorders.TryGetValue(tileID, out var ballBorder))
                            continue;
                        var current = Var.Current.Info.Tiles[tileID];
                        ballBorder = BallBorder.Create(current.HitTiming, current.HitMargin);
                        Var.BallBorders[tileID] = ballBorder;
                    }
            }
        }
    }

    public static class __scrConductor
    {
        /// <summary>
        /// The export patch's update runs first on every frame. Then every hit whose time has come
        /// is replayed in a loop, so several hits falling in one frame are all applied. The loop
        /// ends only when IsHitNow turns false or a blocking flag is set, so each ReplayHit must
        /// advance what IsHitNow reads.
        /// </summary>
        public static void Prefix_Update()
        {
            ReplayExportPatches.__scrConductor.Prefix_Update();
            if (Var.IsPlaying && Var.Current != null && !BasicMethod.CheckInvalidIndex())
            {
                ReplayExport.Core.BasicMethod.Update();
                while (BasicMethod.IsHitNow() && !Var.IsLoading && !Var.ForceMove && !Var.ForcePlay && !Var.IsPaused)
                    BasicMethod.ReplayHit();
            }
            // The rest only manages UI and the cursor, and none of it runs during export.
            if (!Var.IsPlaying || Var.IsExporting)
                return;
            ReplayUI.Instance.InGameUI.SetActive(!Config.HideReplayUI);
            // The progress bar is found lazily as the parent RectTransform of the Back10s button
            // and cached in Var.ReplayToolUI.
            if (Var.ReplayToolUI is null)
                Var.ReplayToolUI = ReplayUI.Instance.Back10s.transform.parent.GetComponent<RectTransform>();
            Var.ReplayToolUI.gameObject.SetActive(!Config.HideReplayProcessBar);
            #region Hide and show cursor

            // Counts as activity: mouse movement above 0.5 on either axis, a paused replay, a
            // click, or a current seq id past EndTile - 1 (with EndTile 100, seq id 100
            // qualifies). Active frames return before the timer line, so they neither add to nor
            // reset ShowingCursorTime. Only the hidden-to-shown switch below sets it to 0.
            if (Math.Abs(UnityEngine.Input.GetAxis("Mouse X")) > 0.5f
                || Math.Abs(UnityEngine.Input.GetAxis("Mouse Y")) > 0.5f
                || Var.IsPaused
                || Var.Current.Info.EndTile - 1 < scrController.instance.currentSeqID
                || Input.GetMouseButtonDown(0))
            {
                if (!Var.Hided)
                    return;

                if (Var.ReplayToolUI is null)
                    Var.ReplayToolUI = ReplayUI.Instance.Back10s.transform.parent.GetComponent<RectTransform>();
                bool toolShown = !Config.HideReplayUI && !Config.HideReplayProcessBar,
                     meterShown = Config.MoveErrorMeter;

                if (!Config.HideReplayUI)
                    Var.ReplayToolUI.gameObject.SetActive(!Config.HideReplayProcessBar);
                // Kill(true) completes a running tween first, so the relative offset below starts
                // from the tween's end position rather than a mid-slide one.
                if (toolShown)
                    Var.ToolTween?.Kill(true);
                if (meterShown)
                    Var.MeterTween?.Kill(true);

                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                
                // The bar slides up 70 and the error meter up 100 over 0.5 s. SetUpdate(true) lets
                // DOTween run these even while time scale is paused.
                if (toolShown)
                    Var.ToolTween = global::Replay.Functions.Core.ReplayUtils.DOAnchorPos(Var.ReplayToolUI,
                                                                 new(Var.ReplayToolUI.anchoredPosition.x,
                                                                     Var.ReplayToolUI.anchoredPosition.y + 70),
                                                                 0.5f).SetUpdate(true);
                if (meterShown)
                    Var.MeterTween = global::Replay.Functions.Core.ReplayUtils.DOAnchorPos(Var.ErrorMeter,
                                                                new(Var.ErrorMeter.anchoredPosition.x,
                                                                    Var.ErrorMeter.anchoredPosition.y + 100),
                                                                0.5f).SetUpdate(true);
                Var.Hided = false;

                Var.ShowingCursorTime = 0;

                return;
            }
            // Unscaled time is used so the idle timer keeps advancing while the game is paused.
            Var.ShowingCursorTime += Time.unscaledDeltaTime;
            // After more than 3 idle seconds the cursor is hidden and both panels slide down by
            // the same 70 and 100 that the show branch adds. The two branches must keep equal
            // offsets, or the panels drift on each cycle.
            if (Var.ShowingCursorTime > 3)
            {
                if (Var.Hided)
                    return;

                bool toolShown = !Config.HideReplayUI && !Config.HideReplayProcessBar,
                     meterShown = Config.MoveErrorMeter;
                if (toolShown)
                    Var.ToolTween?.Kill(true);
                if (meterShown)
                    Var.MeterTween?.Kill(true);

                Cursor.visible = false;
                
                if (toolShown)
                    Var.ToolTween = global::Replay.Functions.Core.ReplayUtils.DOAnchorPos(Var.ReplayToolUI,
                                                                 new(Var.ReplayToolUI.anchoredPosition.x,
                                                                     Var.ReplayToolUI.anchoredPosition.y - 70),
                                                                 0.5f).SetUpdate(true);
                if (meterShown)
                    Var.MeterTween = global::Replay.Functions.Core.ReplayUtils.DOAnchorPos(Var.ErrorMeter,
                                                                new(Var.ErrorMeter.anchoredPosition.x,
                                                                    Var.ErrorMeter.anchoredPosition.y - 100),
                                                                0.5f).SetUpdate(true);
                Var.Hided = true;
            }
            #endregion
        }

        /// <summary>
        /// After the music coroutine starts, a song left at volume exactly 0 is set to full volume.
        /// There is no IsPlaying check here.
        /// </summary>
        public static void Postfix_StartMusicCo()
        {
            if (scrConductor.instance.song is null || scrConductor.instance.song.volume != 0)
                return;
            scrConductor.instance.song.volume = 1;
        }

        /// <summary>
        /// Song pitch is the replay's recorded pitch times the game-scene speed trial or the editor
        /// playback speed. For example, pitch 1.0 with speed trial 1.2 gives 1.2. In any other
        /// scene the recorded pitch is used unchanged.
        /// </summary>
        public static void Postfix_SetupConductorWithLevelData()
        {
            if (!Var.IsPlaying)
                return;
            float pitch = Var.Current.Info.Pitch;
            if (ADOBase.isScnGame)
                pitch *= GCS.currentSpeedTrial;
            else if (ADOBase.isLevelEditor)
                pitch *= ADOBase.editor.playbackSpeed;
            scrConductor.instance.song.pitch = pitch;
        }
    }
}
