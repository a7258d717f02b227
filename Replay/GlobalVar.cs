/*
 * Shared static state: a debug flag flipped from the options panel, version values read from the
 * running build, per-mod key toggles keyed by mod id, and enum value arrays cached once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

using ModsTagLib;
using ModsTagLib.NewtonsoftJson.Linq;

using ReplayLoader;

using Replay._Core;
using Replay._ModSupport;

namespace Replay
{
    public static class GlobalVar
    {
        public static bool FT__Debug = false;
        /// <summary>
        /// Reflects releaseNumber on every access; if the field is absent, GetField returns null
        /// and this throws.
        /// </summary>
        public static int I04_GameVersion // 游戏版本，由于用不到三位数，至少我认为在这游戏给高于999版本也没用。
            => (int)typeof(GCNS).GetField("releaseNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetField | BindingFlags.InvokeMethod | BindingFlags.CreateInstance | BindingFlags.GetProperty).GetValue(null);
        public static Version MC__AppVersion
            => Version.Parse(Application.version);
        public static string STR_FixedVersion // 可修复版本
            => $"{Application.version}:{I04_GameVersion}";
        [Summary("未消化屎山版")]
        public static Dictionary<string, KeyInput> KeyToggle = new ();
        /// <summary>
        /// Filled once at type initialization, so callers avoid repeated Enum.GetValues calls.
        /// </summary>
        public static readonly KeyCode[] ARR_KeyCodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));
        public static readonly SkyHook.KeyLabel[] ARR_KeyLabals = (SkyHook.KeyLabel[])Enum.GetValues(typeof(SkyHook.KeyLabel));
    }
}
