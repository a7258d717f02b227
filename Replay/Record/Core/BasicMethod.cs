using System;
using System.Collections.Generic;
using System.Linq;
using ModsTagLib;
using Replay._Core;
using Replay._Core.SaveLoad;
using Replay._ModSupport;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Replay.Record.Core
{
    /// <summary>
    /// Starts, ends, resets and saves the run held in Record.Var. Every method runs on the game
    /// thread; only Keys is filled by the input thread (KeyIO).
    /// </summary>
    internal static class BasicMethod
    {
        /// <summary>
        /// Game time at the start of the run; PlayTime counts from here, so pauses are left out.
        /// </summary>
        private static float s_startTime;

        /// <summary>
        /// Throws the run away without saving it, so nothing is recorded until the next start.
        /// </summary>
        internal static void FastResetReplayInfo()
        {
            Var.Tiles = new Queue<TileInfo>(256);
            Var.Keys = new Queue<KeyInfo>(256);
            Var.LimitedKeys = new KeyCode[0];
            Var.LimitedKeysAsync = new ushort[0];
            Var.CachedStartTile = 0;
            Var.States = CustomControllerStates.None;
            Var.IsSave = Var.SaveWait = Var.ForceSave = false;
            Var.SaveInfo = null;
        }

        /// <summary>
        /// A run still being recorded ends as Left, a save that is due is written, then the run is
        /// reset.
        /// </summary>
        internal static void ResetReplayInfo()
        {
            if (Var.States == CustomControllerStates.Recording)
                EndRecord(CustomControllerStates.Left);
            if (Var.SaveWait)
                Save();
            FastResetReplayInfo();
        }

        /// <summary>
        /// Begins a new run from tile startTile, after the last one is ended and reset. Nothing is
        /// recorded on the world map.
        /// </summary>
        internal static void StartRecord(int startTile)
        {
            ResetReplayInfo();
            var ctrl = scrController.instance;
            if (ctrl is null || ctrl.gameworld)
                return;
            Var.CachedStartTile = startTile;
            Var.SaveInfo = new ReplayInfo { StartTile = startTile, Time = DateTime.Now.Ticks };
            s_startTime = Time.time;
            Var.States = CustomControllerStates.Recording;
            APIController.I_SendState(APIController.ReplayState.RecordStart);
        }

        /// <summary>
        /// Copies the level's details into the run. Runs when the run ends, while the level is still
        /// loaded and the conductor holds the song's pitch and bpm. Official levels are named the
        /// way playback loads them: by the internal level name in scnGame, else by the scene.
        /// </summary>
        internal static void ReadLevelInfo()
        {
            var info = Var.SaveInfo;
            var ctrl = scrController.instance;
            var conductor = scrConductor.instance;
            if (info is null || ctrl is null)
                return;
            var settings = scnGame.instance?.levelData?.songSettings;
            string Setting(string key) => settings != null && settings.TryGetValue(key, out var v) && v != null ? v.ToString() : "";

            info.IsOfficialLevel = ADOBase.isOfficialLevel;
            info.LevelPath = info.IsOfficialLevel ? "" : GCS.customLevelPaths?.FirstOrDefault() ?? "";
            string preview = Setting("previewImage");
            // The preview image is named relative to the level file.
            info.PreviewImagePath = preview == "" || info.LevelPath == "" ? preview : System.IO.Path.Combine(System.IO.Path.GetDirectoryName(info.LevelPath), preview);
            info.SongName = info.IsOfficialLevel
                ? (ADOBase.isScnGame ? GCS.internalLevelName : SceneManager.GetActiveScene().name)
                : Setting("song");
            info.ArtistName = Setting("artist");
            info.AuthorName = Setting("author");
            info.Difficulty = GCS.difficulty;
            // Speed is the factor the run was played at (the speed trial, or the editor's playback
            // speed); Pitch is the song's own pitch without it, as playback multiplies the two.
            info.Speed = ADOBase.isLevelEditor ? ADOBase.editor.playbackSpeed : GCS.speedTrialMode ? GCS.currentSpeedTrial : 1f;
            info.Pitch = conductor is null ? 1f : conductor.song.pitch / info.Speed;
            info.BPM = conductor is null ? 0f : (float)conductor.bpm;
            info.AllTile = scrLevelMaker.instance?.listFloors.Count ?? 0;
            info.PathDataHash = scnGame.instance is null ? 0 : _Core.ReplayUtils.GetPathHash();
            var red = ctrl.chosenPlanet.isRed ? ctrl.chosenPlanet : ctrl.chosenPlanet.other;
            info.RedPlanet = PlanetColor(red, Color.red);
            info.BluePlanet = PlanetColor(red.other, Color.blue);
        }

        /// <summary>
        /// A planet's custom colour, or its usual one when it has none.
        /// </summary>
        private static Color PlanetColor(scrPlanet planet, Color usual)
            => planet?.planetRenderer is { customColor: true } renderer ? renderer.planetColor : usual;

        /// <summary>
        /// Adds the keys pressed at a valid input to LimitedKeys, and the keys the input thread
        /// holds as pressed to LimitedKeysAsync, each key once.
        /// </summary>
        internal static void RecordInputKeys()
        {
            if (Var.States != CustomControllerStates.Recording)
                return;
            foreach (var key in GlobalVar.ARR_KeyCodes)
                if (key != KeyCode.None && Input.GetKeyDown(key) && Array.IndexOf(Var.LimitedKeys, key) < 0)
                    Var.LimitedKeys = Var.LimitedKeys.AddEnd(key);
            for (int i = 0; i < KeyIO.I_PressedArray.Length; i++)
                if (KeyIO.I_PressedArray[i] && Array.IndexOf(Var.LimitedKeysAsync, (ushort)i) < 0)
                    Var.LimitedKeysAsync = Var.LimitedKeysAsync.AddEnd((ushort)i);
        }

        /// <summary>
        /// One tile per hit, taken before the game moves the planet on. Hits on mid-spin floors are
        /// left out, because playback hits through those by itself.
        /// </summary>
        internal static void RecordHit(bool autoHit)
        {
            var ctrl = scrController.instance;
            var conductor = scrConductor.instance;
            if (Var.States != CustomControllerStates.Recording || ctrl is null || conductor is null || ctrl.currFloor is null || ctrl.currFloor.midSpin)
                return;
            var planet = ctrl.chosenPlanet;
            byte ctrlInfo = 0;
            if (RDC.auto) ctrlInfo |= 1;
            if (ctrl.noFail) ctrlInfo |= 2;
            if (autoHit) ctrlInfo |= 4;
            if (ctrl.noFailInfiniteMargin) ctrlInfo |= 8;
            Var.Tiles.Enqueue(new TileInfo
            {
                SeqID = ctrl.currentSeqID,
                CtrlInfo = ctrlInfo,
                HitMargin = scrMisc.GetHitMargin(planet.angle, planet.targetExitAngle, ctrl.isCW, conductor.bpm * ctrl.speed, conductor.song.pitch),
                // Playback adds this to the exit angle, which puts the planet back where it was hit.
                // Autoplay hits on the exit angle itself, so with Force0WithAuto its frame overshoot
                // is dropped.
                HitAngleRatio = RDC.auto && Config.Force0WithAuto ? 0 : planet.angle - planet.targetExitAngle,
                HitTiming = planet.transform.position
            });
        }

        /// <summary>
        /// Ends the run being recorded with state, takes the level's details and decides by the save
        /// rules whether it is saved. The save itself waits in the conductor's update (SaveWait).
        /// </summary>
        internal static void EndRecord(CustomControllerStates state)
        {
            if (Var.States != CustomControllerStates.Recording)
                return;
            Var.States = state;
            ReadLevelInfo();
            Var.SaveInfo.EndTile = scrController.instance?.currentSeqID ?? Var.CachedStartTile;
            Var.SaveInfo.PlayTime = (long)((Time.time - s_startTime) * 1000);
            Var.SaveWait = IsSaveDue();
            APIController.I_SendState(APIController.ReplayState.RecordEnd);
        }

        /// <summary>
        /// The save rules of Config for an ended run with at least one hit. The save key always
        /// saves; otherwise DSaveOtto skips runs played with autoplay, and any one of SaveEverytime,
        /// SaveComplete, SaveStartToEnd (completed from the first tile) or SaveWhen (accuracy below
        /// SaveWhenValue) saves.
        /// </summary>
        internal static bool IsSaveDue()
        {
            if (Var.IsSave || Var.SaveInfo is null || Var.Tiles.Count == 0)
                return false;
            if (Var.ForceSave)
                return true;
            if (Config.DSaveOtto && Var.Tiles.Any(t => t.AutoMode))
                return false;
            bool completed = Var.States == CustomControllerStates.Completed;
            return Config.SaveEverytime
                || Config.SaveComplete && completed
                || Config.SaveStartToEnd && completed && Var.CachedStartTile == 0
                || Config.SaveWhen && Accuracy() < Config.SaveWhenValue;
        }

        /// <summary>
        /// The share of the recorded hits judged EarlyPerfect, Perfect or LatePerfect, in percent.
        /// </summary>
        internal static float Accuracy()
            => Var.Tiles.Count == 0 ? 0f : 100f * Var.Tiles.Count(t => t.HitMargin is HitMargin.EarlyPerfect or HitMargin.Perfect or HitMargin.LatePerfect) / Var.Tiles.Count;

        /// <summary>
        /// Config.SaveFileFormat with its fields filled from time; {us} is the microseconds within
        /// the millisecond.
        /// </summary>
        internal static string FileName(DateTime time)
            => Config.SaveFileFormat
                .Replace("{yyyy}", time.Year.ToString("D4")).Replace("{mm}", time.Month.ToString("D2")).Replace("{dd}", time.Day.ToString("D2"))
                .Replace("{h}", time.Hour.ToString("D2")).Replace("{m}", time.Minute.ToString("D2")).Replace("{s}", time.Second.ToString("D2"))
                .Replace("{ms}", time.Millisecond.ToString("D3")).Replace("{us}", (time.Ticks / 10 % 1000).ToString("D3"));

        /// <summary>
        /// Writes the run once into Config.SavePath as a .rgf file. Key recording stops first, so
        /// the input thread no longer adds to Keys while it is read. The replay UI shows the notice
        /// where it exists; otherwise the result goes to the log.
        /// </summary>
        internal static void Save()
        {
            Var.SaveWait = false;
            if (Var.IsSave || Var.SaveInfo is null)
                return;
            Var.IsSave = true;
            KeyIO.SafeStop();
            var info = Var.SaveInfo;
            info.Tiles = Var.Tiles.ToArray();
            info.Keys = Var.Keys?.ToArray() ?? new KeyInfo[0];
            info.KeyLimit = Var.LimitedKeys;
            info.KeyLimitAsync = Var.LimitedKeysAsync;
            info.IsAsyncInput = Var.LimitedKeysAsync.Length > 0;
            string name = FileName(DateTime.Now) + _Core.ReplayUtils.ReplayGZipFile;
            void save()
            {
                if (string.IsNullOrEmpty(Config.SavePath))
                    throw new PathIsNullException();
                SaveLoad.Save(info, name);
            }

            if (ReplayUI.Instance != null)
            {
                GlobalLanguage.SaveSuccess = Starter.CurrentLanguage.Record["SaveSuccess"];
                GlobalLanguage.SaveError = Starter.CurrentLanguage.Record["SaveFail"];
                ReplayUI.Instance.gameObject.SetActive(true);
                ReplayUI.Instance.ShowSaveLabel(save);
                return;
            }
            try
            {
                save();
                Starter.instance.Log.INFO(Starter.CurrentLanguage.Record["SaveSuccess"] + ": " + name);
            }
            catch (Exception e)
            {
                Starter.instance.Log.ERROR(e is PathIsNullException ? Starter.CurrentLanguage.Record["SaveFail"] : e.Message);
            }
        }
    }
}
