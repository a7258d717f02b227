/*
 * Draws the replay export settings panel with immediate-mode layout calls, reading and writing the
 * shared static Config on every draw so edits apply at once. Main shows the save-path controls, a
 * switch to the camera view, two editable name lists and the advanced switch, then hands off to
 * Normal for presets or Advanced for free values. Both end by letting Config.Current draw its own
 * options. Each Begin call is closed by its End in the same pass, even before a return or break,
 * and the expand flags live in static fields so they survive between frames.
 */
using Replay.Functions.Core;
using Replay.ReplayExport.Core;
using SFB;
using System;
using UnityEngine;
using layout = ModsTagLib.Unity.ModLayout;

namespace Replay.ReplayExport
{
    internal static class ModuleGUI
    {
        /// <summary>
        /// Only UI state: whether each name list is expanded. It is not stored in Config, so it
        /// resets to collapsed when the mod reloads.
        /// </summary>
        private static bool show_RenderObjectName = false;
        private static bool show_RenderMonoName = false;
        /// <summary>
        /// While true, Main draws just the Back button and the camera view, so no setting can be
        /// changed until Back is pressed.
        /// </summary>
        private static bool _showObjects;
        /// <summary>
        /// When set, the whole panel is replaced by the camera view until Back is pressed.
        /// </summary>
        internal static void Main(global::Replay._Core.Language.KVPair self)
        {
            if (_showObjects)
            {
                layout.GUIL.BeginHorizontal();
                if (layout.GUIL.Button(self["S3_Back"]))
                {
                    _showObjects = false;
                }
                layout.GUIL.EndHorizontal();
                // The row is closed before the camera view is drawn, and the return skips every
                // settings control for this frame.
                ExportCamera.GUI();
                return;
            }
            layout.GUIL.BeginHorizontal();
            layout.GUIL.Label(self["S3_SavePath"] + Config.SavePath);
            layout.GUIL.EndHorizontal();
            layout.GUIL.BeginHorizontal();
            // Pads the row by the length of the save-path label so the buttons are offset from the
            // row start by that text.
            layout.GUIL.SpaceChar(OptionsGUI.__GetLength(self["S3_SavePath"]));
            if (layout.GUIL.Button(self["S3_ChangePath"]))
            {
                // Multiselect is off, so at most one folder is expected; the dialog opens at the
                // current save path.
                string[] result = StandaloneFileBrowser.OpenFolderPanel(self["_ReplayMod"], Config.SavePath, false);
                // An empty result means the folder dialog was cancelled; the previous save path is
                // kept.
                if (result.Length != 0 && !string.IsNullOrEmpty(result[0]))
                {
                    Config.SavePath = result[0];
                }
            }
            if (layout.GUIL.Button(self["S3_GoToFolder"]))
            {
                // Opens the stored save path as it is now, including a path picked earlier in the
                // same frame.
                ReplayUtils.OpenInWinFileBrowser(Config.SavePath);
            }
            layout.GUIL.EndHorizontal();
            layout.GUIL.BeginHorizontal();
            if (layout.GUIL.Button(self["S3_ViewObjScrState"]))
            {
                // Only the flag is flipped; the rest of this frame still draws the settings, and
                // the camera view appears on the next draw.
                _showObjects = !_showObjects;
            }
            layout.GUIL.EndHorizontal();
            layout.GUIL.BeginHorizontal();
            // The + button adds an entry even while the list is collapsed; the new empty row is
            // only seen after the list is expanded.
            show_RenderObjectName = layout.GUIL.Toggle(show_RenderObjectName);
            if (layout.GUIL.Button("  +  "))
            {
                Config.RenderObjectName.Add("");
            }
            layout.GUIL.Label(self["S3_RenderObjectNames"]);
            layout.GUIL.EndHorizontal();
            if (show_RenderObjectName)
            {
                layout.GUIL.BeginIndent();
                // Removing an entry ends the loop right away, so the shifted indices are never
                // read in the same frame; the row's horizontal group is closed first to keep
                // layout calls balanced.
                for (int i = 0; i < Config.RenderObjectName.Count; i++)
                {
                    layout.GUIL.BeginHorizontal();
                    if (layout.GUIL.Button("  -  "))
                    {
                        Config.RenderObjectName.RemoveAt(i);
                        layout.GUIL.EndHorizontal();
                        break;
                    }
                    // The text field's result is written back every frame, so typing edits the
                    // Config list in place.
                    Config.RenderObjectName[i] = layout.GUIL.TextField(Config.RenderObjectName[i]);
                    layout.GUIL.EndHorizontal();
                }
                layout.GUIL.EndIndent();
            }

            layout.GUIL.BeginHorizontal();
            show_RenderMonoName = layout.GUIL.Toggle(show_RenderMonoName);
            if (layout.GUIL.Button("  +  "))
            {
                Config.RenderMonoName.Add("");
            }
            layout.GUIL.Label(self["S3_RenderMonoNames"]);
            layout.GUIL.EndHorizontal();
            if (show_RenderMonoName)
            {
                layout.GUIL.BeginIndent();
                // Same remove-and-break pattern as the object name list above.
                for (int i = 0; i < Config.RenderMonoName.Count; i++)
                {
                    layout.GUIL.BeginHorizontal();
                    if (layout.GUIL.Button("  -  "))
                    {
                        Config.RenderMonoName.RemoveAt(i);
                        layout.GUIL.EndHorizontal();
                        break;
                    }
                    Config.RenderMonoName[i] = layout.GUIL.TextField(Config.RenderMonoName[i]);
                    layout.GUIL.EndHorizontal();
                }
                layout.GUIL.EndIndent();
            }

            layout.GUIL.BeginHorizontal();
            layout.GUIL.Label(self["S3_Advanced"]);
            // The value returned here decides in this same frame which of the two branches below
            // is drawn.
            Config.Advanced = layout.GUIL.Switch(Config.Advanced);
            layout.GUIL.EndHorizontal();
            layout.GUIL.BeginHorizontal();
            // The warning text changes depending on whether advanced mode is on.
            layout.GUIL.Label(self[Config.Advanced ? "S3_AdvancedWarn_action" : "S3_AdvancedWarn"]);
            layout.GUIL.EndHorizontal();
            layout.GUIL.NextLine();
            if (Config.Advanced)
            {
                Advanced(self);
            }
            else
            {
                Normal(self);
            }
        }
        /// <summary>
        /// The simple mode offers only fixed presets and always forces the MP4 container.
        /// </summary>
        private static void Normal(global::Replay._Core.Language.KVPair self)
        {
            layout.GUIL.BeginHorizontal();
            layout.GUIL.Label(self["S3_ForceSync"]);
            // Same controls as in Advanced, so these two values carry over when the mode changes.
            Config.ForceSync = layout.GUIL.Switch(Config.ForceSync);
            layout.GUIL.EndHorizontal();

            layout.GUIL.BeginHorizontal();
            layout.GUIL.Label(self["S3_WaitingTime"]);
            Config.WaitingTime = layout.GUIL.F32Field(Config.WaitingTime);
            layout.GUIL.EndHorizontal();
            // HDR can only be chosen with X265; any other codec clears it so a stale HDR setting
            // is never kept.
            if (Config.Current.vc == VAEnum.VCodec.X265)
            {
                layout.GUIL.BeginHorizontal();
                layout.GUIL.Label(self["S3_HDRMode"]);
                Config.HDRMode = layout.GUIL.Switch(Config.HDRMode);
                layout.GUIL.EndHorizontal();
            }
            else
            {
                Config.HDRMode = false;
            }
            layout.GUIL.BeginHorizontal();
            layout.GUIL.Label(self["S3_Resolution"]);
            // The bracketed label marks the preset that equals the current value. A size entered
            // in advanced mode, e.g. 1600x900, matches no button and is kept until a preset is
            // clicked.
            if (layout.GUIL.Button(Config.Resolution == new Vector2Int(1280, 720) ? $"[1280x720]" : " 1280x720 "))
            {
                Config.Resolution = new(1280, 720);
            }
            if (layout.GUIL.Button(Config.Resolution == new Vector2Int(1920, 1080) ? $"[1920x1080]" : " 1920x1080 "))
            {
                Config.Resolution = new(1920, 1080);
            }
            if (layout.GUIL.Button(Config.Resolution == new Vector2Int(2560, 1440) ? $"[2560x1440]" : " 2560x1440 "))
            {
                Config.Resolution = new(2560, 1440);
            }
            if (layout.GUIL.Button(Config.Resolution == new Vector2Int(3840, 2160) ? $"[3840x2160]" : " 3840x2160 "))
            {
                Config.Resolution = new(3840, 2160);
            }
            layout.GUIL.EndHorizontal();
            layout.GUIL.BeginHorizontal();
            layout.GUIL.Label(self["S3_Framerate"]);
            // Same bracket marking as the resolution row; a rate such as 90 from advanced mode
            // leaves every button unbracketed but is not changed.
            if (layout.GUIL.Button(Config.Framerate == 30 ? $"[30]" : " 30 "))
            {
                Config.Framerate = 30;
            }
            if (layout.GUIL.Button(Config.Framerate == 60 ? $"[60]" : " 60 "))
            {
                Config.Framerate = 60;
            }
            if (layout.GUIL.Button(Config.Framerate == 120 ? $"[120]" : " 120 "))
            {
                Config.Framerate = 120;
            }
            if (layout.GUIL.Button(Config.Framerate == 144 ? $"[144]" : " 144 "))
            {
                Config.Framerate = 144;
            }
            if (layout.GUIL.Button(Config.Framerate == 165 ? $"[165]" : " 165 "))
            {
                Config.Framerate = 165;
            }
            if (layout.GUIL.Button(Config.Framerate == 180 ? $"[180]" : " 180 "))
            {
                Config.Framerate = 180;
            }
            if (layout.GUIL.Button(Config.Framerate == 240 ? $"[240]" : " 240 "))
            {
                Config.Framerate = 240;
            }
            layout.GUIL.EndHorizontal();
            // Overwritten on every draw, so a container picked in advanced mode does not carry
            // over to simple mode.
            Config.Storage = VAEnum.Storage.MP4;
            // The codec's simple options are drawn after the container is fixed to MP4.
            Config.Current.EZGUI(self);
        }
        private static void Advanced(global::Replay._Core.Language.KVPair self)
        {
            layout.GUIL.BeginHorizontal();
            layout.GUIL.Label(self["S3_ForceSync"]);
            Config.ForceSync = layout.GUIL.Switch(Config.ForceSync);
            layout.GUIL.EndHorizontal();

            layout.GUIL.BeginHorizontal();
            layout.GUIL.Label(self["S3_WaitingTime"]);
            Config.WaitingTime = layout.GUIL.F32Field(Config.WaitingTime);
            layout.GUIL.EndHorizontal();
            layout.GUIL.BeginHorizontal();
            layout.GUIL.Label(self["S3_HDRMode"]);
            // Unlike Normal, HDR is offered here for every codec. If the codec is not X265,
            // returning to simple mode clears it on the next draw.
            Config.HDRMode = layout.GUIL.Switch(Config.HDRMode);
            layout.GUIL.EndHorizontal();
            layout.GUIL.BeginHorizontal();
            layout.GUIL.Label(self["S3_Resolution"]);
            // Width and height are edited separately, so any size at or above zero can be entered,
            // not just a preset.
            Config.Resolution.x = ResolutionField(Config.Resolution.x);
            // Leaves a gap between the width and height fields.
            layout.GUIL.SpaceChar(4);
            Config.Resolution.y = ResolutionField(Config.Resolution.y);
            layout.GUIL.EndHorizontal();
            layout.GUIL.BeginHorizontal();
            layout.GUIL.Label(self["S3_Framerate"]);
            // Only a lower bound of zero is enforced; zero can be entered here.
            Config.Framerate = layout.GUIL.I32Field(Config.Framerate, new layout.Limit<int>(0));
            layout.GUIL.EndHorizontal();
            layout.GUIL.BeginHorizontal();
            layout.GUIL.Label(self["S3_Storage"]);
            // Each enum value is shown with the label from VAEnum.Storages at its integer value,
            // so that array must list labels in the enum's order.
            layout.GUIL.DrawEnum(ref Config.Storage, x => VAEnum.Storages[(int)x]);
            layout.GUIL.EndHorizontal();
            layout.GUIL.SpacePixel(layout.GUIL.WSize);
            // The using block ends the vertical group when it exits, so the codec GUI is drawn
            // inside the transparent window style.
            using (new layout.Using.Vertical(Starter.instance.GraphicInstance.transparent_window))
            {
                Config.Current.GUI(self);
            }
        }
        /// <summary>
        /// &lt;&lt; halves and &gt;&gt; doubles the value, e.g. 1920 becomes 960 or 3840; halving 1
        /// gives 0.
        /// </summary>
        private static int ResolutionField(int value)
        {
            if (layout.GUIL.Button(" << "))
            {
                // The shift rounds down for odd values, e.g. 1081 becomes 540.
                value >>= 1;
            }
            // Halving runs before the field and doubling after it, so one click changes the value
            // by a single step in this frame; the caller writes the result back into
            // Config.Resolution.
            value = layout.GUIL.I32Field(value, new layout.Limit<int>(0));
            if (layout.GUIL.Button(" >> "))
            {
                // There is no upper bound, so repeated doubling keeps growing the value; 3840
                // becomes 7680.
                value <<= 1;
            }
            return value;
        }
    }
}
