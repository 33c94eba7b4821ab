/*
 * Image effect that blurs the camera output with a shader loaded from Resources. Three passes run
 * through fixed 512x512 temporary textures, and a fourth pass composites the result into the
 * destination, controlled by opacity. ExecuteInEditMode lets the effect also run in the editor.
 * Without the shader, or with blur size or opacity near zero, the frame is copied through
 * unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EvriViaBlurEffect : MonoBehaviour {

	/// <summary>
	/// These offsets go straight into _Parameter2 for the shader passes.
	/// </summary>
	[Range(0f, 1f)]        public float xOffset = 0f;
	[Range(0f, 1f)]        public float yOffset = 0f;


	/// <summary>
	/// Created in Start only if the shader resource loads; while null, OnRenderImage does a plain
	/// copy.
	/// </summary>
	private Material _mat;
	[Range(0f,30f)]    public float blurSize = 1.0f;   
	[Range(0f,1f)]    public float opacity = 0.5f;
	public float Opacity {
		get { return opacity; }
		set { opacity = value;}
	}

	public void Start() {
		Shader shader = Resources.Load("GOR_EvriViaBlur") as Shader;
		if( null != shader ) {
			_mat = new Material(shader);
		}
	}
	
	public void OnDestroy() {
		if( _mat != null ) {
			// The material was built with new Material, so it is released here; DestroyImmediate
			// also works in edit mode.
			DestroyImmediate( _mat );
			_mat = null;
		}
	}
	
	public void OnRenderImage(RenderTexture src, RenderTexture dst) {
		if( _mat == null || blurSize < 0.0001f || opacity < 0.0001f ) {
			Graphics.Blit( src, dst );
		}
		else {
			// All three buffers are 512x512 whatever the source size, with bilinear filtering for
			// the resampling blits.
			RenderTexture quarterRezColor1 = RenderTexture.GetTemporary(512,512,0,RenderTextureFormat.ARGB32);
			quarterRezColor1.filterMode = FilterMode.Bilinear;
			RenderTexture quarterRezColor2 = RenderTexture.GetTemporary(512,512,0,RenderTextureFormat.ARGB32);
			quarterRezColor2.filterMode = FilterMode.Bilinear;
			RenderTexture quarterRezColor3 = RenderTexture.GetTemporary(512,512,0,RenderTextureFormat.ARGB32);
			quarterRezColor3.filterMode = FilterMode.Bilinear;

			// blurSize is scaled by the buffer-to-source ratio. For example, blurSize 1 on a
			// 1024-wide source gives x = 1 * 512 / 1024 = 0.5. The w component carries opacity.
			_mat.SetVector("_Parameter", new Vector4(blurSize * (float)quarterRezColor1.width / (float)src.width, blurSize * (float)quarterRezColor1.height / (float)src.height,0f, opacity));
			_mat.SetVector("_Parameter2", new Vector4(xOffset, yOffset, 0f, 0.0f));
			
			// Passes 0, 1 and 2 chain source to buffer 1, 2 and then 3. Pass 3 reads buffer 1 plus
			// buffer 3, bound as _DownTex, and writes dst.
			Graphics.Blit (src, quarterRezColor1, _mat, 0);
			Graphics.Blit (quarterRezColor1, quarterRezColor2, _mat, 1);
			Graphics.Blit (quarterRezColor2, quarterRezColor3, _mat, 2 );
			_mat.SetTexture("_DownTex", quarterRezColor3);
			_mat.SetFloat("_Blend", opacity); 
			Graphics.Blit (quarterRezColor1, dst, _mat, 3);

			// Temporaries are returned every frame after dst is written.
			RenderTexture.ReleaseTemporary(quarterRezColor1);
			RenderTexture.ReleaseTemporary(quarterRezColor2);
			RenderTexture.ReleaseTemporary(quarterRezColor3);
		}
	}
}
