using UnityEngine;

/// <summary>
/// Moves this object towards an offset from the target each LateUpdate, after the target has moved
/// that frame.
/// </summary>
public class SmoothFollowTarget : MonoBehaviour
{
	// The target we are following

	public Transform target;
	public float width;
	public float height;
	public float distance;
	public float damping;

	// If the setup is staic (child of player) or dynamic
	public bool staticOffset = false;

	public bool smoothRotation = true;
	public bool followBehind = true;
	public float rotationDamping = 10.0f;
    
	public void Init(){
		width = 0;
		height = 0;
		distance = 0;
		damping = 0;
		target = null;
	}

    void LateUpdate()
	{

		// Early out if we don't have a target
		if (target)
		{

			Vector3 wantedPosition;
			if (staticOffset)
			{
				// Static offset is in world space and ignores the target's rotation.
				wantedPosition = target.position + new Vector3(width, height, distance);
			}
			else
			{
				if (followBehind)
				{
					wantedPosition = target.TransformPoint(width, height, -distance);
				}
				else
				{
					wantedPosition = target.TransformPoint(width, height, distance);
				}
			}

			// Smoothly move the camera towards that position
            transform.position = Vector3.Lerp(transform.position, wantedPosition, Time.deltaTime * damping);
		}
	}
}
