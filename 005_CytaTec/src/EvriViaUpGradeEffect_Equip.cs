/*
 * Shows an equipment upgrade: the main equipment slot, up to five material icons, then each
 * material's effect in turn, then a callback. Set stores the callback, hides the effect objects,
 * fills the slots and starts the coroutine. Slot widgets are created once from Resources prefabs
 * and reused on later calls. Equipment sequences fill the material slots first and item indices
 * take the slots after them.
 */
using UnityEngine;
using System;
using System.Collections;

public class EvriViaUpGradeEffect_Equip : EvriViaUI
{
    public GameObject goUnitParent;
    public GameObject[] goMaterial;
    public GameObject[] goMaterialParent;

    private EvriViaEquipSlot equipSlot;
    /// <summary>
    /// Fixed at five. The number of equipment materials plus items must fit here and within
    /// goMaterial and goMaterialParent, because indices are not clamped.
    /// </summary>
    private InventoryItemSlot[] materialSlot = new InventoryItemSlot[5];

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

    public void Set(long equipSeq, long[] materialSeq, Action action = null)
    {
        actionAniEnd = action;

        InitObj();

        SetUnitSlot(equipSeq, materialSeq);
        PlayAnimation();
    }

    public void Set(long equipSeq, long[] materialSeq, int[] itemIdx, Action action = null)
    {
        actionAniEnd = action;

        InitObj();

        SetUnitSlot(equipSeq, materialSeq, itemIdx);
        PlayAnimation();
    }

    void SetUnitSlot(long equipSeq, long[] materialSeq, int[] itemIdx = null)
    {
        // Example: 3 equipment materials plus 2 items give a count of 5.
        materialCount = materialSeq.Length;
        if (itemIdx != null)
        {
            materialCount += itemIdx.Length;
        }

        GameObject go = null;

        if (equipSlot == null)
        {
            go = Resources.Load("UI/Icon/Obj_EquipSlot_L") as GameObject;
            var tempObj = NGUITools.AddChild(goUnitParent, go);
            equipSlot = tempObj.GetComponent<EvriViaEquipSlot>();
        }

        equipSlot.gameObject.SetActive(true);
        equipSlot.Set(DataManager.instance.UdEquipInfo[equipSeq]);

        go = Resources.Load("UI/Icon/Obj_AllIcon") as GameObject;
        
        for(int i=0; i<materialSeq.Length; ++i)
        {
            if (materialSlot[i] == null)
            {
                var tempObj = NGUITools.AddChild(goMaterialParent[i], go);
                materialSlot[i] = tempObj.GetComponent<InventoryItemSlot>();
            }
            materialSlot[i].SetItem(DataManager.instance.UdEquipInfo[materialSeq[i]].CallItemEquipData);
        }

        if (itemIdx != null)
        {
            int cnt = 0;
            // Item slots continue after the equipment slots, while cnt restarts itemIdx at 0. With
            // 3 equipment materials, slots 3 and 4 take itemIdx[0] and itemIdx[1].
            for (int i = materialSeq.Length; i < materialCount; ++i)
            {
                if (materialSlot[i] == null) {
                    var tempObj = NGUITools.AddChild(goMaterialParent[i], go);
                    materialSlot[i] = tempObj.GetComponent<InventoryItemSlot>();
                }
                materialSlot[i].SetItem(DataManager.instance.GdItemInfo[itemIdx[cnt]], -1);
                ++cnt;
            }
        }
    }

    void PlayAnimation()
    {
        StartCoroutine(PlayMaterialAnimation());
    }

    /// <summary>
    /// Example with slotAnimationDelay 0.5 and 3 materials: effects start at 0.5, 1.0 and 1.5, the
    /// loop ends at 2.0, and the callback fires at 3.0 seconds. Each icon fades out over
    /// hideAniDuration after its clip length, or 1 second without an Animation, plus
    /// hideAniDelayOffset.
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
                    // Resets alpha to 1 because a slot reused from an earlier run was left faded
                    // to 0.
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
