// Not a Unity type: the frame loop of the engine stand-in (stubs/UnityEngine). The player and the tests drive it:
//   EngineLoop.Reset();  EngineLoop.RegisterScene("Splash", () => { ... });  UnityEngine.SceneManagement.SceneManager.LoadScene("Splash");
//   EngineLoop.Step(1f / 30f) or EngineLoop.Run(frames)
// One frame, in Unity's order: pending scene loads (old scene's objects destroyed, new scene built, Awake/OnEnable,
// OnLevelWasLoaded), Start of scripts not started yet, FixedUpdate (per fixedDeltaTime), Update, Invoke, coroutines,
// LateUpdate, WaitForEndOfFrame coroutines, then the Destroy queue (OnDisable, OnDestroy). A script's exception is
// logged with Debug.LogException and the frame goes on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();
        static readonly List<string> _sceneOrder = new List<string>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> _methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static int _suspend;
        static bool _resetting, _quitSent;
        static string _resourcesRoot, _dataPath;

        /// <summary>The Resources folder (005_CytaTec/Resources) that Resources.Load reads.</summary>
        public static string ResourcesRoot { get { return _resourcesRoot; } set { _resourcesRoot = value; Resources.ClearCache(); } }
        /// <summary>The folder behind Application.persistentDataPath (PlayerPrefs is kept there too).</summary>
        public static string DataPath
        {
            // This lies under the system temp folder, so every run on the machine shares it,
            // unlike Unity, whose persistentDataPath is kept per company and product.
            get { if (_dataPath == null) _dataPath = Path.Combine(Path.GetTempPath(), "unity-standin-data"); Directory.CreateDirectory(_dataPath); return _dataPath; }
            set { _dataPath = value; PlayerPrefs.Reload(); }
        }
        public static bool QuitRequested { get; internal set; }

        /// <summary>The player's scene table: what LoadScene(name) builds. Build index = order of registration.</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (!_sceneBuilders.ContainsKey(name)) _sceneOrder.Add(name);
            _sceneBuilders[name] = build;
        }
        internal static int BuildingScene;
        internal static void BuildScene(string name) { _sceneBuilders[name](); }
        internal static bool HasScene(string name) { return name != null && _sceneBuilders.ContainsKey(name); }
        internal static int SceneIndex(string name) { return _sceneOrder.IndexOf(name); }
        internal static string SceneName(int index) { return index >= 0 && index < _sceneOrder.Count ? _sceneOrder[index] : null; }

        public static void Run(int frames, float deltaTime = 1f / 30f)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Step(deltaTime);
        }

        public static void Step(float deltaTime = 1f / 30f)
        {
            Time.BeginFrame(deltaTime);
            SceneManagement.SceneManager.ProcessPending();
            StartPending();
            float scaled = Time.deltaTime;
            Time.fixedAccumulator += scaled;
            while (Time.fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                Time.fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                ForEachLive("FixedUpdate");
            }
            Time.deltaTime = scaled;
            ForEachLive("Update");
            RunInvokes();
            RunCoroutines(false);
            StartPending();
            ForEachLive("LateUpdate");
            RunCoroutines(true);
            RunDestroyQueue();
            if (QuitRequested && !_quitSent)
            {
                _quitSent = true;
                PlayerPrefs.Save();
                foreach (var mb in LiveBehaviours()) Lifecycle(mb, "OnApplicationQuit");
                // then, as Unity ends, every object goes (OnDisable, OnDestroy), the DontDestroyOnLoad ones too
                foreach (var go in _objects.ToArray()) if (!go._destroyed && !go._isAsset && go.transform.parent == null) go.DestroyNow();
            }
        }

        /// <summary>The app sent to the background (true) or brought back (false): OnApplicationPause to every script.</summary>
        public static void Pause(bool paused) { SendToAll("OnApplicationPause", paused); }

        /// <summary>Destroys everything (no script callbacks), clears scenes, the scene table, Time, queues and caches.</summary>
        public static void Reset()
        {
            _resetting = true;
            try { foreach (var go in _objects.ToArray()) if (go.transform.parent == null) go.DestroyNow(); }
            finally { _resetting = false; }
            _objects.Clear(); _behaviours.Clear(); _coroutines.Clear(); _invokes.Clear(); _destroyQueue.Clear();
            _sceneBuilders.Clear(); _sceneOrder.Clear();
            _suspend = 0; BuildingScene = 0; BuildingAssets = false; QuitRequested = false; _quitSent = false;
            Time.Reset();
            SceneManagement.SceneManager.Reset();
            Resources.ClearCache();
            PlayerPrefs.Reload();
        }

        // ---- registry
        internal static void Register(GameObject go) { _objects.Add(go); }
        internal static void Unregister(GameObject go) { _objects.Remove(go); }
        internal static IEnumerable<GameObject> SceneObjects() { return _objects.Where(g => !g._isAsset && !g._destroyed).ToArray(); }
        internal static void Enabled(Behaviour b)
        {
            if (b is MonoBehaviour mb && !_behaviours.Contains(mb)) _behaviours.Add(mb);
        }
        static MonoBehaviour[] LiveBehaviours()
        {
            _behaviours.RemoveAll(b => b._destroyed);
            return _behaviours.Where(b => b._onEnabled).ToArray();
        }

        // ---- lifecycle suspension (scene building, Instantiate, Resources building views)
        internal static bool LifecycleSuspended { get { return _suspend > 0; } }
        internal static bool BuildingAssets;
        internal static IDisposable SuspendLifecycle() { _suspend++; return new Resume(); }
        sealed class Resume : IDisposable { bool _done; public void Dispose() { if (!_done) { _done = true; _suspend--; } } }

        // ---- calling scripts
        internal static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> map;
            if (!_methods.TryGetValue(type, out map)) _methods[type] = map = new Dictionary<string, MethodInfo>();
            MethodInfo m;
            if (map.TryGetValue(name, out m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && !x.IsGenericMethodDefinition)
                     .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return map[name] = m;
        }
        /// <summary>The method a message or Invoke calls: no parameter, or one that takes the value.</summary>
        internal static MethodInfo FindMessage(Type type, string name, object value)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0) return m;
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
                }
            return null;
        }
        internal static object Call(Object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }
        /// <summary>Calls a lifecycle message (Awake, OnEnable, Start, ...) if the script has one; IEnumerator results run as coroutines.</summary>
        internal static void Lifecycle(Behaviour b, string name, params object[] args)
        {
            if (_resetting || !(b is MonoBehaviour mb)) return;
            var m = FindMethod(b.GetType(), name);
            if (m == null) return;
            var ps = m.GetParameters();
            if (ps.Length != args.Length) return;
            var r = Call(b, m, ps.Length == 0 ? null : args);
            // Any message that returns an IEnumerator runs as a coroutine here, Awake and Update
            // included; Unity lets Start be a coroutine but not Awake or Update.
            if (r is System.Collections.IEnumerator e && mb.isActiveAndEnabled) mb.StartCoroutine(e);
        }
        internal static void SendToAll(string name, params object[] args)
        {
            foreach (var mb in LiveBehaviours()) Lifecycle(mb, name, args);
        }

        static void StartPending()
        {
            foreach (var mb in LiveBehaviours())
                if (!mb._started && mb._onEnabled && !mb._destroyed)
                {
                    mb._started = true;
                    Lifecycle(mb, "Start");
                }
        }
        static void ForEachLive(string name)
        {
            foreach (var mb in LiveBehaviours())
                if (mb._started && mb._onEnabled && !mb._destroyed) Lifecycle(mb, name);
        }

        // ---- coroutines
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in _coroutines.ToArray())
                if (c.Ready(endOfFrame)) c.Step();
        }

        // ---- Invoke
        sealed class InvokeEntry { public MonoBehaviour target; public string method; public float time, rate; }
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
        {
            _invokes.Add(new InvokeEntry { target = mb, method = method, time = Time.time + time, rate = rate });
        }
        internal static void CancelInvokes(MonoBehaviour mb, string method = null)
        {
            _invokes.RemoveAll(e => e.target == (object)mb && (method == null || e.method == method));
        }
        internal static void CancelInvokes(Behaviour b) { _invokes.RemoveAll(e => ReferenceEquals(e.target, b)); }
        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            return _invokes.Any(e => ReferenceEquals(e.target, mb) && (method == null || e.method == method));
        }
        static void RunInvokes()
        {
            foreach (var e in _invokes.ToArray())
            {
                if (!_invokes.Contains(e) || Time.time < e.time) continue;
                if (e.target._destroyed) { _invokes.Remove(e); continue; }
                if (e.rate >= 0f) e.time += Math.Max(e.rate, 0.0001f); else _invokes.Remove(e);
                if (!e.target.gameObject.activeInHierarchy) continue;
                var m = FindMessage(e.target.GetType(), e.method, null);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called."); continue; }
                Call(e.target, m, m.GetParameters().Length == 0 ? null : new object[] { null });
            }
        }

        // ---- Destroy
        internal static void QueueDestroy(Object obj, float delay)
        {
            _destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }
        static void RunDestroyQueue()
        {
            foreach (var p in _destroyQueue.ToArray())
                if (Time.time >= p.Value || p.Key._destroyed)
                {
                    _destroyQueue.Remove(p);
                    p.Key.DestroyNow();
                }
        }
        /// <summary>Destroys a scene's root objects; null: every scene's (not the DontDestroyOnLoad ones).</summary>
        internal static void DestroyScene(int? handle)
        {
            foreach (var go in _objects.ToArray())
                if (!go._destroyed && !go._isAsset && go.transform.parent == null && go._scene.handle != -1 && (handle == null || go._scene.handle == handle)) go.DestroyNow();
        }
        internal static void ActivateScene(int handle)
        {
            foreach (var go in _objects.ToArray())
                if (!go._destroyed && !go._isAsset && go.transform.parent == null && go._scene.handle == handle) go.RefreshActive();
        }

        static readonly Dictionary<string, Type> _typeCache = new Dictionary<string, Type>();
        /// <summary>A type by full name, else a component type by short name, from the loaded assemblies.</summary>
        public static Type FindType(string name)
        {
            Type found;
            if (_typeCache.TryGetValue(name, out found)) return found;
            var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(asm =>
            {
                try { return asm.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }).ToArray();
            found = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
            if (found != null) _typeCache[name] = found;
            return found;
        }
    }
}
