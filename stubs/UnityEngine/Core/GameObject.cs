// Stand-in for UnityEngine.GameObject (Unity engine): components, active state (Awake/OnEnable/OnDisable in
// Unity's order), tags and layers, Find, and SendMessage/BroadcastMessage by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isAsset;                       // built by Resources: a prefab, not in any scene
        internal SceneManagement.Scene _scene;        // for root objects
        Transform _transform;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _isAsset = EngineLoop.BuildingAssets;
            _scene = SceneManagement.SceneManager.SceneForNewObjects;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            EngineLoop.Register(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted here and null becomes "Untagged"; Unity rejects a tag that is not
        /// defined in the Tag Manager.
        /// </summary>
        public string tag { get { return _tag; } set { _tag = value ?? "Untagged"; } }
        /// <summary>
        /// No range check here; Unity accepts only layers 0 to 31 and logs an error for any other
        /// value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public SceneManagement.Scene scene { get { return transform.root.gameObject._scene; } }
        /// <summary>
        /// A plain string comparison; Unity also logs an error when the tag is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return _tag == tag; }

        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || _destroyed) return false;
                var p = _transform.parent;
                return p == null ? !_isAsset : p.gameObject.activeInHierarchy;
            }
        }
        [Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            RefreshActive();
        }
        [Obsolete] public void SetActiveRecursively(bool state)
        {
            foreach (var t in GetComponentsInChildren<Transform>(true)) t.gameObject._activeSelf = state;
            RefreshActive();
        }

        /// <summary>Brings every behaviour below here in line with its active/enabled state (Awake, OnEnable, OnDisable).</summary>
        internal void RefreshActive()
        {
            if (EngineLoop.LifecycleSuspended || _isAsset) return;
            bool active = activeInHierarchy;
            foreach (var c in _components.ToArray())
            {
                if (c._destroyed) continue;
                if (c is Behaviour b) b.RefreshState(active);
                if (!active && c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (var child in _transform._children.ToArray()) child.gameObject.RefreshActive();
        }

        // ---- components
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            // the components a [RequireComponent] names come first, as Unity adds them
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            // [DisallowMultipleComponent] is not checked here, so a second such component is
            // added; Unity refuses it.
            var c = AddComponentInternal(componentType);
            if (c is Behaviour b) b.RefreshState(activeInHierarchy && !EngineLoop.LifecycleSuspended && !_isAsset);
            return c;
        }
        public Component AddComponent(string className) { return AddComponent(EngineLoop.FindType(className)); }
        internal Component AddComponentInternal(Type componentType)
        {
            if (componentType == typeof(Transform)) return _transform;
            var c = (Component)Activator.CreateInstance(componentType, true);
            c._gameObject = this;
            _components.Add(c);
            return c;
        }
        internal void RemoveComponent(Component c) { _components.Remove(c); }

        IEnumerable<Component> Live(Type type)
        {
            return _components.Where(c => !c._destroyed && type.IsInstanceOfType(c));
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return Live(type).FirstOrDefault(); }
        public Component GetComponent(string type)
        {
            return _components.FirstOrDefault(c => !c._destroyed && (c.GetType().Name == type || c.GetType().FullName == type));
        }
        public T[] GetComponents<T>() { return Live(typeof(T)).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return Live(type).ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            // the object itself is searched whether it is active or not, as Unity does
            return Live(type).FirstOrDefault() ?? _transform._children.ToArray().SelectMany(c => c.gameObject.InChildren(type, includeInactive)).FirstOrDefault();
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> result) { GetComponentsInChildren(false, result); }
        public Component[] GetComponentsInChildren(Type type) { return InChildren(type, false).ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return InChildren(type, includeInactive).ToArray(); }
        internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !_activeSelf) yield break;
            foreach (var c in Live(type)) yield return c;
            foreach (var child in _transform._children.ToArray())
                foreach (var c in child.gameObject.InChildren(type, includeInactive)) yield return c;
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component GetComponentInParent(Type type)
        {
            for (var t = _transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var res = new List<T>();
            for (var t = _transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) res.AddRange(t.gameObject.GetComponents<T>());
            return res.ToArray();
        }

        // ---- messages
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = false;
            foreach (var t in GetComponentsInChildren<Transform>()) any |= t.gameObject.Deliver(methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            for (var t = _transform; t != null; t = t.parent) any |= t.gameObject.Deliver(methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
        }

        /// <summary>Calls methodName on every active script here (Unity skips inactive objects; disabled scripts still receive).</summary>
        bool Deliver(string methodName, object value)
        {
            if (!activeInHierarchy) return false;
            bool any = false;
            foreach (var c in _components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c._destroyed) continue;
                var m = EngineLoop.FindMessage(c.GetType(), methodName, value);
                if (m == null) continue;
                any = true;
                var ps = m.GetParameters();
                object ret = EngineLoop.Call(mb, m, ps.Length == 0 ? null : new[] { value });
                if (ret is System.Collections.IEnumerator e) mb.StartCoroutine(e);
            }
            return any;
        }

        // ---- find
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                var path = name.TrimStart('/');
                var first = path.Split('/')[0];
                var rest = path.Substring(first.Length).TrimStart('/');
                foreach (var go in EngineLoop.SceneObjects())
                    if (go.transform.parent == null && go.name == first && go.activeInHierarchy)
                    {
                        if (rest.Length == 0) return go;
                        var t = go.transform.Find(rest);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return EngineLoop.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An undefined tag gives an empty array here, unlike Unity, which throws.
            return EngineLoop.SceneObjects().Where(g => g._tag == tag && g.activeInHierarchy).ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // The object gets no mesh and no collider here; Unity's primitive has its mesh set in
            // the MeshFilter and a matching collider added.
            var go = new GameObject(type.ToString());
            var mf = EngineLoop.FindType("UnityEngine.MeshFilter");
            if (mf != null) go.AddComponent(mf);
            go.AddComponent(EngineLoop.FindType("UnityEngine.MeshRenderer") ?? typeof(Renderer));
            return go;
        }

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            bool wasActive = activeInHierarchy;
            foreach (var child in _transform._children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in _components.ToArray())
                if (c is Behaviour b) b.DestroyState(wasActive);
            foreach (var c in _components) c._destroyed = true;
            _transform.SetParentRaw(null);
            _destroyed = true;
            EngineLoop.Unregister(this);
        }
    }
}
