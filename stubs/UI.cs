// Stand-in for Unity's UI packages (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems,
// TMPro): the components and events that the scripts in src/ and the example call, written from
// those callers. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) { foreach (var call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
        public Camera pressEventCamera; // null: a Screen Space Overlay canvas
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class InputField : MonoBehaviour
    {
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public int caretPosition;
        string m_Text = "";

        /// <summary>A change fires onValueChanged; the caret stays, within the new text.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                caretPosition = Math.Min(caretPosition, value.Length);
                onValueChanged.Invoke(value);
            }
        }
    }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout;
        public float preferredHeight = -1;
        public float preferredWidth = -1;
    }

    /// <summary>
    /// Scrolls its content inside its viewport: 1 shows the content's top, 0 its bottom.
    /// </summary>
    public class ScrollRect : MonoBehaviour
    {
        public bool vertical = true;
        public RectTransform viewport;
        public RectTransform content;

        float Hidden => content.rect.height - viewport.rect.height;
        float ContentBottom => content.localPosition.y + content.rect.yMin;

        public float verticalNormalizedPosition
        {
            get => Hidden <= 0 ? (viewport.rect.yMin > ContentBottom ? 1 : 0) : (viewport.rect.yMin - ContentBottom) / Hidden;
            set => content.localPosition.y += viewport.rect.yMin - value * Hidden - ContentBottom;
        }
    }

    /// <summary>
    /// The list's layout: stacks the visible children that don't ignore layout top down, each at
    /// its LayoutElement's preferred size where one is set, and fits its own height to them, as
    /// the scene's layout group and content size fitter do together.
    /// </summary>
    public class VerticalLayoutGroup : MonoBehaviour
    {
        internal void Rebuild()
        {
            var self = (RectTransform)transform;
            var items = self.children.Where(c => c.gameObject.activeSelf && c.GetComponent<LayoutElement>()?.ignoreLayout != true)
                .Cast<RectTransform>().ToList();
            foreach (var item in items)
            {
                var element = item.GetComponent<LayoutElement>();
                if (element?.preferredWidth >= 0) item.sizeDelta.x = element.preferredWidth;
                if (element?.preferredHeight >= 0) item.sizeDelta.y = element.preferredHeight;
            }
            self.sizeDelta.y = items.Sum(item => item.rect.height);
            Rect area = self.rect;
            float top = area.yMax;
            foreach (var item in items)
            {
                Rect r = item.rect;
                item.localPosition = new Vector3(area.x + area.width / 2 + (item.pivot.x - 0.5f) * r.width, top - (1 - item.pivot.y) * r.height, 0);
                top -= r.height;
            }
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) => Rebuild(layoutRoot);

        static void Rebuild(Transform t)
        {
            foreach (Transform child in t.children) Rebuild(child);
            t.GetComponent<VerticalLayoutGroup>()?.Rebuild();
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text = "";
        public void SetText(string sourceText) => text = sourceText;
    }
}
