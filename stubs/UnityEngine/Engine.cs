// Stand-in only (Unity has no such class): the part of the Unity player that runs the game. The host
// and the tests drive it with Step(): one frame of 1/60 s game time, with Start, Update, coroutines,
// animators, LateUpdate and the end-of-frame destroys, plus the lifecycle messages sent by reflection,
// Instantiate's deep copy and the blank placeholders that stand in for unwritten scene and prefab data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Each frame here advances game time by this fixed step, whereas in Unity deltaTime
        /// follows the real time that the frame took.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float time)> s_destroyQueue = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Assembly s_stubs = typeof(Engine).Assembly;
        private static int s_placeholderDepth;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Builds the root objects of a scene by name (the host's stand-in for the scene files).
        /// Objects made inside it land in the scene being loaded and wake once it returns.</summary>
        public static Action<string> SceneBuilder { get; set; }

        /// <summary>Marks serialized fields that the scene data leaves empty on purpose (no placeholder).</summary>
        public static void KeepEmpty(Object target, params string[] fieldNames) { Placeholders.KeepEmpty(target, fieldNames); }

        internal static SceneData BuildingScene { get; set; }

        internal static SceneData SceneForNewObjects { get { return BuildingScene ?? SceneManager.ActiveSceneData; } }

        internal static IEnumerable<GameObject> SceneObjects { get { return s_objects.Where(g => !g.m_destroyed && g.m_scene != null && !g.m_scene.IsAsset).ToList(); } }

        /// <summary>Destroys every object and forgets every scene, loaded resource, coroutine and input
        /// state (a fresh player).</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects.Where(g => g.transform.parent == null).ToList())
            {
                DestroyNow(go);
            }
            s_objects.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            AudioSource.s_all.Clear();
            Animator.s_all.Clear();
            SceneManager.Reset();
            Resources.Reset();
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            // Unity also sends FixedUpdate on its fixed timestep and OnGUI during the frame, and
            // this loop sends neither.
            Time.BeginFrame(FrameTime);
            Input.BeginFrame();
            SceneManager.ProcessPending();
            foreach (AudioSource source in AudioSource.s_all.ToList())
            {
                source.Advance(FrameTime);
            }
            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour b in live.Where(b => !b.m_started))
            {
                if (b.isActiveAndEnabled && !b.m_started)
                {
                    b.m_started = true;
                    SendMessage(b, "Start");
                }
            }
            foreach (MonoBehaviour b in live)
            {
                if (b.m_started && b.isActiveAndEnabled && !b.m_destroyed)
                {
                    SendMessage(b, "Update");
                }
            }
            RunCoroutines();
            foreach (Animator animator in Animator.s_all.ToList())
            {
                if (animator.isActiveAndEnabled)
                {
                    animator.Update(FrameTime);
                }
            }
            foreach (MonoBehaviour b in live)
            {
                if (b.m_started && b.isActiveAndEnabled && !b.m_destroyed)
                {
                    SendMessage(b, "LateUpdate");
                }
            }
            ProcessDestroys();
        }

        /// <summary>Runs frames for the given game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Step();
            }
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            var live = new List<MonoBehaviour>();
            foreach (GameObject go in s_objects.ToList())
            {
                if (go.activeInHierarchy)
                {
                    live.AddRange(go.m_components.OfType<MonoBehaviour>().Where(b => b.m_awoken && !b.m_destroyed));
                }
            }
            return live;
        }

        internal static void Register(GameObject go) { s_objects.Add(go); }

        // ---- messages ----

        /// <summary>Calls a lifecycle message by name, private or inherited, logging what it throws as Unity does.</summary>
        internal static void SendMessage(Object target, string message)
        {
            MethodInfo method = FindMessage(target.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                // A message method declared to return IEnumerator, such as a coroutine Start, only
                // has its iterator built and then dropped here, so none of its body runs, whereas
                // Unity runs such a Start as a coroutine.
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (!s_messages.TryGetValue((type, message), out MethodInfo found))
            {
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (found != null)
                    {
                        break;
                    }
                }
                s_messages[(type, message)] = found;
            }
            return found;
        }

        internal static void OnComponentAdded(Component component)
        {
            if (component is Behaviour behaviour && component.gameObject.activeInHierarchy)
            {
                Awaken(behaviour);
            }
        }

        private static void Awaken(Behaviour behaviour)
        {
            behaviour.m_awoken = true;
            FillPlaceholders(behaviour);
            SendMessage(behaviour, "Awake");
            if (behaviour.isActiveAndEnabled && !behaviour.m_destroyed)
            {
                SendMessage(behaviour, "OnEnable");
            }
        }

        /// <summary>Gives a game component its blank placeholders once, as its scene or prefab data
        /// would be read: when its scene has loaded or it is copied, or at its Awake.</summary>
        internal static void FillPlaceholders(Component component)
        {
            if (component.m_filled || s_placeholderDepth >= 4 || component.GetType().Assembly == s_stubs)
            {
                return;
            }
            component.m_filled = true;
            s_placeholderDepth++;
            try
            {
                Placeholders.Fill(component, component.gameObject, 0);
            }
            finally
            {
                s_placeholderDepth--;
            }
        }

        /// <summary>The object and all below it, parents first.</summary>
        internal static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
            {
                list.AddRange(list[i].transform.m_children.Select(c => c.gameObject));
            }
            return list;
        }

        /// <summary>Sends Awake/OnEnable or OnDisable to what became active or inactive.</summary>
        internal static void OnActiveChanged(List<GameObject> subtree, List<bool> before)
        {
            for (int i = 0; i < subtree.Count; i++)
            {
                GameObject go = subtree[i];
                bool now = go.activeInHierarchy;
                if (now == before[i] || go.m_destroyed)
                {
                    continue;
                }
                foreach (Behaviour b in go.m_components.OfType<Behaviour>().ToList())
                {
                    if (go.activeInHierarchy != now || b.m_destroyed)
                    {
                        break;
                    }
                    if (now && !b.m_awoken)
                    {
                        Awaken(b);
                    }
                    else if (b.m_awoken && b.enabled)
                    {
                        SendMessage(b, now ? "OnEnable" : "OnDisable");
                    }
                    if (!now && b is MonoBehaviour mb)
                    {
                        StopCoroutines(mb);
                    }
                }
            }
        }

        // ---- destroy ----

        internal static void Destroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null) || obj.m_destroyed || obj.m_destroyQueued)
            {
                return;
            }
            if (delay <= 0f)
            {
                obj.m_destroyQueued = true;
            }
            s_destroyQueue.Add((obj, Time.time + delay));
        }

        private static void ProcessDestroys()
        {
            var due = s_destroyQueue.Where(d => d.time <= Time.time).ToList();
            s_destroyQueue.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due)
            {
                DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> subtree = Subtree(go);
                foreach (GameObject g in subtree)
                {
                    foreach (Component c in g.m_components.ToList())
                    {
                        if (c is Behaviour b && b.m_awoken && b.isActiveAndEnabled)
                        {
                            SendMessage(b, "OnDisable");
                        }
                    }
                }
                foreach (GameObject g in subtree)
                {
                    foreach (Component c in g.m_components.ToList())
                    {
                        ReleaseComponent(c);
                    }
                    g.m_destroyed = true;
                    s_objects.Remove(g);
                }
                go.transform.m_parent?.m_children.Remove(go.transform);
                go.transform.m_parent = null;
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
                    return;
                }
                if (c is Behaviour b && b.m_awoken && b.isActiveAndEnabled)
                {
                    SendMessage(b, "OnDisable");
                }
                ReleaseComponent(c);
                c.gameObject?.m_components.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    SendMessage(obj, "OnDisable");
                    SendMessage(obj, "OnDestroy");
                }
                obj.m_destroyed = true;
            }
        }

        private static void ReleaseComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
            }
            if (c is Behaviour b && b.m_awoken && !c.m_destroyed)
            {
                SendMessage(b, "OnDestroy");
            }
            c.m_destroyed = true;
            (c as AudioSource)?.Release();
            (c as Animator)?.Release();
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine cannot be null");
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null)
            {
                co.m_stopped = true;
                s_coroutines.Remove(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_coroutines.Where(c => c.m_owner == owner).ToList())
            {
                StopCoroutine(co);
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToList())
            {
                if (!co.m_stopped && !co.m_done && co.Ready())
                {
                    Advance(co);
                }
            }
        }

        private static void Advance(Coroutine co)
        {
            try
            {
                if (!co.m_routine.MoveNext())
                {
                    co.m_done = true;
                    s_coroutines.Remove(co);
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                co.m_done = true;
                s_coroutines.Remove(co);
                return;
            }
            object yielded = co.m_routine.Current;
            if (yielded is IEnumerator nested)
            {
                yielded = StartCoroutine(co.m_owner, nested);
            }
            co.Wait(yielded);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Serialized.CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    SendMessage(copy, "Awake");
                    SendMessage(copy, "OnEnable");
                }
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            List<GameObject> subtree = Subtree(source);
            foreach (GameObject from in subtree)
            {
                SceneData saved = BuildingScene;
                BuildingScene = SceneData.Asset;
                var to = new GameObject(from.name, from.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
                BuildingScene = saved;
                to.m_activeSelf = from.m_activeSelf;
                to.layer = from.layer;
                to.tag = from.tag;
                map[from] = to;
                map[from.transform] = to.transform;
                foreach (Component c in from.m_components.Where(c => !(c is Transform) && !c.m_destroyed))
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.m_gameObject = to;
                    to.m_components.Add(copy);
                    map[c] = copy;
                    Placeholders.CopyKeepEmpty(c, copy);
                }
            }
            foreach (GameObject from in subtree)
            {
                var to = (GameObject)map[from];
                if (from != source)
                {
                    Transform toParent = (Transform)map[from.transform.parent];
                    to.transform.m_parent = toParent;
                    toParent.m_children.Add(to.transform);
                }
                foreach (Component c in from.m_components.Where(c => !c.m_destroyed))
                {
                    Serialized.CopyFields(c, map[c], map);
                }
            }
            var root = (GameObject)map[source];
            root.name = source.name + "(Clone)";
            foreach (GameObject from in subtree)
            {
                foreach (Component c in from.m_components.Where(c => !c.m_destroyed && !(c is Transform)))
                {
                    FillPlaceholders((Component)map[c]);
                }
            }
            SceneData scene = parent != null ? parent.gameObject.m_scene : SceneForNewObjects;
            root.MoveToScene(scene);
            List<GameObject> clones = Subtree(root);
            var before = clones.Select(g => false).ToList();
            if (parent != null)
            {
                root.transform.m_parent = parent;
                parent.m_children.Add(root.transform);
            }
            if (position.HasValue)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation.Value;
            }
            OnActiveChanged(clones, before);
            return map[original];
        }
    }
}
