/*
 * Runs a boss built from a body unit and two separately damageable arm units, switching each arm
 * between an intact and a broken visual. Awake finds the four child visuals and shows only the
 * intact ones. Init then picks the three units out of the opposing party by name, parents each arm
 * under the body's attach points, sizes their capsule colliders and subscribes to each arm's
 * death. When an arm dies, its break clip plays while the body is silenced and barred from
 * attacking. Twenty seconds later the arm is regenerated and the same clip plays in reverse.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Linq;

public class EvriViaBossKhan : MonoBehaviour
{
    //boss
    public EvriViaBoss khan;

    //left Arm
    public EvriViaUnit leftArm;

    //right Arm
    public EvriViaUnit rightArm;

    //broken arm object
    public GameObject brokenArmLeft;

    //broken arm object
    public GameObject brokenArmRight;

    public GameObject dummyArmLeft;

    public GameObject dummyArmRight;

    string _leftName = "BDb31_Khan_L";
    string _rightName = "BDb31_Khan_R";

    /// <summary>
    /// Looked up through the controller on every access rather than cached.
    /// </summary>
    EvriViaPlayManager playManager
    {
        get
        {
            return EvriViaController.sharedInstance.playManager;
        }
    }

    public void Awake()
    {
        // These public fields are overwritten from the children named "L", "R", "Arm_L" and
        // "Arm_R", whatever was assigned before.
        brokenArmLeft = transform.FindChild("L").gameObject;
        brokenArmRight = transform.FindChild("R").gameObject;
        dummyArmLeft = transform.FindChild("Arm_L").gameObject;
        dummyArmRight = transform.FindChild("Arm_R").gameObject;

        brokenArmLeft.SetActive(false);
        brokenArmRight.SetActive(false);
        dummyArmLeft.SetActive(true);
        dummyArmRight.SetActive(true);
    }

    public void Init()
    {
        var list = playManager.otherParty.members;

        foreach (var u in list)
        {
                // Order matters because the body name "BDb31_Khan" is contained in both arm names.
                // Testing the arms first keeps "BDb31_Khan_L" from being taken as the body.
                if(u.name.Contains(_leftName))
            {
                leftArm = u;
            }
                else if (u.name.Contains(_rightName))
            {
                rightArm = u;
            }
                else if (u.name.Contains("BDb31_Khan"))
            {
                // The cast with as leaves khan null if the matched unit is not an EvriViaBoss.
                khan = u as EvriViaBoss;
            }
        }

        //will use broken animation
        khan.rotatesToAttackTarget = false;

        // Parenting the arm to the body's "Left" child makes it follow the body; PositionReset
        // later zeroes its local pose relative to this point.
        leftArm.hitPoint = khan.transform.FindChild("Left");
        leftArm.transform.parent = leftArm.hitPoint;
        leftArm.isMovable = false;
        leftArm.attackRangeOffset = 12f;
        leftArm.enablesNavMeshComponent = false;

        rightArm.hitPoint = khan.transform.FindChild("Right");
        rightArm.transform.parent = rightArm.hitPoint;
        rightArm.isMovable = false;
        rightArm.attackRangeOffset = 12f;
        rightArm.enablesNavMeshComponent = false;

        // Reuses an existing collider or adds one. With radius 5 and height 5, the height is under
        // twice the radius, so Unity treats the capsule as a sphere of radius 5.
        var collider = leftArm.gameObject.GetComponent<CapsuleCollider>();
        if (collider == null)
            collider = leftArm.gameObject.AddComponent<CapsuleCollider>();
        var c = 5f;
        collider.center = new Vector3(0, 0.2f, 0f);
        collider.radius = c;collider.height = c;

        collider = null;

        collider = rightArm.gameObject.GetComponent<CapsuleCollider>();
        if (collider == null)
            collider = rightArm.gameObject.AddComponent<CapsuleCollider>();

        c = 5f;
        collider.center = new Vector3(0, 0.2f, 0f);
        collider.radius = c; collider.height = c;

        collider = null;

        collider = khan.gameObject.GetComponent<CapsuleCollider>();
        if (collider == null)
            collider = khan.gameObject.AddComponent<CapsuleCollider>();

        // Tall capsule for the body: 66 high, raised and pushed forward from the pivot.
        collider.center = new Vector3(0, 8.3f, 2.9f);
        collider.height = 66f;
        collider.radius = 5f;
        khan.rotatesToAttackTarget = false;

        EvriViaController.sharedInstance.triggerManager.AddSkillTrigger(999999, 1, khan.id);

        // Each arm gets a break handler that plays its break animation and schedules regrowth.
        leftArm.onDie += _LeftArmBroken;
        rightArm.onDie += _RigthArmBroken;
    }

    public void PositionReset()
    {
        khan.transform.localScale = Vector3.one * 0.7f;
        khan.transform.localPosition = new Vector3(11.5f, -10f, -3f);
        rightArm.transform.localPosition = Vector3.zero;
        rightArm.transform.localEulerAngles = Vector3.zero;
        leftArm.transform.localPosition = Vector3.zero;
        leftArm.transform.localEulerAngles = Vector3.zero;
    }

    void _LeftArmBroken(EvriViaUnit me, EvriViaUnit from)
    {
        var isLeft = true;
        // Two coroutines run side by side. One restores the body once the clip ends, and the other
        // regrows the arm after 20 seconds.
        var clipTime = BrokenAnimation(isLeft, "L_broken");

        StartCoroutine(_FinishBrokenAnimation(isLeft, clipTime));
        StartCoroutine(_RegenArm(isLeft, 20f));
    }

    void _RigthArmBroken(EvriViaUnit me, EvriViaUnit from)
    {
        var isLeft = false;

        var clipTime = BrokenAnimation(isLeft, "R_broken");

        StartCoroutine(_FinishBrokenAnimation(isLeft, clipTime));
        StartCoroutine(_RegenArm(isLeft, 20f));
    }

    /// <summary>
    /// Swaps the intact visual for the broken one and silences the body. It then plays the clip
    /// once, queued, at speed 1 or -1, and returns the duration reported by PlayAnimation, which
    /// callers use as their wait time.
    /// </summary>
    public float BrokenAnimation(bool left, string clip, bool playForward = true)
    {
        
        var arm = left ? dummyArmLeft : dummyArmRight;
        var brokenArm = left ? brokenArmLeft : brokenArmRight;

        khan.isSilenced = true;
        khan.canAttack = false;

        brokenArm.SetActive(true);
        arm.SetActive(false);

        khan.animator.SetAnimationSpeed(clip, playForward ? 1 : -1);

        return khan.animator.PlayAnimation(clip,
            wrapMode: WrapMode.Once, queued: true);
    }

    IEnumerator _FinishBrokenAnimation(bool left, float time)
    {
        var brokenArm = left ? brokenArmLeft : brokenArmRight;

        yield return new WaitForSeconds(time);

        // The intact visual stays hidden here, so the arm keeps looking missing until regrowth.
        brokenArm.SetActive(false);
        khan.isSilenced = false;
        khan.canAttack = true;
    }

    IEnumerator _RegenArm(bool left, float time)
    {
        var dummyArm = left ? dummyArmLeft : dummyArmRight;
        var brokenArm = left ? brokenArmLeft : brokenArmRight;
        var arm = left ? leftArm : rightArm;
        var clip = left ? "L_broken" : "R_broken";

        yield return new WaitForSeconds(time);

        // The arm unit is revived first. The clip then plays backwards so the broken visual
        // reassembles before the intact one reappears.
        arm.Regen(0f);

        var duration = BrokenAnimation(left, clip, false);

        yield return new WaitForSeconds(duration);

        khan.isSilenced = false;
        khan.canAttack = true;

        brokenArm.SetActive(false);

        dummyArm.SetActive(true);
    }
}
