/*
 * Stops an object when it touches another object with the same tag. On that contact it cancels the
 * tween held in gto and, if _fStart_Height is not zero, tweens the local Y to that height. It then
 * either freezes the body in place as a kinematic rigidbody (EvriViaMode) or removes the rigidbody
 * and turns the capsule into a trigger. Init sets up the gravity-free rigidbody that these
 * contacts depend on.
 */
using UnityEngine;

public class GoTweenStop : MonoBehaviour
{
    public AbstractGoTween gto;
    /// <summary>
    /// Local Y the object eases to when it stops; 0 skips that height tween.
    /// </summary>
    public float _fStart_Height;
    /// <summary>
    /// Chooses how the object is frozen on contact: keep a kinematic rigidbody, or destroy the
    /// rigidbody and make the capsule a trigger.
    /// </summary>
    public bool isEvriViaMode = false;

	/// <summary>
	/// The rigidbody has no gravity and can only spin about Y. Outside EvriViaMode the capsule starts
	/// solid so that OnCollisionEnter can fire.
	/// </summary>
	public void Init()
	{
        Rigidbody rigidbody = gameObject.GetComponent<Rigidbody>();
        // Reuses an existing rigidbody, so calling Init again does not add a second one.
        if (rigidbody == null)
        {
            rigidbody = gameObject.AddComponent<Rigidbody>();
        }
        rigidbody.useGravity = false;
        rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;

        if(!isEvriViaMode)
        {
            Set_Collider_Trigger(false);
        }
	}

    void OnCollisionEnter(Collision other)
    {
        // Only objects carrying this object's own tag stop it; contacts with any other tag are
        // ignored.
        if (other.gameObject.tag == tag)
        {
            // 잡혀 쌓임
            Debug.LogError(gameObject.name);

            if( _fStart_Height != 0f)
            {
                Vector3 v = gameObject.transform.localPosition;
                GoTweenConfig config = new GoTweenConfig();
                // Only Y changes: x and z are kept, and the current euler angles are passed in, so
                // the 0.2 s linear, single-iteration tween does not rotate the object.
                config.localPosition(new Vector3(v.x, _fStart_Height, v.z), false);
                config.setEaseType(GoEaseType.Linear);
                config.setIterations(1);
                config.localEulerAngles(gameObject.transform.localEulerAngles, false);
                Go.to(gameObject.transform, 0.2f, config);
            }
            
            // Cancels the stored tween in gto; the height tween started above is separate and
            // keeps running.
            Go.removeTween(gto);

            // 지정된 위치에 고정, 물리 정지
            if(isEvriViaMode)
            {
                Rigidbody rigidbody = GetComponent<Rigidbody>();
                rigidbody.isKinematic = true;
                rigidbody.constraints = RigidbodyConstraints.None;
            }
            else
            {
                // With no rigidbody left and the capsule set as a trigger, later contacts count as
                // trigger events, so this OnCollisionEnter does not fire again.
                Destroy(GetComponent<Rigidbody>());
                Set_Collider_Trigger(true);
            }
         }
    }

    public void Set_Collider_Trigger(bool isEnable)
    {
        // Only a CapsuleCollider is changed; if there is none, an error is logged when
        // Global.useDebugLog is set and nothing else happens.
        CapsuleCollider col = gameObject.GetComponent<CapsuleCollider>();
        if (col == null)
        {
            if (Global.useDebugLog)
            {
                Debug.LogError("capsule Collider == null");
            }

            return;
        }

        col.isTrigger = isEnable;
    }
}
