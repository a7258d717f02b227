// Stand-in for the Unity engine's UI, events and event-system interfaces: plain components that hold their
// values (nothing is drawn); a button's onClick can be invoked by the host.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Only listeners added in code exist here; Unity's UnityEvent also calls the persistent
    /// listeners set in the Inspector.
    /// </summary>
    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke()
        {
            foreach (var call in _calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour, INeedsRect
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The nearest Canvas on this object or above it.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c) return c;
                return null;
            }
        }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class Selectable : MonoBehaviour, INeedsRect
    {
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A copy starts with no listeners of its own.
        internal override void Cloned()
        {
            base.Cloned();
            onClick = new ButtonClickedEvent();
        }
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// Changing minValue or maxValue leaves value as it is in this stub, while Unity's Slider
        /// clamps value again.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        /// <summary>
        /// Setting value only clamps it here, with no rounding to whole numbers and no change
        /// event, both of which Unity's Slider does.
        /// </summary>
        private float _value;
        /// <summary>Kept inside minValue..maxValue.</summary>
        public float value { get => _value; set => _value = System.Math.Max(minValue, System.Math.Min(maxValue, value)); }
    }

    public class GridLayoutGroup : MonoBehaviour, INeedsRect { }

    public class CanvasScaler : MonoBehaviour, INeedsRect
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand }

        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, MiddleCenter }
}
