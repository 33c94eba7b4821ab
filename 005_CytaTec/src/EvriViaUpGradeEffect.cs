/*
 * Runs the upgrade result sequence. SetUnit or SetEquip hides all three child effects, stores the
 * end callback, shows the matching effect and gives it a completion callback. When the material
 * animation finishes, that callback shows successAni and starts AniEnd. AniEnd waits out the
 * success animation, invokes the stored callback and hides this panel.
 */
using UnityEngine;
using System;
using System.Collections;

public class EvriViaUpGradeEffect : EvriViaUI
{
    public enum EffectType
    { 
        Unit,
        Equip,
        End
    }

    public EvriViaUpGradeEffect_Unit unitEffect;
    public EvriViaUpGradeEffect_Equip equipEffect;
    public EvriViaStrength_Ani successAni;

    Action _actionEnd;
    public Action ActionEnd
    {
        get { return _actionEnd; }
        set { _actionEnd = value; }
    }

    void AllOff()
    {
        unitEffect.Hide();
        successAni.Hide();
        equipEffect.Hide();
    }

    public void SetUnit(EffectType type, long mainSeq, long[] materialSeq, Action actionEnd = null)
    {
        AllOff();

        // A later Set call made before AniEnd fires replaces this callback, so only the latest one
        // runs.
        _actionEnd = actionEnd;

        unitEffect.Show();
        unitEffect.Set(mainSeq, materialSeq, ()=>
        {
            successAni.Show();
            successAni.InitData();
            StartCoroutine(AniEnd(successAni.Anilength));
        });
    }

    public void SetEquip(EffectType type, long mainSeq, long[] materialSeq, int[] itemIdx, Action actionEnd = null)
    {
        AllOff();

        _actionEnd = actionEnd;

        equipEffect.Show();
        equipEffect.Set(mainSeq, materialSeq, itemIdx, ()=>
        {
            successAni.Show();
            successAni.InitData();
            StartCoroutine(AniEnd(successAni.Anilength));
        });
    }

    IEnumerator AniEnd(float delay)
    {
        // Adds one second past the success animation; an Anilength of 2 gives a 3 second wait.
        yield return new WaitForSeconds(delay + 1f);
        
        if (_actionEnd != null)
        {
            _actionEnd();
        }
        Hide();
    }
}
