/*
 * Checks the mod's start as the example host runs it. After Mod.Load, the languages, the .rgf and
 * .rbp registry classes, the data folders, the Patch.j patches and the configs must all be in
 * place. A separate mono process, given a VersionBind.j that rejects the version, must apply only
 * one patch and log the error. Further tests cover language fallback, config defaults, StateEnum
 * grouping and the file ExceptionReload writes. Tests that change static state save it first and
 * restore it in finally blocks, because later tests read the same statics.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Microsoft.Win32;
using ModsTagLib.NewtonsoftJson.Linq;
using Replay;
using Replay._Core;
using UnityEngine;
using Xunit;
using RecordConfig = Replay.Record.Config;
using ReplayConfig = Replay.Replay.Config;
using ExportConfig = Replay.ReplayExport.Config;
using static Replay.ReplayExport.Core.VAEnum;

namespace Tests
{
    /// <summary>
    /// The mod's start (Awake, Patch, EnabledMod) as the example host runs it, and the rules it rests on.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void Start_LoadsLanguagesRegistersFilesCreatesFoldersAndAppliesPatchJ()
        {
            Mod.Load();
            Assert.Equal("Replay", ModHost.Entry.Info.DisplayName);
            Assert.Contains(Starter.Languages, l => l.Name == "English");
            // Reads the default value of the per-user class key. The ?. makes a missing key give
            // null, so the assertion fails rather than throwing.
            using (var rgf = Registry.CurrentUser.OpenSubKey(@"Software\Classes\.rgf"))
                Assert.Equal("replay", rgf?.GetValue(null));
            using (var rbp = Registry.CurrentUser.OpenSubKey(@"Software\Classes\.rbp"))
                Assert.Equal("replay package", rbp?.GetValue(null));
            // The folder name is passed as the message, so a failure names the missing folder.
            foreach (var dir in new[] { "Replays", "ReplayExports", "Screenshot" })
                Assert.True(Directory.Exists(Path.Combine(Application.dataPath, dir)), dir);
            // Patch.j's "_" entry turns scrCountdown.Update on and scrBarMaker.Start off.
            Assert.Contains("Replay", Harmony.GetPatchInfo(AccessTools.Method(typeof(scrCountdown), "Update")).Owners);
            // Null means no owner has patched the method at all.
            Assert.Null(Harmony.GetPatchInfo(AccessTools.Method(typeof(scrBarMaker), "Start")));
            // EnabledMod read each module's Config.json (defaults where it is missing).
            Assert.NotNull(RecordConfig.SavePath);
            Assert.NotNull(ExportConfig.Storages);
        }

        [Fact]
        public void Start_OnAnUnsupportedVersion_LogsTheErrorAndAddsNoPatch()
        {
            Mod.Load();
            // A throwaway mod folder lets the child process read a changed VersionBind.j while the
            // real mod folder stays untouched.
            string dir = Path.Combine(Path.GetTempPath(), "replay-mod-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // Copies the real Lang.j and Patch.j, so VersionBind.j is the only file that
                // differs.
                foreach (var f in new[] { "Lang.j", "Patch.j" })
                    File.Copy(Path.Combine(ModHost.ModPath, f), Path.Combine(dir, f));
                File.WriteAllText(Path.Combine(dir, "VersionBind.j"), "{ \"VersionContents\": { \"100\": { \"1.0.0\": false } } }");
                // A fresh process starts the mod from nothing; this process has already loaded and
                // patched it. MOD_PATH hands the child the temp folder.
                var psi = new ProcessStartInfo("mono", $"\"{typeof(ModHost).Assembly.Location}\" start")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    WorkingDirectory = Environment.CurrentDirectory,
                };
                psi.EnvironmentVariables["MOD_PATH"] = dir;
                string output;
                using (var p = Process.Start(psi))
                {
                    // Reading the redirected output to its end before WaitForExit avoids a hang
                    // when the child fills the pipe buffer.
                    output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                }
                // Only the settings-menu patch of EnabledMod, which VersionBind.j does not govern.
                Assert.Contains("patched methods: 1" + Environment.NewLine, output);
                Assert.Contains("VersionBind[\"100\"].1.0.0 not support this version", File.ReadAllText(Path.Combine(dir, "Log.txt")));
            }
            finally
            {
                // Runs even when an assertion fails, so the temp folder never stays behind.
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Builds a language with only a Name and one OptionGUI key, S0, which is all the lookup
        /// test needs.
        /// </summary>
        private static Language NewLanguage(string name, string s0)
        {
            var gui = new JObject();
            gui.Add("S0", s0);
            var obj = new JObject();
            obj.Add("Name", name);
            obj.Add("OptionGUI", gui);
            return new Language(obj);
        }

        [Fact]
        public void Language_FollowsTheGameElseTheFirstEntry_AndAMissingKeyShowsSectionKey()
        {
            Mod.Load();
            var languages = Starter.Languages;
            var game = RDString.language;
            try
            {
                Starter.Languages = new[] { NewLanguage("English", "Language"), NewLanguage("Korean", "Eoneo") };
                // Clearing CurrentLanguage makes the next read pick a language again from
                // RDString.language.
                Starter.CurrentLanguage = null;
                RDString.language = SystemLanguage.Korean;
                // Korean has an entry, so its S0 comes back.
                Assert.Equal("Eoneo", Starter.CurrentLanguage.OptionGUI["S0"]);
                // French has no entry, so the first language, English, is used; the read follows
                // the new game language without clearing CurrentLanguage again.
                RDString.language = SystemLanguage.French;
                Assert.Equal("Language", Starter.CurrentLanguage.OptionGUI["S0"]);
                // A key missing from a section comes back as "Section.Key" instead of failing.
                Assert.Equal("OptionGUI.S9", Starter.CurrentLanguage.OptionGUI["S9"]);
                Assert.Equal("Basic.Ok", Starter.CurrentLanguage[Language.IndexType.Basic, "Ok"]);
            }
            finally
            {
                // Puts back the real list and game language, and clears the cache so the next
                // reader picks again.
                Starter.Languages = languages;
                Starter.CurrentLanguage = null;
                RDString.language = game;
            }
        }

        [Fact]
        public void Configs_TakeTheirDefaultsForMissingKeys()
        {
            Mod.Load();
            // Keeps all three configs so the finally block can restore them after the test
            // replaces them.
            JObject record = RecordConfig.JObject, replay = ReplayConfig.JObject, export = ExportConfig.JObject;
            try
            {
                var partial = new JObject();
                partial.Add("SaveComplete", true);
                RecordConfig.JObject = partial;
                Assert.True(RecordConfig.SaveComplete);
                Assert.Equal(Path.Combine(Application.dataPath, "Replays"), RecordConfig.SavePath);
                Assert.Equal("{yyyy}-{mm}-{dd} {h}-{m}-{s} {ms} {us}", RecordConfig.SaveFileFormat);
                Assert.Equal(90, RecordConfig.SaveWhenValue);
                Assert.Equal(KeyCode.None, RecordConfig.SaveByPressedKey);

                // Sets the value, then replaces the JObject. Reading false shows the value comes
                // from the current JObject, where a missing key gives the default.
                ReplayConfig.ShowInputTiming = true;
                ReplayConfig.JObject = new JObject();
                Assert.False(ReplayConfig.ShowInputTiming);

                ExportConfig.JObject = new JObject();
                Assert.Equal(Path.Combine(Application.dataPath, "ReplayExports"), ExportConfig.SavePath);
                // The default resolution follows the current screen size.
                Assert.Equal(new Vector2Int(Screen.width, Screen.height), ExportConfig.Resolution);
                Assert.Equal(60, ExportConfig.Framerate);
                Assert.Equal(1, ExportConfig.WaitingTime);
                Assert.Equal(Storage.MP4, ExportConfig.Current.id);
                Assert.Empty(ExportConfig.NoRenderMod);
            }
            finally
            {
                RecordConfig.JObject = record;
                ReplayConfig.JObject = replay;
                ExportConfig.JObject = export;
            }
        }

        [Fact]
        public void StateMatch_GroupsPlayAndNotPlayByKind()
        {
            Assert.True(StateEnum.Playing.Match(StateEnum.Play_Official));
            Assert.False(StateEnum.Playing.Match(StateEnum.NotPlay_Official));
            Assert.True(StateEnum.NotPlaying.Match(StateEnum.NotPlay_Workshop));
            // Custom levels take in the editor and the workshop, not the official levels.
            Assert.True(StateEnum.Play_CustomLevel.Match(StateEnum.Play_LevelEditor));
            Assert.False(StateEnum.Play_CustomLevel.Match(StateEnum.Play_Official));
            Assert.True(StateEnum.CustomLevel.Match(StateEnum.NotPlay_Workshop));
            Assert.False(StateEnum.LevelEditor.Match(StateEnum.Play_Workshop));
            Assert.True(StateEnum.Official.Match(StateEnum.NotPlay_Official));
            Assert.False(StateEnum.Play_Workshop.Match(StateEnum.Workshop));
            Assert.True(StateEnum.All.Match(StateEnum.NotPlay_LevelEditor));
            // A value outside the enum matches nothing, not even All.
            Assert.False(((StateEnum)99).Match(StateEnum.All));
        }

        [Fact]
        public void ExceptionReload_WritesTheErrorUnderExceptionInTheModFolder()
        {
            Mod.Load();
            string dir = Path.Combine(ModHost.Entry.Path, "Exception");
            bool existed = Directory.Exists(dir);
            // Records the files already present, so only the one this call writes is checked and
            // deleted.
            var before = existed ? Directory.GetFiles(dir) : new string[0];
            // ExceptionReload is a private instance method, so it is reached by reflection on the
            // running Starter instance.
            typeof(Starter).GetMethod("ExceptionReload", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Starter.instance, new object[] { new InvalidOperationException("boom"), ModsTagLib.Unity.Starter.ExceptionIn.Save });
            var written = Directory.GetFiles(dir).Except(before).ToArray();
            try
            {
                Assert.Single(written);
                // The name begins with the ExceptionIn value and an underscore; the text begins
                // with the message and a "\n".
                Assert.StartsWith("Save_", Path.GetFileName(written[0]));
                Assert.StartsWith("boom\n", File.ReadAllText(written[0]));
            }
            finally
            {
                foreach (var f in written)
                    File.Delete(f);
                // Deletes the folder only if this test created it.
                if (!existed)
                    Directory.Delete(dir);
            }
        }
    }
}
