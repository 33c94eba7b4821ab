/*
 * Builds the scrolling list of formation slots from the static formation table. It reuses slot
 * objects created on earlier passes and clones more from the hidden template as needed. Only
 * formations the user owns are shown, and surplus slots are hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaPartyChangeFormationUIFormationList : EvriViaPartyChangeFormationUI.SubViewBase
{
    public UIScrollView scrollView;
    public UIGrid grid;
    public EvriViaPartyChangeFormationUIFormationListSlot slotPrefab;

    public EvriViaPartyChangeFormationUIFormationListSlot selectedSlot { get; private set; }

    private List<EvriViaPartyChangeFormationUIFormationListSlot> _slots = new List<EvriViaPartyChangeFormationUIFormationListSlot>();

    /**
     * 리스트 초기 구성 함수.
     */
    public void Init()
    {
        // The template sits under the list and is hidden so it never shows as an entry. Its clones
        // are activated or hidden row by row.
        slotPrefab.gameObject.SetActive(false);

        Refresh();
    }

    /**
     * 진영 편성 리스트의 포메이션 목록을 갱신한다.
     */
    public void Refresh()
    {
        int numShow = 0;
        int curCount = _slots.Count;
        int dbCount = DataManager.instance.GdFormationInfo.Count;

        // Loops to the larger of the slot count and the table size, so surplus slots from an
        // earlier pass are reached and hidden.
        for (int i = 0, n = Mathf.Max(curCount, dbCount); i < n; ++i)
        {
            GdFormation gdFormation = DataManager.instance.GdFormationInfo.list[i];
            EvriViaPartyChangeFormationUIFormationListSlot slot = null;

            // numShow rises by one on every pass, so it equals i. Rows below the existing slot
            // count reuse a slot, and later rows create one.
            if (numShow++ < _slots.Count)
            {
                slot = _slots[i];
            }
            else
            {
                slot = NGUITools.AddChild(grid.gameObject, slotPrefab.gameObject).GetComponent<EvriViaPartyChangeFormationUIFormationListSlot>();
                _slots.Add(slot);
            }

            if (i < dbCount)
            {
                slot.gameObject.SetActive(DataManager.instance.UdFormationInfo.ContainsKey(gdFormation.id));
                // Ids are zero-padded in the name, so id 12 gives #0000012.
                slot.name = string.Format("#{0:0000000}", gdFormation.id);
                slot.Set(gdFormation.id);
            }
            else
            {
                slot.gameObject.SetActive(false);
            }
        }

        // Repositioned after all activation changes, then the scroll view is reset to its start.
        grid.Reposition();
        scrollView.ResetPosition();
    }
}
