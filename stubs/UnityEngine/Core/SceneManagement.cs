// Stand-in for UnityEngine.SceneManagement (Unity engine): Scene, LoadSceneMode and SceneManager. Scenes are the
// builders in the player's scene table (EngineLoop.RegisterScene); a load happens at the start of the next frame:
// a Single load destroys the old scenes' objects (not DontDestroyOnLoad ones), builds the new scene with the
// script lifecycle held back, then runs Awake/OnEnable and OnLevelWasLoaded. An async load holds progress at 0.9
// while allowSceneActivation is false.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int handle;
        internal Scene(int h) { handle = h; }
        internal static readonly Scene DontDestroy = new Scene(-1);
        internal SceneManager.Info Info { get { return SceneManager.Get(handle); } }
        public string name { get { return handle == -1 ? "DontDestroyOnLoad" : Info?.name; } }
        /// <summary>
        /// This path is built from the scene name alone. Unity returns the scene asset's real
        /// project path, wherever that file is kept.
        /// </summary>
        public string path { get { return name == null ? null : "Assets/Scenes/" + name + ".unity"; } }
        public int buildIndex { get { var i = Info; return i == null ? -1 : EngineLoop.SceneIndex(i.name); } }
        public bool isLoaded { get { return handle == -1 || (Info != null && Info.loaded); } }
        public bool IsValid() { return handle == -1 || Info != null; }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public GameObject[] GetRootGameObjects()
        {
            var h = handle;
            return EngineLoop.SceneObjects().Where(g => g.transform.parent == null && g._scene.handle == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        internal sealed class Info { public int handle; public string name; public bool loaded; }
        sealed class Pending { public string name; public LoadSceneMode mode; public AsyncOperation op; }

        static readonly List<Info> _scenes = new List<Info>();
        static readonly List<Pending> _pending = new List<Pending>();
        static int _nextHandle = 1;
        static int _active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        internal static Info Get(int handle) { return _scenes.FirstOrDefault(s => s.handle == handle); }
        internal static bool IsLoading { get { return _pending.Count > 0; } }

        public static int sceneCount { get { return _scenes.Count; } }
        public static int sceneCountInBuildSettings { get { return Enumerable.Range(0, 10000).TakeWhile(i => EngineLoop.SceneName(i) != null).Count(); } }
        public static Scene GetActiveScene() { return new Scene(_active); }
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.Info == null || !scene.Info.loaded) return false;
            _active = scene.handle;
            return true;
        }
        public static Scene GetSceneByName(string name)
        {
            var i = _scenes.LastOrDefault(s => s.name == name);
            return new Scene(i == null ? 0 : i.handle);
        }
        public static Scene GetSceneAt(int index) { return new Scene(_scenes[index].handle); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(EngineLoop.SceneName(sceneBuildIndex) ?? "#" + sceneBuildIndex, mode); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Request(sceneName, mode, null); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(EngineLoop.SceneName(sceneBuildIndex) ?? "#" + sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(EngineLoop.SceneName(sceneBuildIndex) ?? "#" + sceneBuildIndex, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            return Request(sceneName, mode, op) ? op : null;
        }

        [Obsolete] public static bool UnloadScene(string sceneName) { return Unload(GetSceneByName(sceneName)); }
        [Obsolete] public static bool UnloadScene(Scene scene) { return Unload(scene); }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // The scene is destroyed and the operation marked done before this returns. In Unity
            // the unload runs over later frames, and isDone is false at first.
            if (!Unload(scene)) return null;
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        static bool Request(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (!EngineLoop.HasScene(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return false;
            }
            _pending.Add(new Pending { name = name, mode = mode, op = op });
            return true;
        }

        static bool Unload(Scene scene)
        {
            var info = scene.Info;
            if (info == null || _scenes.Count(s => s.loaded) <= 1) return false;
            EngineLoop.DestroyScene(info.handle);
            info.loaded = false;
            _scenes.Remove(info);
            if (_active == info.handle) _active = _scenes.First().handle;
            try { sceneUnloaded?.Invoke(scene); } catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        /// <summary>Called by the frame loop at the start of a frame: carries out the loads requested before it.</summary>
        internal static void ProcessPending()
        {
            foreach (var p in _pending.ToArray())
            {
                if (p.op != null)
                {
                    // Progress jumps straight to 0.9 at the first frame after the request. Unity
                    // raises it gradually while the scene loads in the background.
                    if (p.op._progress < 0.9f) { p.op._progress = 0.9f; }
                    if (!p.op.allowSceneActivation) break;     // later loads wait behind a held one, as in Unity
                }
                _pending.Remove(p);
                Load(p.name, p.mode);
                p.op?.Complete();
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                EngineLoop.DestroyScene(null);
                foreach (var s in _scenes.ToArray())
                {
                    EngineLoop.DestroyScene(s.handle);
                    _scenes.Remove(s);
                    try { sceneUnloaded?.Invoke(new Scene(s.handle)); } catch (Exception e) { Debug.LogException(e); }
                }
            }
            var info = new Info { handle = _nextHandle++, name = name };
            _scenes.Add(info);
            if (mode == LoadSceneMode.Single || _active == 0) _active = info.handle;
            var scene = new Scene(info.handle);
            int prevBuilding = EngineLoop.BuildingScene;
            EngineLoop.BuildingScene = info.handle;
            using (EngineLoop.SuspendLifecycle())
            {
                try { EngineLoop.BuildScene(name); }
                catch (Exception e) { Debug.LogException(e); }
            }
            EngineLoop.BuildingScene = prevBuilding;
            info.loaded = true;
            if (mode == LoadSceneMode.Single) Time.levelLoadTime = Time.time;
            EngineLoop.ActivateScene(info.handle);
            EngineLoop.SendToAll("OnLevelWasLoaded", EngineLoop.SceneIndex(name));
            try { sceneLoaded?.Invoke(scene, mode); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Reset()
        {
            _scenes.Clear(); _pending.Clear(); _active = 0;
            sceneLoaded = null; sceneUnloaded = null;
        }

        /// <summary>The scene new objects go into: the one being built, else the active one.</summary>
        internal static Scene SceneForNewObjects { get { return new Scene(EngineLoop.BuildingScene != 0 ? EngineLoop.BuildingScene : _active); } }
    }
}
