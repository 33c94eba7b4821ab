/*
 * Adds the WeaponTrail set in the inspector to this object's AnimationController once the object
 * starts.
 */
using UnityEngine;


class TronTrailSection {
	public Vector3 point;
	public Vector3 upDir;
	public float time;
	public TronTrailSection() {
	}
	public TronTrailSection(Vector3 p, float t) {
		point = p;
		time = t;
	}
}

public class testtrail : MonoBehaviour {

    public WeaponTrail trail = null;
    protected AnimationController animationController = null;

	void Start ()
	{
        animationController.AddTrail(trail);
	}
	
	void Awake ()
	{
        // Awake runs before Start, so the controller is already fetched when Start adds the trail.
        this.animationController = this.GetComponent<AnimationController>();
	}
}
