/*
 * Holds the replay settings as static fields, and turns six of the flags into a JSON object and
 * back through the JObject property. The getter builds a new object on each call. The setter reads
 * each flag back by the same key, passing false as the fallback.
 */
using ModsTagLib.NewtonsoftJson.Linq;
using UnityEngine;

namespace Replay.Replay
{
    public static class Config
    {
        public static bool ShowInputTiming;
        public static bool HideReplayUI;
        public static bool HideReplayProcessBar;
        public static bool MoveErrorMeter;
        public static bool UseLastWriteSort;
        public static bool EarlyJudge;
        public static KeyCode SaveByPressedKey;
        public static bool SaveEverytime;

        /// <summary>
        /// The getter and setter use the same six keys, so an object from the getter gives the same
        /// flags back through the setter. SaveByPressedKey and SaveEverytime are not part of it.
        /// </summary>
        public static JObject JObject
        {
            get
            {
                var obj = new JObject();
                obj.Add("ShowInputTiming", ShowInputTiming);
                obj.Add("HideReplayUI", HideReplayUI);
                obj.Add("HideReplayProcessBar", HideReplayProcessBar);
                obj.Add("MoveErrorMeter", MoveErrorMeter);
                obj.Add("UseLastWriteSort", UseLastWriteSort);
                obj.Add("EarlyJudge", EarlyJudge);
                return obj;
            }
            set
            {
                ShowInputTiming = value.GetValue<bool>("ShowInputTiming", false);
                HideReplayUI = value.GetValue<bool>("HideReplayUI", false);
                HideReplayProcessBar = value.GetValue<bool>("HideReplayProcessBar", false);
                MoveErrorMeter = value.GetValue<bool>("MoveErrorMeter", false);
                UseLastWriteSort = value.GetValue<bool>("UseLastWriteSort", false);
                EarlyJudge = value.GetValue<bool>("EarlyJudge", false);
            }
        }
    }
}
