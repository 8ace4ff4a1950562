// Stand-in for UnityEngine.SceneManagement (no Unity on this machine): scenes are built by the host's
// scene table (Engine.SceneBuilder); loads and unloads complete at the start of the next frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A loaded scene, the persistent DontDestroyOnLoad scene, or the asset space prefabs live in.</summary>
    internal sealed class SceneData
    {
        public static readonly SceneData Asset = new SceneData("", true);
        public readonly string Name;
        public readonly bool IsAsset;
        public bool Loaded;

        public SceneData(string name, bool asset = false)
        {
            Name = name;
            IsAsset = asset;
        }

        public string Path { get { return "Assets/Scenes/" + Name + ".unity"; } }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneData m_data;

        internal Scene(SceneData data) { m_data = data; }

        public string name { get { return m_data?.Name; } }

        public string path { get { return m_data?.Path ?? ""; } }

        public bool isLoaded { get { return m_data != null && m_data.Loaded; } }

        public bool IsValid() { return m_data != null; }

        public GameObject[] GetRootGameObjects()
        {
            SceneData data = m_data;
            return Engine.SceneObjects.Where(g => g.m_scene == data && g.transform.parent == null).ToArray();
        }
    }

    public class SceneManager
    {
        private static readonly List<SceneData> s_loaded = new List<SceneData>();
        private static readonly List<(string name, bool load, AsyncOperation op, LoadSceneMode mode)> s_pending = new List<(string, bool, AsyncOperation, LoadSceneMode)>();
        private static SceneData s_active;

        internal static SceneData DontDestroyOnLoadScene = new SceneData("DontDestroyOnLoad") { Loaded = true };

        internal static SceneData ActiveSceneData { get { return s_active ?? (s_active = new SceneData("Untitled") { Loaded = true }); } }

        internal static void Reset()
        {
            s_loaded.Clear();
            s_pending.Clear();
            s_active = null;
            DontDestroyOnLoadScene = new SceneData("DontDestroyOnLoad") { Loaded = true };
        }

        /// <summary>
        /// The Untitled scene that ActiveSceneData makes is not in s_loaded. So this is 0 until a
        /// load completes, while Unity always has at least one scene.
        /// </summary>
        public static int sceneCount { get { return s_loaded.Count; } }

        public static Scene GetSceneAt(int index) { return new Scene(s_loaded[index]); }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(s_loaded.FirstOrDefault(s => s.Name == name || s.Path == name));
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                Debug.LogError("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active");
                return false;
            }
            s_active = scene.m_data;
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_pending.Add((sceneName, true, op, mode));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            var op = new AsyncOperation();
            // Only the name is queued, and ProcessPending unloads the first loaded scene with that
            // name. If a scene was loaded additively twice, that may not be the Scene passed in,
            // while Unity unloads the given one.
            s_pending.Add((scene.name, false, op, LoadSceneMode.Additive));
            return op;
        }

        /// <summary>Completes the loads and unloads asked for since the last frame.</summary>
        internal static void ProcessPending()
        {
            var pending = s_pending.ToList();
            s_pending.Clear();
            foreach (var p in pending)
            {
                if (p.load)
                {
                    Load(p.name, p.mode);
                }
                else
                {
                    Unload(s_loaded.FirstOrDefault(s => s.Name == p.name));
                }
                p.op.isDone = true;
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData loaded in s_loaded.ToList())
                {
                    Unload(loaded);
                }
            }
            var scene = new SceneData(name);
            Engine.BuildingScene = scene;
            try
            {
                if (Engine.SceneBuilder == null)
                {
                    Debug.LogError("Scene '" + name + "' couldn't be loaded: no scene table");
                }
                else
                {
                    Engine.SceneBuilder(name);
                }
            }
            finally
            {
                Engine.BuildingScene = null;
            }
            s_loaded.Add(scene);
            if (mode == LoadSceneMode.Single || s_active == null || !s_active.Loaded)
            {
                s_active = scene;
            }
            foreach (GameObject root in new Scene(scene).GetRootGameObjects())
            {
                foreach (Component component in root.GetComponentsInChildren<Component>(true))
                {
                    Engine.FillPlaceholders(component);
                }
            }
            scene.Loaded = true;
            foreach (GameObject root in new Scene(scene).GetRootGameObjects())
            {
                List<GameObject> subtree = Engine.Subtree(root);
                Engine.OnActiveChanged(subtree, subtree.Select(g => false).ToList());
            }
        }

        private static void Unload(SceneData scene)
        {
            if (scene == null)
            {
                return;
            }
            foreach (GameObject root in new Scene(scene).GetRootGameObjects())
            {
                Engine.DestroyNow(root);
            }
            scene.Loaded = false;
            s_loaded.Remove(scene);
            if (s_active == scene)
            {
                // Unity refuses to unload the last loaded scene. Here that scene is unloaded,
                // s_active becomes null, and ActiveSceneData then makes a new Untitled scene.
                s_active = s_loaded.FirstOrDefault();
            }
        }
    }
}
