// Stand-in for UnityEngine.Renderer and UnityEngine.Material (Unity engine): nothing is drawn; they keep what they
// are given (materials, named shader properties, texture offsets/scales, colors, sorting) and hand it back.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] _shared = new Material[0];
        bool[] _instanced = new bool[0];

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Here isVisible only checks that the renderer is enabled and its object is active in the
        /// hierarchy. In Unity it is true only while some camera actually renders this renderer, so
        /// off-screen renderers report false there.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; }
        public bool receiveShadows { get; set; } = true;
        public bool castShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return _shared.Length > 0 ? _shared[0] : null; }
            set { if (_shared.Length == 0) sharedMaterials = new[] { value }; else { _shared[0] = value; _instanced[0] = false; } }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])_shared.Clone(); }
            set { _shared = value == null ? new Material[0] : (Material[])value.Clone(); _instanced = new bool[_shared.Length]; }
        }
        /// <summary>This renderer's own copy of the shared material, made on first use (a material set here is kept as is).</summary>
        public Material material
        {
            get { return _shared.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; _instanced[0] = true; }
        }
        public Material[] materials
        {
            get { return Enumerable.Range(0, _shared.Length).Select(Instance).ToArray(); }
            set { sharedMaterials = value; for (int i = 0; i < _instanced.Length; i++) _instanced[i] = true; }
        }
        Material Instance(int i)
        {
            if (!_instanced[i] && _shared[i] != null)
            {
                _shared[i] = new Material(_shared[i]) { name = _shared[i].name + " (Instance)" };
                _instanced[i] = true;
            }
            return _shared[i];
        }
    }

    public class Material : Object
    {
        Dictionary<string, object> _props = new Dictionary<string, object>();
        int _renderQueue = -1;

        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            _props = new Dictionary<string, object>(source._props);
            _renderQueue = source._renderQueue;
            shaderKeywords = source.shaderKeywords == null ? null : (string[])source.shaderKeywords.Clone();
        }
        internal override Object CloneAsset()
        {
            var m = (Material)base.CloneAsset();
            m._props = new Dictionary<string, object>(_props);
            return m;
        }

        public Shader shader { get; set; }
        public string[] shaderKeywords { get; set; } = new string[0];
        /// <summary>
        /// When no queue has been set, this stub always returns 2000. Unity returns the render
        /// queue declared by the material's shader.
        /// </summary>
        public int renderQueue { get { return _renderQueue < 0 ? 2000 : _renderQueue; } set { _renderQueue = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        T Get<T>(string key, T fallback) { object v; return _props.TryGetValue(key, out v) && v is T ? (T)v : fallback; }
        public bool HasProperty(string propertyName)
        {
            // Unity returns false for a property the material's shader does not declare. This stub
            // answers true for every name.
            return true;     // the stand-in shader has whatever property is asked for
        }
        public void SetColor(string name, Color value) { _props[name] = value; }
        /// <summary>
        /// A colour that was never set comes back white for _Color and all zeros for any other
        /// name. Unity takes unset values from the defaults declared in the shader.
        /// </summary>
        public Color GetColor(string name) { return Get(name, name == "_Color" ? new Color(1f, 1f, 1f, 1f) : default(Color)); }
        public void SetFloat(string name, float value) { _props[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetInt(string name, int value) { _props[name] = (float)value; }
        public int GetInt(string name) { return (int)Get(name, 0f); }
        public void SetVector(string name, Vector4 value) { _props[name] = value; }
        public Vector4 GetVector(string name) { return Get(name, default(Vector4)); }
        public void SetTexture(string name, Texture value) { _props[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTextureOffset(string name, Vector2 value) { _props[name + "_ST.offset"] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", new Vector2(0f, 0f)); }
        public void SetTextureScale(string name, Vector2 value) { _props[name + "_ST.scale"] = value; }
        public Vector2 GetTextureScale(string name) { return Get(name + "_ST.scale", new Vector2(1f, 1f)); }
        public void CopyPropertiesFromMaterial(Material mat) { _props = new Dictionary<string, object>(mat._props); }
        public void EnableKeyword(string keyword) { if (!shaderKeywords.Contains(keyword)) shaderKeywords = shaderKeywords.Concat(new[] { keyword }).ToArray(); }
        public void DisableKeyword(string keyword) { shaderKeywords = shaderKeywords.Where(k => k != keyword).ToArray(); }
        public bool IsKeywordEnabled(string keyword) { return shaderKeywords.Contains(keyword); }
    }
}
