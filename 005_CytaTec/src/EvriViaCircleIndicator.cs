/*
 * Circular area indicator drawn as a flat square quad of side 2 × radius on the XZ plane. It can
 * add an axis strip running from the centre along +Z. The type changes the behaviour: Single
 * pulses alpha, All forces radius 80 and animates a _Scale1 shader value with a fading alpha, and
 * Default can spin the axis. GenerateMesh builds both meshes on top of the base mesh setup, and
 * ApplyColor folds the animated alpha into the material colour.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class EvriViaCircleIndicator : EvriViaAreaIndicator {

	public enum Type {
		Default,
		Single,
		All
	}

	public Type type = Type.Default;

	public bool showsAxis = false;
	public bool rotateAxis = false;

	/// <summary>
	/// radius reads sizeValue1 and innerRadius reads sizeValue2.
	/// </summary>
	public float radius {
		get { return sizeValue1; }
	}

	public float innerRadius {
		get { return sizeValue2; }
	}

	/// <summary>
	/// _circleAlpha replaces the colour's alpha for non-Default types in ApplyColor;
	/// _circleAlphaTime is the phase clock that drives it.
	/// </summary>
	public float _circleAlpha = 1f;
	public float _circleAlphaTime = 0f;

	private MeshFilter _axisMeshFilter;
	private MeshRenderer _axisMeshRenderer;
	private Material _matAxis;
	private Mesh _meshAxis;

	/// <summary>
	/// Releases the axis mesh and material this class created, after the base cleanup.
	/// </summary>
	public override void Cleanup() {
		base.Cleanup();

		if (_meshAxis != null) {
			DestroyImmediate(_meshAxis);
		}

		if( _matAxis != null ) {
			DestroyImmediate( _matAxis );
		}
	}

	/// <summary>
	/// Phase of the All animation, cycling through 0 to 5.
	/// </summary>
	private float _allScale1 = 0f;
	private static Shader _allIndicatorShader;

	public void Update() {
		if( type == Type.Single ) {
			// alpha = (cos(t × 1.87π) + 1) / 2 + 0.5, which ranges from 0.5 to 1.5 and is 1.5 at t
			// = 0. Unscaled time keeps it pulsing when time scale is 0.
			_circleAlpha = ((Mathf.Cos(_circleAlphaTime*Mathf.PI*1.87f)+1f)*0.5f + 0.5f);
			ApplyColor();
			_circleAlphaTime += Time.unscaledDeltaTime;
		}
		else if( type == Type.All ) {
			// Both clocks wrap every 0.5 s, since the scale grows 10 per second modulo 5. At 0.25
			// s, alpha is 0.4375 and _allScale1 is 2.5.
			_circleAlpha = 0.5f - _circleAlphaTime*0.25f;
			_allScale1 = (_allScale1 + Time.unscaledDeltaTime*10) % 5;
			if( _mat != null ) _mat.SetFloat("_Scale1", _allScale1);
			ApplyColor();
			_circleAlphaTime = (_circleAlphaTime + Time.unscaledDeltaTime) % 0.5f;
		}
		else {
			// Default resets the phase and spins the axis 180° per second on scaled time, so the
			// spin stops when time scale is 0.
			_circleAlphaTime = 0;
			if( true == showsAxis && true == rotateAxis ) {
				if( null != _axisMeshRenderer ) {
					_axisMeshRenderer.transform.Rotate(Vector3.up, (Time.deltaTime * 180));
				}
			}
		}
	}

	public override void GenerateMesh() {
		// All always uses radius 80 and no inner radius, whatever Set received.
		if( type == Type.All ) {
			sizeValue1 = 80;
			sizeValue2 = 0f;
		}

		base.GenerateMesh();

		// Corners run from (−r, −r) with UV (0, 0) to (r, r) with UV (1, 1), split into triangles
		// 0-1-3 and 0-3-2. For example, radius 3 gives a square from −3 to 3.
		Vector3[] newVertices = new Vector3[4];
		int[] newTriangles = new int[] {
			0, 1, 3, 0, 3, 2,
		};
		Vector2[] newUVs = new Vector2[] {
			Vector2.zero,
			Vector2.up,
			Vector2.right,
			Vector2.one,
		};

		newVertices[0] = new Vector3( -radius, 0f, -radius );
		newVertices[1] = new Vector3( -radius, 0f, radius );
		newVertices[2] = new Vector3( radius, 0f, -radius );
		newVertices[3] = new Vector3( radius, 0f, radius );

		_mesh = new Mesh();
		_mesh.name = "circle_indicator";
		_mesh.vertices = newVertices;
		_mesh.triangles = newTriangles;
		_mesh.uv = newUVs;

		_meshFilter.mesh = _mesh;
		
		// The default circle texture is loaded only when the material has none, and is also copied
		// into _MainTex2 when the shader has that slot.
		if( _mat.mainTexture == null ) {
			_mat.mainTexture = (Texture2D)Resources.Load( "Ui_Nb_Battle_Nebi_Round_02" );
			
			if( _mat.HasProperty("_MainTex2") ) {
				_mat.SetTexture("_MainTex2", _mat.mainTexture);
			}
		}

		if( type == Type.All ) {
			_mat.SetInt("_Type", 4);
		}
		else {
			_mat.SetInt("_Type", 3);
		}
		// _Ratio is outer divided by inner, or 0 when there is no inner radius. For example, 4 and
		// 2 give 2.
		_mat.SetFloat("_Ratio", (sizeValue2 == 0 ? 0 : sizeValue1/sizeValue2));

		// When showsAxis is off, an existing axis renderer is only hidden, not destroyed.
		if( true == showsAxis ) {
			GenerateMeshAxis();
			
			ApplyColor();
			if(null != _axisMeshRenderer) {
				_axisMeshRenderer.enabled = true;
			}
		}
		else {
			if(null != _axisMeshRenderer) {
				_axisMeshRenderer.enabled = false;
			}
		}
	}

	/// <summary>
	/// Creates the child "axis" object once, raised 0.025 above the circle quad. The material is
	/// also made once and reused, while the mesh is rebuilt on every call.
	/// </summary>
	public void GenerateMeshAxis() {
		if( false == showsAxis )		return;

		if( null == _axisMeshFilter ) {
			GameObject go = new GameObject("axis");
			
			_axisMeshFilter = go.AddComponent<MeshFilter>();
			_axisMeshRenderer = go.AddComponent<MeshRenderer>();
			
			Transform _tf = go.transform;
			_tf.parent = this.transform;
			
			_tf.localPosition = Vector3.up * 0.025f;
			_tf.localRotation = Quaternion.identity;
			_tf.localScale = Vector3.one;
		}

		if( _matAxis == null ) {
			_matAxis = new Material( EvriViaCircleIndicator._indicatorShader );
			_matAxis.mainTexture = (Texture2D)Resources.Load( "Ui_Nb_Battle_Nebi_Squre_02" );
			_axisMeshRenderer.sharedMaterial = _matAxis;
		}

		if ( null != _meshAxis ) {
			DestroyImmediate(_meshAxis);
			_meshAxis = null;
		}

		// Two columns at x = ±width/2 and rows at z = −0.6w, 0.6w, radius − 0.9w and radius + 0.3w
		// form three quads. The UV rows 0.49 and 0.51 make the middle quad stretch a thin texture
		// band, so the two ends keep their full texture.
		Vector3[] newVertices = new Vector3[8];
		int[] newTriangles = new int[] {
			0, 5, 4, 0, 1, 5,
			1, 6, 5, 1, 2, 6,
			2, 7, 6, 2, 3, 7,
		};
		Vector2[] newUVs = new Vector2[] {
			new Vector2( 0f, 0.0f ),
			new Vector2( 0f, 0.49f ),
			new Vector2( 0f, 0.51f ),
			new Vector2( 0f, 1.0f ),

			new Vector2( 1f, 0.0f ),
			new Vector2( 1f, 0.49f ),
			new Vector2( 1f, 0.51f ),
			new Vector2( 1f, 1.0f ),
		};

		// Width is a quarter of the radius, capped at 1.75. For example, radius 4 gives width 1
		// and rows at −0.6, 0.6, 3.1 and 4.3.
		float width = Mathf.Min( 1.75f, radius*0.25f );

		newVertices[0] = new Vector3( -width*0.5f, 0f, -width*0.6f );
		newVertices[1] = new Vector3( -width*0.5f, 0f, width*0.6f );
		newVertices[2] = new Vector3( -width*0.5f, 0f, radius-width*0.9f );
		newVertices[3] = new Vector3( -width*0.5f, 0f, radius+width*0.3f );
		
		newVertices[4] = new Vector3( width*0.5f, 0f, -width*0.6f );
		newVertices[5] = new Vector3( width*0.5f, 0f, width*0.6f );
		newVertices[6] = new Vector3( width*0.5f, 0f, radius-width*0.9f );
		newVertices[7] = new Vector3( width*0.5f, 0f, radius+width*0.3f );

		_meshAxis = new Mesh();
		_meshAxis.name = "circle_indicator_axis";
		_meshAxis.vertices = newVertices;
		_meshAxis.triangles = newTriangles;
		_meshAxis.uv = newUVs;
		_axisMeshFilter.sharedMesh = _meshAxis;
		
		// A rebuild resets the spin so the axis points along +Z again.
		_axisMeshRenderer.transform.localRotation = Quaternion.identity;
	}
	
	/// <summary>
	/// The circle's alpha is _circleAlpha for Single and All, times 0.86 when the axis is shown;
	/// Single at t = 0 with an axis gives 1.29. The axis material gets _color unchanged.
	/// </summary>
	public override void ApplyColor() {
		Color c = _color;
		if(type != Type.Default) {
			c.a = _circleAlpha;
		}
		if(showsAxis) {
			c.a *= 0.86f;
		}
		
		if( _mat != null ) _mat.color = c;
		
		if( null != _matAxis ) {
			_matAxis.color = _color;
		}
	}
}
