/*
 * Spins indicatorTf about the vertical axis at anglePerSecond degrees per second and pins its
 * height just above the ground in each late update.
 */
using UnityEngine;

public class EvriViaSelectEnemyRuneBoss : MonoBehaviour {
	public Transform indicatorTf;
	Transform _tf;
	float _angle;
	int _layerMask;
	
	public float anglePerSecond = 60f;

	public void Start() {
		_tf = transform;
		_layerMask = 1 << LayerMask.NameToLayer( "Adventure" );
	}

	public void LateUpdate() {
		if( anglePerSecond > 0f ) {
			_angle += Time.deltaTime * anglePerSecond;
			// Reset to zero rather than wrapped, so any overshoot past 360 is dropped.
			if( _angle >= 360f ) {
				_angle = 0f;
			}
			indicatorTf.eulerAngles = new Vector3( 0f, _angle, 0f );
		}
		
		if( indicatorTf != null ) {
			var pos = indicatorTf.position;
			pos.y = 0.04f;
			indicatorTf.position = pos;
		}
	}
}
