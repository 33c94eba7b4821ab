/*
 * Puts the buff's target to sleep unless it resists, adding the Sleep debuff flag once and
 * cancelling its running skill when another unit is the source; otherwise it records the
 * resistance on the buff. The _sleep flag lets End lift the sleep only after a successful Start.
 */
using UnityEngine;

public class EvriViaBuffSleep : EvriViaBuffComponent
{
	private bool _debuff = false;
	private bool _sleep = false;

    public override void Start()
    {
        if (to.CheckCrowdControlResistance(from, EvriViaUnit.CrowdControlType.Sleep) == false)
        {
            bool immediate = from == null || from == to;
            if (_debuff == false)
            {
                _debuff = true;
                buff.debuffType |= EvriViaUnit.DebuffType.Sleep;
            }
            to.StartCrowdControl(EvriViaUnit.CrowdControlType.Sleep);
            if (immediate == false)
            {
                to.SkillCancel();
            }
            _sleep = true;
        }
        else
        {
            buff.resistedCCFlags[(int)EvriViaUnit.CrowdControlType.Sleep] = true;
        }
    }

    public override void End()
    {
        if (to != null && _sleep)
        {
            to.EndCrowdControl(EvriViaUnit.CrowdControlType.Sleep);
            _sleep = false;
        }
    }
}
