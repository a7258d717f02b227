/*
 * Drives replay playback. Play loads a ReplayInfo into Current and the GCS globals, then opens the
 * matching scene; ReplayStartAt restarts at a chosen sequence ID, and Reset tears playback down.
 * Each frame the IsHitNow checks decide whether the recorded hit for Current.Tile is due, mainly
 * by comparing the planet's angle with the recorded exit angle. ReplayHit then forces the
 * controller to hit, applies the tile's no-fail and auto flags, and advances Current. All state is
 * shared through the statically imported Var members and GCS, which the patch hooks also read.
 */
using System;
using DG.Tweening;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using Replay._ModSupport;
using Replay._Core;
using Replay._Core.SaveLoad;
using Replay.Functions.Core;
using ReplayUtils = Replay._Core.ReplayUtils;
using Replay.UI;
using ModsTagLib.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using static UnityEngine.Mathf;
using static UnityEngine.Cursor;
using static UnityEngine.Time;
using static UnityEngine.Object;
using static Replay.Replay.Var;
using static Replay._ModSupport.KeyInput;

namespace Replay.Replay.Core
{
    internal static class BasicMethod
    {
        /// <summary>
        /// True when TileIndex is past the last recorded tile or negative. For example, with 10
        /// tiles an index of 10 or -1 is invalid. Callers test this before reading Current.Tile.
        /// </summary>
        internal static bool CheckInvalidIndex() { return Current.Info.Tiles.Length - 1 < Current.TileIndex || Current.TileIndex < 0; }

        /// <summary>
        /// Adds the recorded tile's HitAngleRatio to the planet's target exit angle, so the forced
        /// hit reproduces the recorded timing offset. When the index is invalid, the bare exit
        /// angle is returned.
        /// </summary>
        internal static double GetAngle()
        {
            var rad = scrController.instance.chosenPlanet.targetExitAngle; return CheckInvalidIndex() ? rad : rad + Current.Tile.HitAngleRatio;
        }

        /// <summary>
        /// Linear search for the first element that matches. Returns -1 when nothing matches or the
        /// array is empty.
        /// </summary>
        internal static int FindIndex<T>(this T[] values, Func<T, bool> match)
        {
            for (int i = 0; i < values.Length; i++)
                if (match(values[i])) return i; return -1;
        }

        /// <summary>
        /// Sets ForceMove so that the Reset run during the restart returns early and keeps Current
        /// and IsPlaying alive.
        /// </summary>
        internal static void ReplayStartAt(int seqID)
        {
            scrController.instance.audioPaused = true; ForceMove = IsLoading = true;
            scnEditor.instance?.SwitchToEditMode(false); var floors = scrLevelMaker.instance.listFloors;
            // Clamps to the replay's recorded range. For example, with a start floor seqID of 5,
            // an end of 40 and a request of 50, playback starts at 40. GCS.checkpointNum is where
            // the restarted level begins.
            GCS.checkpointNum = seqID = Clamp(seqID, floors[Current.Info.StartTile].seqID, floors[Current.Info.EndTile].seqID);
            // Becomes -1 when no recorded tile has this seqID, and CheckInvalidIndex then reports
            // it.
            Current.TileIndex = Current.Info.Tiles.FindIndex(x => x.SeqID == seqID);
            // Editor levels restart through the ResetCustomLevel coroutine; other levels go
            // through Restart with Reloaded set.
            if (ADOBase.isLevelEditor) { IsResetLevel = true;
                scrController.instance.StartCoroutine(ResetCustomLevel());
            } else { Reloaded = true;
                scrController.instance.Restart(false);
            }
        }

        /// <summary>
        /// Turns off every floor glow, restores the speed-trial value outside practice mode,
        /// selects the checkpoint floor, then waits for the end of the frame before starting the
        /// editor's Play. IsResetLevel stays true until Play has been called.
        /// </summary>
        internal static IEnumerator ResetCustomLevel()
        {
            foreach (var floor in ADOBase.lm.listFloors) {
                floor.bottomGlow?.gameObject.SetActive(false); floor.topGlow?.gameObject.SetActive(false);
            } if (!GCS.practiceMode && ADOBase.isScnGame) GCS.currentSpeedTrial = GCS.nextSpeedRun;
            scnEditor.instance.selectedFloors[0] = ADOBase.editor.customLevel.levelMaker.listFloors[GCS.checkpointNum];
            yield return new WaitForEndOfFrame(); scnEditor.instance.Play(); IsResetLevel = false;
        }

        internal static void Play(string file_name, ReplayInfo rpl, bool deathcam)
        {
            // Does nothing when either argument is null. Current is assigned before the scene
            // loads so the patch hooks can see it during scene setup.
            if (rpl == null || file_name == null) return; IsDeathCam = deathcam; if (!(scrController.instance is null))
                scrController.instance.audioPaused = false; Current = new PlayingPackage(file_name, rpl); timeScale = 1f;
            BallBorder.CreatedBallBorders.Clear(); GCS.checkpointNum = rpl.StartTile; Load.DP.Patch();
            // For official levels the scene is chosen by song name. Names accepted by
            // RDUtils.IsTaro go through scnLoading with sceneToLoad set. The two listed names load
            // scnGame through internalLevelName. Any other name is loaded as a scene directly.
            if (rpl.IsOfficialLevel) { IsPlayingWithEditor = false;
                OfficialStartAt = rpl.StartTile; if (RDUtils.IsTaro(rpl.SongName)) { GCS.sceneToLoad = rpl.SongName;
                    ReplayUtils.GoToReplayScene("scnLoading");
                }
                else if (rpl.SongName == "XI-X" || rpl.SongName == "XM-X") { GCS.internalLevelName = rpl.SongName;
                    ReplayUtils.GoToReplayScene("scnGame");
                }
                else { ReplayUtils.GoToReplayScene(rpl.SongName); }
            } else { OfficialStartAt = 0; IsPlayingWithEditor = true;
                GCS.internalLevelName = null; GCS.sceneToLoad = "scnEditor";
                GCS.worldEntrance = null; GCS.customLevelPaths = new[] { rpl.LevelPath }; ReplayUtils.GoToReplayScene();
            } IsLoading = IsPlaying = true; IsPlanetDied = false; ReplayExport.Var.IsExportingSuccess = false;
            // Speed-trial mode is on only when the recorded speed is not 1. PatchedPitch
            // multiplies speed by pitch; for example, 1.5 × 0.8 gives 1.2.
            ReplayExport.Var.WaitingTime = 0f; ForcePlay = true; visible = true; GCS.speedTrialMode = rpl.Speed != 1f;
            GCS.currentSpeedTrial = GCS.nextSpeedRun = rpl.Speed; PatchedPitch = rpl.Speed * rpl.Pitch; SendStartInputs();
        }

        internal static void Reset()
        {
            // Ball borders are hidden on every call, including the early return used during a
            // forced restart.
            Starter.instance.CompileDebug("Replay.Replay.BasicMethod.Reset()"); BallBorders.Clear();
            foreach (var border in FindObjectsOfType<BallBorder>()) border.gameObject.SetActive(false);
            // A forced move from ReplayStartAt only clears the flag, so the restart keeps the
            // current replay.
            if (ForceMove) { ForceMove = false; return; }
            Starter.instance.GarbageCollection(); Current = null; visible = true; Camera_Mode = true; IsPlaying = IsPaused = Paused = false;
            GCS.customLevelPaths = null; GCS.checkpointNum = 0; ReplayUI.Instance.InGameUI.SetActive(false);
            scnEditor.instance?.floorButtonCanvas?.gameObject.SetActive(true);
            scrController.instance?.errorMeter?.UpdateLayout(Persistence.hitErrorMeterSize, Persistence.hitErrorMeterShape);
            KeyIO.SafeStop(); SandEndInputs();
        }

        /// <summary>
        /// Returns the tile at TileIndex + offset, clamped to the ends of the array. For example,
        /// with 10 tiles, index 8 and offset 3, the target 11 gives tile 9, while a negative target
        /// gives tile 0.
        /// </summary>
        public static TileInfo GetSafeList(int index_offset)
        {
            int newIndex = Current.TileIndex + index_offset;
            return CanGet(Current.Info.Tiles.Length, newIndex) ? Current.Info.Tiles[newIndex] : Current.Info.Tiles[newIndex >= 0 ? Current.Info.Tiles.Length - 1 : 0];
        }

        /// <summary>
        /// Angle the planet covers in one frame. One crotchet of time equals PI radians, and the
        /// result is negated when rotation is counterclockwise. For example, deltaTime 0.016,
        /// crotchet 0.5 and speed 1 give about 0.1005 rad.
        /// </summary>
        internal static double GetDeltaAngle(scrPlanet planet)
        {
            return deltaTime / planet.conductor.crotchetAtStart * Math.PI * planet.controller.speed * (planet.controller.isCW ? 1 : -1);
        }

        internal static bool IsHitNow()
        {
            // Returns false when there is no replay, no controller or an invalid tile index.
            var ctrl = scrController.instance; if (Current == null || ctrl is null || CheckInvalidIndex() ||
                Current.Info.EndTile > ctrl.currentSeqID && Current.Info.Tiles.Length < Current.TileIndex) return false;
            // Passes in PlayerControl during official or workshop play, or in Idle during
            // level-editor play; otherwise returns false.
            if (ctrl.currentState != States.PlayerControl || !StateClass.IsPlay_Official(StateClass.Current) && !StateClass.IsPlay_Workshop(StateClass.Current))
                if (ctrl.currentState != States.Idle || !StateClass.IsPlay_LevelEditor(StateClass.Current)) return false;
            var planet = ctrl.chosenPlanet; var floor = ctrl.currFloor; double rad = GetAngle();
            // With EarlyJudge, one frame of motion is added, so the hit fires on the frame before
            // the target angle is actually crossed.
            double angle = (Config.EarlyJudge ? GetDeltaAngle(planet) : 0) + planet.angle;
            // The angle has run out once it reaches the target in the rotation direction: at or
            // above the target clockwise, at or below it counterclockwise. The controller must
            // also have reached the recorded tile's seqID.
            var angleRunOut = ctrl.isCW ? angle >= rad : angle <= rad; var isSeqIDEqual = ctrl.currentSeqID >= Current.Tile.SeqID;
            // On freeroam, the next recorded tile lying on the same floor also counts as a reason
            // to hit.
            var isFreeroam = floor.freeroam && GetSafeList(1).SeqID == floor.seqID;
            return angleRunOut && isSeqIDEqual && (isFreeroam || StateClass.IsPlaying(StateClass.Current));
        }

        /// <summary>
        /// Same guards as IsHitNow, but tests only the raw angle, with no early-judge shift and no
        /// seqID check.
        /// </summary>
        internal static bool IsHitNow_B1()
        {
            var ctrl = scrController.instance; if (Current == null || ctrl is null || CheckInvalidIndex() ||
                Current.Info.EndTile > ctrl.currentSeqID && Current.Info.Tiles.Length < Current.TileIndex) return false;
            if (ctrl.currentState != States.PlayerControl || !StateClass.IsPlay_Official(StateClass.Current) && !StateClass.IsPlay_Workshop(StateClass.Current))
                if (ctrl.currentState != States.Idle || !StateClass.IsPlay_LevelEditor(StateClass.Current)) return false;
            var planet = ctrl.chosenPlanet; double rad = GetAngle(); var angle = planet.angle;
            return ctrl.isCW && angle >= rad || !ctrl.isCW && angle <= rad;
        }

        /// <summary>
        /// Same guards, but only checks that the controller has reached the recorded tile's seqID.
        /// </summary>
        internal static bool IsHitNow_B2()
        {
            var ctrl = scrController.instance; if (Current == null || ctrl is null || CheckInvalidIndex() ||
                Current.Info.EndTile > ctrl.currentSeqID && Current.Info.Tiles.Length < Current.TileIndex) return false;
            if (ctrl.currentState != States.PlayerControl || !StateClass.IsPlay_Official(StateClass.Current) && !StateClass.IsPlay_Workshop(StateClass.Current))
                if (ctrl.currentState != States.Idle || !StateClass.IsPlay_LevelEditor(StateClass.Current)) return false;
            return ctrl.currentSeqID >= Current.Tile.SeqID;
        }

        /// <summary>
        /// Same guards, but only checks the freeroam condition or level-editor play.
        /// </summary>
        internal static bool IsHitNow_B3()
        {
            var ctrl = scrController.instance; if (Current == null || ctrl is null || CheckInvalidIndex() ||
                Current.Info.EndTile > ctrl.currentSeqID && Current.Info.Tiles.Length < Current.TileIndex) return false;
            if (ctrl.currentState != States.PlayerControl || !StateClass.IsPlay_Official(StateClass.Current) && !StateClass.IsPlay_Workshop(StateClass.Current))
                if (ctrl.currentState != States.Idle || !StateClass.IsPlay_LevelEditor(StateClass.Current)) return false;
            var floor = ctrl.currFloor; var isFreeroam = floor.freeroam && GetSafeList(1).SeqID == floor.seqID;
            return isFreeroam || StateClass.IsPlay_LevelEditor(StateClass.Current);
        }

        /// <summary>
        /// True when index lies in 0..length-1. It is always false for a length of 0.
        /// </summary>
        internal static bool CanGet(int length, int index) { return !(length - 1 < index) && !(index < 0); }

        /// <summary>
        /// Keeps SongLoading true, and shows the loading text, until YoutubeStreamAPI.newSongKey
        /// equals the string stored in field f of scnGame.instance. While SongLoading is set, the
        /// ValidInputWasTriggered prefix reports no input.
        /// </summary>
        internal static IEnumerator WaitSongLoading(Text text, FieldInfo f)
        {
            SongLoading = true; text.text = Starter.CurrentLanguage.Replay["Loading"];
            yield return new WaitUntil(() => YoutubeStreamAPI.newSongKey == (string)f.GetValue(scnGame.instance));
            text.text = Starter.CurrentLanguage.Replay["PressKeyToStart"]; SongLoading = false;
        }

        /// <summary>
        /// Same wait without any text updates.
        /// </summary>
        internal static IEnumerator WaitSongLoading(FieldInfo f)
        {
            yield return new WaitUntil(() => YoutubeStreamAPI.newSongKey == (string)f.GetValue(scnGame.instance)); SongLoading = false;
        }

        internal static void SetPlanetColor(scrPlanet planet, ReplayInfo replayInfo) { SetPlanetColor(planet, replayInfo.RedPlanet, replayInfo.BluePlanet); }

        internal static void SetPlanetColor(scrPlanet planet, Color red, Color blue)
        {
            // Extra planets are left untouched. Rainbow is cleared first so a previous rainbow
            // state does not carry over.
            if (planet.isExtra) return; planet.planetRenderer.SetRainbow(false);
            if (Persistence.GetSamuraiMode(planet.isRed)) planet.planetRenderer.ToggleSamurai(true, planet.isRed);
            planet.planetRenderer.SetEmojiMode(Persistence.GetEmojiMode(planet.isRed), false);
            var planetColor = planet.isRed ? red : blue;
            // Colors are matched in priority order. Gold, or forced gold, comes first, then
            // overseer, then rainbow. Plain red or blue restores the default color, using index 0
            // for red and 1 for blue. Anything else becomes a custom color.
            if (planetColor == PlanetRenderer.goldColor || GCS.d_forceGoldPlanets) {
                planet.planetRenderer.DisableAllSpecialPlanets(); planet.planetRenderer.SwitchToGold();
            } else if (planetColor == PlanetRenderer.overseerColor) {
                planet.planetRenderer.DisableAllSpecialPlanets(); planet.planetRenderer.SwitchToOverseer();
            } else if (planetColor == PlanetRenderer.rainbowColor) {
                planet.planetRenderer.EnableCustomColor(); planet.planetRenderer.SetRainbow(true);
            } else if (planetColor == Color.red || planetColor == Color.blue) {
                var colorIndex = planetColor == Color.red ? 0 : 1;
                planet.planetRenderer.DisableCustomColor(planet.isRed, colorIndex);
            } else {
                // Body and tail share the color unless it is one of the four special colors below,
                // which get their own body color with a white or black tail.
                planet.planetRenderer.EnableCustomColor(); var (bodyColor, tailColor) = (planetColor, planetColor);
                if (planetColor == PlanetRenderer.transBlueColor) {
                    bodyColor = new Color(0.3607843f, 0.7882353f, 0.9294118f); tailColor = Color.white;
                } else if (planetColor == PlanetRenderer.transPinkColor) {
                    bodyColor = new Color(0.9568627f, 0.6431373f, 0.7098039f); tailColor = Color.white;
                } else if (planetColor == PlanetRenderer.nbYellowColor) {
                    bodyColor = new Color(0.996f, 0.953f, 0.18f); tailColor = Color.white;
                } else if (planetColor == PlanetRenderer.nbPurpleColor) {
                    bodyColor = new Color(0.612f, 0.345f, 0.82f); tailColor = Color.black;
                }
                planet.planetRenderer.SetPlanetColor(bodyColor); planet.planetRenderer.SetTailColor(tailColor);
            } scrLogoText.instance?.UpdateColors();
        }

        internal static void ReplayHit()
        {
            var ctrl = scrController.instance; var tile = Current.Tile;
            // Multipress counters, the penalty and the fail-bar counters are zeroed before each
            // forced hit.
            ctrl.consecMultipressCounter = 0; ctrl.multipressPenalty = false;
            ctrl.failbar.multipressCounter = ctrl.failbar.overloadCounter = 0f;
            int index = Current.TileIndex;
            // On a midspin floor the angle is left alone; otherwise the planet is snapped to the
            // recorded angle.
            if (!ctrl.currFloor.midSpin) { double rad = GetAngle();
                ctrl.chosenPlanet.angle = ctrl.chosenPlanet.cachedAngle = rad;
            } if (Config.ShowInputTiming && CanGet(Current.Info.Tiles.Length, index + 50))
                if (!BallBorders.ContainsKey(index + 50)) { var futureTile = Current.Info.Tiles[index + 50];
                    var futureBorder = BallBorder.Create(futureTile.HitTiming, futureTile.HitMargin, 1);
                    BallBorders[index + 50] = futureBorder;
                } if (Config.ShowInputTiming && CanGet(Current.Info.Tiles.Length, index - 50)
                && BallBorders.TryGetValue(index - 50, out var passedBorder)) passedBorder.gameObject.SetActive(false);
            // Custom levels tint the editor's no-fail button to show the recorded no-fail mode.
            if (!Current.Info.IsOfficialLevel) {
                scnEditor.instance.buttonNoFail.GetComponent<Image>().color = tile.NoFailMode ? Color.white : Color.gray;
            } ctrl.noFail = tile.NoFailMode; ctrl.noFailInfiniteMargin = tile.NoFailHit; RDC.data.auto = tile.AutoMode;
            // Var.ReplayHit is true during Hit, so Prefix_Hit lets the hit through and
            // Postfix_GetHitMargin returns the recorded margin. Midspin floors are then hit
            // through while a next floor exists.
            Var.ReplayHit = true; ctrl.Hit(tile.AutoHit); while (ctrl.currFloor.midSpin && !(ctrl.currFloor.nextfloor is null)) ctrl.Hit(true);
            Var.ReplayHit = false; Current.NextTile();
        }

        /// <summary>
        /// With kill, scrVfxPlus is disabled and reset. Without it, the listed screen-wide effects
        /// are marked as triggered, so they are treated as already fired.
        /// </summary>
        internal static void DisableAllEffects(bool kill = false)
        {
            if (!(scrVfx.instance is null)) scrVfx.instance.enabled = false;
            if (!(scrVfxPlus.instance is null)) {
                if (kill) { scrVfxPlus.instance.enabled = false; scrVfxPlus.instance.Reset(); }
                else foreach (var effect in scrVfxPlus.instance.effects) { bool isScreenEffect = false;
                    switch (effect.GetType().ToString()) {
                        case "ffxBloomPlus": case "ffxFlashPlus": case "ffxSetFilterPlus":
                        case "ffxHallOfMirrorsPlus": case "ffxFlash": case "ffxShakeScreenPlus":
                        case "ffxScreenScrollPlus": case "ffxScreenTilePlus": isScreenEffect = true; break;
                    } if (isScreenEffect) effect.triggered = true;
                }
                scrCamera.instance.camobj.clearFlags = CameraClearFlags.Depth;
                // Disables every camera MonoBehaviour whose ToString does not match one of the
                // four core names. Afterwards scrCamera and its background camera are re-enabled.
                foreach (var cameraComponent in scrCamera.instance.camobj.gameObject.GetComponents<MonoBehaviour>()) { var type = cameraComponent.ToString();
                    var isCoreComponent = type == "Camera (UnityEngine.Transform)" || type == "Camera (UnityEngine.Camera)"
                            || type == "Camera (UnityEngine.AudioListener)" || type == "Camera (scrCamera)";
                    if (!isCoreComponent) cameraComponent.enabled = false;
                }
            } if (!(scrCamera.instance is null)) { scrCamera.instance.enabled = true;
                scrCamera.instance.Bgcamstatic.enabled = true;
            }
        }
    }
}
