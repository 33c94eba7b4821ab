using UnityEngine;

/// <summary>
/// Turns the camera to face the target every frame.
/// </summary>
public class TutorialCameraTest : MonoBehaviour
{
    private Camera cam;
    public Transform target;

	// Use this for initialization
	void Start () {
        cam = GetComponent<Camera>();
	}
	
	// Update is called once per frame
	void LateUpdate () {
        cam.transform.LookAt(target);
	}
}
