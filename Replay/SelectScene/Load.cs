using ModsTagLib.Unity;
using ModsTagLib;
using UnityEngine;
using Discord;
using System;
using System.IO;
using System.Linq;
using Replay.Replay;
using Replay._Core.SaveLoad;

namespace Replay.SelectScene
{
    internal static class Load
    {
        /// <summary>
        /// Empty until Start runs; GetPath called earlier resolves against an empty base.
        /// </summary>
        private static string _Path = "";

        public static string GetPath() { return _Path; }
        /// <summary>
        /// Creates the export folder before returning a path inside it.
        /// </summary>
        public static string GetPath(string path)
        {
            new ModsTagLib.Path(_Path).CreateDirectory();
            return ModsTagLib.Path.Combine(_Path, path);
        }

        internal static void Start()
        {
            // Replay exports go in ReplayExport under the mod folder.
            _Path = ModsTagLib.Path.Combine(Starter.instance.ModEntry.Path, "ReplayExport");
        }

        /// <summary>
        /// Joins the select scene's hooks: its Awake lists the saved replays, leaving goes back to
        /// level select, and the load button adds a replay picked from a file panel.
        /// </summary>
        internal static void Awake()
        {
            scnReplayIntro.scnReplayIntro.OnStart = ListReplays;
            scnReplayIntro.scnReplayIntro.OnQuit = global::Replay._Core.ReplayUtils.ExitSelectScene;
            scnReplayIntro.scnReplayIntro.OnLoad = LoadReplay;
        }

        /// <summary>
        /// One card per .rgf in the record save folder, newest first when UseLastWriteSort is on,
        /// else by file name.
        /// </summary>
        private static void ListReplays()
        {
            var scene = scnReplayIntro.scnReplayIntro.Instance;
            ReplayUIUtils.Audio.clip = scene.IntroBGM;
            var folder = new DirectoryInfo(Record.Config.SavePath);
            if (!folder.Exists) return;
            var files = folder.GetFiles("*" + global::Replay._Core.ReplayUtils.ReplayGZipFile);
            foreach (var file in Config.UseLastWriteSort ? files.OrderByDescending(f => f.LastWriteTime) : files.OrderBy(f => f.Name))
            {
                ReplayUIInfo card;
                // A file that does not load gets no card; SaveLoad has logged why.
                try { card = CreateCard(file.FullName, SaveLoad.Load(file.FullName)); }
                catch { continue; }
                scene.AddReplayCard(card);
            }
        }

        /// <summary>
        /// Picks a .rgf from the save folder and adds its card; a file that does not load is told
        /// in the scene's popup.
        /// </summary>
        private static void LoadReplay()
        {
            var scene = scnReplayIntro.scnReplayIntro.Instance;
            var picked = SFB.StandaloneFileBrowser.OpenFilePanel(Starter.CurrentLanguage.OptionGUI["_ReplayMod"], Record.Config.SavePath, "rgf", false);
            if (picked.Length == 0 || string.IsNullOrEmpty(picked[0])) return;
            try { scene.AddReplayCard(CreateCard(picked[0], SaveLoad.Load(picked[0]))); }
            catch (Exception e) { scene.ShowPopup(e.Message, () => true, null); }
        }

        /// <summary>
        /// The card of one replay: PlayTime (ms) as the length, Time as the recording's date in
        /// ticks, and the start and end tiles as percentages of the way to the last tile. Export
        /// switches the exporter on and applies its patches before the replay plays.
        /// </summary>
        private static ReplayUIInfo CreateCard(string path, ReplayInfo info) => new ReplayUIInfo
        {
            Song = info.SongName,
            Artist = info.AuthorName,
            LevelLength = TimeSpan.FromMilliseconds(info.PlayTime).ToString(@"m\:ss"),
            Time = new DateTime(info.Time),
            StartProgress = info.StartTile * 100f / (info.AllTile - 1),
            EndProgress = info.EndTile * 100f / (info.AllTile - 1),
            OnPlay = () => Replay.Core.BasicMethod.Play(path, info, false),
            OnDelete = () => File.Delete(path),
            OnPlayExp = () =>
            {
                ReplayExport.Var.IsExporting = true;
                ReplayExport.Core.BasicMethod.PrePlay();
                Replay.Core.BasicMethod.Play(path, info, false);
                ReplayExport.Core.BasicMethod.PostPlay();
            }
        };

        internal static void Patch(StarterPatch pch) { }

        internal static void UpdateSafe(double deltaTime) { }

        internal static void TUserUpdate() { }

        internal static void Save() { }

        internal static void Exit() { }
    }
}
