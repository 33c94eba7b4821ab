/*
 * Renders a textured quad twice each frame through a hidden orthographic camera into a 1024×1024
 * temporary render texture, and sets up a hole effect whose texture ends up on the assigned
 * renderer. Start builds the camera, material, quad and holes. Update drives the camera by hand
 * and queues the draws. OnDestroy frees what Start created.
 */
using System;
using UnityEngine;

public class CameraHoleTest : MonoBehaviour
{
	public Texture2D circleTex;

	public RenderTexture rt;

	public Shader shader;

	private Camera _cam;

	public Material _mat;

	private Mesh _mesh;

	public Renderer r;

	public EvriViaTransparentHoleEffect holeEffect;

	private void Start()
	{
		GameObject gameObject = new GameObject();
		this._cam = gameObject.AddComponent<Camera>();
		this._cam.enabled = false;
		this._cam.depth = 0f;
		this._cam.clearFlags = CameraClearFlags.SolidColor;
		this._cam.backgroundColor = Color.white;
		// Renders layer 0 only, which matches the layer passed to Graphics.DrawMesh in Good.
		this._cam.cullingMask = 1;
		this._cam.orthographic = true;
		// A half-height of 1 on a square target makes the view span -1..1 in x and y, exactly the
		// quad's size.
		this._cam.orthographicSize = 1f;
		this._cam.farClipPlane = 1f;
		this._cam.nearClipPlane = -1f;
		this.rt = RenderTexture.GetTemporary(1024, 1024);
		this._cam.targetTexture = this.rt;
		this._mat = new Material(this.shader);
		this._mesh = new Mesh();
		Vector3[] vertices = new Vector3[]
		{
			new Vector3(-1f, -1f),
			new Vector3(-1f, 1f),
			new Vector3(1f, 1f),
			new Vector3(1f, -1f)
		};
		int[] triangles = new int[]
		{
			0,
			1,
			2,
			0,
			2,
			3
		};
		Vector2[] uv = new Vector2[]
		{
			new Vector2(0f, 0f),
			new Vector2(0f, 1f),
			new Vector2(1f, 1f),
			new Vector2(1f, 0f)
		};
		this._mesh.vertices = vertices;
		this._mesh.triangles = triangles;
		this._mesh.uv = uv;
		Material material = new Material(Shader.Find("Particles/Additive"));
		material.mainTexture = this.rt;
		this.r.material = material;
		this.holeEffect.Init();
		this.holeEffect.AddHole(2, new Vector4(-128f, 0f, 64f, 64f));
		this.holeEffect.AddHole(2, new Vector4(0f, 0f, 128f, 128f));
		this.holeEffect.AddHole(2, new Vector4(256f, 0f, 256f, 256f));
		this.holeEffect.Refresh();
		material.mainTexture = this.holeEffect.rt;
	}

	private void Update()
	{
		this._cam.Render();
		this.Good();
	}

	public void Good()
	{
		this._mat.SetTexture("_MainTex", this.circleTex);
		// Spins about the view axis at 20 degrees per second, so at 4.5 s the quad is turned 90
		// degrees.
		Graphics.DrawMesh(this._mesh, Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(Time.time * 20f, Vector3.forward), Vector3.one), this._mat, 0, this._cam);
		Graphics.DrawMesh(this._mesh, Matrix4x4.TRS(new Vector3(0.5f, 0.5f), Quaternion.identity, Vector3.one), this._mat, 0, this._cam);
	}

	private void OnDestroy()
	{
		RenderTexture.ReleaseTemporary(this.rt);
		UnityEngine.Object.Destroy(this._mat);
		UnityEngine.Object.Destroy(this._mesh);
	}
}
