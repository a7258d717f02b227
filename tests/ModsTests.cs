using System.Collections.Generic;
using System.IO;
using System.Linq;
using ModsTagLib.Win32;
using Replay;
using Replay._Core;
using UnityEngine;
using Xunit;
using ExportConfig = Replay.ReplayExport.Config;

namespace Tests
{
    /// <summary>
    /// Other mods' key viewers as the loader hands them to the mod: the Key viewers tab and the
    /// replay's keys the viewer is given.
    /// </summary>
    public class ModsTests
    {
        private const string Viewer = "LineKeyViewer";

        [Fact]
        public void KeyViewersTab_ListsAFoundViewer_WhoseToggleMovesItInAndOutOfNoRenderMod_AndIsSaved()
        {
            Mod.Load();
            string file = Path.Combine(ModHost.Entry.Path, "Data_ReplayExport", "Config.json");
            string saved = File.Exists(file) ? File.ReadAllText(file) : null;
            var before = ExportConfig.NoRenderMod.ToList();
            var entry = ModHost.AddMod(Viewer);
            try
            {
                Assert.Matches(@"\[#\d+ x\] +\| LineKeyViewer", ModHost.KeyViewersTab(Viewer));
                Assert.Matches(@"\[#\d+  \] +\| LineKeyViewer", ModHost.KeyViewersTab(Viewer, true));
                ModHost.Entry.OnSaveGUI(ModHost.Entry);
                Assert.Contains(Viewer, ModHost.SavedNoRenderMod());
                ModHost.KeyViewersTab(Viewer, true);
                ModHost.Entry.OnSaveGUI(ModHost.Entry);
                Assert.DoesNotContain(Viewer, ModHost.SavedNoRenderMod());
            }
            finally
            {
                ModHost.RemoveMod(entry);
                ExportConfig.NoRenderMod = before;
                if (GlobalVar.KeyToggle.TryGetValue(Viewer, out var toggle))
                    toggle.Enabled = !before.Contains(Viewer);
                if (saved == null)
                    File.Delete(file);
                else
                    File.WriteAllText(file, saved);
            }
        }

        [Fact]
        public void ExportRendersAViewer_OnlyWhenInstalledAndOutOfNoRenderMod()
        {
            Mod.Load();
            var before = ExportConfig.NoRenderMod;
            ExportConfig.NoRenderMod = new List<string>();
            Assert.False(Starter.FindModSupport(Viewer));
            var entry = ModHost.AddMod(Viewer);
            try
            {
                Assert.True(Starter.FindModSupport(Viewer));
                ExportConfig.NoRenderMod.Add(Viewer);
                Assert.False(Starter.FindModSupport(Viewer));
            }
            finally
            {
                ModHost.RemoveMod(entry);
                ExportConfig.NoRenderMod = before;
            }
        }

        [Fact]
        public void ReplayedKey_ReachesTheVirtualKeysAndKeyCodesThePatchedViewersRead()
        {
            Mod.Load();
            KeyIO.SendKeyInfo(VirtualKeys.SPACE, KeyCode.Space, true);
            try
            {
                Assert.True(Replay._ModSupport.JALibAPI.Patch.vks[(byte)VirtualKeys.SPACE]);
                Assert.True(Replay._ModSupport.JALibAPI.Patch.kcs[(int)KeyCode.Space]);
            }
            finally
            {
                KeyIO.SendKeyInfo(VirtualKeys.SPACE, KeyCode.Space, false);
            }
        }

        [Fact]
        public void PlayingARecordedReplay_SendsItsKeysToTheViewersCallbacks()
        {
            Mod.Load();
            var entry = ModHost.AddMod(Viewer);
            try
            {
                Assert.Contains(Viewer, ModHost.KeyViewersTab(Viewer));
                var (recorded, got) = ModHost.PlayToViewer(Viewer);
                Assert.True(recorded > 0);
                Assert.Equal($"Space x{recorded}", string.Join(", ", got.Select(k => $"{k.Key} x{k.Value}")));
                Assert.Empty(ModHost.ViewerKeys(Viewer).held);
            }
            finally
            {
                ModHost.RemoveMod(entry);
            }
        }
    }
}
