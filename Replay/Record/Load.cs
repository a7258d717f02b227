/*
 * Keeps the recorder's data folder, loads its settings from Config.json there and saves them back,
 * and registers the game hooks the recorder uses. Start must run before any GetPath call, because
 * it sets the folder that both GetPath overloads build on. Save later writes the same file that
 * Start read.
 */
using Replay.Record.Core;
using ModsTagLib;
using ModsTagLib.Unity;
using System.IO;
using Path = ModsTagLib.Path;

namespace Replay.Record
{
    internal static class Load
    {
        /// <summary>
        /// Data folder, set by Start to Data_Record under the mod's own folder.
        /// </summary>
        private static string _Path = "";
        /// <summary>
        /// get the local data dir
        /// </summary>
        /// <returns></returns>
        public static string GetPath()
        {
            return _Path;
        }
        /// <summary>
        /// get the local data file's path
        /// </summary>
        /// <returns></returns>
        public static string GetPath(string path)
        {
            // Creates the folder on every call, so a file path returned here can be written at
            // once, even on first use.
            Path p = new Path(_Path);
            p.CreateDirectory();
            return Path.Combine(_Path, path);
        }
        
        /// <summary>
        /// do start to load the config 
        /// </summary>
        internal static void Start()
        {
            _Path = Path.Combine(Starter.instance.ModEntry.Path, "Data_Record");
            // The Config.JObject setter takes each key absent from the file from its default, so a
            // partial file still yields full settings, such as SaveWhenValue 90 and SavePath set
            // to Replays under the game's data folder.
            Config.JObject = JExtend.Load(GetPath("Config.json"));
        }
        internal static void Awake()
        {
            
        }
        /// <summary>
        /// Registers nine hooks, each pairing a handler class under Patches with a game type and
        /// one of its methods; all are prefixes except the postfix on ShowText.
        /// </summary>
        internal static void Patch(StarterPatch pch)
        {
            pch.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "ValidInputWasTriggered", PatchTypes.Prefix));
            pch.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "OnLandOnPortal", PatchTypes.Prefix));
            pch.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "FailAction", PatchTypes.Prefix));
            pch.Add(BasePatch.New(typeof(Patches.__scrController), typeof(scrController), "Hit", PatchTypes.Prefix));
            pch.Add(BasePatch.New(typeof(Patches.__scrUIController), typeof(scrUIController), "WipeToBlack", PatchTypes.Prefix));
            pch.Add(BasePatch.New(typeof(Patches.__scrPressToStart), typeof(scrPressToStart), "ShowText", PatchTypes.Postfix));
            pch.Add(BasePatch.New(typeof(Patches.__scrConductor), typeof(scrConductor), "Update", PatchTypes.Prefix));
            pch.Add(BasePatch.New(typeof(Patches.__scnGame), typeof(scnGame), nameof(scnGame.Play), PatchTypes.Prefix));
            pch.Add(BasePatch.New(typeof(Patches.__scnEditor), typeof(scnEditor), nameof(scnEditor.ResetScene), PatchTypes.Prefix));
        }
        internal static void UpdateSafe(double deltaTime)
        {
            
        }
        internal static void TUserUpdate()
        {
            
        }
        /// <summary>
        /// to save the config when mod end
        /// </summary>
        internal static void Save()
        {
            // Writes every Config field through the JObject getter, with the key code stored as
            // its integer value.
            JExtend.Save(Config.JObject, GetPath("Config.json"));
        }
        internal static void Exit()
        {
            
        }
    }
}
