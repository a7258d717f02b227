/*
 * Helpers around replay scenes and files. Scene changes send ReplayState notices through
 * APIController before the load. RegisterExtension registers the .rgf and .rbp extensions with a
 * batch launcher. Also included are a path hash that ties a replay to a level, and NativeArray to
 * byte array conversions.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using Path = System.IO.Path;
using ModsTagLib;
using ModsTagLib.Time;
using SkyHook;
using static Replay._ModSupport.APIController;
using System.Collections.Generic;

namespace Replay._Core
{
	using Unity.Collections;
	using global::Replay._ModSupport;
	using UnityEngine.UI;
	using TMPro;

	public static class ReplayUtils
    {
        public const string ReplayGZipFile = ".rgf";
        public const string ReplayBinaryPackage = ".rbp";

        internal static bool Is(this ReplayState a, ReplayState e)
        {
            return a == e;
        }
        public static void Scene(string name, ReplayState state, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Leaving the select screen first sends ExitReplaySelect, then the target state, then
            // loads the scene.
            if (LastState.Is(ReplayState.LoadReplaySelect))
            {
                APIController.I_SendState(ReplayState.ExitReplaySelect);
            }
            APIController.I_SendState(state);
            SceneManager.LoadScene(name, mode);
        }

        public static void GoToReplayScene()
        {
            // Both overloads send the same states in the same order. This one enters through the
            // audio manager's GoToLevelEditor, and the other loads the named scene.
            APIController.I_SendState(ReplayState.ExitReplaySelect);
            APIController.I_SendState(ReplayState.ReplayStart);
            if (ReplayExport.Var.IsExporting)
                APIController.I_SendState(ReplayState.ReplayExportStart);
			ADOBase.audioManager.GoToLevelEditor();
		}

		public static void GoToReplayScene(string name)
		{
			APIController.I_SendState(ReplayState.ExitReplaySelect);
			APIController.I_SendState(ReplayState.ReplayStart);
			if (ReplayExport.Var.IsExporting)
				APIController.I_SendState(ReplayState.ReplayExportStart);
			UnityEngine.SceneManagement.SceneManager.LoadScene(name, UnityEngine.SceneManagement.LoadSceneMode.Single);
		}

		public static void ExitReplaySceneA()
        {
            // ExitReplaySceneA only sends the end states, and ExitReplaySceneB only loads the
            // intro scene.
            if(ReplayExport.Var.IsExporting)
                APIController.I_SendState(ReplayState.ReplayExportEnd);
            APIController.I_SendState(ReplayState.ReplayEnd);
        }
        public static void ExitReplaySceneB()
        {
            SceneManager.LoadScene("scnReplayIntro", LoadSceneMode.Single);
        }

        public static void GoToSelectScene()
        {
            APIController.I_SendState(ReplayState.LoadReplaySelect);
            SceneManager.LoadScene("scnReplayIntro", LoadSceneMode.Single);
        }

        public static void ExitSelectScene()
        {
            APIController.I_SendState(ReplayState.ExitReplaySelect);
            SceneManager.LoadScene("scnLevelSelect", LoadSceneMode.Single);

        }

        public static int GetPathHash()
        {
            var isOldLevel = scnGame.instance.levelData.isOldLevel;

			// Old-format levels hash pathData, and others hash angleData joined with no separator.
			// Example: angles 0 and 90 become "090".
			return (isOldLevel ? scnGame.instance.levelData.pathData : string.Join("", scnGame.instance.levelData.angleData)).GetHashCode();
        }

        public static void RegisterExtension()
        {
            // Creates steam_appid.txt in the working directory only if it is missing.
            string appIdPath = Path.GetFullPath(".") + "\\steam_appid.txt";
            if(!File.Exists(appIdPath)) //Steam App ID
            {
                using StreamWriter file = File.CreateText(appIdPath);
                file.WriteLine("STEAM_APP_ID");
            }

            // The batch file changes into the game directory and starts the executable with %1,
            // the path the association's command passes in. An existing runner.bat is left
            // unchanged.
            string runnerPath = Path.GetFullPath(".") + "\\runner.bat";
            if (!File.Exists(runnerPath))
            {
                using StreamWriter file = File.CreateText(runnerPath);
                file.WriteLine("cd " + Path.GetFullPath("."));
                file.WriteLine("start /d \"" + Path.GetFullPath(".") + "\" /b \"\" \"" + Path.GetFullPath(".") + "\\" + Application.productName + ".exe\" %1");
            }

            // Both extensions open through runner.bat and take their icon from the game
            // executable.
            FileAssociations.SetAssociation(
                ReplayGZipFile,
                "replay",
                "ADOFAI Replay GZip File",
                runnerPath,
                Path.GetFullPath(".") + "\\" + Application.productName + ".exe");


            FileAssociations.SetAssociation(
                ReplayBinaryPackage,
                "replay package",
                "ADOFAI Replay Binary Package",
                runnerPath,
                Path.GetFullPath(".") + "\\" + Application.productName + ".exe");
        }

        public static byte[] ToByteArray(this NativeArray<float> arr)
        {
            NativeSlice<float> slice = new(arr);
            // Reinterprets the floats as raw bytes in native byte order, four per float. Example:
            // 3 floats give 12 bytes.
            NativeSlice<byte> results = slice.SliceConvert<byte>();
            byte[] bytes = new byte[results.Length];
            results.CopyTo(bytes);
            return bytes;
        }
        public static byte[] ToByteArray(this NativeArray<byte> arr)
        {
            byte[] bytes = new byte[arr.Length];
            arr.CopyTo(bytes);
            return bytes;
        }

        public static GameObject[] GetAllGameObjects()
        {
            return Object.FindObjectsOfType<GameObject>();
        }
        /// <summary>
        /// Returns null when reading gameObject throws, instead of passing the exception on.
        /// </summary>
        public static GameObject TryGetGameObject(this Component obj)
        {
            try
            {
                return obj.gameObject;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Shared static map that starts empty; nothing in this class fills it.
        /// </summary>
        public static Dictionary<KeyLabel, KeyCode> KeyLabelToKeyCode = new();
    }
}
