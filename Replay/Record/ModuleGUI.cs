/*
 * Draws the recorder's settings panel as horizontal rows. Each row reads a Config value, shows a
 * widget, and assigns the widget's result back to Config, so the value is written back on every
 * GUI pass. Capturing the save key spans several passes through the shared OptionsGUI._registerKey
 * flag and the current Unity event.
 */
using ModsTagLib.Unity.ModLayout;
using Replay.Functions.Core;
using SFB;
using UnityEngine;

namespace Replay.Record
{
    internal static class ModuleGUI
    {
        /// <summary>
        /// One row per setting of Config; labels are read from the language table under S1_ keys.
        /// </summary>
        internal static void Main(_Core.Language.KVPair self)
        {
            GUIL.BeginHorizontal();
            GUIL.Label(self["S1_SavePath"] + Config.SavePath);
            GUIL.EndHorizontal();
            GUIL.BeginHorizontal();
            // Indents this row by the length of the save path label, so the buttons sit under the
            // path rather than under the label.
            GUIL.SpaceChar(OptionsGUI.__GetLength(self["S1_SavePath"]));
            if (GUIL.Button(self["S1_ChangePath"]))
            {
                // Opens a single-folder picker that starts at the current save path.
                string[] result = StandaloneFileBrowser.OpenFolderPanel(self["_ReplayMod"], Config.SavePath, false);
                // A cancelled dialog gives no path, and the save path is kept.
                if (result.Length != 0 && !string.IsNullOrEmpty(result[0]))
                    Config.SavePath = result[0];
            }
            if (GUIL.Button(self["S1_GoToFolder"]))
                ReplayUtils.OpenInWinFileBrowser(Config.SavePath);
            GUIL.EndHorizontal();

            GUIL.BeginHorizontal();
            GUIL.Label(self["S1_SaveFileFormat"]);
            Config.SaveFileFormat = GUIL.TextField(Config.SaveFileFormat);
            GUIL.EndHorizontal();

            Config.SaveComplete = Switch(Config.SaveComplete, self["S1_SaveComplete"]);
            Config.SaveStartToEnd = Switch(Config.SaveStartToEnd, self["S1_SaveStartToEnd"]);
            Config.SaveEverytime = Switch(Config.SaveEverytime, self["S1_SaveEverytime"]);

            GUIL.BeginHorizontal();
            // The switch and the number field are separate values: SaveWhen turns the rule on, and
            // SaveWhenValue holds its threshold.
            Config.SaveWhen = GUIL.Switch(Config.SaveWhen);
            GUIL.Label(self["S1_SaveWhen"]);
            // Limit keeps SaveWhenValue within 0 to 100.
            Config.SaveWhenValue = GUIL.I32Field(Config.SaveWhenValue, new Limit<int>(0, 100));
            GUIL.EndHorizontal();

            Config.DSaveOtto = Switch(Config.DSaveOtto, self["S1_DSaveOtto"]);
            Config.Force0WithAuto = Switch(Config.Force0WithAuto, self["S1_Force0WithAuto"]);

            GUIL.BeginHorizontal();
            GUIL.Label(self["S1_SaveByPressedKey"]);
            // The key button turns red and waits for the next key; Escape clears the key, and a
            // second click stops waiting.
            if (!OptionsGUI._registerKey)
            {
                if (GUIL.Button(Config.SaveByPressedKey.ToString()))
                    OptionsGUI._registerKey = true;
            }
            else if (GUILayout.Button(self["S1_PressKey"], OptionsGUI._registerKeyButton, GUILayout.ExpandWidth(false)))
                OptionsGUI._registerKey = false;
            else if (Event.current.isKey && Event.current.type == EventType.KeyDown && Event.current.keyCode != KeyCode.None)
            {
                OptionsGUI._registerKey = false;
                // KeyCode.None turns off the save key, since the conductor's Update prefix only
                // checks the key when it is not None.
                Config.SaveByPressedKey = Event.current.keyCode == KeyCode.Escape ? KeyCode.None : Event.current.keyCode;
            }
            GUIL.EndHorizontal();
        }

        /// <summary>
        /// Draws a toggle and its label on one row and returns the toggled value; the caller must
        /// assign it back to Config.
        /// </summary>
        private static bool Switch(bool value, string label)
        {
            GUIL.BeginHorizontal();
            value = GUIL.Switch(value);
            GUIL.Label(label);
            GUIL.EndHorizontal();
            return value;
        }
    }
}
