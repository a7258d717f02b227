using System.Collections;
using UnityEngine;

namespace ReplayLoader
{
    /// <summary>
    /// Loads what the mod's scenes and overlays are built from.
    /// </summary>
    public static class Loader
    {
        /// <summary>
        /// Rebuilds the canvases' layout one frame later, once the text set in this frame has been
        /// measured. Needs the replay UI to run on.
        /// </summary>
        public static void UpdateLayoutNextFrame()
        {
            if (ReplayUI.Instance != null)
                ReplayUI.Instance.StartCoroutine(UpdateLayout());
        }

        private static IEnumerator UpdateLayout()
        {
            yield return null;
            Canvas.ForceUpdateCanvases();
        }
    }

    public static class ReplayAssets
    {
        private static AssetBundle m_assets;

        /// <summary>
        /// The mod's asset bundle, the file "Replay.assetbundle" in the mod folder, loaded on first
        /// use.
        /// </summary>
        public static AssetBundle Assets
            => m_assets ??= AssetBundle.LoadFromFile(System.IO.Path.Combine(global::Replay.Starter.instance.ModEntry.Path, "Replay.assetbundle"));
    }
}
