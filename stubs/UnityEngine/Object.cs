// Stand-in for the Unity engine: objects, game objects and their components, plain (no native side).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string _name = "";

        public virtual string name { get => _name; set => _name = value; }

        // A destroyed object compares equal to null, as in the engine.
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Destroyed at the end of the current (or next) frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj) && !StandIn.destroyQueue.Contains(obj)) StandIn.destroyQueue.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) obj.Kill();
        }

        internal virtual void Kill() => destroyed = true;
        internal Object Clone() => (Object)MemberwiseClone();

        public static void DontDestroyOnLoad(Object target)
        {
            // For a child object the stub moves its whole root to the kept scene; Unity applies
            // this only to root objects or components on them.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.Root.scene = StandIn.DontDestroyScene;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
            => StandIn.AllObjects.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.Cast<Object>().Prepend(g)).OfType<T>().ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>
        /// A game object (or a component's object) is copied with its children and components; references
        /// between them are pointed at the copies, then the copies wake up. Other objects are copied as they are.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject go = original as GameObject ?? (original as Component)?.gameObject;
            // Other objects are cloned shallowly and keep their name, while Unity adds a (Clone)
            // suffix to these copies as well.
            if (go == null) return (T)original.Clone();
            var map = new Dictionary<Object, Object>();
            GameObject copy = go.Copy(map);
            copy.name = go.name + "(Clone)";
            foreach (var c in map.Values.OfType<Component>())
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(c) is Object v && map.TryGetValue(v, out var nv))
                            f.SetValue(c, nv);
            if (parent != null) copy.transform.SetParent(parent, false);
            if (copy.activeInHierarchy) copy.Propagate(true);
            return (T)map[original];
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal string scene;
        internal Transform _transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            scene = SceneManagement.SceneManager.activeName;
            StandIn.objects.Add(this);
            _transform = new Transform { gameObject = this };
            components.Add(_transform);
        }

        public Transform transform => _transform;
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);
        internal GameObject Root => _transform.parent == null ? this : _transform.parent.gameObject.Root;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Creates the component; Awake (then OnEnable) run at once if the object is active.</summary>
        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            if (c is INeedsRect && !(_transform is RectTransform)) ToRect();
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy) c.Activate(true);
            return c;
        }

        // UI components live on a RectTransform: the plain Transform is swapped for one.
        private void ToRect()
        {
            var old = _transform;
            var rect = new RectTransform { gameObject = this };
            old.CopyTo(rect);
            components[components.IndexOf(old)] = rect;
            _transform = rect;
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Propagate(value);
        }

        internal void Propagate(bool on)
        {
            foreach (var c in components.ToArray()) c.Activate(on);
            foreach (var child in _transform.children.ToArray())
                if (child.gameObject.active) child.gameObject.Propagate(on);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>This object's components and those of its active children, depth first.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>(components.OfType<T>());
            foreach (var child in _transform.children)
                if (child.gameObject.activeInHierarchy) found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return found.ToArray();
        }

        public static GameObject Find(string name)
            => StandIn.AllObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        internal override void Kill()
        {
            if (activeInHierarchy) Propagate(false);
            foreach (var child in _transform.children.ToArray()) child.gameObject.Kill();
            foreach (var c in components.ToArray()) c.Kill();
            destroyed = true;
            _transform.SetParent(null);
            StandIn.objects.Remove(this);
        }

        internal GameObject Copy(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name) { active = active, layer = layer };
            map[this] = copy;
            copy.components.Clear();
            foreach (var c in components)
            {
                // MemberwiseClone copies every field as it stands, so a list or array field is
                // shared by the original and the copy; Unity's Instantiate copies through
                // serialization, so serialized lists and arrays come out as separate copies.
                var cc = (Component)c.Clone();
                cc.gameObject = copy;
                cc.Cloned();
                copy.components.Add(cc);
                map[c] = cc;
            }
            copy._transform = (Transform)map[_transform];
            foreach (var child in _transform.children)
                child.gameObject.Copy(map)._transform.SetParent(copy._transform, false);
            return copy;
        }
    }

    // Marks the components that want a RectTransform on their object.
    internal interface INeedsRect { }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject?.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        /// <summary>The object became active (or inactive) in the hierarchy.</summary>
        internal virtual void Activate(bool on) { }

        /// <summary>This is a fresh copy made by Instantiate.</summary>
        internal virtual void Cloned() { }

        internal override void Kill()
        {
            gameObject?.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy) Enabled(value);
            }
        }

        internal virtual void Enabled(bool on) { }
    }

    /// <summary>
    /// Script base: the engine's messages (Awake, OnEnable, Start, Update, LateUpdate, OnPostRender, OnDisable,
    /// OnDestroy) are found by name at any access level and called by reflection; an exception is logged.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool awoken, started;

        internal void Send(string message)
        {
            var key = (GetType(), message);
            if (!Messages.TryGetValue(key, out var m))
            {
                for (Type t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[key] = m;
            }
            if (m == null) return;
            try
            {
                // Any message that returns an enumerator is run as a coroutine here; in Unity only
                // some messages, such as Start, may be coroutines, and Awake may not.
                if (m.Invoke(this, null) is System.Collections.IEnumerator routine) StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal override void Activate(bool on)
        {
            if (on && !awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (enabled && awoken) Enabled(on);
            if (!on) StopAllCoroutines();
        }

        internal override void Enabled(bool on) => Send(on ? "OnEnable" : "OnDisable");

        internal override void Cloned()
        {
            awoken = started = false;
        }

        internal override void Kill()
        {
            if (gameObject != null && gameObject.activeInHierarchy && awoken && enabled) Enabled(false);
            if (awoken) Send("OnDestroy");
            StopAllCoroutines();
            base.Kill();
        }

        /// <summary>Runs the routine up to its first yield now; the scheduler in StandIn.Frame resumes it.</summary>
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            StandIn.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines() => StandIn.coroutines.ForEach(c => { if (c.owner == this) c.done = true; });
    }
}
