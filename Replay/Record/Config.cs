using ModsTagLib;
using ModsTagLib.NewtonsoftJson.Linq;
using ModsTagLib.Unity;
using UnityEngine;

namespace Replay.Record
{
    /// <summary>
    /// for the save and load the replay data
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// the output dirctory for the replay data save
        /// </summary>
        public static string SavePath;
        /// <summary>
        /// the fileformat for the output replay data
        /// <para>{yyyy}-YEAR {mm}-MONTH {dd}-DAY {h}-HOUR {m}-MINUTE {s}-SECOND {ms}-MSECOND {us}-USECOND</para>
        /// </summary>
        public static string SaveFileFormat;
        /// <summary>
        /// Serialized under the key "DSaveOtto"; the default is false.
        /// </summary>
        public static bool DSaveOtto;
        /// <summary>
        /// save the replay when replay start to end , suggest for level completed then to save the replay 
        /// </summary>
        public static bool SaveStartToEnd;
        /// <summary>
        /// save the replay when if the accuracy is smaller than an accuracy value
        /// </summary>
        public static bool SaveWhen;
        /// <summary>
        /// the accuracy value for saving the replay when the accuracy is smaller than this value
        /// </summary>
        public static int SaveWhenValue;
        /// <summary>
        /// save the replay when the level is completed
        /// </summary>
        public static bool SaveComplete;
        /// <summary>
        /// save the replay when press the key
        /// </summary>
        public static KeyCode SaveByPressedKey;
        /// <summary>
        /// save the replay everytime
        /// </summary>
        public static bool SaveEverytime;
        /// <summary>
        /// Serialized under the key "Force0WithAuto"; the default is false.
        /// </summary>
        public static bool Force0WithAuto;

        /// <summary>
        /// Reading builds a snapshot of the current settings. Assigning replaces every field, and
        /// any key missing from the object falls back to the default shown here. The key names must
        /// match in both directions or saved settings are lost.
        /// </summary>
        public static JObject JObject
        {
            get
            {
                JObject obj = new JObject();

                obj.Add("SavePath", SavePath);
                obj.Add("SaveFileFormat", SaveFileFormat);
                obj.Add("DSaveOtto", DSaveOtto);
                obj.Add("SaveStartToEnd", SaveStartToEnd);
                obj.Add("SaveWhen", SaveWhen);
                obj.Add("SaveWhenValue", SaveWhenValue);
                obj.Add("SaveComplete", SaveComplete);
                // Stored as an int and cast back on load; the default is KeyCode.None.
                obj.Add("SaveByPressedKey", (int)SaveByPressedKey);
                obj.Add("SaveEverytime", SaveEverytime);
                obj.Add("Force0WithAuto", Force0WithAuto);

                return obj;
            }
            set
            {
                // The default is a "Replays" folder under the game's data path.
                SavePath = value.GetValue("SavePath", System.IO.Path.Combine(Application.dataPath, "Replays"));
                SaveFileFormat = value.GetValue("SaveFileFormat", "{yyyy}-{mm}-{dd} {h}-{m}-{s} {ms} {us}");
                DSaveOtto = value.GetValue("DSaveOtto", false);
                SaveStartToEnd = value.GetValue("SaveStartToEnd", false);
                SaveWhen = value.GetValue("SaveWhen", false);
                SaveWhenValue = value.GetValue("SaveWhenValue", 90);
                SaveComplete = value.GetValue("SaveComplete", false);
                SaveByPressedKey = (KeyCode)value.GetValue("SaveByPressedKey", (int)KeyCode.None);
                SaveEverytime = value.GetValue("SaveEverytime", false);
                Force0WithAuto = value.GetValue("Force0WithAuto", false);
            }
        }
    }
}
