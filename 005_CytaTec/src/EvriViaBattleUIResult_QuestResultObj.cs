/*
 * Plays a win or lose banner: showing it starts a routine that waits the clip length plus one
 * second, calls onEnd if set, then hides the banner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaBattleUIResult_QuestResultObj : EvriViaUI
{
    public Animation ani;
    public EvriViaUI.SimpleEventDelegate onEnd;

    //------------------------------------
    public override void Show()
    {
        base.Show();        
        StartCoroutine(ResultRoutine());
    }

    //------------------------------------

    public IEnumerator ResultRoutine()
    {
        yield return new WaitForSeconds(ani.clip.length + 1);
        if (onEnd != null)
        {
            onEnd();
        }
        Hide();
    }
}
