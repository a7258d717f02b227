using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using ModsTagLib;
using Replay._Core;
using UnityEngine;
using UnityEngine.UI;
using UnityModManagerNet;

namespace Replay.Functions.Menu
{
    /// <summary>
    /// The settings-menu patch: the game's pause menu gets one entry that opens the replay select
    /// scene. It is applied once per enable; DisabledMod's UnpatchAll removes it and clears
    /// _created.
    /// </summary>
    public static class ReplayMenuPatches
    {
        private const string EntryKey = "replay.selectScene";

        internal static bool _created;
        /// <summary>
        /// The loaded mods whose key viewers can follow a replay; null until they have been looked
        /// up.
        /// </summary>
        public static List<UnityModManager.ModEntry> CompatKeyViewers;

        internal static void InitFirstSettingPatch()
        {
            if (_created)
                return;
            Starter.Harmony.Patch(AccessTools.Method(typeof(PauseMenu), "RefreshLayout"),
                postfix: new HarmonyMethod(typeof(ReplayMenuPatches), nameof(Postfix_RefreshLayout)));
            _created = true;
        }

        /// <summary>
        /// Adds the entry to the menu's buttons, building it once per menu. During playback the
        /// menu keeps only the buttons playback leaves.
        /// </summary>
        public static void Postfix_RefreshLayout(PauseMenu __instance, ref GeneralPauseButton[] ___pauseButtons)
        {
            if (Replay.Var.IsPlaying || ___pauseButtons.Any(b => b is PauseButton { rdString: EntryKey }))
                return;
            var entry = __instance.GetComponentsInChildren<PauseButton>().FirstOrDefault(b => b.rdString == EntryKey);
            if (entry == null)
            {
                var go = new GameObject("ReplaySelectScene");
                go.transform.SetParent(__instance.transform);
                go.AddComponent<Text>().text = Starter.CurrentLanguage.Basic["Replay"];
                // Leaving the level ends the run being recorded, and time runs again, as after the
                // game's own quit.
                go.AddComponent<Button>().onClick.AddListener(() =>
                {
                    Record.Core.BasicMethod.ResetReplayInfo();
                    Time.timeScale = 1f;
                    ReplayUtils.GoToSelectScene();
                });
                entry = go.AddComponent<PauseButton>();
                entry.rdString = EntryKey;
            }
            ___pauseButtons = ___pauseButtons.AddEnd(entry);
        }
    }
}
