/*
 * Applies the slowed crowd control unless the target resists; otherwise it flags the resistance on
 * the buff. No skill is cancelled. _start marks the Slow debuff flag once and lets End remove the
 * slow only after it was applied.
 */
using UnityEngine;

public class EvriViaBuffSlow : EvriViaBuffComponent
{
	private bool _start = false;

    public override void Start()
    {
        if (to.CheckCrowdControlResistance(from, EvriViaUnit.CrowdControlType.Slowed) == false)
        {
            if (_start == false)
            {
                _start = true;
                buff.debuffType |= EvriViaUnit.DebuffType.Slow;
            }
            to.StartCrowdControl(EvriViaUnit.CrowdControlType.Slowed);
        }
        else
        {
            buff.resistedCCFlags[(int)EvriViaUnit.CrowdControlType.Slowed] = true;
        }
    }

    public override void End()
    {
        if (_start)
        {
            _start = false;
            to.EndCrowdControl(EvriViaUnit.CrowdControlType.Slowed);
        }
    }
}
