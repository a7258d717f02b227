using System.IO;
using Replay;
using Replay._Core.SaveLoad;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The options GUI's replay file tab: a replay opened, edited through its fields and saved;
    /// a file that does not load shows the load's message and leaves the tab usable.
    /// </summary>
    public class EditorTests
    {
        private static string MakeReplay(string name)
        {
            Mod.Load();
            var info = new ReplayInfo { SongName = "Song", Tiles = new[] { new TileInfo { SeqID = 1 } }, Keys = new[] { new KeyInfo { Time = 100, P_R = true } } };
            SaveLoad.Save(info, name);
            return Path.Combine(Replay.Record.Config.SavePath, name);
        }

        [Fact]
        public void EditedHeaderTileAndKeyReachTheFile()
        {
            var path = MakeReplay("editor test.rgf");
            try
            {
                Assert.Equal(path, ModHost.EditReplay(path));
                var back = SaveLoad.Load(path);
                Assert.Equal("Edited Song", back.SongName);
                Assert.Equal(0.125, back.Tiles[0].HitAngleRatio);
                Assert.Equal(10100, back.Keys[0].Time);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MissingFileShowsCantFindPath()
            => ShownThenUsable(Path.Combine(Replay.Record.Config.SavePath, "missing.rgf"), "CantFindPath");

        [Fact]
        public void FileThatIsNotAReplayShowsCantLoad()
        {
            var bad = MakeReplay("not a replay.rgf");
            File.WriteAllText(bad, "not a replay");
            try
            {
                ShownThenUsable(bad, "CantLoad");
            }
            finally
            {
                File.Delete(bad);
            }
        }

        /// <summary>The tab shows Select's message for path, then opens a replay (without it) and closes.</summary>
        private static void ShownThenUsable(string path, string key)
        {
            Mod.Load();
            var message = Starter.CurrentLanguage.Select[key];
            Assert.Contains(message, ModHost.EditOpen(path));
            var good = MakeReplay("editor test.rgf");
            try
            {
                var tab = ModHost.EditOpen(good);
                Assert.DoesNotContain(message, tab);
                Assert.Contains("Song | ", tab);
                Mod.Gui("Close");
            }
            finally
            {
                File.Delete(good);
            }
        }
    }
}
