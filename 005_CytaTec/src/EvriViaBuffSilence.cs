/*
 * Applies silence to the buff's target unless the target is null or resists. It adds the Silence
 * debuff flag to the buff once and cancels the target's running skill when another unit is the
 * source. A resisted attempt is recorded in resistedCCFlags, and End lifts the silence only if
 * Start applied it.
 */
using UnityEngine;

public class EvriViaBuffSilence : EvriViaBuffComponent
{
	private bool _debuff = false;
	private bool _silence = false;

    public override void Start()
    {
        if (to != null && to.CheckCrowdControlResistance(from, EvriViaUnit.CrowdControlType.Silenced) == false)
        {
            bool immediate = from == null || from == to;
            if (_debuff == false)
            {
                _debuff = true;
                buff.debuffType |= EvriViaUnit.DebuffType.Silence;
            }
            to.StartCrowdControl(EvriViaUnit.CrowdControlType.Silenced);
            if (immediate == false)
            {
                to.SkillCancel();
            }
            _silence = true;
        }
        else
        {
            buff.resistedCCFlags[(int)EvriViaUnit.CrowdControlType.Silenced] = true;
        }
    }

    public override void End()
    {
        if (to != null && _silence)
        {
            to.EndCrowdControl(EvriViaUnit.CrowdControlType.Silenced);
            _silence = false;
        }
    }
}
