// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes come from the Player's build list; a scene is a root GameObject named after it carrying its components.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        public string name;
        public int buildIndex = -1;
        public bool loaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal readonly SceneData _data;
        internal Scene(SceneData data) { _data = data; }

        public string name { get => _data?.name; set { if (_data != null) _data.name = value; } }
        public int buildIndex => _data?.buildIndex ?? -1;
        public bool isLoaded => _data != null && _data.loaded;
        /// <summary>
        /// A default Scene gives an empty array here. Unity throws an ArgumentException for an
        /// invalid scene.
        /// </summary>
        public GameObject[] GetRootGameObjects() => _data == null ? new GameObject[0] : _data.roots.ToArray();
    }

    public class SceneManager
    {
        internal static IList<(string name, Type[] components)> s_build = new List<(string, Type[])>();
        static readonly List<SceneData> s_loaded = new List<SceneData>();
        static SceneData s_active;
        internal static readonly SceneData s_placeholders = new SceneData { name = "Placeholders" };   // objects GameObject.Find stood in for

        public static int sceneCountInBuildSettings => s_build.Count;
        public static int sceneCount => s_loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(s_loaded[index]);
        public static Scene GetActiveScene() => new Scene(Active);

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            for (int i = s_loaded.Count - 1; i >= 0; i--)
                if (s_loaded[i].buildIndex == buildIndex) return new Scene(s_loaded[i]);
            return default;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int index = -1;
            for (int i = 0; i < s_build.Count; i++)
                if (s_build[i].name == sceneName) { index = i; break; }
            Load(index, mode, "'" + sceneName + "'");
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Load(sceneBuildIndex, mode, "with build index " + sceneBuildIndex);

        // Loads at once (Unity finishes on the next frame). Single: the loaded scenes' objects are destroyed at the end of the frame.
        static void Load(int index, LoadSceneMode mode, string what)
        {
            if (index < 0 || index >= s_build.Count)
            {
                Debug.LogError("Scene " + what + " couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in s_loaded)
                {
                    s.loaded = false;
                    foreach (GameObject root in s.roots.ToArray())
                    {
                        root._transform.Detach();
                        Object.Destroy(root);
                    }
                }
                s_loaded.Clear();
            }
            var scene = new SceneData { name = s_build[index].name, buildIndex = index };
            s_loaded.Add(scene);
            if (mode == LoadSceneMode.Single || s_active == null) s_active = scene;

            // Built inactive, then activated: every component is added and wired before the first Awake.
            var go = new GameObject(scene.name, false) { _activeSelf = false };
            AddRoot(go, scene);
            foreach (Type t in s_build[index].components)
                go.AddComponentInternal(t, true, 1);
            go.SetActive(true);
        }

        internal static SceneData Active
        {
            get
            {
                // Unity always has an active scene. Here one is made on first use when nothing is
                // loaded, with build index -1. It is added to the loaded list, so sceneCount goes
                // from 0 to 1.
                if (s_active == null) s_loaded.Add(s_active = new SceneData { name = "" });
                return s_active;
            }
        }

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            go._scene = scene ?? Active;
            go._scene.roots.Add(go);
        }

        internal static IEnumerable<GameObject> AllRoots()
        {
            foreach (SceneData s in s_loaded.ToArray())
                foreach (GameObject go in s.roots.ToArray()) yield return go;
            foreach (GameObject go in s_placeholders.roots.ToArray()) yield return go;
        }

        internal static void Clear()
        {
            s_loaded.Clear();
            s_active = null;
            s_placeholders.roots.Clear();
        }
    }
}
