using UnityEngine;

public class MoveAround : MonoBehaviour {

	public Transform target;
	public float x = 0.0f;
	public float y = 0.0f;
	public float dx = 0.0f;
	public float distance = 30.0f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		// x grows 10 degrees per second, so one full circle takes 36 seconds.
		x = x + Time.deltaTime * 10;
	}
	void LateUpdate(){
		if (target) {
			//클램프 값 범위 넘었나 확인하기 넘어갔으면 기본값을 대시하게된다. 카메라 360 고정
			y = ClampAngle(y, 0, 359);
			//각도를 쿼터니온으로 넣어주면된다.
			Quaternion rotation = Quaternion.Euler (y, x, 0);
			// The camera sits distance units back along the rotated view, raised by dx on world Y,
			// so with distance 30 it orbits the world origin at radius 30.
			Vector3 position = rotation * new Vector3 (0.0f, 0, -distance) + new Vector3 (0, dx, 0);
			//넣어준다. 회전.
			transform.rotation = rotation;
			//포지션.
			transform.position = position;
		}
	}
	/// <summary>
	/// Wraps only one 360 step before clamping, so 370 becomes 10.
	/// </summary>
	static float ClampAngle(float angle, float min, float max){
		if (angle < -360F)
			angle += 360F;
		if (angle > 360F)
			angle -= 360F;
		return Mathf.Clamp (angle, min, max);
	}
}
