/*
 * Carries a coefficient and a constant stat buffer that feed the target's stat totals. Start and
 * End make the target recalculate its totals, and CalculateBuffStats appends this component's
 * buffers to the accumulated ones passed in. Combine merges another stat component's buffers into
 * these.
 */
using UnityEngine;

public class EvriViaBuffStat : EvriViaBuffComponent
{
    public CytaTec.StatBuffer coefficientBuffer = new CytaTec.StatBuffer();
    public CytaTec.StatBuffer constantBuffer = new CytaTec.StatBuffer();

    public override void Start()
    {
        if (to != null)
        {
            to.CalculateTotalStats();
        }
    }

    public override void End()
    {
        if (to != null)
        {
            to.CalculateTotalStats();
        }
    }

    public override bool Update(float deltaTime)
    {
        // A shield buff returns false once the target has shield capacity (totalShield > 0) but
        // its currentShield is 0. Every other case returns true.
        if (coefficientBuffer[CytaTec.StatType.Shield] > 0 || constantBuffer[CytaTec.StatType.Shield] > 0)
        {
            if (to.totalShield > 0 && to.currentShield == 0)
            {
                return false;
            }
        }
        return true;
    }

    public override void CalculateBuffStats(EvriViaUnit unit, ref CytaTec.StatBuffer accumulatedCoefficientBuffer, ref CytaTec.StatBuffer accumulatedConstantBuffer)
    {
        accumulatedCoefficientBuffer.Append(this.coefficientBuffer);
        accumulatedConstantBuffer.Append(this.constantBuffer);
    }

    public override void Combine(EvriViaBuffComponent other)
    {
        // The other component must be an EvriViaBuffStat, or the cast throws.
        EvriViaBuffStat bufferStat = (EvriViaBuffStat)other;
        coefficientBuffer.Append(bufferStat.coefficientBuffer);
        constantBuffer.Append(bufferStat.constantBuffer);
    }

    public override EvriViaBuffComponent Clone()
    {
        // MemberwiseClone copies field references, so the clone is given StatBuffer objects of its
        // own, built from these. A later Combine on the clone then appends to those rather than to
        // the original's buffers.
        EvriViaBuffStat clone = (EvriViaBuffStat)this.MemberwiseClone();
        clone.coefficientBuffer = new CytaTec.StatBuffer(coefficientBuffer);
        clone.constantBuffer = new CytaTec.StatBuffer(constantBuffer);
        return clone;
    }
}
