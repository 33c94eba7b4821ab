/*
 * Fills the tier list panel: each child of cellParent named Obj_Rank01, Obj_Rank02 and so on
 * supplies its cell component, and cell i is set from the i-th tier returned by
 * GdArenaScore.GetTier().
 */
using UnityEngine;
using System.Collections.Generic;


public class EvriViaArenaRankingInfo : MonoBehaviour
{
    EvriViaArenaRankingInfoCell[] infoCell;
    public Transform cellParent;

    bool isInit;

    public void Set()
    {
        List<GdArenaScore> listArenaScoreData = GdArenaScore.GetTier();

        Transform child = null;
        infoCell = new EvriViaArenaRankingInfoCell[cellParent.childCount];
        for (int i = 0; i < cellParent.childCount; i++)
        {
            child = cellParent.transform.FindChild(string.Format("Obj_Rank{0:00}", i + 1));
            infoCell[i] = child.GetComponent<EvriViaArenaRankingInfoCell>();
        }

        // Only as many cells as there are both children and tiers get filled: with 5 children and
        // 7 tiers, cells 0 to 4 get tiers 0 to 4. A child lacking the component stops the loop
        // with an error.
        for (int i = 0; i < Mathf.Min(cellParent.childCount, listArenaScoreData.Count); i++)
        {
            if (infoCell[i] == null)
            {
                Debug.LogError("Error!");
                return;
            }
            
            infoCell[i].Set(listArenaScoreData[i]);
        }
    }
}
