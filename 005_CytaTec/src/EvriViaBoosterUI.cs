/*
 * Runs the booster window. It shows whether the experience and gold boosters are active, with each
 * one's multiplier and remaining time, and it lists one slot for each matching booster item. Show
 * starts a Refresh that repeats once a second until Hide cancels it, then calls Init. Init builds
 * or reuses the slots and ends with its own Refresh. All booster state is read from
 * DataManager.instance.UdBoosterInfo. The list response handler overwrites that state, and so does
 * a slot's use request, and each then triggers a redraw.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaBoosterUI : EvriViaUI
{
    public UIWidget expEnable;
    public UIWidget goldEnable;
    public UIWidget expDisable;
    public UIWidget goldDisable;
    
    public UILabel expLabel;
    public UILabel expTimeLabel;
    public UILabel goldLabel;
    public UILabel goldTimeLabel;

    public UIGrid itemGrid;
    public EvriViaBoosterUIItemSlot boosterItemSlotPrefab;

    /// <summary>생성된 아이템 슬롯 객체 목록.</summary>
    List<EvriViaBoosterUIItemSlot> _boosterItemSlots = new List<EvriViaBoosterUIItemSlot>();

    public override void Back()
    {
        Hide();
    }

    public override void Show()
    {
        base.Show();

        transform.localPosition = new Vector3(0f, 0f, -1250f);

        // Refresh runs at once and then every second, so the remaining-time labels count down
        // while the window is open. The CancelInvoke in Hide is what stops it.
        InvokeRepeating("Refresh", 0f, 1f);
        // The prefab is the template that Init clones under the grid. It is hidden so the template
        // never shows as a slot of its own. Clones are switched on explicitly in Init.
        boosterItemSlotPrefab.gameObject.SetActive(false);

        Init();
    }

    public override void Hide()
    {
        CancelInvoke("Refresh");

        base.Hide();
    }

    public void Close()
    {
        SoundManager.PlaySFX("WindowClose");
        Back();
    }

    public void Refresh()
    {
        UdBooster udBooster = DataManager.instance.UdBoosterInfo;

        // A booster counts as on only when its value is positive. The shown multiplier is that
        // value divided by 10000 in integer division, so 20000 shows as 2 and 15000 shows as 1.
        bool isOnExp = (udBooster.expBooster > 0);
        bool isOnGold = (udBooster.goldBooster > 0);

        NGUITools.SetActive(expEnable.cachedGameObject, isOnExp);
        NGUITools.SetActive(expDisable.cachedGameObject, !isOnExp);
        NGUITools.SetActive(goldEnable.cachedGameObject, isOnGold);
        NGUITools.SetActive(goldDisable.cachedGameObject, !isOnGold);

        if (isOnExp) {
            expLabel.text = (udBooster.expBooster > 0) ? string.Format("{0}{1}", LocalizationManager.GT_Etc("booster_item_41"), string.Format(LocalizationManager.GT_Etc("booster_multiplier"), udBooster.expBooster / 10000)) : "-";
            // The remaining time is the booster's end timestamp minus
            // EvriViaUserPointManager.currentDate, written as a negated difference. currentDate is
            // the server date that the response handlers pass to EvriViaUserPointManager.Init.
            expTimeLabel.text = GlobalFunc.GetInstance().getTime((float)-(EvriViaUserPointManager.currentDate - EvriViaUserPointManager.GetTimestamp(udBooster.expBoosterTime)));
        }

        if (isOnGold) {
            goldLabel.text = (udBooster.goldBooster > 0) ? string.Format("{0}{1}", LocalizationManager.GT_Etc("booster_item_42"), string.Format(LocalizationManager.GT_Etc("booster_multiplier"), udBooster.goldBooster / 10000)) : "-";
            goldTimeLabel.text = GlobalFunc.GetInstance().getTime((float)-(EvriViaUserPointManager.currentDate - EvriViaUserPointManager.GetTimestamp(udBooster.goldBoosterTime)));
        }
    }

    public void Init()
    {
        List<GdItem> list = new List<GdItem>();
        DataManager dataManager = DataManager.instance;
        int i;

        // Only item table entries with itemType / 10 equal to 4 are kept, meaning types 40 to 49
        // for non-negative types. Of those, only entries whose personalValue02 is exactly 20000
        // are kept.
        for (i = 0; i < dataManager.GdItemInfo.Count; i++)
        {
            if (dataManager.GdItemInfo.list[i].itemType / 10 == 4)
            {
                GdItem gdItem = dataManager.GdItemInfo.list[i];
                if (gdItem.personalValue02 == 20000) list.Add(gdItem);
            }
        }

        // The loop runs up to the larger of the slot count and the item count. Existing slots are
        // reused, surplus ones are hidden, and missing ones are cloned from the prefab. For
        // example, with 5 slots and 3 items, slots 0 to 2 are refilled and slots 3 and 4 are
        // hidden.
        for (i = 0; i < Mathf.Max(_boosterItemSlots.Count, list.Count); i++)
        {
            EvriViaBoosterUIItemSlot itemSlot = null;
            if (i < _boosterItemSlots.Count)
            {
                itemSlot = _boosterItemSlots[i];
                if (i >= list.Count)
                {
                    itemSlot.gameObject.SetActive(false);
                    continue;
                }
            }
            else
            {
                itemSlot = NGUITools.AddChild(itemGrid.gameObject, boosterItemSlotPrefab.gameObject).GetComponent<EvriViaBoosterUIItemSlot>();
                _boosterItemSlots.Add(itemSlot);
            }

            itemSlot.gameObject.SetActive(true);
            // The name joins a two-digit itemType and a five-digit personalValue02, for example
            // slot_41_20000.
            itemSlot.name = string.Format("slot_{0:00}_{1:00000}", list[i].itemType, list[i].personalValue02);
            itemSlot.Set(list[i].id);
        }

        // Repositioning comes after all activation changes, so the grid lays out only the slots
        // that are now visible.
        itemGrid.Reposition();
        Refresh();
    }

    /// <summary>상점의 부스터 탭으로 이동한다.</summary>
    public void GoShop()
    {
        SoundManager.PlaySFX("Click");

        // Opens the item shop window and switches it straight to its booster tab.
        EvriViaShop ui = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
        ui.ShowStore(EvriViaShopItem.ItemShopTab.BOOSTER);
    }




    #region API

    void _RequestListBoosterItem()
    {
        NetworkManager.ListBoosterItem(DataManager.instance.UdUserInfo.sNo, _ResponseListBoosterItem);
    }

    void _ResponseListBoosterItem(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.ListBoosterItemResult data = res.GetData<NetworkManager.ListBoosterItemResult>();

        // Code "0" means success. The handler stores the booster state, merges the booster items
        // into the user item data, and resets the point manager's date that the remaining times
        // are measured against. It then rebuilds the slots. On any other code the window is hidden
        // before the error is reported.
        if (data.Code.Equals("0"))
        {
            DataManager.instance.UdBoosterInfo = data.UdBooster;
            DataManager.instance.UpdateUdItemInfo(data.BoosterItemList, false);
            EvriViaUserPointManager.Init(data.CurrentDate);

            Init();
        }
        else
        {
            Hide();
            NetworkManager.APIError(data.Code);
        }
    }

    #endregion
}
