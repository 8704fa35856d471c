// Stand-in for Unity (UnityEngine): not the engine, only the objects, components and hierarchy
// that the scripts in src/ and the example call, written from those callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        [NonSerialized] internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (IsNull(a) && IsNull(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        /// <summary>
        /// Copies the whole hierarchy with its components and field values; references that lead
        /// inside the original lead to the copies. The copy keeps the original's active state.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, map);
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            if (copy.activeInHierarchy) GameObject.Enable(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components.Skip(1))
                map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in original.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        // Serialized fields only: the engine's own bookkeeping (declared on the base classes or
        // marked NonSerialized) stays as the new object has it, and events start with no listener.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Private fields are copied unless marked NonSerialized. Unity, unlike this stub,
            // copies a private field only when it is serialized, for instance with SerializeField,
            // and leaves the others at their defaults.
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    object value = f.GetValue(from);
                    if (value is Object o && map.TryGetValue(o, out Object mapped)) value = mapped;
                    else if (value is Events.UnityEventBase) value = Activator.CreateInstance(value.GetType());
                    f.SetValue(to, value);
                }
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            // A Component passed here is ignored, and only a GameObject is queued. Unity, unlike
            // this stub, removes that component from its GameObject at the end of the frame.
            if (obj is GameObject go) Engine.pendingDestroy.Add(go);
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] Transform _transform;
        [NonSerialized] bool _activeSelf;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            _activeSelf = active;
            // Every object here is a UI object, so each carries a RectTransform.
            _transform = (Transform)Attach(new RectTransform());
        }

        public Transform transform => _transform;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour b) Engine.behaviours.Add(b);
            return c;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            if (typeof(Transform).IsAssignableFrom(typeof(T))) return (T)(Component)transform;
            var c = (T)Attach(new T());
            if (c is MonoBehaviour b && activeInHierarchy) b.Enable();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) Changed(this, value);
        }

        internal static void Changed(GameObject go, bool nowActive)
        {
            if (nowActive) Enable(go); else Disable(go);
        }

        // Awake (the first time) and OnEnable, parents before children, skipping what a callback
        // deactivated meanwhile.
        internal static void Enable(GameObject go)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                if (go.activeInHierarchy) b.Enable();
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeInHierarchy) Enable(child.gameObject);
        }

        internal static void Disable(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Disable(child.gameObject);
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) b.Disable();
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
    }

    public class Behaviour : Component { }

    /// <summary>
    /// The engine finds the magic methods (Awake, OnEnable, Start, Update, OnDisable, OnDestroy,
    /// OnApplicationPause) by name, private or not, as Unity does.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, enabledNow, started;
        [NonSerialized] internal readonly CancellationTokenSource destroyToken = new CancellationTokenSource();

        public CancellationToken destroyCancellationToken => destroyToken.Token;

        internal void Enable()
        {
            if (!awoken) { awoken = true; Engine.Send(this, "Awake"); }
            if (!enabledNow && !destroyed && gameObject.activeInHierarchy) { enabledNow = true; Engine.Send(this, "OnEnable"); }
        }

        internal void Disable()
        {
            if (enabledNow) { enabledNow = false; Engine.Send(this, "OnDisable"); }
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] Transform _parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent => _parent;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        /// <summary>
        /// No rotation enters lossyScale or position: position is the parent's position plus
        /// localPosition scaled by the parent's lossyScale. Unity, unlike this stub, also turns the
        /// child's offset and scale by the parents' rotation.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? localScale : Scale(_parent.lossyScale, localScale);
        public Vector3 position => _parent == null ? localPosition : _parent.position + Scale(_parent.lossyScale, localPosition);
        static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 world = position, scale = lossyScale;
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                Vector3 s = parent == null ? new Vector3(1, 1, 1) : parent.lossyScale;
                Vector3 origin = parent == null ? default : parent.position;
                localPosition = new Vector3((world.x - origin.x) / s.x, (world.y - origin.y) / s.y, (world.z - origin.z) / s.z);
                localScale = new Vector3(scale.x / s.x, scale.y / s.y, scale.z / s.z);
            }
            if (was != gameObject.activeInHierarchy) GameObject.Changed(gameObject, !was);
        }

        public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            List<Transform> list = _parent.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    }

    /// <summary>
    /// Unity's rules: the rect is sizeDelta plus the parent's size between the anchors, placed
    /// around the pivot; anchoredPosition is the pivot's offset from the anchor point.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);

        Rect ParentRect => parent is RectTransform p ? p.rect : default;

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float w = sizeDelta.x + p.width * (anchorMax.x - anchorMin.x);
                float h = sizeDelta.y + p.height * (anchorMax.y - anchorMin.y);
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        Vector2 AnchorPoint
        {
            get
            {
                Rect p = ParentRect;
                return new Vector2(p.x + p.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                                   p.y + p.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorPoint;
            set
            {
                Vector2 a = AnchorPoint;
                localPosition = new Vector3(a.x + value.x, a.y + value.y, localPosition.z);
            }
        }
    }
}
