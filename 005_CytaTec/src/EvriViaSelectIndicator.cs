/*
 * Plays a short selection pulse each time the object is enabled. Awake caches the select and
 * select2 children and their own material copies. Play resets their scale and color, then starts
 * scale-up and fade-out tweens, and select2 follows after a delay.
 */
using UnityEngine;

public class EvriViaSelectIndicator : MonoBehaviour {
	public Color color = Color.red;
	public float duration = 0.166f;
	public float scaleFrom = 1.5f;
	public float scaleTo = 2.5f;
	
	GameObject _go;
	GameObject _select;
	GameObject _select2;
	Material _mat;
	Material _mat2;
	float _time;

	public void Awake() {
		if( _select == null ) {
			var tf = transform.Find( "select" );
			if( tf != null ) {
				_select = tf.gameObject;
			}
			if( _mat == null ) {
				var renderer = _select.GetComponent<MeshRenderer>();
				if( renderer != null ) {
					var mat = renderer.material;
					if( mat != null ) {
						_mat = mat;
						// Colors set on these copies change only this indicator.
						renderer.material = _mat;
					}
				}
			}
			
			tf = transform.Find( "select2" );
			if( tf != null ) {
				_select2 = tf.gameObject;
			}
			if( _mat2 == null ) {
				var renderer = _select2.GetComponent<MeshRenderer>();
				if( renderer != null ) {
					var mat = renderer.material;
					if( mat != null ) {
						_mat2 = mat;
						renderer.material = _mat2;
					}
				}
			}
		}
	}

	public void OnEnable() {
		Play();
	}

	public void Play() {
		if( _select != null ) {
			_select.transform.localScale = Vector3.one * scaleFrom;
			if( _select2 != null ) {
				// Near-zero scale hides select2 until its delayed tween begins.
				_select2.transform.localScale = Vector3.one * 0.0001f;
			}
			if( _mat != null ) {
				_mat.color = color;
			}
			if( _mat2 != null ) {
				_mat2.color = color;
			}
			
			TweenScale.Begin( _select, duration, Vector3.one * scaleTo );
			TweenAlpha.Begin( _select, duration, 0f );
			
			if( _select2 != null ) {
				var x = TweenScale.Begin( _select2, duration, Vector3.one * scaleTo );
				// The delay is 40% of duration, so with 0.166 it is about 0.066 seconds.
				x.delay = duration * 0.4f;
				var y = TweenAlpha.Begin( _select2, duration, 0f );
				y.delay = duration * 0.4f;
			}
		}
	}
}
