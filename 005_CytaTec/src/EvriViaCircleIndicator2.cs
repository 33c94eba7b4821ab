/*
 * Circle area indicator built from a prefab instanced as a child. The prefab's "circle1" part is
 * scaled to the outer size, and a nested "circle2" can be shown and spun. Set creates the instance
 * on first use and applies the sizes. Update shows or hides circle2 and rotates it. Cleanup
 * destroys the instance and its per-instance materials.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EvriViaCircleIndicator2 : EvriViaAreaIndicator {

	public bool showsAxis = false;
	public bool rotateAxis = false;

	/// <summary>
	/// Loaded once and shared by every instance.
	/// </summary>
	private static GameObject _prefab;

	private Transform _circle1;
	private Transform _circle2;

	private Material _circle1Mat;
	private Material _circle2Mat;

	private GameObject _go;

	public override void Update() {
		
		base.Update();
		
		if( null != _circle2 ) {
			_circle2.gameObject.SetActive(showsAxis);
			
			if( rotateAxis ) {
				// Turns 135° per second on unscaled time, so it keeps turning when time scale is
				// 0.
				_circle2.Rotate ( Vector3.up, Time.unscaledDeltaTime*135.0f );
			}
			else {
				_circle2.localRotation = Quaternion.identity;
			}
		}
	}

	public override void Set(float newSize1, float newSize2) {
		base.Set(newSize1,newSize2);
		
		_Init();

		if( null != _circle1 ) {
			// Scaled uniformly by twice the outer size.
			_circle1.localScale = Vector3.one * newSize1 * 2;
		}
		if( null != _circle1Mat ) {
			// Inner divided by outer, each clamped to at least 0.001 so there is no division by
			// zero. For example, 2 and 4 give 0.5.
			_circle1Mat.SetFloat("_Inner", Mathf.Max( 0.001f, newSize2 )/Mathf.Max( 0.001f, newSize1 ));
		}
	}

	private void _Init() {
		if( null == _prefab ) {
			_prefab = EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/Eff_Indicator_Circle2");
		}

		if( null == _go ) {
			_go = (GameObject)GameObject.Instantiate( _prefab );

			Transform tf = _go.transform;
			tf.parent = this.transform;
			tf.localPosition = Vector3.zero;
			tf.localRotation = Quaternion.identity;
			tf.localScale = Vector3.one;

			// circle2 sits under circle1, so scaling circle1 also scales circle2. Each renderer's
			// material is copied and the copy assigned as shared, so Cleanup can destroy exactly
			// these copies.
			if( null == _circle1 ) {
				_circle1 = tf.Find( "circle1" );
				Renderer r = _circle1.GetComponent<Renderer>();
				_circle1Mat = r.material;
				r.sharedMaterial = _circle1Mat;
			}
			if( null == _circle2 ) {
				_circle2 = _circle1.Find("circle2");
				Renderer r = _circle2.GetComponent<Renderer>();
				_circle2Mat = r.material;
				r.sharedMaterial = _circle2Mat;
			}
		}
	}
	
	public override void ApplyColor () {
		if( _circle1Mat != null ) _circle1Mat.color = color;
		if( _circle2Mat != null ) _circle2Mat.color = color;
	}
	
	public override void Cleanup () {
		base.Cleanup ();

		if( _go != null ) {
			GameObject.Destroy( _go );
			_go = null;
		}

		// Cleared so Update skips circle2 once the instance is gone.
		_circle1 = _circle2 = null;
		
		if( _circle1Mat != null ) {
			GameObject.Destroy( _circle1Mat );
			_circle1Mat = null;
		}

		if( _circle2Mat != null ) {
			GameObject.Destroy( _circle2Mat );
			_circle2Mat = null;
		}
	}
}
