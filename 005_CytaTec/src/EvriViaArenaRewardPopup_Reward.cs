/*
 * Lists the arena ranking rewards in a grid backed by a slot pool: list holds the shown slots and
 * listTemp the hidden ones kept for reuse. Set fills the grid once for the component's lifetime,
 * then lays it out.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaArenaRewardPopup_Reward : MonoBehaviour
{
    public GameObject goSlot;
    public UIGrid grid;

    bool isInit;
    List<EvriViaBossDungeonRewardPopup_Slot> list = new List<EvriViaBossDungeonRewardPopup_Slot>();
    List<EvriViaBossDungeonRewardPopup_Slot> listTemp = new List<EvriViaBossDungeonRewardPopup_Slot>();

    EvriViaBossDungeonRewardPopup_Slot CreateSlot()
    {
        EvriViaBossDungeonRewardPopup_Slot slot = null;
        // Reuses the last pooled slot when one exists; otherwise instantiates goSlot as a child of
        // the grid.
        if (listTemp.Count != 0)
        {
            int idx = listTemp.Count - 1;
            slot = listTemp[idx];
            listTemp.Remove(slot);
        }
        else
        {
            var child = NGUITools.AddChild(grid.gameObject, goSlot);
            slot = child.GetComponent<EvriViaBossDungeonRewardPopup_Slot>();
        }

        if (!slot.gameObject.activeSelf)
            slot.gameObject.SetActive(true);

        list.Add(slot);

        return slot;
    }

    void DeleteSlot()
    {
        for (int i = 0; i < list.Count; i++)
        {
            list[i].gameObject.SetActive(false);
            listTemp.Add(list[i]);
        }
        list.Clear();
    }


    public void Set()
    {
        // After the first call the list is left as it is, so later tab switches do not rebuild it.
        if (isInit)
            return;
        isInit = true;

        DeleteSlot();

        GdRankingReward[] arrReward = GdRankingReward.GetRewardList(2, 0);
        for (int i = 0; i < arrReward.Length; i++)
        {
            EvriViaBossDungeonRewardPopup_Slot tmpSlot = CreateSlot();
            tmpSlot.Set(arrReward[i]);
        }

        _Reposition();
    }

    void _Reposition()
    {
        grid.sorting = UIGrid.Sorting.Alphabetic;
        // Hidden pooled slots take no space in the layout; slots are ordered by name, and the grid
        // is laid out now and again on its next update.
        grid.hideInactive = true;
        grid.Reposition();
        grid.repositionNow = true;
    }
}
