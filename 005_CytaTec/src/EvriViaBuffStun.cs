/*
 * Stuns the target unless it resists, applying both Stunned and Snared crowd control and adding
 * the Stun debuff flag once. It cancels the running skill when another unit is the source, or
 * flags the resistance on the buff instead. End removes both controls, but only when Start
 * succeeded.
 */
using UnityEngine;

public class EvriViaBuffStun : EvriViaBuffComponent
{
	private bool _stunned = false;
    private bool _debuff = false;

	public override void Start()
    {
        if (to.CheckCrowdControlResistance(from, EvriViaUnit.CrowdControlType.Stunned) == false)
        {
            bool immediate = from == null || from == to;
            if (_debuff == false)
            {
                _debuff = true;
                buff.debuffType |= EvriViaUnit.DebuffType.Stun;
            }
            to.StartCrowdControl(EvriViaUnit.CrowdControlType.Stunned);
            to.StartCrowdControl(EvriViaUnit.CrowdControlType.Snared);
            if (immediate == false)
            {
                to.SkillCancel();
            }
            _stunned = true;
        }
        else
        {
            buff.resistedCCFlags[(int)EvriViaUnit.CrowdControlType.Stunned] = true;
        }
	}

	public override void End()
    {
		if (to != null && _stunned)
        {
            to.EndCrowdControl(EvriViaUnit.CrowdControlType.Stunned);
            to.EndCrowdControl(EvriViaUnit.CrowdControlType.Snared);
			_stunned = false;
		}
	}
}
