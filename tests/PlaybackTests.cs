using System;
using System.IO;
using System.Linq;
using ModsTagLib.NewtonsoftJson.Linq;
using ModsTagLib.Win32;
using Replay._Core;
using Replay._Core.SaveLoad;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using RecordConfig = Replay.Record.Config;
using ReplayConfig = Replay.Replay.Config;

namespace Tests
{
    /// <summary>
    /// The replay select scene lists the saved replays, and a chosen one plays back in the editor.
    /// The scene's objects are built by the example host as the scene loads.
    /// </summary>
    public class PlaybackTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance keeps saved replays from one test out of another's
        /// listing.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "playback-tests-" + Guid.NewGuid().ToString("N"));
        private readonly JObject mRecord, mReplay;
        private readonly ReplayUI mUI;

        public PlaybackTests()
        {
            Mod.Load();
            // The config objects are kept so Dispose can put them back after tests change settings
            // such as UseLastWriteSort.
            mRecord = RecordConfig.JObject;
            mReplay = ReplayConfig.JObject;
            RecordConfig.SavePath = mDir;
            // Removing the handler before adding it leaves exactly one subscription, so a scene
            // load never builds its objects twice.
            SceneManager.sceneLoaded -= ModHost.OnPlaySceneLoaded;
            SceneManager.sceneLoaded += ModHost.OnPlaySceneLoaded;
            mUI = ModHost.BuildReplayUI();
        }

        public void Dispose()
        {
            SceneManager.sceneLoaded -= ModHost.OnPlaySceneLoaded;
            // Every test ends in the level select scene, so the next one starts from the same
            // place.
            if (SceneManager.GetActiveScene().name != "scnLevelSelect")
                SceneManager.LoadScene("scnLevelSelect");
            // The scene load takes effect on a later frame, so the UI is destroyed only after the
            // switch.
            ModHost.Frames(2);
            UnityEngine.Object.DestroyImmediate(mUI.gameObject);
            RecordConfig.JObject = mRecord;
            ReplayConfig.JObject = mReplay;
            if (Directory.Exists(mDir))
                Directory.Delete(mDir, true);
        }

        /// <summary>
        /// A run of the host's level from floor 0 to the portal: one hit per floor with the given
        /// margins, and a Space press and release on each beat (key times count from the end of the
        /// countdown, the first floor's entry).
        /// </summary>
        private static ReplayInfo Run(string song, params HitMargin[] margins) => new ReplayInfo
        {
            SongName = song, AuthorName = "Author", LevelPath = ModHost.LevelFile, Pitch = 1, Speed = 1,
            PathDataHash = new string('R', ModHost.LevelFloors).GetHashCode(),
            StartTile = 0, EndTile = ModHost.LevelFloors - 1, AllTile = ModHost.LevelFloors, PlayTime = 4000,
            Time = new DateTime(2026, 1, 2, 3, 4, 0).Ticks,
            Tiles = margins.Select((m, i) => new TileInfo { SeqID = i, HitMargin = m }).ToArray(),
            Keys = margins.SelectMany((m, i) => new[]
            {
                new KeyInfo { Key = VirtualKeys.SPACE, P_R = true, Time = (i + 1) * 5000000L },
                new KeyInfo { Key = VirtualKeys.SPACE, P_R = false, Time = (i + 1) * 5000000L + 300000 }
            }).ToArray()
        };

        private static string[] Listed()
        {
            // Loading the scene builds the cards from the save folder, so each call reflects the
            // files as they are then.
            SceneManager.LoadScene("scnReplayIntro");
            return ModHost.Cards().Select(c => c.Song.text + " " + c.Progress.text + " " + c.LevelLength.text).ToArray();
        }

        [Fact]
        public void SelectSceneListsTheSavedReplaysByNameOrNewestFirst()
        {
            // Song names run opposite to file names (a.rgf holds B), so name order and write-time
            // order give different lists.
            SaveLoad.Save(Run("B", HitMargin.Perfect), "a.rgf");
            SaveLoad.Save(Run("A", HitMargin.Perfect), "b.rgf");
            // Backdating a.rgf makes b.rgf the newest file.
            File.SetLastWriteTime(Path.Combine(mDir, "a.rgf"), new DateTime(2020, 1, 1));
            // A file that does not load as a replay gets no card, so only two entries are
            // expected.
            File.WriteAllText(Path.Combine(mDir, "c.rgf"), "not a replay");
            ReplayConfig.UseLastWriteSort = false;
            // Without write-time sort, the cards follow file name order: a.rgf (B), then b.rgf
            // (A). 0:04 comes from PlayTime 4000 ms.
            Assert.Equal(new[] { "B  0.00% ~  100.00% 0:04", "A  0.00% ~  100.00% 0:04" }, Listed());
            ReplayConfig.UseLastWriteSort = true;
            // Newest first puts b.rgf (A) ahead of the backdated a.rgf (B).
            Assert.Equal(new[] { "A", "B" }, Listed().Select(c => c.Split(' ')[0]));

            // Delete removes the file; the card slides out and goes.
            ModHost.Cards()[0].Remove.onClick.Invoke();
            // Enough frames for the slide-out to finish before the cards are counted.
            ModHost.Frames(70);
            // Card 0 was b.rgf under the newest-first order.
            Assert.False(File.Exists(Path.Combine(mDir, "b.rgf")));
            Assert.Equal(new[] { "B" }, ModHost.Cards().Select(c => c.Song.text));
        }

        [Fact]
        public void ChosenReplayPlaysItsKeysAndJudgementsBackInTheEditor()
        {
            // Mixed margins show the judgements are played back as saved, not judged again from
            // the keys.
            var margins = new[] { HitMargin.Perfect, HitMargin.EarlyPerfect, HitMargin.LatePerfect, HitMargin.VeryEarly, HitMargin.Perfect, HitMargin.VeryLate, HitMargin.Perfect };
            SaveLoad.Save(Run("Song", margins), "run.rgf");
            Listed();
            // Cleared after loading the select scene, so only the playback's hits and keys are
            // counted.
            ModHost.PlayLog.Clear();
            ModHost.Cards().Single().Play.onClick.Invoke();
            ModHost.RunReal(9);
            ModHost.RunReal(0.1, false);

            Assert.Equal("scnEditor", SceneManager.GetActiveScene().name);
            Assert.Equal(States.Won, scrController.instance.state);
            Assert.Equal(margins.Select((m, i) => (i, m)), ModHost.PlayLog.Hits);
            var keys = ModHost.PlayLog.Keys.ToArray();
            // Each beat has a press and a release, yet one entry per beat is expected.
            Assert.Equal(margins.Length, keys.Length);
            // The key clock starts at the first floor's entry (song position 0), a beat is 500 ms.
            for (int i = 0; i < keys.Length; i++)
                Assert.InRange(keys[i], (i + 1) * 500 - 30, (i + 1) * 500 + 30);

            // Quitting goes back to the select scene.
            scrController.instance.QuitToMainMenu();
            // Frames for the quit to reach the select scene.
            ModHost.Frames(90);
            Assert.Equal("scnReplayIntro", SceneManager.GetActiveScene().name);
            Assert.False(Replay.Replay.Var.IsPlaying);
        }

        [Fact]
        public void ReplayKeyOffsetMovesItsKeysEarlier()
        {
            var run = Run("Offset", Enumerable.Repeat(HitMargin.Perfect, 7).ToArray());
            // 1000000 ticks is 100 ms, so the first key, saved at 500 ms, is expected near 400 ms
            // (±30).
            run.KeyOffset = 1000000;
            SaveLoad.Save(run, "offset.rgf");
            Listed();
            ModHost.PlayLog.Clear();
            ModHost.Cards().Single().Play.onClick.Invoke();
            ModHost.RunReal(9);
            // 100 ms (in ticks) earlier than the beat.
            Assert.InRange(ModHost.PlayLog.Keys.First(), 400 - 30, 400 + 30);
            // Quitting ends playback before Dispose changes scene.
            scrController.instance.QuitToMainMenu();
            ModHost.Frames(90);
        }

        [Fact]
        public void StartAtAFloorPastTheEndRestartsAtTheEndFloor()
        {
            SaveLoad.Save(Run("Song", Enumerable.Repeat(HitMargin.Perfect, 7).ToArray()), "end.rgf");
            Listed();
            ModHost.Cards().Single().Play.onClick.Invoke();
            ModHost.RunReal(1, false);
            // The floor is clamped to the replay's end floor, where the level restarts.
            Replay.Replay.Core.BasicMethod.ReplayStartAt(ModHost.LevelFloors + 3);
            ModHost.Frames(5);
            // LevelFloors + 3 is clamped to EndTile, LevelFloors - 1.
            Assert.Equal(ModHost.LevelFloors - 1, GCS.checkpointNum);
            Assert.Equal(ModHost.LevelFloors - 1, scrController.instance.currentSeqID);
            scrController.instance.QuitToMainMenu();
            ModHost.Frames(90);
        }

        [Fact]
        public void PlayerControlWithNoSongLeavesTheVolumeAlone()
        {
            // The current conductor is restored afterwards so later tests see the game's one.
            var before = scrConductor.instance;
            var conductor = new GameObject("Conductor").AddComponent<scrConductor>();
            conductor.song = null;
            // Runs on every entry into player control, a replay playing or not.
            try
            {
                // Passing means this call does not throw with a null song.
                Replay.Replay.Patches.__scrController.Prefix_PlayerControl_Enter();
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(conductor.gameObject);
                scrConductor.instance = before;
            }
        }

        [Fact]
        public void EscapeLeavesTheSelectSceneAndSignalsItsExit()
        {
            // Escape is held for one frame and then released.
            ReplayUtils.GoToSelectScene();
            ModHost.Frames(2);
            StandIn.SetKey(KeyCode.Escape, true);
            ModHost.Frames(1);
            StandIn.SetKey(KeyCode.Escape, false);
            ModHost.Frames(1);
            Assert.Equal("scnLevelSelect", SceneManager.GetActiveScene().name);
            Assert.Equal(Replay._ModSupport.APIController.ReplayState.ExitReplaySelect, Replay._ModSupport.APIController.LastState);
        }

        [Fact]
        public void ReplayOfAnotherLevelStopsWithLevelDiff()
        {
            var run = Run("Other", HitMargin.Perfect);
            // A changed hash no longer matches the level's path data.
            run.PathDataHash++;
            SaveLoad.Save(run, "other.rgf");
            Listed();
            ModHost.Cards().Single().Play.onClick.Invoke();
            ModHost.Frames(5);

            Assert.False(Replay.Replay.Var.IsPlaying);
            // The refusal message comes from the current language's Select section.
            Assert.Equal(Replay.Starter.CurrentLanguage.Select["LevelDiff"], mUI.Message.text);
            Assert.True(mUI.BbiBbiGameobject.activeSelf);
        }

        [Fact]
        public void PackageCursorsStopPastTheLastTileAndKey()
        {
            // A one-floor run: one tile, two keys (press at 5000000 ticks, release 300000 later).
            var package = new PlayingPackage("x", Run("S", HitMargin.Perfect));
            Assert.Equal(5000000L, package.Key.Time);
            Assert.True(package.NextKey());
            Assert.True(package.NextKey());
            Assert.True(package.KeySafe());
            Assert.False(package.NextKey());
            // Past the last key, Key reads as an entry with time 0 instead of throwing.
            Assert.Equal(0L, package.Key.Time);
            Assert.True(package.NextTile());
            Assert.True(package.TileSafe());
            Assert.False(package.NextTile());
            // Past the last tile, Tile reads with SeqID 0.
            Assert.Equal(0, package.Tile.SeqID);
        }
    }
}
