/*
 * Outlines this object's hierarchy. In OnRenderObject, for each camera that sees the object's
 * layer, eligible child transforms are moved to layer 7. A hidden, disabled helper camera copied
 * from the current camera then renders only that layer with a highlighting shader chosen by
 * quality level. Afterwards the layers are restored. The outline width, colour and object scale
 * are passed to the shader as global values.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaHighlightingEffect : MonoBehaviour {
    static Shader _shader;
	static Shader _shader_low;
	static Shader _shader_high;

	[Range(0f, 1f)]            public float outline = 0.01f;
	public Color color = Color.white;

	/// <summary>
	/// _tfLayerDict keeps the original layers of moved transforms for restoring. _ignoredTfs holds
	/// HudPoint and Effect transforms so their children are skipped too. Both are emptied after
	/// each render.
	/// </summary>
	private Dictionary<Transform, int> _tfLayerDict = new Dictionary<Transform, int>();
	private HashSet<Transform> _ignoredTfs = new HashSet<Transform>();
	
	private static Camera _cam = null;
	/// <summary>
	/// Creates one shared camera on first use, hidden from the hierarchy and kept across scene
	/// loads. It is disabled, so it renders only through RenderWithShader.
	/// </summary>
	private static Camera cam {
		get {
			if(null == _cam) {
				GameObject go = new GameObject("_highlighting_camera");
				go.transform.parent = null;
				
				go.hideFlags = HideFlags.HideInHierarchy;
				GameObject.DontDestroyOnLoad(go);

				_cam = go.AddComponent<Camera>();
				
				_cam.enabled = false;
			}			
			return _cam;
		}
	}

	/// <summary>
	/// Each call loads at most one shader, low first and high on a later call, so filling both
	/// slots takes two calls.
	/// </summary>
	public static void PreloadShaders() {
		if (_shader_low == null) {
			_shader_low = Resources.Load<Shader>("GOR_EvriViaHighlighting_Low");
		} else if (_shader_high == null) {
			_shader_high = Resources.Load<Shader>("GOR_EvriViaHighlighting");
		}
	}

	/// <summary>
	/// _shader is reassigned from the low or high slot on every render, so this value is replaced
	/// on the first outline draw.
	/// </summary>
	public void Start() {
		if( null == _shader ) {
			_shader = Resources.Load<Shader>("GOR_EvriViaHighlighting");
		}
	}
		
	public void OnRenderObject() {
		// Runs only with positive outline and alpha, a current camera, and a culling mask that
		// includes this object's layer.
		if( outline > 0f && color.a > 0f && Camera.current != null && 0 != (Camera.current.cullingMask & ( 1 << this.gameObject.layer ))) {

			bool useHighTex = false;
			// Quality level 3 or higher selects the high shader.
			if (QualitySettings.GetQualityLevel() >= 3) {
				// tag:3 high or higher
				useHighTex = true;
			}
	
  			if (_shader_low == null || _shader_high == null) {
  				PreloadShaders ();
  			}

  			if(!useHighTex)
  				_shader = _shader_low;
  			else
  				_shader = _shader_high;

			// Camera copy
            cam.CopyFrom( Camera.current );
			// The helper camera draws over the current image without clearing it, one depth above,
			// using forward rendering.
			cam.clearFlags = CameraClearFlags.Nothing;
			cam.depth = Camera.current.depth + 1;
			cam.backgroundColor = Color.green;
			cam.renderingPath = RenderingPath.Forward;
			
			// Shader Global
			Shader.SetGlobalFloat("_HighlightingOutline", outline);
			Shader.SetGlobalVector("_HighlightingOutlineColor", color);
			Shader.SetGlobalVector("_HighlightingScale", this.transform.localScale);
			
			// Check Layer
			Transform[] tfs = this.GetComponentsInChildren<Transform>();
			for( int i = 0, imax = tfs.Length ; i < imax ; ++i ) {
				Transform tf = tfs[i];
                
                // A child whose parent is already in _ignoredTfs counts as ignored as well.
                // Particles and area indicators are skipped but not added to the set, so their own
                // children are still moved.
                bool isParticle = (null != tf.GetComponent<ParticleSystem>());
                bool isHudPoint = tf.name.Equals("HudPoint") || (tf.parent != null && _ignoredTfs.Contains(tf.parent));
                bool isEffects = tf.name.Equals("Effect") || (tf.parent != null && _ignoredTfs.Contains(tf.parent));
                bool isAreaIndicator = null != tf.GetComponent<EvriViaAreaIndicator>();

				
                if( false == isParticle && false == isHudPoint && false == isEffects && false == isAreaIndicator) {
                    // Only transforms not already on layer 7 are recorded and moved, so the
                    // restore step touches just those.
                    if( tf.gameObject.layer != 7 ) {
                        _tfLayerDict[tf] = tf.gameObject.layer;
                        tf.gameObject.layer = 7;
                    }
				}
				else if( isHudPoint || isEffects) {
					_ignoredTfs.Add ( tf );
				}
			}
			
			// Change Layer
			cam.cullingMask = ( 1 << 7 ); //128
			
			// Render
			cam.RenderWithShader(_shader, null);
			
			// Reset Layer						
			foreach( KeyValuePair<Transform, int> kv in _tfLayerDict ) {
				// Restores every moved transform before clearing, so the next camera sees the
				// original layers.
				kv.Key.gameObject.layer = kv.Value;
			}
			_tfLayerDict.Clear();
			_ignoredTfs.Clear();
		}
	}
}
