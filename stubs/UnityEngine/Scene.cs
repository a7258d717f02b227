// Stand-in for the Unity engine's scene manager: scenes are names (their content is not built here); a load
// takes effect at once.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public Scene(string name) { this.name = name; }
        public string name { get; }
        public bool isLoaded => SceneManager.loaded.Contains(name);
    }

    public static class SceneManager
    {
        internal static string activeName = "";
        internal static readonly List<string> loaded = new List<string> { "" };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(activeName);
        public static Scene GetSceneByName(string name) => new Scene(name);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// Single: the objects of every loaded scene (not kept by DontDestroyOnLoad) are destroyed and the new
        /// scene becomes the active one. Then sceneLoaded is raised.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                Unload(g => g.scene != StandIn.DontDestroyScene);
                loaded.Clear();
                activeName = sceneName;
            }
            if (!loaded.Contains(sceneName)) loaded.Add(sceneName);
            sceneLoaded?.Invoke(new Scene(sceneName), mode);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Unload(g => g.scene == sceneName);
            loaded.Remove(sceneName);
            if (activeName == sceneName) activeName = loaded.LastOrDefault() ?? "";
            return new AsyncOperation();
        }

        private static void Unload(System.Func<GameObject, bool> which)
        {
            foreach (var g in StandIn.objects.Where(g => g.transform.parent == null && which(g)).ToArray())
                if (!g.destroyed) g.Kill();
        }
    }
}
