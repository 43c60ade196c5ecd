// Stand-in for the Unity engine's object model: Object lifetime and equality, GameObject with
// components and activation, Component, Behaviour, MonoBehaviour messages, Transform hierarchy,
// ScriptableObject assets, Instantiate and the object searches. Messages such as Awake, OnEnable,
// OnDisable and OnDestroy are found by name, as the engine does, and called on the behaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        None,
        HideAndDontSave
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public class Object
    {
        private static int _nextInstanceId;
        internal static readonly List<Object> Live = new List<Object>();

        private int _instanceId;
        internal bool Destroyed;

        public Object()
        {
            Register();
        }

        public virtual string name { get; set; } = string.Empty;
        public HideFlags hideFlags { get; set; }

        internal void Register()
        {
            _instanceId = -(++_nextInstanceId * 2);
            Destroyed = false;
            Live.Add(this);
        }

        public int GetInstanceID() => _instanceId;

        internal static void ResetAll()
        {
            Live.Clear();
            _nextInstanceId = 0;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.Destroyed;
            bool bNull = ReferenceEquals(b, null) || b.Destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null) && !exists.Destroyed;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && Destroyed;
        public override int GetHashCode() => _instanceId;

        /// <summary>
        /// Destroys at once: a GameObject takes its components and children with it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            // Unity defers destruction until after the current frame's update loop; here the
            // object is gone, and compares equal to null, as soon as the call returns.
            switch (obj)
            {
                case GameObject gameObject:
                    gameObject.DestroyHierarchy();
                    break;
                case Transform:
                    // Unity logs an error for a Transform instead of throwing.
                    throw new InvalidOperationException("A Transform goes only with its GameObject.");
                case Component component:
                    component.gameObject.RemoveComponent(component);
                    break;
                default:
                    obj.MarkDestroyed();
                    break;
            }
        }

        internal void MarkDestroyed()
        {
            Destroyed = true;
            Live.Remove(this);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            // A null original falls to the default case here and throws a NullReferenceException
            // from MemberwiseClone; Unity throws an ArgumentException.
            switch (original)
            {
                case GameObject gameObject:
                    return (T)(Object)gameObject.Clone(null);
                case Component component:
                    GameObject copy = component.gameObject.Clone(null);
                    return (T)(Object)copy.GetComponents<Component>().ElementAt(component.gameObject.IndexOf(component));
                default:
                    Object clone = (Object)original.MemberwiseClone();
                    clone.Register();
                    clone.name = original.name + "(Clone)";
                    return (T)clone;
            }
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            if (!original)
            {
                throw new ArgumentException("Nothing to copy.");
            }
            return original.Clone(null, position, rotation);
        }

        /// <summary>
        /// Components (or GameObjects) whose object is active in the hierarchy.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            IEnumerable<T> found = Live.OfType<T>().Where(o => o switch
            {
                GameObject g => g.activeInHierarchy,
                Component c => c.gameObject.activeInHierarchy,
                _ => false
            });
            if (sortMode == FindObjectsSortMode.InstanceID)
            {
                found = found.OrderBy(o => o.GetInstanceID());
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            _components.Add(transform);
        }

        public Transform transform { get; }

        /// <summary>
        /// A prefab asset (registered with Resources) is never active in a scene.
        /// </summary>
        public bool activeInHierarchy => _activeSelf && !IsAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Set by Resources.Register on the prefab and everything under it: the object lives
        /// outside the scene, gets no messages and is not found by scene searches. Instantiate
        /// makes scene copies of it.
        /// </summary>
        internal bool IsAsset { get; set; }

        internal void MarkAsset()
        {
            IsAsset = true;
            foreach (Transform child in transform.Children)
            {
                child.gameObject.MarkAsset();
            }
        }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            _components.Add(component);
            if (component is MonoBehaviour behaviour && !IsAsset)
            {
                // Awake runs here even when the GameObject is inactive, and SetActive never sends
                // it later; Unity holds Awake back until the object first becomes active.
                behaviour.SendMessageIfDefined("Awake");
                if (activeInHierarchy && behaviour.enabled && !behaviour.Destroyed)
                {
                    behaviour.SendMessageIfDefined("OnEnable");
                }
            }
            return component;
        }

        internal int IndexOf(Component component) => _components.IndexOf(component);

        public T GetComponent<T>() => (T)(object)_components.FirstOrDefault(c => c is T);

        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject gameObject, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
            {
                return;
            }
            found.AddRange(gameObject._components.OfType<T>());
            foreach (Transform child in gameObject.transform.Children)
            {
                Collect(child.gameObject, found, includeInactive);
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            if (wasActive != activeInHierarchy)
            {
                foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(true).Where(b => b.enabled))
                {
                    if (behaviour.gameObject.activeInHierarchy == activeInHierarchy)
                    {
                        behaviour.SendMessageIfDefined(activeInHierarchy ? "OnEnable" : "OnDisable");
                    }
                }
            }
        }

        internal void RemoveComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                if (activeInHierarchy && behaviour.enabled)
                {
                    behaviour.SendMessageIfDefined("OnDisable");
                }
                behaviour.SendMessageIfDefined("OnDestroy");
            }
            _components.Remove(component);
            component.MarkDestroyed();
        }

        internal void DestroyHierarchy()
        {
            if (Destroyed)
            {
                return;
            }
            foreach (Transform child in transform.Children.ToList())
            {
                child.gameObject.DestroyHierarchy();
            }
            foreach (Component component in _components.Where(c => !(c is Transform)).ToList())
            {
                RemoveComponent(component);
            }
            transform.SetParent(null);
            transform.MarkDestroyed();
            MarkDestroyed();
        }

        /// <summary>
        /// Copies this object, its components and its children. References between objects of the
        /// copied hierarchy are pointed at their copies, as the engine does.
        /// </summary>
        internal GameObject Clone(Transform parent, Vector3? position = null, Quaternion? rotation = null)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneShallow(map, name + "(Clone)");
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Value is Component component && !(component is Transform))
                {
                    RemapFields(component, map);
                }
            }
            copy.transform.SetParent(parent, false);
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
            }
            if (rotation.HasValue)
            {
                copy.transform.rotation = rotation.Value;
            }
            foreach (MonoBehaviour behaviour in copy.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Every copied behaviour gets Awake here, those on inactive objects included,
                // unlike Unity.
                behaviour.SendMessageIfDefined("Awake");
                if (behaviour.gameObject.activeInHierarchy && behaviour.enabled && !behaviour.Destroyed)
                {
                    behaviour.SendMessageIfDefined("OnEnable");
                }
            }
            return copy;
        }

        private GameObject CloneShallow(Dictionary<Object, Object> map, string copyName)
        {
            GameObject copy = new GameObject(copyName)
            {
                _activeSelf = _activeSelf,
                tag = tag,
                layer = layer
            };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in _components.Where(c => !(c is Transform)))
            {
                Component componentCopy = component.CloneDetached();
                componentCopy.Attach(copy);
                copy._components.Add(componentCopy);
                map[component] = componentCopy;
            }
            foreach (Transform child in transform.Children)
            {
                GameObject childCopy = child.gameObject.CloneShallow(map, child.gameObject.name);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void RemapFields(Component component, Dictionary<Object, Object> map)
        {
            for (Type type = component.GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                // Only fields typed as an Object are remapped; references held in lists or arrays
                // keep pointing at the original hierarchy, while Unity remaps those too.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Object).IsAssignableFrom(field.FieldType) && field.GetValue(component) is Object value && map.TryGetValue(value, out Object mapped))
                    {
                        field.SetValue(component, mapped);
                    }
                }
            }
        }
    }

    public class Component : Object
    {
        private GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;

        /// <summary>
        /// The name of the GameObject the component is on, read and written through.
        /// </summary>
        public override string name
        {
            get => _gameObject.name;
            set => _gameObject.name = value;
        }

        internal void Attach(GameObject owner)
        {
            _gameObject = owner;
        }

        /// <summary>
        /// A new instance of the same type (its field initialisers run) with every field below
        /// Component copied; lists are copied too, so the two objects do not share one.
        /// </summary>
        internal Component CloneDetached()
        {
            Component copy = (Component)Activator.CreateInstance(GetType(), true);
            for (Type type = GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every instance field is copied here, including private and unserialized
                    // ones, and only generic lists get a new instance, so arrays and other class
                    // instances stay shared; Unity copies only serialized fields and gives the
                    // copy its own arrays and serializable objects.
                    object value = field.GetValue(this);
                    if (value is System.Collections.IList && field.FieldType.IsGenericType)
                    {
                        value = Activator.CreateInstance(field.FieldType, value);
                    }
                    field.SetValue(copy, value);
                }
            }
            return copy;
        }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched here too; Unity's GetComponentInParent without
            // includeInactive skips components on inactive GameObjects.
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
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
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (this is MonoBehaviour behaviour && gameObject != null && gameObject.activeInHierarchy)
                {
                    behaviour.SendMessageIfDefined(value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;

        internal void SendMessageIfDefined(string message)
        {
            MethodInfo method = FindMessage(GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException ex)
            {
                // The engine logs an exception thrown by a message and carries on.
                Debug.LogException(ex.InnerException ?? ex);
            }
        }

        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (!Messages.TryGetValue((type, message), out MethodInfo found))
            {
                found = FindDeclaredMessage(type, message);
                Messages[(type, message)] = found;
            }
            return found;
        }

        private static MethodInfo FindDeclaredMessage(Type type, string message)
        {
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable reaches the new instance here, unlike Unity, which sends both.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal IReadOnlyList<Transform> Children => _children;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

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

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (_parent == newParent)
            {
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            _parent?._children.Remove(this);
            _parent = newParent;
            _parent?._children.Add(this);
            if (newParent != null && newParent.gameObject.IsAsset)
            {
                gameObject.MarkAsset();
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public void LookAt(Vector3 worldPosition)
        {
            rotation = Quaternion.LookRotation(worldPosition - position);
        }
    }

    /// <summary>
    /// Assets loaded by path. The host fills the registry; Load returns what it holds.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Registry = new Dictionary<string, Object>(StringComparer.Ordinal);

        /// <summary>
        /// Makes the asset loadable by path. A GameObject becomes a prefab asset: register it
        /// before adding its components, so they do not wake up as scene objects.
        /// </summary>
        public static void Register(string path, Object asset)
        {
            Registry[path] = asset;
            if (asset is GameObject prefab)
            {
                prefab.MarkAsset();
            }
        }

        internal static void Clear() => Registry.Clear();

        public static T Load<T>(string path) where T : Object => Registry.TryGetValue(path, out Object asset) && asset is T typed && typed ? typed : null;

        /// <summary>
        /// Every live object of the type, loaded assets and inactive objects included.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }
}
