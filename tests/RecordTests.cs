/*
 * Checks recording end to end and its rules: one full play through the host must leave exactly one
 * .rgf whose tiles, keys and level data match the level; a table of rule combinations drives
 * IsSaveDue; and a fixed time is run through the file-name format. The constructor loads the mod
 * and swaps the shared record config for an empty one saving into a fresh temp folder. Dispose
 * puts the old config back, resets the replay info and deletes the folder, so each test starts
 * from the same empty state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ModsTagLib.NewtonsoftJson.Linq;
using ModsTagLib.Win32;
using Replay._Core.SaveLoad;
using Replay.Record;
using Replay.Record.Core;
using Xunit;
using RecordConfig = Replay.Record.Config;

namespace Tests
{
    /// <summary>
    /// Recording: a played level saved as a .rgf, the save rules and the file name.
    /// </summary>
    public class RecordTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance, so the Single() lookup below can only see files written
        /// by this test.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "record-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds the config that was in force before the test; RecordConfig is static and shared
        /// with other tests, so Dispose must restore it.
        /// </summary>
        private readonly JObject mConfig;

        public RecordTests()
        {
            Mod.Load();
            mConfig = RecordConfig.JObject;
            // An empty JObject makes every setting fall back to its default unless the test sets
            // it.
            RecordConfig.JObject = new JObject();
            RecordConfig.SavePath = mDir;
        }

        public void Dispose()
        {
            RecordConfig.JObject = mConfig;
            // Clears the replay state this test left, so it cannot leak into the next one.
            BasicMethod.FastResetReplayInfo();
            if (Directory.Exists(mDir))
                Directory.Delete(mDir, true);
        }

        [Fact]
        public void Record_CompletedPlay_IsSavedWithItsTilesKeysAndLevel()
        {
            // Turns on saving for completed runs, so the won play below is due to be saved.
            RecordConfig.SaveComplete = true;
            ModHost.OpenLevel();
            Assert.Equal(States.Won, ModHost.PlayLevel());
            // Ten more frames, about 16 ms of real time apart, pass after the win before
            // LeaveLevel.
            for (int i = 0; i < 10; i++)
            {
                ModHost.Frames(1);
                Thread.Sleep(16);
            }
            ModHost.LeaveLevel();

            // Single() fails the test if no .rgf or more than one was written.
            var info = SaveLoad.Load(Directory.GetFiles(mDir, "*.rgf").Single());
            // One tile per floor hit by a key on the beat; the last floor is the portal.
            Assert.Equal(Enumerable.Range(0, ModHost.LevelFloors - 1), info.Tiles.Select(t => t.SeqID));
            Assert.All(info.Tiles, t => Assert.Equal(HitMargin.Perfect, t.HitMargin));
            Assert.All(info.Tiles, t => Assert.Equal(0, t.CtrlInfo));
            Assert.All(info.Tiles, t => Assert.InRange(t.HitAngleRatio, 0, 0.2));
            // Space went down and up for the hits, in time order (the host taps for one frame, which
            // the input thread can miss on a busy machine).
            Assert.InRange(info.Keys.Length, 2, 2 * info.Tiles.Length);
            // The expected pattern is true, false, true, false and so on: for four keys, down, up,
            // down, up.
            Assert.Equal(Enumerable.Range(0, info.Keys.Length).Select(i => i % 2 == 0), info.Keys.Select(k => k.P_R));
            Assert.All(info.Keys, k => Assert.Equal(VirtualKeys.SPACE, k.Key));
            Assert.Equal(info.Keys.Select(k => k.Time).OrderBy(t => t), info.Keys.Select(k => k.Time));
            // With LevelFloors n, the run spans tiles 0 to n-1 of n.
            Assert.Equal((0, ModHost.LevelFloors - 1, ModHost.LevelFloors), (info.StartTile, info.EndTile, info.AllTile));
            Assert.Equal(("Host Song", "Host Author", ModHost.LevelFile), (info.SongName, info.AuthorName, info.LevelPath));
            Assert.Equal((float)ModHost.LevelBpm, info.BPM);
            Assert.InRange(info.PlayTime, 3000, 10000);
        }

        /// <summary>
        /// Each save rule for an ended run: which rules, how it ended, from which tile, its hits.
        /// </summary>
        [Theory]
        [InlineData("", "Completed", 0, "P", false)]
        [InlineData("Everytime", "Failed", 0, "P", true)]
        [InlineData("Complete", "Completed", 0, "P", true)]
        [InlineData("Complete", "Failed", 0, "P", false)]
        [InlineData("StartToEnd", "Completed", 0, "P", true)]
        [InlineData("StartToEnd", "Completed", 3, "P", false)]
        [InlineData("When50", "Completed", 0, "PLLL", true)]
        [InlineData("When50", "Completed", 0, "PPLL", false)]
        [InlineData("Everytime DSaveOtto", "Completed", 0, "PA", false)]
        [InlineData("Everytime DSaveOtto", "Completed", 0, "PP", true)]
        [InlineData("DSaveOtto Force", "Failed", 0, "PA", true)]
        [InlineData("Everytime Saved", "Failed", 0, "P", false)]
        [InlineData("Everytime", "Failed", 0, "", false)]
        public void IsSaveDue_FollowsTheSaveRules(string rules, string state, int startTile, string hits, bool due)
        {
            // Each word in the rules string switches on one setting; "Force" and "Saved" set Var
            // flags instead. In the rows, at SaveWhenValue 50, "PLLL" (one perfect in four) is due
            // and "PPLL" (two in four) is not. With DSaveOtto, an autoplay hit blocks the save
            // unless Force is set. An empty run is never due, even with Everytime.
            RecordConfig.SaveEverytime = rules.Contains("Everytime");
            RecordConfig.SaveComplete = rules.Contains("Complete");
            RecordConfig.SaveStartToEnd = rules.Contains("StartToEnd");
            RecordConfig.SaveWhen = rules.Contains("When50");
            RecordConfig.SaveWhenValue = 50;
            RecordConfig.DSaveOtto = rules.Contains("DSaveOtto");
            // Resets first, so any Var field not set below starts cleared.
            BasicMethod.FastResetReplayInfo();
            Var.SaveInfo = new ReplayInfo();
            // Enum.Parse throws on a name that is not a CustomControllerStates member, so the
            // state column must match one exactly.
            Var.States = (CustomControllerStates)Enum.Parse(typeof(CustomControllerStates), state);
            Var.CachedStartTile = startTile;
            Var.ForceSave = rules.Contains("Force");
            Var.IsSave = rules.Contains("Saved");
            // P a perfect hit, L a late one, A an autoplay hit.
            Var.Tiles = new Queue<TileInfo>(hits.Select(h => new TileInfo
            {
                HitMargin = h == 'L' ? HitMargin.VeryLate : HitMargin.Perfect,
                CtrlInfo = (byte)(h == 'A' ? 1 : 0)
            }));
            Assert.Equal(due, BasicMethod.IsSaveDue());
        }

        [Fact]
        public void FileName_FillsEveryPlaceholder()
        {
            RecordConfig.SaveFileFormat = "{yyyy}.{mm}.{dd}_{h}.{m}.{s}_{ms}_{us}_{x}";
            // 1230 ticks of 100 ns each are 123 µs, which gives the "123" for {us}; 45 ms pads to
            // "045". {x} is not a placeholder, so it is left as written.
            var time = new DateTime(2024, 3, 5, 7, 8, 9, 45).AddTicks(1230);
            Assert.Equal("2024.03.05_07.08.09_045_123_{x}", BasicMethod.FileName(time));
        }
    }
}
