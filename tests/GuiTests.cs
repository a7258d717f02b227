using System.IO;
using Replay;
using UnityEngine;
using Xunit;
using ReplayConfig = Replay.Replay.Config;

namespace Tests
{
    /// <summary>
    /// The options GUI as the example host drives it, debug mode, and the disable that follows it.
    /// </summary>
    public class GuiTests
    {
        [Fact]
        public void Gui_EachTabDraws_AndAClickedToggleIsSavedAndReadBack()
        {
            Mod.Load();
            string file = Path.Combine(ModHost.Entry.Path, "Data_Replay", "Config.json");
            string saved = File.Exists(file) ? File.ReadAllText(file) : null;
            bool before = ReplayConfig.ShowInputTiming;
            try
            {
                ReplayConfig.ShowInputTiming = false;
                // #6 on the Replay tab is "Show the input timing".
                string output = Mod.Gui("Record", "Export", "Key viewers", "Replay file", "Replay", "#6");
                Assert.Contains("[#6 ON] | Show the input timing", output);
                Assert.DoesNotContain("OptionGUI.", output);
                ModHost.Entry.OnSaveGUI(ModHost.Entry);
                ReplayConfig.ShowInputTiming = false;
                global::Replay.Replay.Load.Start();
                Assert.True(ReplayConfig.ShowInputTiming);
            }
            finally
            {
                if (saved == null)
                    File.Delete(file);
                else
                    File.WriteAllText(file, saved);
                ReplayConfig.ShowInputTiming = before;
            }
        }

        [Fact]
        public void Disable_AfterF2RenamedTheMod_RemovesItsPatchesAndRestoresTheCursor()
        {
            Mod.Gui("F2");
            try
            {
                Assert.Equal("*Replay", ModHost.Entry.Info.Id);
                Assert.Contains("[DebugMode]", ModHost.Entry.Info.DisplayName);
                Assert.Contains("开发者设置", Mod.Gui());
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
                ModHost.Disable();
                Assert.Equal("Replay", ModHost.Entry.Info.Id);
                Assert.Equal(0, ModHost.PatchedMethods());
                Assert.True(Cursor.visible);
                Assert.Equal(CursorLockMode.None, Cursor.lockState);
            }
            finally
            {
                GlobalVar.FT__Debug = false;
                if (!ModHost.Entry.Enabled)
                    ModHost.Entry.Enabled = ModHost.Entry.OnToggle(ModHost.Entry, true);
                Starter.instance.DebugCheck();
            }
            Assert.Equal("Replay", ModHost.Entry.Info.DisplayName);
        }
    }
}
