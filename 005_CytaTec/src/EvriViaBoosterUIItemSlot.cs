/*
 * Shows one booster item as a slot: its icon, localized name and owned count. A click either uses
 * the item or opens the shop. Set stores itemId and redraws. OnEnable redraws again whenever the
 * slot is reactivated after Set, which keeps the counts current when the booster window hides and
 * reuses slots. A successful use request updates DataManager, then redraws the booster window if
 * GetUI returns it, then redraws this slot.
 */
using UnityEngine;

public class EvriViaBoosterUIItemSlot : MonoBehaviour
{
	public UI2DSprite itemIconSprite;
	public UILabel itemNameLabel;
	public UILabel itemCountLabel;
	public UIButton button;

    public int itemId { get; private set; }

    public void Set(int newItemId)
    {
        itemId = newItemId;

        Refresh();
    }

    public void OnEnable()
    {
        // An itemId of 0 means Set has not run yet, so there is nothing to look up.
        if (itemId != 0)
        {
            Refresh();
        }
    }

    public void Refresh()
    {
        UdItem udItem = DataManager.instance.GetUdItem(itemId);
        GdItem gdItem = DataManager.instance.GdItemInfo[itemId];
        string name = string.Empty;

        // The first store entry whose itemId matches supplies the localization key, so store id 12
        // gives "store_12". If no entry matches, or the localized text is empty, the item table's
        // own name is used instead.
        for (int i = 0, size = DataManager.instance.GdItemStoreInfo.Count; i < size; i++) {
            if (DataManager.instance.GdItemStoreInfo.list[i].itemId == gdItem.id) {
                name = LocalizationManager.GT_Store(string.Format("store_{0}", DataManager.instance.GdItemStoreInfo.list[i].id));
                break;
            }
        }

        if (string.IsNullOrEmpty(name)) name = gdItem.name;

        string iconName = gdItem.iconName;
        itemIconSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(iconName);
        itemNameLabel.text = name;
        itemNameLabel.maxLineCount = 2;
        itemCountLabel.text = string.Format("x{0}", udItem.itemCount);
    }

    public void UseItemOrGoStore()
    {
        SoundManager.PlaySFX("Click");

        UdItem udItem = DataManager.instance.GetUdItem(itemId);
        // An owned count above zero leads to a use attempt. A count of zero or less opens the
        // shop's booster tab instead.
        if (udItem.itemCount > 0) {
            UdBooster udBooster = DataManager.instance.UdBoosterInfo;

            // Only one booster may be active at a time. If either the experience or the gold
            // booster is active, using any booster item is refused with a popup.
            if (udBooster.expBooster != 0 || udBooster.goldBooster != 0) {
                EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("booster_using_error"), null);
            }
            else if (EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isTutorialScript) {
                _UseBoosterItem();
            }
            else {
                EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;
                info.message = string.Format(LocalizationManager.GT_Etc("booster_popup_use_msg"), itemNameLabel.text);
                // Only the confirmation's OK handler sends the request. The message shows the name
                // currently in the name label.
                info.okHandler = delegate(EvriViaUIPopup.Result res) {
                    _UseBoosterItem();
                };
                EvriViaUIManager.Inst.ShowPopup(info);
            }
        }
        else {
            EvriViaShop ui = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
            ui.ShowStore(EvriViaShopItem.ItemShopTab.BOOSTER);
        }
    }
	
	#region API

	void _UseBoosterItem()
	{
		NetworkManager.UseBoosterItem(DataManager.instance.UdUserInfo.sNo, itemId, delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.UseBoosterItemResult data = res.GetData<NetworkManager.UseBoosterItemResult>();
	
			// On success, the returned booster state, the single updated item and the server date
			// are stored before any redraw, so both windows read fresh values. Code 1128 shows the
			// same already-active message as the local check, and other codes go to the generic
			// error handler.
			if (data.Code.Equals("0")) {
				DataManager.instance.UdBoosterInfo = data.UdBooster;
				DataManager.instance.UpdateUdItemInfo(new UdItem[] { data.UdItem }, false);
				EvriViaUserPointManager.Init(data.CurrentDate);
				
				EvriViaBoosterUI boosterUI = EvriViaUIManager.Inst.GetUI<EvriViaBoosterUI>(EvriViaUIManager.Kind.Booster);
				if (boosterUI != null) boosterUI.Refresh();
				
				SoundManager.PlaySFX("Snd_SE_Get_Booster");
				Refresh();
			}
			else if (data.Code.Equals("1128"))
	        {
	            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("booster_using_error"), null);
	        }
			else {
				NetworkManager.APIError(data.Code);
			}
		});
	}

    #endregion
}
