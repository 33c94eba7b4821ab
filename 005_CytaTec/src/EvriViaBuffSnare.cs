/*
 * Snares the target unless it resists, cancelling its running skill when another unit is the
 * source; otherwise it flags the resistance on the buff. No debuff type is added, and _started
 * lets End lift the snare only after a successful Start.
 */
using UnityEngine;

public class EvriViaBuffSnare : EvriViaBuffComponent
{
	private bool _started = false;

    public override void Start()
    {
        if (to.CheckCrowdControlResistance(from, EvriViaUnit.CrowdControlType.Snared) == false)
        {
            bool immediate = from == null || from == to;
            to.StartCrowdControl(EvriViaUnit.CrowdControlType.Snared);
            if (immediate == false)
            {
                to.SkillCancel();
            }
            _started = true;
        }
        else
        {
            buff.resistedCCFlags[(int)EvriViaUnit.CrowdControlType.Snared] = true;
        }
    }

    public override void End()
    {
        if (to != null && _started)
        {
            to.EndCrowdControl(EvriViaUnit.CrowdControlType.Snared);
            _started = false;
        }
    }
}
