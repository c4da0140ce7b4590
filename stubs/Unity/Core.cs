// Stand-in for UnityEngine's object model, hierarchy, messages and frame loop: only what the plug-in,
// the other stand-ins and the host call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        [NonSerialized] internal bool _destroyed;

        public string name
        {
            get => Named._name;
            set => Named._name = value;
        }

        // A component is named after its GameObject.
        private Object Named => this is Component c ? c.gameObject : this;

        public static implicit operator bool(Object obj) => !IsNull(obj);

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;

        public override int GetHashCode() => base.GetHashCode();

        private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj._destroyed;

        /// <summary>
        /// Destroys at once in this stub, whereas Unity waits until after the current Update loop.
        /// No OnDisable or OnDestroy message is sent here either.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject go:
                    go.transform._parent?._children.Remove(go.transform);
                    go.Kill();
                    break;
                case Component c:
                    c.gameObject._components.Remove(c);
                    c._destroyed = true;
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var root = CopyTree(source, null, map, pairs);
            foreach (var (from, to) in pairs)
                CopyFields(from, to, map);
            root.transform.localPosition = position;
            root.transform.localRotation = rotation;
            if (root.activeInHierarchy) root.AwakeTree();
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map,
            List<(Component, Component)> pairs)
        {
            // Every copy keeps its source's name in this stub, whereas Unity appends "(Clone)" to
            // the name of the instantiated root.
            var go = new GameObject(source.name) { layer = source.layer, _activeSelf = source._activeSelf };
            go.transform._parent = parent;
            parent?._children.Add(go.transform);
            map[source] = go;
            foreach (var c in source._components)
            {
                var copy = c is Transform ? go.transform : go.Attach(c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in source.transform._children)
                CopyTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        // Public fields of any class and every field of the stand-in classes, except [NonSerialized];
        // only values, strings, arrays and engine objects, pointed at their copies inside the hierarchy.
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Unity's Instantiate also copies [SerializeField] private fields of user classes,
            // lists and serializable nested classes. This stub skips all of those.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                       BindingFlags.DeclaredOnly;
            for (var type = from.GetType(); type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(flags))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) ||
                        !(field.IsPublic || type.Assembly == typeof(Object).Assembly))
                        continue;
                    var fieldType = field.FieldType;
                    var value = field.GetValue(from);
                    if (fieldType.IsArray && value != null)
                    {
                        var array = (Array)((Array)value).Clone();
                        for (var i = 0; i < array.Length; i++)
                            array.SetValue(Remap(array.GetValue(i), map), i);
                        value = array;
                    }
                    else if (typeof(Object).IsAssignableFrom(fieldType))
                        value = Remap(value, map);
                    else if (!fieldType.IsValueType && fieldType != typeof(string))
                        continue;
                    field.SetValue(to, value);
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map) =>
            value is Object o && map.TryGetValue(o, out var copy) ? copy : value;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { _gameObject = this };
            _components.Add(transform);
            Live.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            var was = activeInHierarchy;
            _activeSelf = value;
            if (!was && activeInHierarchy) AwakeTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var c = Attach(componentType);
            if (activeInHierarchy) c.Awaken();
            return c;
        }

        internal Component Attach(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c._gameObject = this;
            _components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
                if (c is T found) return found;
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in _components)
                if (c is T t) found.Add(t);
            foreach (var child in transform._children)
                child.gameObject.Collect(found, includeInactive);
        }

        // Awake for every component not yet awake, here and in the active children.
        internal void AwakeTree()
        {
            foreach (var c in _components.ToArray())
                c.Awaken();
            foreach (var child in transform._children.ToArray())
                if (child.gameObject._activeSelf) child.gameObject.AwakeTree();
        }

        internal void Kill()
        {
            Live.Remove(this);
            foreach (var child in transform._children)
                child.gameObject.Kill();
            foreach (var c in _components)
                c._destroyed = true;
            _destroyed = true;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;
        [NonSerialized] private bool _awoken;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t._parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// Only Awake is sent. Unity follows Awake with OnEnable on an enabled behaviour, and this
        /// stub never sends OnEnable.
        /// </summary>
        internal void Awaken()
        {
            if (_awoken || _destroyed) return;
            _awoken = true;
            Messages.Send(this, "Awake");
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool _started;

        public bool enabled { get; set; } = true;

        internal bool Runs => !_destroyed && enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // There are no coroutines here.
        public void StopAllCoroutines()
        {
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity sends Awake and OnEnable to a newly created ScriptableObject. This stub only
        /// constructs the instance and sends neither.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Camera : Behaviour
    {
    }

    public class Animator : Behaviour
    {
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// Matches a direct child by exact name only. Unity's Find also accepts a slash-separated
        /// path such as "a/b" to reach deeper descendants, which this stub does not follow.
        /// </summary>
        public Transform Find(string n) => _children.Find(c => c.name == n);

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            var wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            var rot = rotation;
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            if (!wasActive && gameObject.activeInHierarchy) gameObject.AwakeTree();
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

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

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point) => localToWorldMatrix.MultiplyPoint3x4(point);
        public Vector3 InverseTransformPoint(Vector3 point) => worldToLocalMatrix.MultiplyPoint3x4(point);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    // Ours: the host and the tests drive frames with it.
    public static class PlayerLoop
    {
        public static void Run(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            var behaviours = new List<Behaviour>();
            foreach (var go in GameObject.Live)
                if (go.activeInHierarchy)
                    foreach (var c in go._components)
                        if (c is Behaviour b && b.enabled) behaviours.Add(b);

            foreach (var b in behaviours)
            {
                if (!b.Runs || b._started) continue;
                b._started = true;
                Messages.Send(b, "Start");
            }
            foreach (var b in behaviours)
                if (b.Runs && b._started) Messages.Send(b, "Update");
            foreach (var b in behaviours)
                if (b.Runs && b._started) Messages.Send(b, "LateUpdate");
        }

        public static void Reset()
        {
            foreach (var go in GameObject.Live.ToArray())
                Object.Destroy(go);
            Time.time = 0f;
            Time.deltaTime = 0f;
        }
    }

    // Unity's messages, found by name on the runtime class or its bases, private ones too.
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Found = new Dictionary<(Type, string), MethodInfo>();

        public static void Send(Component target, string message)
        {
            var key = (target.GetType(), message);
            if (!Found.TryGetValue(key, out var method))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                           BindingFlags.DeclaredOnly;
                for (var type = key.Item1; method == null && type != null; type = type.BaseType)
                    method = type.GetMethod(message, flags, null, Type.EmptyTypes, null);
                Found[key] = method;
            }
            if (method != null) ((Action)Delegate.CreateDelegate(typeof(Action), target, method))();
        }
    }
}
