/*
 * Hooks that run before or after game methods to bend their behavior during replay playback. A
 * Prefix that returns false skips the original method. The hooks place the controller at the
 * replay's start tile, keep planets from reacting to real input, reapply the recorded planet
 * colors, and route hits and hit margins through BasicMethod.ReplayHit. On quitting they tear
 * playback down. Most hooks check IsPlaying first and otherwise leave the game untouched.
 */
using DG.Tweening;
using Replay._Core;
using Replay._ModSupport;
using Replay.Replay.Core;
using Replay.UI;
using ModsTagLib.Unity;
using UnityEngine;
using UnityEngine.Playables;
using static Replay.Replay.Var;
using static UnityEngine.Mathf;
using static UnityEngine.Cursor;
using static UnityEngine.Time;

namespace Replay.Replay.Patches
{
    public class __scrController
    {
        public static void Postfix_Awake()
        {
            // For official levels, the checkpoint is restored to the replay's start, and both
            // planets are made unhittable so only forced hits move them.
            Var.Paused = false; if (IsPlaying && Current.Info.IsOfficialLevel) 
            {
                GCS.checkpointNum = OfficialStartAt; scrController.instance.chosenPlanet.hittable = scrController.instance.chosenPlanet.other.hittable = false;
            }
        }

        public static void Prefix_Start()
        {
            // Runs once per Play because ForcePlay is cleared here. Outside the game world it puts
            // the controller at the recorded start tile.
            Var.Paused = scrController.instance.paused; if (IsPlaying && !scrController.instance.gameworld && ForcePlay)
            {
                ForcePlay = false; GCS.checkpointNum = Current.Info.StartTile;
                scrController.instance.currentSeqID = Current.Info.StartTile;
            }
        }

        public static void Postfix_Start_Rewind()
        {
            // After a start or rewind, both planets get the recorded colors, are made unhittable,
            // and the export side is notified.
            Var.Paused = false; if (IsPlaying) { var planet = scrController.instance.chosenPlanet;
                BasicMethod.SetPlanetColor(planet, Current.Info.RedPlanet, Current.Info.BluePlanet);
                BasicMethod.SetPlanetColor(planet.other, Current.Info.RedPlanet, Current.Info.BluePlanet);
                scrController.instance.chosenPlanet.hittable = scrController.instance.chosenPlanet.other.hittable = false;
                ReplayExport.Core.BasicMethod.Start_Rewind();
            }
        }

        public static bool Prefix_FailAction()
        {
            // Fails at or past the recorded end tile stop playback and let the original fail run.
            // Earlier fails are suppressed, so the replay keeps going.
            if (!IsPlaying) return true; if (Current.Info.EndTile <= scrController.instance.currentSeqID) { IsPlanetDied = true;
                scrController.instance.audioPaused = true; scrController.instance.ChangeState(States.Idle);
                ReplayExport.Core.BasicMethod.ExportWait(); return true;
            } return false;
        }

        public static bool Prefix_ValidInputWasTriggered(ref bool __result)
        {
            // While the song is loading, the result is forced to false. The original runs when not
            // playing, in the game world, or when playback is not paused, the planet has not died
            // and the controller is not on the last floor.
            if (IsPlaying && SongLoading) __result = false; return !IsPlaying || scrController.instance.gameworld || !IsPaused && !IsPlanetDied && !(scrLevelMaker.instance.listFloors.Count - 1 == scrController.instance.currentSeqID);
        }

        public static bool Prefix_QuitToMainMenu(ref bool ___exitingToMainMenu)
        {
            // Replaces the original quit: resets playback, stops effects and audio, and releases
            // all 256 forced keys during the swipe. ProgressDisplayerCancel makes the next
            // WipeToBlack prefix skip one wipe.
            if (!IsPlaying) return true; ReplayUtils.ExitReplaySceneA();
            BasicMethod.Reset(); if (!(scrController.instance is null)) { scrController.instance.paused = true;
                scrController.instance.enabled = false;
            } BasicMethod.DisableAllEffects(true); ___exitingToMainMenu = true;
            ADOBase.audioManager.StopLoadingMP3File(); GCS.worldEntrance = null;
            GCS.checkpointNum = 0; GCS.currentSpeedTrial = 1f;
            scrController.deaths = 0; if (!(scrController.instance is null)) { scrConductor.instance.hasSongStarted = false;
                scrConductor.instance.KillAllSounds(); scrConductor.instance.song.Stop();
            } timeScale = 1f; ReplayUIUtils.DoSwipe(() => { for (int i = 0; i < 256; i++) InputManager.SetForce((byte)i, false);
                ReplayUtils.ExitReplaySceneB();
            }); ProgressDisplayerCancel = true;
            scrUIController.instance.WipeToBlack(WipeDirection.FromLeft); BallBorder.Reset();
            return false;
        }

        public static bool Prefix_Hit()
        {
            // A valid recorded margin, or either infinite-margin flag, re-enables responsiveness
            // and the gameplay input mapping. The original Hit runs only midspin or during a
            // forced ReplayHit.
            if (!IsPlaying) return true; if (!BasicMethod.CheckInvalidIndex() && scrMisc.IsValidHit(Current.Tile.HitMargin) || scrController.instance.midspinInfiniteMargin || scrController.instance.noFailInfiniteMargin)
            {
                scrController.instance.responsive = true; scrController.instance.paused = false; RDInput.SetMapping("Gameplay");
            } scrController.instance.keyTimes.Clear(); return scrController.instance.currFloor.midSpin || ReplayHit;
        }

        public static void Prefix_TogglePauseGame()
        {
            // The controller takes the previous pause value, and then Var.Paused flips. While
            // exporting, it is held at false.
            if (!IsPlaying) return; scrController.instance.paused = Var.Paused; Var.Paused = !ReplayExport.Var.IsExporting && !Var.Paused;
        }

        public static void Postfix_TogglePauseGame()
        {
            // When playback is paused or the planet has died, audio stays paused and time is
            // frozen after the toggle.
            if (!IsPlaying || Var.Paused) return; if (IsPaused || IsPlanetDied)
            {
                scrController.instance.audioPaused = true; timeScale = 0f;
            }
        }

        public static void Prefix_PlayerControl_Enter()
        {
            // A non-muted song volume is reset to 1. During playback, every freeroam floor is made
            // landable and visible again.
            if (!(scrConductor.instance.song is null) && scrConductor.instance.song.volume != 0f) scrConductor.instance.song.volume = 1f; if (!IsPlaying) return; foreach (FreeroamArea freeroam in scrLevelMaker.instance.listFreeroam)
            {
                foreach (scrFloor floor in freeroam)
                {
                    floor.ToggleCollider(true); floor.isLandable = true;
                    floor.opacity = 1f; floor.freeroam = true; floor.freeroamGenerated = true;
                } scrFloor parentFloor = freeroam.parentFloor; parentFloor.enabled = true;
                parentFloor.freeroam = true; parentFloor.freeroamGenerated = false;
            }
        }

        public static void Prefix_Checkpoint_Enter()
        {
            if (!IsPlaying) return; BasicMethod.SetPlanetColor(scrController.instance.chosenPlanet, Current.Info.RedPlanet, Current.Info.BluePlanet);
            BasicMethod.SetPlanetColor(scrController.instance.chosenPlanet.other, Current.Info.RedPlanet, Current.Info.BluePlanet);
        }
    }

    public static class __scrMisc
    {
        public static void Postfix_GetHitMargin(ref HitMargin __result)
        {
            // During a forced hit, auto tiles report Perfect and all other tiles report their
            // recorded margin.
            if (!IsPlaying || !ReplayHit) return; var tile = Current.Tile; __result = tile.AutoMode ? HitMargin.Perfect : tile.HitMargin;
        }
    }

    public static class __scrMistakesManager
    {
        public static bool Prefix_SaveCustom(ref scrMistakesManager.EndLevelInfo __result)
        {
            // During playback, saving is skipped and zeroed end-level info is returned.
            if (!IsPlaying) return true; __result.endLevelType = 0; __result.newBestType = 0; return false;
        }
    }

    public static class __scrPlanet
    {
        public static void Prefix_SwitchChosen()
        {
            // Snaps the planet to the recorded angle only when the floor is not midspin and the
            // controller is on the recorded tile.
            var ctrl = scrController.instance; if (!IsPlaying || ctrl is null) return; var angle = BasicMethod.GetAngle(); if (!ctrl.currFloor.midSpin && Current.Tile.SeqID == ctrl.currentSeqID)
                ctrl.chosenPlanet.angle = ctrl.chosenPlanet.cachedAngle = angle;
        }

        public static bool Prefix_Update_RefreshAngles()
        {
            // Angle refresh is skipped while paused or after death, and audio is held paused.
            if (IsPlaying) if (IsPlanetDied || IsPaused) { scrController.instance.audioPaused = true;
                return false;
            } return true;
        }
    }

    public static class __scrUIController
    {
        public static bool Prefix_DifficultyArrowPressed()
        {
            return !IsPlaying;
        }

        public static bool Prefix_WipeToBlack(scrUIController __instance, Tweener ___wipeToBlack)
        {
            // Playback is reset on every wipe. Right after a quit, one wipe is skipped.
            if (IsPlaying) BasicMethod.Reset(); if (ProgressDisplayerCancel) { ProgressDisplayerCancel = false;
                return false;
            } return true;
        }

        public static bool Prefix_WipeFromBlack(scrUIController __instance)
        {
            // Replaces the original with a left-pivot horizontal shrink that ignores timeScale. It
            // lasts 0.3 s, divided by the speed trial value; for example, at speed 1.5 it lasts
            // 0.2 s. The panel is hidden on completion or kill.
            if (IsPlaying) scrUIController.wipeDirection = WipeDirection.FromRight;
            scrSfx.instance.PlaySfx(SfxSound.ProgressDisplayer); __instance.transitionPanel.gameObject.SetActive(true); __instance.transitionPanel.color = Color.black;
            var transition = __instance.transitionPanel.rectTransform; transition.pivot = new Vector2(0f, 0.5f);
            transition.localScale = Vector3.one; transition.DOKill(false); float time = GCS.speedTrialMode ? 0.3f / GCS.currentSpeedTrial : 0.3f;
            transition.DOScaleX(0f, time).SetEase(Ease.InOutQuint).SetUpdate(true).OnComplete(() => { __instance.transitionPanel.gameObject.SetActive(false); })
                .OnKill(() => { __instance.transitionPanel.gameObject.SetActive(false); });
            return false;
        }
    }
}
