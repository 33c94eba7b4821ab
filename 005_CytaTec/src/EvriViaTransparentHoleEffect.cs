/*
 * Renders a mask of circular and rectangular holes, given in screen pixels, into a temporary
 * RenderTexture exposed as `rt`. A hidden orthographic camera draws the holes with `holeShader` on
 * a white background. `Init` must run first: it creates the camera and allocates `rt` at a size
 * set by quality level. It then builds the two materials and renders. `AddHole`, `ChangeHole`,
 * `RemoveHole` and `Clear` keep a list of hole objects that stay inactive. `Refresh` switches them
 * on only for one manual render, so any hole change appears in `rt` only after `Refresh` is
 * called.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaTransparentHoleEffect : MonoBehaviour 
{
	public Texture2D circleTex;
	public Texture2D rectTex;
	public Shader holeShader;

	/// <summary>
	/// Reference screen size in pixels, in which every hole area is measured.
	/// </summary>
	public int width = 1280;
	public int height = 720;

	public RenderTexture rt { get; private set; }

	/// <summary>
	/// Size of `rt`; the rectangle mesh also uses it to turn image and hole sizes into
	/// render-texture pixels.
	/// </summary>
	private int _texWidth;
	private int _texHeight;
	
	private Camera _cam;
	private Material _circleMat;
	private Material _rectMat;
    private List<_HoleInfo> _holes = new List<_HoleInfo>();
    
    /// <summary>
    /// One hole: its type, its area (centre offset from the screen centre, then width and height,
    /// in pixels), and the mesh and object that must be destroyed with it.
    /// </summary>
    private struct _HoleInfo
    {
        public int type;
        public Vector4 area;
        public Mesh mesh;
        public GameObject go;
    }

    public void Init()
    {
        // 카메라 객체 생성
        if(_cam == null)
        {
            var dummy = new GameObject("_hole_camera");
            GameObject.DontDestroyOnLoad(dummy);

            _cam = dummy.AddComponent<Camera>();
            _cam.hideFlags = HideFlags.HideInHierarchy;
            // Disabled so it draws only when `Refresh` calls `Render` explicitly.
            _cam.enabled = false;
            _cam.depth = 0;
            _cam.renderingPath = RenderingPath.Forward;
            _cam.clearFlags = CameraClearFlags.SolidColor;
            _cam.backgroundColor = Color.white;
            _cam.cullingMask = 1 << GameContentManager.LAYER_ADVENTURE;
            _cam.orthographic = true;
            // An orthographic size of 1 on a square texture makes the view span -1 to 1 on both
            // axes, matching the hole positions computed from half the reference size.
            _cam.orthographicSize = 1.0f;
            _cam.farClipPlane = 1.0f;
            _cam.nearClipPlane = -1.0f;
        }

        // 랜더 텍스쳐 초기화
        if(rt != null)
        {
            // The camera is detached before the old texture is released so it does not keep a
            // released target.
            _cam.targetTexture = null;
            RenderTexture.ReleaseTemporary(rt);
            rt = null;
        }

        // Quality below HIGH uses 256 pixels per side, otherwise 512.
        if(QualitySettings.GetQualityLevel() < (int)NOption.Quality.HIGH)
        {
            _texWidth = _texHeight = 256;
        }
        else
        {
            _texWidth = _texHeight = 512;
        }

        rt = RenderTexture.GetTemporary(_texWidth, _texHeight, 0, RenderTextureFormat.ARGB32);
        _cam.targetTexture = rt;

        // Materials are made once and reused across repeated `Init` calls; only the texture is
        // reallocated.
        if(_circleMat == null)
        {
            // 원
            _circleMat = new Material(holeShader);
            _circleMat.mainTexture = circleTex;
        }

        // 사각형
        if(_rectMat == null)
        {
            _rectMat = new Material(holeShader);
            _rectMat.mainTexture = rectTex;
        }

        Refresh();
    }

    /// <summary>
    /// Ignores unknown types. Example: area (0, 0, 640, 360) on 1280×720 gives position (0, 0) and
    /// scale (0.5, 0.5), so a quad spanning -1..1 covers the middle half of the view in each
    /// direction.
    /// </summary>
    public void AddHole(int type, Vector4 area)
    {
        if(type != EvriViaTransparentHole.TYPE_CIRCLE && type != EvriViaTransparentHole.TYPE_RECT)
        {
            return;
        }

        var info = new _HoleInfo();

        info.type = type;
        info.area = area;
        info.go = new GameObject("_hole");
        info.go.hideFlags = HideFlags.HideInHierarchy;
        info.go.layer = GameContentManager.LAYER_ADVENTURE;
        info.go.transform.parent = _cam.transform;
        info.go.transform.position = new Vector3(area.x / (width * 0.5f), area.y / (height * 0.5f));
        info.go.transform.rotation = Quaternion.identity;
        info.go.transform.localScale = new Vector3(area.z / width, area.w / height, 1.0f);
        // Kept inactive so the hole is drawn only during `Refresh`.
        info.go.SetActive(false);
        
        var material = _circleMat;
        var mesh = new Mesh();

        if(type == EvriViaTransparentHole.TYPE_CIRCLE)
        {
            mesh.name = "_hole_mesh_circle";

            var verts = new Vector3[]
            {
                new Vector3(-1, -1),
                new Vector3(-1, 1),
                new Vector3(1, 1),
                new Vector3(1, -1),
            };

            var triangles = new[] { 0, 1, 2, 0, 2, 3 };

            var uv = new Vector2[]
            {
                new Vector2(0, 0),
                new Vector2(0, 1),
                new Vector2(1, 1),
                new Vector2(1, 0),
            };

            mesh.vertices = verts;
            mesh.triangles = triangles;
            mesh.uv = uv;
        }
        else
        {
            // The rectangle is a 4×4-vertex nine-slice grid: the borders keep the image's own size
            // in texture pixels and the middle stretches. For example, a 64-pixel image, width
            // 1280 and texture 512 give widthScale 25.6. A 640-pixel hole is 256 texture pixels,
            // so nMinX = 11.8 / 256 ≈ 0.046 of the quad. For a hole smaller than the image, the
            // divisor becomes widthScale and the borders nearly meet.
            material = _rectMat;
            int imgWidth = _rectMat.mainTexture.width;
            int imgHeight = _rectMat.mainTexture.height;
            float widthScale = imgWidth / (float)width * _texWidth;
            float heightScale = imgHeight / (float)height * _texHeight;
            float nMinX = (widthScale * 0.5f - 1) / Mathf.Max(widthScale, area.z / (float)width * _texWidth);
            float nMaxX = 1.0f - nMinX;
            float nMinY = (heightScale * 0.5f - 1) / Mathf.Max(heightScale, area.w / (float)height * _texHeight);
            float nMaxY = 1.0f - nMinY;

            mesh.name = "_hole_mesh_rect";

            var verts = new Vector3[]
            {
                new Vector3(-1, -1),
                new Vector3(-1, -1 + nMinY * 2),
                new Vector3(-1, -1 + nMaxY * 2),
                new Vector3(-1, 1),

                new Vector3(-1 + nMinX * 2, -1),
                new Vector3(-1 + nMinX * 2, -1 + nMinY * 2),
                new Vector3(-1 + nMinX * 2, -1 + nMaxY * 2),
                new Vector3(-1 + nMinX * 2, 1),

                new Vector3(-1 + nMaxX * 2, -1),
                new Vector3(-1 + nMaxX * 2, -1 + nMinY * 2),
                new Vector3(-1 + nMaxX * 2, -1 + nMaxY * 2),
                new Vector3(-1 + nMaxX * 2, 1),

                new Vector3(1, -1),
                new Vector3(1, -1 + nMinY * 2),
                new Vector3(1, -1 + nMaxY * 2),
                new Vector3(1, 1),
            };

            // Nine cells of two triangles each; a vertex index is column × 4 + row.
            var triangles = new int[]
            {
                0, 1, 5, 0, 5, 4,
                1, 2, 6, 1, 6, 5,
                2, 3, 7, 2, 7, 6,

                4, 5, 9, 4, 9, 8,
                5, 6, 10, 5, 10, 9,
                6, 7, 11, 6, 11, 10,

                8, 9, 13, 8, 13, 12, 
                9, 10, 14, 9, 14, 13, 
                10, 11, 15, 10, 15, 14
            };

            // Splitting at 0.49 and 0.51 maps the middle cells to a thin centre strip of the
            // image, which stretches without distorting the corners.
            var uv = new Vector2[]
            {
                new Vector2(0, 0),
                new Vector2(0, 0.49f),
                new Vector2(0, 0.51f),
                new Vector2(0, 1),

                new Vector2(0.49f, 0),
                new Vector2(0.49f, 0.49f),
                new Vector2(0.49f, 0.51f),
                new Vector2(0.49f, 1),

                new Vector2(0.51f, 0),
                new Vector2(0.51f, 0.49f),
                new Vector2(0.51f, 0.51f),
                new Vector2(0.51f, 1),

                new Vector2(1, 0),
                new Vector2(1, 0.49f),
                new Vector2(1, 0.51f),
                new Vector2(1, 1),
            };

            mesh.vertices = verts;
            mesh.triangles = triangles;
            mesh.uv = uv;
        }

        info.mesh = mesh;

        info.go.AddComponent<MeshFilter>().sharedMesh = info.mesh;
        info.go.AddComponent<MeshRenderer>().sharedMaterial = material;

        _holes.Add(info);
    }

    /// <summary>
    /// Ignores indices out of range. A type change, or any rectangle (its mesh depends on the area
    /// size), builds a fresh hole at the end. It swaps that hole into `index` and removes the old
    /// one from the end, so the order of the other holes is kept. A circle of the same type only
    /// has its transform moved.
    /// </summary>
    public void ChangeHole(int index, int type, Vector4 area)
    {
        if(index >= 0 && index < _holes.Count)
        {
            var info = _holes[index];

            if(info.type != type || type == EvriViaTransparentHole.TYPE_RECT)
            {
                AddHole(type, area);

                var last = _holes[_holes.Count - 1];
                _holes[index] = last;
                _holes[_holes.Count - 1] = info;
                RemoveHole(_holes.Count - 1);
            }
            else
            {
                info.area = area;
                info.go.transform.position = new Vector3(area.x / (width * 0.5f), area.y / (height * 0.5f));
                info.go.transform.rotation = Quaternion.identity;
                info.go.transform.localScale = new Vector3(area.z / width, area.w / height, 1.0f);

                _holes[index] = info;
            }
        }
    }
    
    /// <summary>
    /// Removing shifts every later hole down one index.
    /// </summary>
    public void RemoveHole(int index)
    {
        if(index >= 0 && index < _holes.Count)
        {
            var info = _holes[index];

            if(info.mesh != null)
            {
                Destroy(info.mesh);
            }

            if(info.go != null)
            {
                Destroy(info.go);
            }

            _holes.RemoveAt(index);
        }
    }

    public void Clear()
    {
        for(int i = 0; i < _holes.Count; i++)
        {
            var info = _holes[i];
            if(info.mesh != null)
            {
                Destroy(info.mesh);
            }

            if(info.go != null)
            {
                Destroy(info.go);
            }
        }

        _holes.Clear();
    }

    /// <summary>
    /// Does nothing before `Init` has made the camera.
    /// </summary>
    public void Refresh()
    {
        if (_cam != null)
        {
            for (int i = 0; i < _holes.Count; i++)
            {
                _holes[i].go.SetActive(true);
            }

            _cam.Render();

            for (int i = 0; i < _holes.Count; i++)
            {
                _holes[i].go.SetActive(false);
            }
        }
    }

	/// <summary>
	/// Frees everything `Init` and `AddHole` created, including the temporary texture and both
	/// materials.
	/// </summary>
	public void OnDestroy()
	{
        Clear();

		if(_cam != null)
		{
            Destroy(_cam.gameObject);
			_cam = null;
		}

		if(rt != null)
		{
			RenderTexture.ReleaseTemporary(rt);
			rt = null;
		}

		if(_circleMat != null)
		{
			Destroy(_circleMat);
			_circleMat = null;
		}

        if (_rectMat != null)
        {
            Destroy(_rectMat);
            _rectMat = null;
        }
	}
}
