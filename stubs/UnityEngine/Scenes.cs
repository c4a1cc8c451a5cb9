// Stand-in for the Unity engine (headless, no renderer): scenes (registered builders), SceneManager, AsyncOperation.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Headless;

namespace UnityEngine
{
    public partial class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        internal SceneManagement.LoadSceneMode mode;
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        internal string name, path = "";
        internal int buildIndex = -1;
        internal bool loaded, valid = true, isPrefab;
    }

    public partial struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData d;
        internal Scene(SceneData d) { this.d = d; }

        public string name => d?.name;
        public string path => d?.path;
        public int buildIndex => d?.buildIndex ?? -1;
        public bool IsValid() => d != null && d.valid;

        public bool Equals(Scene other) => d == other.d;
        public override bool Equals(object obj) => obj is Scene s && s.d == d;
        public override int GetHashCode() => d?.GetHashCode() ?? 0;
    }

    public static partial class SceneManager
    {
        internal static readonly Dictionary<string, (int index, Action build)> registered = new Dictionary<string, (int, Action)>();
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        internal static readonly Queue<AsyncOperation> queue = new Queue<AsyncOperation>();
        internal static SceneData active, building, ddol;
        internal static readonly SceneData Prefabs = new SceneData { isPrefab = true, valid = false };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        // Before any load an untitled scene holds new objects, as the engine always has one scene.
        internal static SceneData Active
        {
            get
            {
                if (active == null) loaded.Add(active = new SceneData { name = "Untitled", loaded = true });
                return active;
            }
        }

        internal static SceneData Ddol => ddol ??= new SceneData { name = "DontDestroyOnLoad", loaded = true };

        public static int sceneCount => loaded.Count;
        public static Scene GetActiveScene() => new Scene(Active);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) throw new ArgumentException("SceneManager.SetActiveScene failed; invalid scene");
            if (!scene.d.loaded || !loaded.Contains(scene.d)) return false;
            if (scene.d == active) return true;
            var old = active;
            active = scene.d;
            activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var s in loaded) if (s.name == name) return new Scene(s);
            return default;
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= loaded.Count) throw new ArgumentException("SceneManager.GetSceneAt: index out of range");
            return new Scene(loaded[index]);
        }

        // Both loads complete at the next frame's scene-load step, as the engine documents for LoadScene.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!registered.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation { sceneName = sceneName, mode = mode };
            queue.Enqueue(op);
            return op;
        }

        internal static void ProcessLoads()
        {
            for (int n = queue.Count; n > 0; n--)
            {
                var op = queue.Dequeue();
                Load(op.sceneName, op.mode);
                op.isDone = true;
            }
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            var reg = registered[sceneName];
            var old = active;
            if (mode == LoadSceneMode.Single)
                foreach (var s in loaded.ToArray()) Unload(s);
            // The path is always built as Assets/Scenes/<name>.unity from the registered name,
            // whereas in Unity it is the scene asset's real path in the project, which can lie in
            // any folder.
            var d = new SceneData { name = sceneName, path = $"Assets/Scenes/{sceneName}.unity", buildIndex = reg.index };
            loaded.Add(d);
            if (mode == LoadSceneMode.Single)
            {
                active = d;
                Host.levelLoadTime = Host.now;
            }
            var prev = building;
            building = d;
            Host.BeginBatch();
            try { reg.build(); }
            finally
            {
                building = prev;
                d.loaded = true;
                Host.EndBatch();
            }
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(new Scene(old), new Scene(d));
            sceneLoaded?.Invoke(new Scene(d), mode);
        }

        static void Unload(SceneData s)
        {
            for (bool any = true; any;)
            {
                any = false;
                foreach (var g in Host.objects.ToArray())
                    if (!g.destroyed && g.sceneData == s && g.tf.parentT == null) { Host.DestroyNow(g); any = true; }
            }
            s.loaded = false;
            s.valid = false;
            loaded.Remove(s);
            sceneUnloaded?.Invoke(new Scene(s));
        }
    }
}
