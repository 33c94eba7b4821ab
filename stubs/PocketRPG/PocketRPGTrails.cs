// Stand-in for the PocketRPG weapon-trail scripts (WeaponTrail, AnimationController): nothing is drawn here;
// the controller keeps the trails it is given.
using System.Collections.Generic;
using UnityEngine;

public class WeaponTrail : MonoBehaviour
{
}

public class AnimationController : MonoBehaviour
{
    public readonly List<WeaponTrail> trails = new List<WeaponTrail>();

    public void AddTrail(WeaponTrail trail)
    {
        trails.Add(trail);
    }
}
