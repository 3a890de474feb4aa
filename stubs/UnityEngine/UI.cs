// Stand-in for Unity's events and UI (uGUI) components: they hold their state and call their
// listeners; nothing is drawn. The host program plays the user's clicks through them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);

        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in _listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Slider : Selectable
    {
        private float _value;

        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        /// <summary>
        /// Clamped to 0..1; a change calls the listeners.
        /// </summary>
        public float value
        {
            get => _value;
            set
            {
                float old = _value;
                SetValueWithoutNotify(value);
                if (old != _value)
                {
                    onValueChanged.Invoke(_value);
                }
            }
        }

        public void SetValueWithoutNotify(float input) => _value = Mathf.Clamp01(input);
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }

            public override string ToString() => text;
        }

        public List<OptionData> options { get; set; } = new List<OptionData>();

        /// <summary>
        /// Setting value here neither clamps it to the options nor calls any listener, unlike
        /// Unity's Dropdown, whose value setter does both.
        /// </summary>
        public int value { get; set; }

        public void ClearOptions()
        {
            options.Clear();
            value = 0;
        }

        public void AddOptions(List<string> options) => this.options.AddRange(options.Select(o => new OptionData { text = o }));
    }

    public class GraphicRaycaster : MonoBehaviour
    {
        /// <summary>
        /// Every active RectTransform under the canvas whose anchor box, composed up to the canvas
        /// as the whole screen, holds the pointer.
        /// </summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Hit(transform, 0, 0, Screen.width, Screen.height, eventData.position, resultAppendList);
        }

        /// <summary>
        /// Reports every active RectTransform, whether or not it carries a Graphic, in tree order
        /// with parents before children. Unity's GraphicRaycaster reports only raycast-target
        /// Graphics, sorted front to back.
        /// </summary>
        private static void Hit(Transform parent, float left, float bottom, float right, float top, Vector2 point, List<RaycastResult> results)
        {
            foreach (Transform child in parent._children.Where(c => c.gameObject.activeSelf))
            {
                float l = left, b = bottom, r = right, t = top;
                if (child is RectTransform rect)
                {
                    l = left + rect.anchorMin.x * (right - left) + rect.offsetMin.x;
                    r = left + rect.anchorMax.x * (right - left) + rect.offsetMax.x;
                    b = bottom + rect.anchorMin.y * (top - bottom) + rect.offsetMin.y;
                    t = bottom + rect.anchorMax.y * (top - bottom) + rect.offsetMax.y;
                    if (point.x >= l && point.x <= r && point.y >= b && point.y <= t)
                    {
                        results.Add(new RaycastResult { gameObject = child.gameObject });
                    }
                }
                Hit(child, l, b, r, t, point, results);
            }
        }
    }
}
