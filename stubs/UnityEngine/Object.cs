// Stand-in for UnityEngine.Object, GameObject, Component, Behaviour and MonoBehaviour (no Unity on this
// machine): the object model the game runs on, with destroyed objects equal to null, active state,
// polymorphic component lookup and the messages the frame loop (Engine.cs) sends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId;
        private readonly int m_instanceId = ++s_nextId;
        internal bool m_destroyed;
        internal bool m_destroyQueued;

        internal string m_name = "";

        public virtual string name { get { return m_name; } set { m_name = value; } }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && m_destroyed; }

        public override int GetHashCode() { return m_instanceId; }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        /// <summary>Destroys the object at the end of the frame (after `t` seconds when given).</summary>
        public static void Destroy(Object obj, float t = 0f) { Engine.Destroy(obj, t); }

        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.MoveToScene(SceneManager.DontDestroyOnLoadScene);
            }
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Engine.SceneObjects)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsAssignableFrom(typeof(GameObject)))
                {
                    found.Add(go);
                }
                found.AddRange(go.m_components.Where(c => type.IsInstanceOfType(c) && !c.m_destroyed));
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, null, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Clone(original, parent, null, null); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Engine.Clone(original, null, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Engine.Clone(original, parent, position, rotation);
        }
    }

    /// <summary>A scene object: a name, a transform, components and an active flag.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal SceneData m_scene;
        internal Transform m_transform;

        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
        /// defined in the project. Any int is accepted as a layer, where Unity accepts only 0 to
        /// 31.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Array.Empty<Type>()) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_scene = Engine.SceneForNewObjects;
            Engine.Register(this);
            bool rect = components.Contains(typeof(RectTransform));
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            foreach (Type type in components.Where(t => t != typeof(RectTransform) && t != typeof(Transform)))
            {
                AddComponent(type);
            }
        }

        public GameObject gameObject { get { return this; } }

        public Transform transform { get { return m_transform; } }

        public Scene scene { get { return new Scene(m_scene); } }

        public bool activeSelf { get { return m_activeSelf; } }

        /// <summary>Active itself and through every parent, and in a loaded scene (prefabs in asset space never are).</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf || m_destroyed || m_scene == null || m_scene.IsAsset || !m_scene.Loaded)
                {
                    return false;
                }
                Transform parent = m_transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            List<GameObject> subtree = Engine.Subtree(this);
            var before = subtree.Select(g => g.activeInHierarchy).ToList();
            m_activeSelf = value;
            Engine.OnActiveChanged(subtree, before);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (!(m_transform is RectTransform))
                {
                    var rect = new RectTransform();
                    m_transform.CopyTo(rect);
                    m_components[m_components.IndexOf(m_transform)] = rect;
                    m_transform = rect;
                }
                return m_transform;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = this;
            m_components.Add(component);
            Engine.OnComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type) { return m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_destroyed); }

        public T[] GetComponents<T>() { return m_components.Where(c => c is T && !c.m_destroyed).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.m_transform.m_children.ToList())
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        /// <summary>
        /// Components on inactive objects are returned too, unlike Unity's overload without
        /// includeInactive, which returns only those on active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null && !found.Equals(null))
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Parents that are inactive are searched too, unlike Unity's overload without
        /// includeInactive, which skips them.
        /// </summary>
        public T[] GetComponentsInParent<T>()
        {
            var found = new List<T>();
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                found.AddRange(t.gameObject.GetComponents<T>());
            }
            return found.ToArray();
        }

        internal void MoveToScene(SceneData scene)
        {
            m_scene = scene;
            foreach (Transform child in m_transform.m_children)
            {
                child.gameObject.MoveToScene(scene);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_filled;

        public GameObject gameObject { get { return m_gameObject; } }

        public Transform transform { get { return m_gameObject.transform; } }

        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

        public string tag { get { return m_gameObject.tag; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }

        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }

        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

        public T[] GetComponentsInParent<T>() { return m_gameObject.GetComponentsInParent<T>(); }

        public override string ToString() { return (m_gameObject != null ? m_gameObject.name : "") + " (" + GetType().FullName + ")"; }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        internal bool m_awoken;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                bool wasLive = isActiveAndEnabled;
                m_Enabled = value;
                if (m_awoken && wasLive != isActiveAndEnabled)
                {
                    Engine.SendMessage(this, isActiveAndEnabled ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutine(routine); }

        public static void print(object message) { Debug.Log(message); }
    }
}
