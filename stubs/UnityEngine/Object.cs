// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform, Behaviour):
// a real hierarchy with names, tags, layers, Find, GetComponent*, AddComponent, SetActive, Instantiate that clones
// the serialized fields of a hierarchy, and Destroy at the end of the frame. Written from the calls in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float a, float b) { } }
    /// <summary>
    /// The Type argument is dropped and AddComponent never reads it, unlike Unity, which adds the
    /// required component when the requiring one is added.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }

    /// <summary>Base of every engine object. A destroyed object compares equal to null.</summary>
    public class Object
    {
        static int _nextId;
        readonly int _id = ++_nextId;
        internal bool _destroyed;
        public string name { get; set; } = "";
        public int GetInstanceID() => _id;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = !a, bn = !b;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && !this;
        public override int GetHashCode() => _id;
        public override string ToString() => name;

        public static void Destroy(Object o) { if (o) Engine.Destroy(o, false); }
        public static void Destroy(Object o, float t) { if (o) Engine.DestroyLater(o, t); }
        public static void DestroyImmediate(Object o) { if (o) Engine.Destroy(o, true); }
        public static void DestroyObject(Object o) => Destroy(o);
        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            // Marks the root of a child object's hierarchy, unlike Unity, which applies
            // DontDestroyOnLoad only to root objects and warns for others.
            if (go) go.transform.root.gameObject._dontDestroy = true;
        }

        /// <summary>Copy of a non-hierarchy asset (material, mesh, ...).</summary>
        protected internal virtual Object CloneAsset() { var c = (Object)MemberwiseClone(); c._destroyed = false; return c; }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, null, null);
        /// <summary>
        /// worldPositionStays is ignored, so this matches Instantiate(original, parent); in Unity,
        /// false keeps the original's local position and rotation under the new parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.Clone(original, parent, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            if (typeof(GameObject) == typeof(T)) return Engine.Live.Where(g => g.activeInHierarchy).Cast<T>().ToArray();
            return Engine.Live.Where(g => g.activeInHierarchy).SelectMany(g => g._components).OfType<T>().ToArray();
        }
    }

    /// <summary>A scene object: a named node of the hierarchy holding components.</summary>
    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true, _dontDestroy, _registered;
        internal readonly bool _isAsset;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _isAsset = Engine.BuildingAssets;
            // Gives every object a RectTransform, unlike Unity, which gives a new GameObject a
            // plain Transform.
            transform = new RectTransform();
            AttachComponent(transform);
            if (!_isAsset) Engine.Register(this);
            foreach (var t in components) AddComponent(t);
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }

        internal void AttachComponent(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
            if (_registered) Engine.Track(c);
        }

        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t);
            AttachComponent(c);
            if (_registered && activeInHierarchy) Engine.Activate(this, c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (!_registered) return;
            if (!was && activeInHierarchy) Engine.ActivateTree(this);
            else if (was && !activeInHierarchy) Engine.DeactivateTree(this);
        }

        public bool CompareTag(string t) => tag == t;
        public T GetComponent<T>() => _components.Where(c => c).OfType<T>().FirstOrDefault();
        public Component GetComponent(Type t) => _components.FirstOrDefault(c => c && t.IsInstanceOfType(c));
        public T[] GetComponents<T>() => _components.Where(c => c).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject g, bool inactive, List<T> list)
        {
            if (!inactive && !g.activeInHierarchy) return;
            list.AddRange(g.GetComponents<T>());
            foreach (var c in g.transform._children.ToArray()) Collect(c.gameObject, inactive, list);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.Trim('/').Split('/');
                var root = Engine.Live.FirstOrDefault(g => g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]);
                return root?.transform.Find(string.Join("/", parts.Skip(1)))?.gameObject;
            }
            return Engine.Live.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => Engine.Live.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    /// <summary>A part attached to a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public new string name { get => _gameObject?.name; set => _gameObject.name = value; }
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public bool CompareTag(string t) => _gameObject.tag == t;
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => _gameObject.GetComponent(t);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
    }

    /// <summary>A component that can be switched on and off.</summary>
    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && gameObject != null && gameObject._registered && gameObject.activeInHierarchy && mb._awoken)
                {
                    if (value) Engine.Call(mb, "OnEnable"); else Engine.Call(mb, "OnDisable");
                }
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    /// <summary>Position, rotation and scale of a GameObject, and its place in the hierarchy.</summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> _children = new List<Transform>();
        Transform _parent;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;
        public Transform GetChild(int i) => _children[i];
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();
        public void SetAsLastSibling() { if (_parent != null) { _parent._children.Remove(this); _parent._children.Add(this); } }
        public void SetAsFirstSibling() { if (_parent != null) { _parent._children.Remove(this); _parent._children.Insert(0, this); } }
        public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            Vector3 pos = position; Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            // Restores only position and rotation and leaves localScale as it was, unlike Unity,
            // which also adjusts it to keep the world scale.
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (gameObject._registered)
            {
                if (!was && gameObject.activeInHierarchy) Engine.ActivateTree(gameObject);
                else if (was && !gameObject.activeInHierarchy) Engine.DeactivateTree(gameObject);
            }
        }

        internal void SetParentRaw(Transform p)
        {
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x != 0 ? v.x / s.x : 0, s.y != 0 ? v.y / s.y : 0, s.z != 0 ? v.z / s.z : 0);
        }
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Translate(Vector3 d) => position += rotation * d;
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Rotate(Vector3 euler) => localRotation = localRotation * Quaternion.Euler(euler);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 target) { var d = target - position; if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d); }
        public void LookAt(Transform target) => LookAt(target.position);

        /// <summary>Finds a descendant by name or by a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t._children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string path) => Find(path);
    }

    /// <summary>The transform of a UI element.</summary>
    public class RectTransform : Transform
    {
        /// <summary>
        /// Reads and writes the x and y of localPosition, unlike Unity, where it is measured from
        /// the anchor reference point and depends on anchors and pivot.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// The size comes from sizeDelta alone and ignores anchors and the parent's size, unlike
        /// Unity, where stretched anchors add the parent's span to sizeDelta.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
    }
}
