/*
 * Shows a cleared quest's rewards as a grid of slots: InitData collects equipment, items and
 * scrolls from the battle result and fills one slot for each, reusing slots kept from earlier
 * calls and creating more from goResource when needed. Leftover slots are deactivated, the grid
 * repositions and resets its scroll view, and the window plays its animation or hides at once when
 * nothing was rewarded.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvriViaBattleUIResult_QuestResultItem : EvriViaUI
{
    public GameObject goResource;    
    public Animation ani;
    public UIGrid itemGrid;

    //----------------------------------------------------------
    private List<EvriViaUIRankUpPopup_Slot> _itemSlots = new List<EvriViaUIRankUpPopup_Slot>();
    //----------------------------------------------------------
    public override void InitData()
    {
        base.InitData();
        _ShowResultItems();

    }

    public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
        SoundManager.PlaySFX("WindowClose");
    }
    //---------------------------------------------------------
    private void _ShowResultItems()
    {
        int numberOfSlots = _itemSlots.Count;
        int currentSlot = 0;

        Dictionary<long, long> dicEquip = new Dictionary<long, long>();
        Dictionary<long, long> dicItem = new Dictionary<long, long>();
        Dictionary<long, long> dicScroll = new Dictionary<long, long>();

        // Without a result the three dictionaries stay empty, so no slot is filled and the window
        // hides.
        if (Global.ResultCleared != null)
        {
            dicEquip = Global.ResultCleared.rewardEquip;
            dicItem = Global.ResultCleared.rewardItem;
            dicScroll = Global.ResultCleared.rewardScroll;
        }
        
        // 캐릭터and옵션 추가
        if (dicEquip != null && dicEquip.Count > 0)
        {
            foreach (KeyValuePair<long, long> pairs in dicEquip)
            {
                int key = (int)pairs.Key;
                long value = pairs.Value;

                // Equipment values are user equip ids; an id of 0 has nothing to show and is
                // skipped.
                if (value == 0L)
                {
                    continue;
                }

                UdEquip udEquip = DataManager.instance.GetUdEquip(value);

                _NewSlotEquip(udEquip, goResource, ref currentSlot, ref numberOfSlots);
            }
        }

        // 아이템 추가
        if (dicItem != null && dicItem.Count > 0)
        {
            foreach (KeyValuePair<long, long> pairs in dicItem)
            {
                int key = (int)pairs.Key;
                int value = (int)pairs.Value;

                _NewSlotItem(key, value, goResource, ref currentSlot, ref numberOfSlots);
            }
        }

        // 스크롤 추가
        if (dicScroll != null && dicScroll.Count > 0)
        {
            foreach (KeyValuePair<long, long> pairs in dicScroll)
            {
                int key = (int)pairs.Key;
                // Scrolls carry no count to show, so -1 is passed in its place.
                _NewSlotItem(key, -1, goResource, ref currentSlot, ref numberOfSlots);
            }
        }

        // 안쓰는 것을 끄자.
        for (int i = currentSlot; i < numberOfSlots; i++)
        {
            NGUITools.SetActive(_itemSlots[i].gameObject, false);
        }

        itemGrid.hideInactive = true;
        itemGrid.repositionNow = true;
        // Runs after the grid repositions, so the parent scroll view resets to the start of the
        // new layout.
        itemGrid.onReposition = () =>
        {
            UIScrollView scrollView = itemGrid.transform.parent.GetComponent<UIScrollView>();
            if(scrollView != null)
            {
                scrollView.ResetPosition();
            }                        
        };

        //재생할 결과가 없을시 넘어간다.
        if (currentSlot == 0)
        {
            // With nothing filled the window hides without playing its animation.
            this.Hide();
            return;
        }

        ani.Play();
    }

    private void _NewSlotItem(int itemId, int itemCount, GameObject slotPrefab, ref int currentSlot, ref int numberOfSlots)
    {
        GdItem gdItem = DataManager.instance.GdItemInfo[itemId];
        EvriViaUIRankUpPopup_Slot slot = null;

        //가능하면 이미 갖고 있는 슬롯을 재사용.
        if (currentSlot < numberOfSlots)
        {
            slot = _itemSlots[currentSlot];
        }
        else
        {
            // A reward past the pool creates a new slot under the grid and adds it, e.g. a 7th
            // reward with a pool of 6 grows the pool to 7.
            slot = NGUITools.AddChild(itemGrid.gameObject, slotPrefab).GetComponent<EvriViaUIRankUpPopup_Slot>();
            _itemSlots.Add(slot);
        }

        NGUITools.SetActive(slot.gameObject, true);
        slot.SetItem(gdItem.id, itemCount);

        currentSlot = currentSlot + 1;
    }
    
    private void _NewSlotEquip(UdEquip udEquip, GameObject slotPrefab, ref int currentSlot, ref int numberOfSlots)
    {
        EvriViaUIRankUpPopup_Slot slot = null;

        //가능하면 이미 갖고 있는 슬롯을 재사용.
        if (currentSlot < numberOfSlots)
        {
            slot = _itemSlots[currentSlot];
        }
        else
        {
            slot = NGUITools.AddChild(itemGrid.gameObject, slotPrefab).GetComponent<EvriViaUIRankUpPopup_Slot>();
            _itemSlots.Add(slot);
        }

        NGUITools.SetActive(slot.gameObject, true);
        // The slot is set from the game-data id behind the user's equipment record.
        slot.SetEquip(udEquip.CallItemEquipData.id);
        currentSlot = currentSlot + 1;
    }
    
}
