// Stand-in for the Unity engine: the built-in components (transforms, cameras, canvases, renderers) and asset bundles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Holds the parent and children; position is kept as it is set (no matrices here).</summary>
    public class Transform : Component
    {
        private Transform _parent;
        internal List<Transform> children = new List<Transform>();

        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        public Vector3 localEulerAngles { get; set; }
        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (!gameObject.destroyed && was != gameObject.activeInHierarchy) gameObject.Propagate(!was);
        }

        /// <summary>A child by name, or by a path of names separated by '/'.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
                if ((t = t?.children.FirstOrDefault(c => c.gameObject.name == part)) == null) return null;
            return t;
        }

        internal void CopyTo(Transform t)
        {
            t.position = position;
            t.localScale = localScale;
            t.localEulerAngles = localEulerAngles;
            t._parent = _parent;
            t.children = children;
            if (_parent != null) _parent.children[_parent.children.IndexOf(this)] = t;
            children.ForEach(c => c._parent = t);
        }

        internal override void Cloned()
        {
            _parent = null;
            children = new List<Transform>();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    }

    public enum CameraClearFlags { Skybox = 1, Depth = 3 }

    /// <summary>Draws nothing: its target texture stays blank. Its object's scripts get OnPostRender each frame.</summary>
    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public bool allowHDR { get; set; } = true;
        public RenderTexture targetTexture { get; set; }
        public Rect pixelRect => targetTexture != null ? new Rect(0, 0, targetTexture.width, targetTexture.height) : new Rect(0, 0, Screen.width, Screen.height);
        public float aspect => pixelRect.width / pixelRect.height;

        /// <summary>The first enabled camera on an active object named "Main Camera" (the engine's tag), else the first enabled one.</summary>
        public static Camera main
        {
            get
            {
                var all = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                return all.FirstOrDefault(c => c.name == "Main Camera") ?? all.FirstOrDefault();
            }
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera }

    public class Canvas : Behaviour, INeedsRect
    {
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public RenderMode renderMode { get; set; }

        /// <summary>Layout is not computed here, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        private Material _material;
        public Material material { get => _material ??= new Material(); set => _material = value; }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public struct LayerMask
    {
        private static readonly string[] Builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Builtin, layerName);
    }

    /// <summary>
    /// The mod's bundle is an engine asset and is not shipped: every asset is a blank placeholder (a game object
    /// named after the asset, outside any scene, for game objects; a new empty object for other types).
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path) => new AssetBundle { name = System.IO.Path.GetFileName(path) };

        public T LoadAsset<T>(string name) where T : Object
        {
            if (!_assets.TryGetValue(name, out var asset))
            {
                if (typeof(T) == typeof(GameObject))
                {
                    var go = new GameObject(System.IO.Path.GetFileNameWithoutExtension(name));
                    StandIn.objects.Remove(go);
                    asset = go;
                }
                else asset = (Object)Activator.CreateInstance(typeof(T), true);
                _assets[name] = asset;
            }
            return asset as T;
        }
    }
}

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour { }
}
