// Stand-in for the Unity engine's scene objects (UnityEngine): Object, GameObject, Component,
// Transform and MonoBehaviour. A transform's position is its parent's position plus its local one;
// rotation and scale are kept as data. Destroy takes effect at once. Instantiate copies a
// GameObject with its components (field by field) and children.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private bool m_destroyed;

        public virtual string name { get; set; }

        public static T Instantiate<T>(T original) where T : Object
        {
            // For a component, this clones only that component. The clone keeps the same
            // gameObject, is not added to its component list and is not registered. Unity instead
            // copies the whole GameObject and returns the matching component of the copy.
            return (T)original.Copy();
        }

        internal virtual Object Copy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_destroyed = false;
            return copy;
        }

        /// <summary>
        /// The behaviours of type T on active objects of the scene.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.Find<T>();
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                // Unity delays destruction until the end of the current frame, while here the
                // object compares equal to null as soon as this returns.
                obj.OnDestroyed();
            }
        }

        /// <summary>
        /// No OnDestroy message is sent to behaviours here, unlike Unity, which calls OnDestroy on
        /// a destroyed behaviour that has been awoken.
        /// </summary>
        internal virtual void OnDestroyed()
        {
            m_destroyed = true;
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_destroyed;
            bool bNull = (object)b == null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            gameObject.m_components.Remove(this);
        }
    }

    public class Transform : Component
    {
        private Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localEulerAngles { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
            set { localPosition = m_parent == null ? value : value - m_parent.position; }
        }

        /// <summary>
        /// Setting the parent keeps the world position, as in Unity.
        /// </summary>
        public Transform parent
        {
            get { return m_parent; }
            set
            {
                Vector3 world = position;
                if (m_parent != null)
                {
                    m_parent.m_children.Remove(this);
                }
                m_parent = value;
                if (value != null)
                {
                    value.m_children.Add(this);
                }
                position = world;
            }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool m_awoken;
        internal bool m_started;

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private readonly bool m_inScene;
        private bool m_activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        /// <summary>
        /// An object that is not in the scene is an asset (a loaded prefab or model): its
        /// behaviours get no Awake and no frames.
        /// </summary>
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            m_inScene = inScene;
            transform = new Transform();
            transform.gameObject = this;
            m_components.Add(transform);
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get { return m_activeSelf; } }

        internal bool activeInHierarchy
        {
            get { return m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Behaviours that were added while the object was inactive get their Awake when it becomes
        /// active, as in Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable message is sent when the active state changes, unlike
            // Unity.
            m_activeSelf = value;
            if (m_inScene && activeInHierarchy)
            {
                foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>())
                {
                    Engine.Awake(behaviour);
                }
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            m_components.Add(component);
            if (m_inScene)
            {
                Engine.Register(component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public Component GetComponent(string type)
        {
            return m_components.Find(c => c.GetType().Name == type);
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            _Collect(found, includeInactive);
            return found.ToArray();
        }

        private void _Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component component in m_components)
            {
                if (component is T)
                {
                    found.Add((T)(object)component);
                }
            }
            foreach (Transform child in transform.m_children)
            {
                child.gameObject._Collect(found, includeInactive);
            }
        }

        internal override Object Copy()
        {
            GameObject copy = _CopyTree(null);
            foreach (Component component in copy.GetComponentsInChildren<Component>(true))
            {
                Engine.Register(component);
            }
            return copy;
        }

        private GameObject _CopyTree(Transform parent)
        {
            GameObject copy = new GameObject(name, true);
            copy.m_activeSelf = m_activeSelf;
            copy.transform.parent = parent;
            copy.transform.localPosition = parent == null ? transform.position : transform.localPosition;
            copy.transform.localEulerAngles = transform.localEulerAngles;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in m_components)
            {
                if (component != transform)
                {
                    // Component.Copy is a shallow field copy, so a field that refers to another
                    // object of the copied hierarchy still points at the original, whereas Unity
                    // remaps such references to the copies.
                    Component componentCopy = (Component)component.Copy();
                    componentCopy.gameObject = copy;
                    copy.m_components.Add(componentCopy);
                }
            }
            foreach (Transform child in transform.m_children)
            {
                child.gameObject._CopyTree(copy.transform);
            }
            return copy;
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            if (transform.parent != null)
            {
                transform.parent.m_children.Remove(transform);
            }
            foreach (Component component in m_components.ToArray())
            {
                Destroy(component);
            }
            foreach (Transform child in transform.m_children.ToArray())
            {
                Destroy(child.gameObject);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenuAttribute : Attribute
    {
        public AddComponentMenuAttribute(string menuName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditModeAttribute : Attribute
    {
    }
}
