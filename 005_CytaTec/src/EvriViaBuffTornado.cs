/*
 * Holds a unit inside a tornado. Set supplies the tornado, a dummy transform and the knockback
 * values. Start strips airborne components and applies stun, snare and tornado crowd control,
 * Update pins the unit to the dummy each tick, and End releases the controls and may knock the
 * unit back. Set must run before updates, or the missing dummy makes Update return false at once.
 */
using UnityEngine;

public class EvriViaBuffTornado : EvriViaBuffComponent
{
    public EvriViaTornado tornado;
    private Transform _dummy = null;
    private bool _debuff = false;

    private float _duration;
    private float _knockbackDuration;
    private float _knockbackDistance;
    private float _knockbackHeight;
    private bool _knockbackLayBack;

    public override void Start()
    {
        // The _debuff check lets the controls be applied only once; a second Start while the unit
        // is already held falls into the resisted branch.
        if (_debuff == false && to.CheckCrowdControlResistance(from, EvriViaUnit.CrowdControlType.Tornado) == false)
        {
            _debuff = true;

            to.RemoveAllBuffComponents(typeof(EvriViaBuffAirborne));

            to.StartCrowdControl(EvriViaUnit.CrowdControlType.Stunned);
            to.StartCrowdControl(EvriViaUnit.CrowdControlType.Snared);
            to.StartCrowdControl(EvriViaUnit.CrowdControlType.Tornado);
            bool immediate = from == null || from == to;
            if (immediate == false)
            {
                to.SkillCancel();
            }
        }
        else
        {
            buff.resistedCCFlags[(int)EvriViaUnit.CrowdControlType.Tornado] = true;
        }
    }

    public override bool Update(float deltaTime)
    {
        bool value = base.Update(deltaTime);
        if (value)
        {
            // A destroyed dummy compares equal to null under Unity's object equality, so once the
            // dummy goes away Update returns false instead of pinning the unit.
            if (_dummy != null && _dummy.gameObject != null)
            {
                to.cachedTransform.position = _dummy.position;
                to.cachedTransform.rotation = _dummy.rotation;
            }
            else
            {
                value = false;
            }
        }
        return value;
    }

    public override void End()
    {
        if (_debuff)
        {
            if (tornado != null)
            {
                tornado.EndTornado(to);
            }
            to.EndCrowdControl(EvriViaUnit.CrowdControlType.Stunned);
            to.EndCrowdControl(EvriViaUnit.CrowdControlType.Snared);
            to.EndCrowdControl(EvriViaUnit.CrowdControlType.Tornado);
            // Knockback runs only for a positive duration. It pushes away from the tornado's
            // position or, if the tornado is gone, from the unit's own position.
            if (_knockbackDuration > 0)
            {
                to.ccManager.Knockback(null, tornado != null ? tornado.transform.position : to.cachedTransform.position, _knockbackDistance, _knockbackHeight, _knockbackDuration, -1, _knockbackLayBack);
            }
            _debuff = false;
        }
    }

    public void Set(EvriViaTornado tornado, Transform dummy, float duration, float knockbackDuration, float knockbackDistance, float knockbackHeight, bool layBack = false)
    {
        this.tornado = tornado;
        this._dummy = dummy;
        this._duration = duration;
        this._knockbackDuration = knockbackDuration;
        this._knockbackDistance = knockbackDistance;
        this._knockbackHeight = knockbackHeight;
        _knockbackLayBack = layBack;
    }
}
