// Stand-in for Unity (UnityEngine.SceneManagement): scenes built by host-registered builders.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public bool loaded, building, unloading;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public partial struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;

        internal Scene(SceneData data) { m_Handle = data?.handle ?? 0; }

        internal SceneData Data => SceneManager.Get(m_Handle);
        public int handle => m_Handle;
        public string name => Data?.name;
        public bool isLoaded => Data != null && Data.loaded;
        public GameObject[] GetRootGameObjects() => Data?.roots.ToArray() ?? new GameObject[0];

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public override string ToString() => name ?? "(invalid scene)";
    }

    public static partial class SceneManager
    {
        static readonly Dictionary<int, SceneData> s_ByHandle = new Dictionary<int, SceneData>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly Dictionary<string, Action<Scene>> s_Builders = new Dictionary<string, Action<Scene>>();
        static readonly List<AsyncOperation> s_Ops = new List<AsyncOperation>();
        static SceneData s_Active, s_Building, s_DontDestroy;
        static int s_NextHandle;

        internal static SceneData Get(int handle) => handle != 0 && s_ByHandle.TryGetValue(handle, out var d) ? d : null;

        static SceneData NewScene(string name)
        {
            var d = new SceneData { handle = ++s_NextHandle, name = name };
            s_ByHandle[d.handle] = d;
            return d;
        }

        // Host: a builder that fills the scene of that name when it is loaded.
        public static void RegisterSceneBuilder(string name, Action<Scene> builder)
        {
            s_Builders[name] = builder;
        }

        // An empty loaded scene, made active (where objects go before any scene is loaded).
        internal static Scene CreateScene(string sceneName)
        {
            var d = NewScene(sceneName);
            d.loaded = true;
            s_Loaded.Add(d);
            s_Active = d;
            return new Scene(d);
        }

        internal static SceneData TargetForNew()
        {
            if (s_Building != null) return s_Building;
            if (s_Active == null) CreateScene("Untitled");
            return s_Active;
        }

        // The active scene first, then the other loaded ones, then DontDestroyOnLoad.
        internal static IEnumerable<SceneData> SearchOrder()
        {
            if (s_Active != null) yield return s_Active;
            foreach (var s in s_Loaded.ToArray()) if (s != s_Active) yield return s;
            if (s_DontDestroy != null) yield return s_DontDestroy;
        }

        internal static void MoveToDontDestroy(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (Object.IsNull(go)) return;
            go = go.Root;
            if (go.m_Detached || go.m_Scene == null) return;
            if (s_DontDestroy == null) { s_DontDestroy = NewScene("DontDestroyOnLoad"); s_DontDestroy.loaded = true; }
            bool wasBuilding = go.m_Scene.building;
            go.m_Scene.roots.Remove(go);
            go.m_Scene = s_DontDestroy;
            s_DontDestroy.roots.Add(go);
            if (wasBuilding) CoreLifecycle.RefreshTree(go);
        }

        public static int sceneCount => s_Loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(s_Loaded[index]);
        public static Scene GetActiveScene() => new Scene(s_Active);

        public static bool SetActiveScene(Scene scene)
        {
            var d = scene.Data;
            if (d == null || !d.loaded || d == s_DontDestroy) return false;
            s_Active = d;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var s in s_Loaded) if (s.name == name && !s.unloading) return new Scene(s);
            return default;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            var d = NewScene(sceneName);
            s_Loaded.Add(d);
            // The scene is built, woken and made active inside this call, whereas Unity completes
            // a LoadScene load in the next frame.
            Build(d, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var d = NewScene(sceneName);
            s_Loaded.Add(d);
            var op = new AsyncOperation { m_IsLoad = true };
            op.m_Finish = () => Build(d, mode);
            s_Ops.Add(op);
            return op;
        }

        // The load completes: the builder runs, then the scene's objects wake (Awake/OnEnable) together.
        static void Build(SceneData d, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in s_Loaded.ToArray()) if (s != d) Unload(s);
            d.loaded = true;
            d.building = true;
            var previous = s_Building;
            s_Building = d;
            // A name with no registered builder still loads as an empty scene, and in Single mode
            // it still unloads the others; Unity refuses a scene that is not in the build and logs
            // an error.
            try { if (s_Builders.TryGetValue(d.name, out var b)) b(new Scene(d)); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_Building = previous; d.building = false; }
            if (mode == LoadSceneMode.Single || s_Active == null) s_Active = d;
            foreach (var root in d.roots.ToArray()) CoreLifecycle.RefreshTree(root);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var d = scene.Data;
            // The last loaded scene can be unloaded here, while Unity does not support unloading
            // it and logs an error instead.
            if (d == null || !s_Loaded.Contains(d)) return null;
            var op = new AsyncOperation();
            d.unloading = true;
            op.m_Finish = () => Unload(d);
            s_Ops.Add(op);
            return op;
        }

        static void Unload(SceneData d)
        {
            if (!s_Loaded.Remove(d)) return;
            foreach (var root in d.roots.ToArray()) CoreLifecycle.DestroyNow(root);
            d.loaded = false;
            if (s_Active == d) s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : null;
        }

        // Each frame: loads rise to 0.9 over three frames, then complete once activation is allowed.
        internal static void Tick()
        {
            foreach (var op in s_Ops.ToArray())
            {
                if (op.m_IsLoad && op.m_Steps < 3)
                {
                    op.m_Steps++;
                    op.m_Progress = op.m_Steps == 3 ? 0.9f : op.m_Steps * 0.3f;
                    continue;
                }
                if (op.m_IsLoad && !op.allowSceneActivation) continue;
                s_Ops.Remove(op);
                op.m_Finish();
                op.Complete();
            }
        }
    }
}
