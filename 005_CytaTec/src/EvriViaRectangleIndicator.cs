/*
 * Builds and animates a rectangular area marker from a prefab: Set clamps the requested width and
 * length, lazily instantiates the prefab under this object through _Init, then places and scales
 * two side bars, their extension pieces and a blur quad to cover the rectangle. One material copy
 * is shared by all four bar renderers and another by the blur, so ApplyColor and the shader
 * parameters reach every piece at once. Update advances the blur's animation time, and Cleanup
 * destroys both material copies and the instantiated object.
 */
using UnityEngine;

public class EvriViaRectangleIndicator : EvriViaAreaIndicator {
	/// <summary>
	/// Loaded on the first _Init and then kept for every instance of this class.
	/// </summary>
	static GameObject _prefab = null;
	GameObject _go;
	Transform _barLeft;
	Transform _barRight;
	Transform _barLeft1;
	Transform _barRight1;
	Transform _blur;
	Material _blurMat;
	Material _barMat;
	/// <summary>
	/// Animation clock running at twice unscaled time, wrapped into the range 0 to 2 * _length.
	/// </summary>
	float _time;
	float _length;
	
	public float width {
		get { return sizeValue1; }
		// Stored in the base class size field and kept between 1 and 100.
		private set { sizeValue1 = Mathf.Clamp( value, 1f, 100f ); }
	}

	public float length {
		get { return sizeValue2; }
		// Kept between 2 and 100, so a request of 0 still gives a length of 2.
		private set { sizeValue2 = Mathf.Clamp( value, 2f, 100f ); }
	}

	public void Update() {
		if( _length > 0f ) {
			// Frame time is capped at Time.maximumDeltaTime so a hitch cannot jump the animation,
			// and a paused timeScale does not stop it. With _length 4 the clock wraps at 8, which
			// is once every 4 real seconds.
			_time = ( _time + Mathf.Min( Time.maximumDeltaTime, Time.unscaledDeltaTime ) * 2f ) % ( _length * 2f );
			if( _blurMat != null ) {
				_blurMat.SetFloat( "_AnimTime", _time );
			}
		}
	}

	public override void Cleanup() {
		base.Cleanup();
		if( _barMat != null ) {
			Object.Destroy( _barMat );
			_barMat = null;
		}
		if( _blurMat != null ) {
			Object.Destroy( _blurMat );
			_blurMat = null;
		}
		// Destroying the instance removes the bars and blur with it, so their cached transforms
		// are cleared and _Init looks them up again.
		if( _go != null ) {
			Object.Destroy( _go );
			_barLeft = _barRight = _blur = null;
			_go = null;
		}
	}
	
	public override void Set( float newSize1, float newSize2 ) {
		width = newSize1;
		length = newSize2;
		
		// Must run after width and length are clamped and before the transforms below are touched.
		_Init();
		
		// Example with width 2 and length 8: x = 1, ratio = 2, z = 1.5, s = 3, the blur moves
		// forward 3 and is scaled (2, 1, 8), and _length becomes 4. With width 4 and length 4, x
		// and the z offset drop to 0, s becomes 1 and _length becomes 1.
		float x = Mathf.Max( 0f, ( Mathf.Min( length, width * 2f ) - width ) * 0.5f );
		float ratio = Mathf.Min( length * 0.5f, width );
		float z = 0.5f + Mathf.Max( 0f, ( length * 0.5f - width ) / ratio );
		float s = Mathf.Max( 1f, ( length - width ) / ratio );
		
		_barLeft.localPosition = new Vector3( -width * 0.5f, 0f, x );
		_barRight.localPosition = new Vector3( width * 0.5f, 0f, x );
		
		var pos = _barLeft1.localPosition;
		pos.z = z;
		_barLeft1.localPosition = pos;
		_barLeft1.localScale = new Vector3( 1f, 1f, s );
		pos = _barRight1.localPosition;
		pos.z = z;
		_barRight1.localPosition = pos;
		_barRight1.localScale = new Vector3( 1f, 1f, s );

		_barLeft.localScale = new Vector3( ratio, 1f, ratio );
		_barRight.localScale = new Vector3( ratio, 1f, ratio );
		
		_blur.localPosition = Vector3.zero;
		// Moved forward by half of the length beyond the width; square or shorter rectangles keep
		// the blur centred.
		if( length > width ) {
			_blur.localPosition = new Vector3( 0f, 0f, Mathf.Max( 0f, ( length - width ) * 0.5f ) );
		}
		_blur.localScale = new Vector3( width, 1f, length );
		
		// Length-to-width ratio limited to 1..4, sent to the bar shader and used by Update as the
		// wrap period.
		_length = Mathf.Clamp( length / width, 1f, 4f );
		_time = 0f;
		_barMat.SetFloat( "_Length", _length );
	}
	
	void _Init() {
		if( _prefab == null ) {
			_prefab = EvriViaResourceManager.Load<GameObject>( "Prefabs/Adventure/Eff_Indicator_Straight" );
		}
		
		if( _go == null ) {
			_go = Instantiate( _prefab ) as GameObject;
			var tf = _go.transform;
			tf.parent = transform;
			tf.localPosition = Vector3.zero;
			tf.localRotation = Quaternion.identity;
			tf.localScale = Vector3.one;
			
			if( _barLeft == null ) {
				_barLeft = tf.Find( "bar_left" );
				var tf1 = _barLeft.Find( "bar_0" );
				var renderer = tf1.GetComponent<Renderer>();
				if( _barMat == null ) {
					// Reading renderer.material gives a copy of the material; assigning that copy
					// as sharedMaterial to bar_0 and bar_1 on both sides makes all four bars draw
					// with it.
					_barMat = renderer.material;
				}
				renderer.sharedMaterial = _barMat;
				tf1 = _barLeft.Find( "bar_1" );
				_barLeft1 = tf1;
				renderer = tf1.GetComponent<Renderer>();
				renderer.sharedMaterial = _barMat;
			}
			if( _barRight == null ) {
				_barRight = tf.Find( "bar_right" );
				var tf1 = _barRight.Find( "bar_0" );
				var renderer = tf1.GetComponent<Renderer>();
				if( _barMat == null ) {
					_barMat = renderer.material;
				}
				renderer.sharedMaterial = _barMat;
				tf1 = _barRight.Find( "bar_1" );
				_barRight1 = tf1;
				renderer = tf1.GetComponent<Renderer>();
				renderer.sharedMaterial = _barMat;
			}
			
			if( _blur == null ) {
				_blur = tf.Find( "blur" );
				var renderer = _blur.GetComponent<Renderer>();
				if( _blurMat == null ) {
					// The blur gets its own copy, so setting _AnimTime and the color on it changes
					// only this indicator.
					_blurMat = renderer.material;
					renderer.sharedMaterial = _blurMat;
				}
			}
		}
	}
	
	public override void ApplyColor() {
		// Does nothing for a material that _Init has not created yet.
		if( _blurMat != null ) {
			_blurMat.color = color;
		}
		if( _barMat != null ) {
			_barMat.color = color;
		}
	}
}
