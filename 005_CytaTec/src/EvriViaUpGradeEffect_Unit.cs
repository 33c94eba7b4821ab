/*
 * Shows a hero upgrade: the main hero slot and up to five material hero slots, then each
 * material's effect in turn, then a callback. Set stores the callback, hides the effect objects,
 * fills the slots and starts the coroutine. The main slot and all material slots use the same
 * Obj_HeroSlot_L prefab. Each slot is created once and reused on later calls.
 */
using UnityEngine;
using System;
using System.Collections;

public class EvriViaUpGradeEffect_Unit : EvriViaUI
{
    public GameObject goUnitParent;
    public GameObject[] goMaterial;
    public GameObject[] goMaterialParent;

    private EvriViaHeroSlot heroSlot;
    /// <summary>
    /// Fixed at five, so materialSeq must not be longer than this or than goMaterial and
    /// goMaterialParent.
    /// </summary>
    private EvriViaHeroSlot[] materialSlot = new EvriViaHeroSlot[5];

    private int materialCount = 0;
    private Action actionAniEnd;
    public float slotAnimationDelay = 0.5f;     // start delay
    public float hideAniDuration = 0.5f;        // end duration
    public float hideAniDelayOffset = 0f;       // ani delay offset

    void InitObj()
    {
        for (int i = 0; i < goMaterial.Length; ++i)
        {
            goMaterial[i].SetActive(false);
        }
    }

    public void Set(long unitSeq, long[] materialSeq, Action action = null)
    {
        actionAniEnd = action;

        InitObj();

        SetUnitSlot(unitSeq, materialSeq);
        PlayAnimation();
    }

    void SetUnitSlot(long unitSeq, long[] materialSeq)
    {
        materialCount = materialSeq.Length;

        if (heroSlot == null)
        {
            GameObject go = Resources.Load("UI/Icon/Obj_HeroSlot_L") as GameObject;
            var tempObj = NGUITools.AddChild(goUnitParent, go);
            heroSlot = tempObj.GetComponent<EvriViaHeroSlot>();
        }
        heroSlot.gameObject.SetActive(true);
        heroSlot.Set(unitSeq);

        for (int i = 0; i < materialSeq.Length; ++i)
        {
            if (materialSlot[i] == null)
            {
                GameObject go = Resources.Load("UI/Icon/Obj_HeroSlot_L") as GameObject;
                var tempObj = NGUITools.AddChild(goMaterialParent[i], go);
                materialSlot[i] = tempObj.GetComponent<EvriViaHeroSlot>();
            }
            
            // Keeps the effect hidden until the coroutine turns it on in order.
            goMaterial[i].SetActive(false);
            materialSlot[i].Set(materialSeq[i]);
        }
    }

    void PlayAnimation()
    {
        StartCoroutine(PlayMaterialAnimation());
    }
    
    /// <summary>
    /// Example with slotAnimationDelay 0.5 and 2 materials: effects start at 0.5 and 1.0, the loop
    /// ends at 1.5, and the callback fires at 2.5 seconds.
    /// </summary>
    IEnumerator PlayMaterialAnimation()
    {
        yield return new WaitForSeconds(slotAnimationDelay);
        for (int i = 0; i < materialCount; ++i)
        {
            goMaterial[i].SetActive(true);

            Animation ani = goMaterial[i].transform.GetComponentInChildren<Animation>();
            
            float length = 1.0f;
            if (ani != null)
            {
                length = ani.clip.length;
            }

            Transform tf = materialSlot[i].transform;
            if (tf != null)
            {
                UIWidget uiWiget = tf.GetComponent<UIWidget>();
                if (uiWiget != null)
                {
                    // Restores full alpha on a reused slot, then fades it to 0 once the effect's
                    // clip length plus offset has passed.
                    uiWiget.alpha = 1.0f;
                    Go.to(uiWiget, hideAniDuration, new GoTweenConfig().setDelay(length + hideAniDelayOffset).floatProp("alpha", 0.0f));
                }
            }
            yield return new WaitForSeconds(slotAnimationDelay);
        }

        //Hide()가 바로 이루어지므로 일단 잠시 연출 넣어준다
        yield return new WaitForSeconds(slotAnimationDelay * 2);

        if (actionAniEnd != null)
        {
            actionAniEnd();
        }
    }
}
