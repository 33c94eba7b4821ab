// Stand-in for UnityEngine.Camera (Unity engine): keeps its settings; screen/viewport/world conversions are computed
// from its transform, field of view or orthographic size, viewport rect and the Screen (or target texture) size.
// Nothing is rendered.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float m_FieldOfView = 60f, m_Near = 0.3f, m_Far = 1000f, m_OrthoSize = 5f, m_Aspect = -1f;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_Near; } set { m_Near = value; } }
        public float farClipPlane { get { return m_Far; } set { m_Far = value; } }
        public bool orthographic { get; set; }
        public float orthographicSize { get { return m_OrthoSize; } set { m_OrthoSize = value; } }
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
        }

        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { m_Aspect = value; }
        }

        // ---- all cameras
        public static Camera main
        {
            get { return AllEnabled().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera")); }
        }
        // The camera rendering at the moment: none, as nothing renders.
        public static Camera current { get { return null; } }
        public static Camera[] allCameras { get { return AllEnabled(); } }
        static Camera[] AllEnabled() { return FindObjectsOfType<Camera>().OrderBy(c => c.depth).ToArray(); }

        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            m_FieldOfView = other.m_FieldOfView; m_Near = other.m_Near; m_Far = other.m_Far; m_OrthoSize = other.m_OrthoSize;
            m_Aspect = other.m_Aspect; m_Rect = other.m_Rect;
            orthographic = other.orthographic; depth = other.depth; cullingMask = other.cullingMask;
            backgroundColor = other.backgroundColor; clearFlags = other.clearFlags; renderingPath = other.renderingPath;
            targetTexture = other.targetTexture;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            transform.localScale = other.transform.localScale;
        }

        // Nothing is drawn.
        public void Render() { }
        /// <summary>
        /// The shader and replacementTag are ignored and nothing is drawn in this stub, unlike
        /// Unity, which renders the camera once with the given replacement shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag) { Render(); }

        // ---- conversions
        // Half extents of the view at distance 1 (perspective) or absolute (orthographic).
        void HalfExtents(out float hw, out float hh)
        {
            hh = orthographic ? m_OrthoSize : (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5);
            hw = hh * aspect;
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float hw, hh;
            HalfExtents(out hw, out hh);
            float nx = v.x * 2f - 1f, ny = v.y * 2f - 1f, d = v.z;
            Vector3 local = orthographic ? new Vector3(nx * hw, ny * hh, d) : new Vector3(nx * hw * d, ny * hh * d, d);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            float hw, hh;
            HalfExtents(out hw, out hh);
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            if (orthographic) return new Vector3((l.x / hw + 1f) * 0.5f, (l.y / hh + 1f) * 0.5f, l.z);
            if (Math.Abs(l.z) < 1e-12f) return new Vector3(0.5f, 0.5f, l.z);
            return new Vector3((l.x / (l.z * hw) + 1f) * 0.5f, (l.y / (l.z * hh) + 1f) * 0.5f, l.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 s)
        {
            Rect p = pixelRect;
            return new Vector3(p.width != 0f ? (s.x - p.x) / p.width : 0f, p.height != 0f ? (s.y - p.y) / p.height : 0f, s.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }

        public Ray ViewportPointToRay(Vector3 v)
        {
            Vector3 nearPoint = ViewportToWorldPoint(new Vector3(v.x, v.y, m_Near));
            if (orthographic) return new Ray(nearPoint, transform.forward);
            return new Ray(nearPoint, nearPoint - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }
    }
}
