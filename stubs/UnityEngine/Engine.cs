// Stand-in for the part of the Unity engine that runs a game: the frame loop (Awake/OnEnable/Start/Update,
// coroutines, LateUpdate, trigger enter/exit, Destroy at the end of the frame), scene loading by name through
// builders that the host registers, and Instantiate's cloning of a hierarchy's serialized fields.
// Not Unity's code; written from what src/ expects of the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host's handle on the engine stand-in.</summary>
    public static class Engine
    {
        /// <summary>While true, new GameObjects are assets (prefabs): not in the scene, never awake.</summary>
        public static bool BuildingAssets;
        /// <summary>Exceptions thrown by scripts (logged, as Unity does, and kept for the host).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static int FrameCount { get; private set; }

        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> Colliders = new List<Collider>();
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        static readonly List<(Object obj, float at)> _destroy = new List<(Object, float)>();
        static readonly HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static bool _loading;
        static string _pendingScene;

        public static string ActiveScene { get; private set; } = "";
        /// <summary>The project's script execution order: scripts with a lower number start and update first (default 0).</summary>
        public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();
        static List<MonoBehaviour> Ordered() => Behaviours.OrderBy(b => ExecutionOrder.TryGetValue(b.GetType(), out var o) ? o : 0).ToList();
        public static IEnumerable<GameObject> Objects => Live.ToArray();

        /// <summary>Registers the code that builds a scene's objects.</summary>
        public static void RegisterScene(string name, Action build) => _scenes[name] = build;
        internal static void RequestScene(string name)
        {
            if (!_scenes.ContainsKey(name)) throw new ArgumentException($"Scene '{name}' couldn't be loaded: it is not registered");
            _pendingScene = name;
        }

        /// <summary>Replaces the scene now: destroys what is not kept, builds the new one, then wakes it.</summary>
        public static void LoadScene(string name)
        {
            _pendingScene = null;
            foreach (var g in Live.Where(g => g.transform.parent == null && !g._dontDestroy).ToList()) DestroyNow(g);
            _touching.Clear();
            ActiveScene = name;
            _loading = true;
            try { _scenes[name](); }
            finally { _loading = false; }
            foreach (var g in Live.Where(g => g.transform.parent == null).ToList()) ActivateTree(g);
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            FrameCount++;
            Time.Advance();
            foreach (var b in Ordered())
                if (!b._started && b._awoken && b.isActiveAndEnabled)
                {
                    b._started = true;
                    if (Call(b, "Start") is IEnumerator e) b.StartCoroutine(e);
                }
            foreach (var b in Ordered()) if (b._started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (var b in Behaviours.ToList())
            {
                if (!b || !b.gameObject.activeInHierarchy) continue;
                foreach (var c in b._coroutines.ToList())
                {
                    try { if (!c.Step()) b._coroutines.Remove(c); }
                    catch (Exception ex) { b._coroutines.Remove(c); Report(ex); }
                }
            }
            // LateUpdate runs in the order scripts were tracked and ignores ExecutionOrder,
            // whereas Unity's script execution order governs LateUpdate as it does Start and
            // Update.
            foreach (var b in Behaviours.ToList()) if (b._started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            // Triggers are tested once per frame, after LateUpdate, by overlap of world bounding
            // boxes rather than collider shapes, with no Rigidbody needed and no OnTriggerStay
            // sent; in Unity they come from the physics step and need a Rigidbody on one of the
            // two objects.
            Triggers();
            Input.EndFrame();
            foreach (var d in _destroy.Where(d => d.at <= Time.time).ToList()) { _destroy.Remove(d); if (d.obj) DestroyNow(d.obj); }
            if (_pendingScene != null) LoadScene(_pendingScene);
        }

        internal static void Report(Exception ex)
        {
            if (ex is TargetInvocationException t && t.InnerException != null) ex = t.InnerException;
            Errors.Add(ex);
            Debug.LogException(ex);
        }

        /// <summary>Calls a life cycle message (any visibility) if the script has it.</summary>
        internal static object Call(MonoBehaviour b, string method, params object[] args)
        {
            var m = Find(b.GetType(), method, args.Length);
            if (m == null) return null;
            try { return m.Invoke(b, args.Length == 0 ? null : args); }
            catch (Exception ex) { Report(ex); return null; }
        }

        static MethodInfo Find(Type type, string method, int argc)
        {
            lock (_methods)
            {
                if (_methods.TryGetValue((type, method), out var found)) return found;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == argc);
                return _methods[(type, method)] = found;
            }
        }

        internal static void Register(GameObject g) { g._registered = true; Live.Add(g); }

        internal static void Track(Component c)
        {
            if (c is MonoBehaviour b) Behaviours.Add(b);
            if (c is Collider col) Colliders.Add(col);
        }

        /// <summary>Awake (once) and OnEnable for one component of an active object.</summary>
        internal static void Activate(GameObject g, Component c)
        {
            if (_loading || !(c is MonoBehaviour b) || !g.activeInHierarchy || !b) return;
            if (!b._awoken) { b._awoken = true; Call(b, "Awake"); }
            if (b.enabled && !b._enabledCalled && g.activeInHierarchy) { b._enabledCalled = true; Call(b, "OnEnable"); }
        }

        internal static void ActivateTree(GameObject g)
        {
            if (_loading || !g.activeInHierarchy) return;
            foreach (var c in g._components.ToList()) Activate(g, c);
            foreach (Transform t in g.transform) ActivateTree(t.gameObject);
        }

        internal static void DeactivateTree(GameObject g)
        {
            foreach (var b in g._components.OfType<MonoBehaviour>().ToList())
            {
                b.StopAllCoroutines();
                if (b._enabledCalled) { b._enabledCalled = false; Call(b, "OnDisable"); }
            }
            foreach (Transform t in g.transform) DeactivateTree(t.gameObject);
        }

        internal static void Destroy(Object o, bool now)
        {
            if (now) DestroyNow(o); else _destroy.Add((o, Time.time));
        }
        internal static void DestroyLater(Object o, float t) => _destroy.Add((o, Time.time + t));

        static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy) DeactivateTree(g);
                Wipe(g);
                g.transform.SetParentRaw(null);
            }
            else if (o is Component orphan && ReferenceEquals(orphan._gameObject, null)) orphan._destroyed = true;
            else if (o is Component c)
            {
                if (c is MonoBehaviour b && c.gameObject.activeInHierarchy)
                {
                    b.StopAllCoroutines();
                    if (b._enabledCalled) { b._enabledCalled = false; Call(b, "OnDisable"); }
                }
                if (c is MonoBehaviour d && d._awoken) Call(d, "OnDestroy");
                c.gameObject._components.Remove(c);
                Untrack(c);
            }
            else o._destroyed = true;
        }

        static void Wipe(GameObject g)
        {
            foreach (Transform t in g.transform) Wipe(t.gameObject);
            foreach (var b in g._components.OfType<MonoBehaviour>().ToList()) if (b._awoken) Call(b, "OnDestroy");
            foreach (var c in g._components) Untrack(c);
            g._destroyed = true;
            Live.Remove(g);
        }

        static void Untrack(Component c)
        {
            c._destroyed = true;
            if (c is MonoBehaviour b) { b.StopAllCoroutines(); Behaviours.Remove(b); }
            if (c is Collider col) Colliders.Remove(col);
        }

        static void Triggers()
        {
            var receivers = Colliders.Where(c => c.enabled && c.gameObject.activeInHierarchy && c.gameObject._components.OfType<MonoBehaviour>()
                .Any(b => Find(b.GetType(), "OnTriggerEnter", 1) != null || Find(b.GetType(), "OnTriggerExit", 1) != null)).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var r in receivers)
            {
                var rb = r.WorldBounds();
                foreach (var o in Colliders)
                {
                    if (o == r || !(o.isTrigger || r.isTrigger) || !o.enabled || !o.gameObject.activeInHierarchy || o.gameObject == r.gameObject) continue;
                    if (Overlap(rb, o.WorldBounds())) now.Add((r, o));
                }
            }
            // As in Unity, a collider deactivated or destroyed inside a trigger sends no exit.
            foreach (var p in _touching.Where(p => !now.Contains(p) && Touchable(p.Item1) && Touchable(p.Item2)).ToList()) Send(p.Item1, "OnTriggerExit", p.Item2);
            foreach (var p in now.Where(p => !_touching.Contains(p)).ToList()) Send(p.Item1, "OnTriggerEnter", p.Item2);
            _touching.Clear();
            _touching.UnionWith(now);
        }

        static bool Touchable(Collider c) => c && c.enabled && c.gameObject.activeInHierarchy;

        static void Send(Collider to, string message, Collider other)
        {
            if (!to || !other) return;
            foreach (var b in to.gameObject._components.OfType<MonoBehaviour>().ToList()) if (b.isActiveAndEnabled) Call(b, message, other);
        }

        static bool Overlap(Bounds a, Bounds b) =>
            Math.Abs(a.center.x - b.center.x) < a.extents.x + b.extents.x &&
            Math.Abs(a.center.y - b.center.y) < a.extents.y + b.extents.y &&
            Math.Abs(a.center.z - b.center.z) < a.extents.z + b.extents.z;

        /// <summary>Instantiate: a copy of an asset, or of a hierarchy with its serialized fields.</summary>
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return original.CloneAsset();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool assets = BuildingAssets;
            BuildingAssets = false;
            var root = CloneTree(source, map);
            BuildingAssets = assets;
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, from.GetType(), map);
            root.transform.SetParentRaw(parent);
            root.transform.localPosition = source.transform.localPosition;
            root.transform.localRotation = source.transform.localRotation;
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            ActivateTree(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject g, Dictionary<object, object> map)
        {
            var copy = new GameObject(g.name) { tag = g.tag, layer = g.layer };
            copy._activeSelf = g._activeSelf;
            map[g] = copy;
            map[g.transform] = copy.transform;
            copy.transform.localPosition = g.transform.localPosition;
            copy.transform.localRotation = g.transform.localRotation;
            copy.transform.localScale = g.transform.localScale;
            if (g.transform is RectTransform r) ((RectTransform)copy.transform).sizeDelta = r.sizeDelta;
            foreach (var c in g._components.Where(c => !(c is Transform)))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                if (n is Behaviour nb) nb.enabled = ((Behaviour)c).enabled;
                copy.AttachComponent(n);
                map[c] = n;
            }
            foreach (Transform t in g.transform) CloneTree(t.gameObject, map).transform.SetParentRaw(copy.transform);
            return copy;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A field counts as serialized when it is public, marked SerializeField,
                    // declared in this stub's own assembly, or held by a plain (non-Object) class
                    // whatever its visibility; Unity serializes only public or SerializeField
                    // fields, so private fields of nested classes are copied here but left at
                    // their initial values by Unity.
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField)) || !(from is Object) || t.Assembly == typeof(Engine).Assembly) && !f.IsNotSerialized;
                    if (serialized && !f.IsInitOnly) f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
                }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || depth > 8) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v.GetType().IsValueType) return v;
            if (v is Array a)
            {
                var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in list) n.Add(CopyValue(e, map, depth + 1));
                return n;
            }
            if (v.GetType().IsSerializable && !(v is Delegate) && !(v is IDictionary) && v.GetType().GetConstructor(Type.EmptyTypes) != null)
            {
                var n = Activator.CreateInstance(v.GetType());
                CopyFields(v, n, v.GetType(), map);
                return n;
            }
            // A dictionary, a delegate or a class not marked Serializable ends up here and is
            // shared by reference between original and clone; Unity serializes none of these, so
            // its clone keeps whatever its own field initializer made.
            return v;
        }
    }
}
