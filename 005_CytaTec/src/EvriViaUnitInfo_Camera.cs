/*
 * Moves this object smoothly toward a target's height each LateUpdate. It eases a buffered height
 * 10% of the way per frame at the default speed, then eases its own height toward that buffer. X
 * and Z stay at the values captured when the target was assigned. When look is set, the camera
 * also turns toward the dummy transform.
 */
using UnityEngine;

public class EvriViaUnitInfo_Camera : MonoBehaviour
{
    public bool look;
    public Transform camera;
    public Transform dummy;

    public bool moveX;
    public bool moveY = true;
    public bool moveZ;

    /// <summary>
    /// Used as the Lerp weight on the current value, so 0.9 moves 10% of the way per frame and a
    /// higher value moves more slowly.
    /// </summary>
    public float speed = 0.90f;

    private Transform _target;
    public Transform target
    {
        get
        {
            return _target;
        }
        // Assigning a target snaps both the buffer and this object to it at once, so the smoothing
        // starts from the target's position.
        set
        {
            _target = value;

            if (_target != null)
            {
                _buffer = _target.position;
                transform.position = _buffer;
            }
        }
    }

    private Vector3 _buffer = Vector3.zero;

    void LateUpdate()
    {
        if (target != null)
        {
            float tspeed = speed;

            float posX = transform.position.x;
            if (moveX)
            {
                posX = Mathf.Lerp(target.position.x, transform.position.x, tspeed);
            }

            float posy = transform.position.y;
            if (moveY)
            {
                posy = Mathf.Lerp(target.position.y, transform.position.y, tspeed);
            }

            float posz = transform.position.z;
            if (moveZ)
            {
                posz = Mathf.Lerp(target.position.z, transform.position.z, tspeed);
            }

            // Buffer y moves toward target y, for example from 0 toward 10 it goes to 1. This
            // object's y then moves toward the buffer: from 0 it goes to 0.1.
            _buffer = new Vector3(_buffer.x, Mathf.Lerp(target.position.y, _buffer.y, tspeed), _buffer.z);
            transform.position = new Vector3(_buffer.x, Mathf.Lerp(_buffer.y, transform.position.y, tspeed), _buffer.z);

            if (look)
            {
                camera.LookAt(dummy);
            }
        }
    }
}
