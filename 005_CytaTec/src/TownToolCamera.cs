/*
 * Moves the camera each frame from held keys. R and F move it along its own forward axis, W and S
 * along the world forward axis, and A and D along its own right axis. Each step is multiplied by
 * Time.deltaTime, so the speed fields are in units per second.
 */
using UnityEngine;

public class TownToolCamera : MonoBehaviour {

    public float _zoomSpeed = 10f;
    public float _leftSpeed = 10f;
    public float _frontSpeed = 10f;

	// Update is called once per frame
	void Update () {
        if (Input.GetKey(KeyCode.R))
        {
            this.ZoomInOut(this._zoomSpeed);
        }
        if (Input.GetKey(KeyCode.F))
        {
            this.ZoomInOut(-this._zoomSpeed);
        }
        if (Input.GetKey(KeyCode.W))
        {
            this.FrontAndBack(this._frontSpeed);
        }
        if (Input.GetKey(KeyCode.S))
        {
            this.FrontAndBack(-this._frontSpeed);
        }
        if (Input.GetKey(KeyCode.A))
        {
            this.LeftAndRightMove(-this._leftSpeed);
        }
        if (Input.GetKey(KeyCode.D))
        {
            this.LeftAndRightMove(this._leftSpeed);
        }
	}

    void ZoomInOut(float value)
    {
        // A negative value from F moves the camera backwards along the same axis.
        this.gameObject.transform.localPosition += this.gameObject.transform.forward * Time.deltaTime * value;
    }

    void LeftAndRightMove(float value)
    {
        this.gameObject.transform.localPosition += this.gameObject.transform.right * Time.deltaTime * value;
    }

    void FrontAndBack(float value)
    {
        // Uses the world forward axis rather than the camera's own, so it moves the camera level
        // over the map whatever its pitch.
        this.gameObject.transform.localPosition += Vector3.forward * Time.deltaTime * value;
    }
}
