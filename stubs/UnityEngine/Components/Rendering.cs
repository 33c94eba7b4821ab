// Stand-in for the Unity engine's drawing side: Shader, ShaderVariantCollection, Mesh, MeshFilter, MeshRenderer,
// SkinnedMeshRenderer, LineRenderer, TrailRenderer, Light, Gizmos, Graphics, RenderSettings, QualitySettings,
// LightmapSettings/LightmapData and StaticBatchingUtility. Nothing is drawn: each keeps and returns what it is given.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

        Shader(string shaderName) { name = shaderName; }

        // Shaders are engine assets; Find gives the shader of that name (one object per name).
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Shader s;
            // Any non-empty name yields a shader here, made on first request; Unity returns null
            // when no shader of that name exists.
            if (!found.TryGetValue(name, out s) || s == null) found[name] = s = new Shader(name);
            return s;
        }
        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { globals[name] = value; }
    }

    public sealed class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }
        public void WarmUp() { isWarmedUp = true; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        Color[] m_Colors = new Color[0];
        int[] m_Triangles = new int[0];

        public Mesh() { name = ""; }

        // Arrays go in and out as copies, as in Unity.
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = (Color[])(value ?? new Color[0]).Clone(); } }
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])(value ?? new int[0]).Clone(); } }
        public int vertexCount { get { return m_Vertices.Length; } }
        /// <summary>
        /// Kept just as set: unlike Unity, assigning triangles does not recalculate the bounds from
        /// the vertices here.
        /// </summary>
        public Bounds bounds { get; set; }

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Uv = new Vector2[0]; m_Colors = new Color[0]; m_Triangles = new int[0];
            bounds = new Bounds();
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh, m_SharedMesh;
        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; m_Mesh = null; } }
        // As in Unity, the first read of mesh gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = m_SharedMesh != null ? Instantiate(m_SharedMesh) : new Mesh();
                    m_SharedMesh = m_Mesh;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_SharedMesh = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        // World-space box around the mesh's bounds, through this transform.
        public Bounds bounds
        {
            get
            {
                Bounds lb = sharedMesh != null ? sharedMesh.bounds : new Bounds();
                var b = new Bounds(transform.TransformPoint(lb.center), Vector3.zero);
                Vector3 e = lb.extents;
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(lb.center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return b;
            }
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_PositionArray = new Vector3[0];
        int m_PositionsOf;
        public LineRenderer() { m_PositionsOf = GetInstanceID(); }
        // Instantiate copies fields as they are; a copy takes its own array on first use.
        Vector3[] m_Positions
        {
            get
            {
                if (m_PositionsOf != GetInstanceID()) { m_PositionArray = (Vector3[])m_PositionArray.Clone(); m_PositionsOf = GetInstanceID(); }
                return m_PositionArray;
            }
        }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public void SetVertexCount(int count)
        {
            var a = m_Positions;
            Array.Resize(ref a, Math.Max(0, count));
            m_PositionArray = a;
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
    }

    public class TrailRenderer : Renderer
    {
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public int cullingMask { get; set; } = -1;
        public LightShadows shadows { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public static class Graphics
    {
        // Copies pixels when both ends hold them (same size); shaders are not run.
        public static void Blit(Texture source, RenderTexture dest) { Copy(source, dest); }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { Copy(source, dest); }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { Copy(source, dest); }
        static void Copy(Texture src, Texture dst)
        {
            if (src == null || dst == null || src.width != dst.width || src.height != dst.height) return;
            Array.Copy(src.Pixels, dst.Pixels, dst.Pixels.Length);
        }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public static class QualitySettings
    {
        static int level;
        /// <summary>
        /// The level names are fixed here; in Unity they are the quality levels set up in the
        /// project.
        /// </summary>
        public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Mathf.Clamp(index, 0, names.Length - 1); }
        public static int vSyncCount { get; set; } = 1;
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapFar { get; set; }
        public Texture2D lightmapNear { get; set; }
    }

    public static class LightmapSettings
    {
        static LightmapData[] m_Lightmaps = new LightmapData[0];
        public static LightmapData[] lightmaps { get { return (LightmapData[])m_Lightmaps.Clone(); } set { m_Lightmaps = (LightmapData[])(value ?? new LightmapData[0]).Clone(); } }
        public static LightmapsMode lightmapsMode { get; set; }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// Does nothing here; Unity combines the meshes under the given root into static batches.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot) { }
    }
}
