/*
 * Lets the player pick how many units of an owned item to sell, then sends the sale. InitData
 * binds the up, down, max, min, confirm and close buttons once. Init then resets the amount to 1
 * and reads the unit sell price and the owned count. Every amount change goes through SetAmount,
 * which shows the count and the total price. Confirming posts the sale; on a zero result code it
 * updates gold, the stored item and the inventory before leaving.
 */
using UnityEngine;


public class EvriViaPanelSell : EvriViaUI
{
    public InventoryItemSlot _icon;
    public UILabel _labelGold;
    public UILabel _labelName;
    public UILabel _labelCount;
    public UILabel _labelMaxCount;

    private int _itemIdx;
    private int _nowCount;
    private int _maxCount;
    /// <summary>
    /// Unit price from the item table; the total shown is this value times _nowCount.
    /// </summary>
    private int _sellPrice;

    private bool _isInit;

    public int ItemIdx
    {
        get { return _itemIdx; }
        set { _itemIdx = value; }
    }

    public override void InitData()
    {
        base.InitData();
        InitAddEvent();
        Init();
    }

    private void InitAddEvent()
    {
        if (_isInit == true)
        {
            return;
        }
        _isInit = true;

        Transform tr = base.gameObject.transform.FindChild("Obj_Sell/Sprite_Down");
        UIEventListener.Get(tr.gameObject).onClick = OnClickAmount;

        tr = base.gameObject.transform.FindChild("Obj_DownDown");
        UIEventListener.Get(tr.gameObject).onClick = OnClickAmount;

        tr = base.gameObject.transform.FindChild("Obj_Sell/Sprite_UP");
        UIEventListener.Get(tr.gameObject).onClick = OnClickAmount;

        tr = base.gameObject.transform.FindChild("Obj_UPUP");
        UIEventListener.Get(tr.gameObject).onClick = OnClickAmount;

        tr = gameObject.transform.FindChild("Obj_Sell/Obj_Button_YN/Obj_Y");
        UIEventListener.Get(tr.gameObject).onClick = OnClickItemSell;
        tr = gameObject.transform.FindChild("Obj_Sell/Obj_Button_YN/Obj_N");
        UIEventListener.Get(tr.gameObject).onClick = OnClickClose;
        tr = gameObject.transform.FindChild("Sprite_BG");
        UIEventListener.Get(tr.gameObject).onClick = OnClickClose;
    }

    private void Init()
    {
        // The amount starts at 1 every time the panel opens.
        _nowCount = 1;

        GdItem gdItem = DataManager.instance.GdItemInfo[_itemIdx];

        UdItem udItem;
        // Without an owned entry, the panel logs and stops, leaving the labels and _maxCount from
        // the previous open.
        if(DataManager.instance.UdItemInfo.TryGetValue(_itemIdx, out udItem) == false)
        {
            Debug.LogError("KeyValue Error!!!!!");
            return;
        }

        _maxCount = udItem.itemCount;
        _sellPrice = gdItem.sellCost;
        _icon.SetItem(gdItem);
        _labelMaxCount.text = string.Format("x{0}", _maxCount.ToString("N0"));
        _labelName.text = gdItem.name;

        SetAmount(_nowCount, _nowCount);
    }

    /// <summary>
    /// The total uses the stored unit price: a price of 150 and an amount of 3 show 450.
    /// </summary>
    private void SetAmount(int amount, int sellPrice)
    {
        _labelCount.text = amount.ToString("N0");
        _labelGold.text = (_sellPrice * amount).ToString("N0");     
    }

    // 아이템 수량 버튼
    private void OnClickAmount(GameObject go)
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");

        // One handler serves four buttons and tells them apart by GameObject name. Renaming any of
        // them in the scene sends its clicks to the default branch.
        switch (go.name)
        {
            case "Sprite_UP":
                _nowCount += 1;
                // Single steps stay within 1 to _maxCount. With 5 owned and 5 chosen, Up leaves 5;
                // with 1 chosen, Down leaves 1.
                if (_nowCount > _maxCount)
                {
                    _nowCount = _maxCount;
                }
                break;
            case "Sprite_Down":
                _nowCount -= 1;
                if (_nowCount < 1)
                {
                    _nowCount = 1;
                }                
                break;
            case "Obj_UPUP":
                // Max and min jump straight to the owned count and to 1.
                _nowCount = _maxCount;
                break;
            case "Obj_DownDown":
                _nowCount = 1;
                break;
            default:
                Debug.LogError(string.Format("Error!!! Objname : {0}", go.name));
                // Returns without refreshing the labels, so an unknown sender changes nothing.
                return;
        }

        SetAmount(_nowCount, _sellPrice);
    }

    // 판매하기
    private void OnClickItemSell(GameObject go)
    {
        RequestItemSell();
    }

    // 나가기
    private void OnClickClose(GameObject go)
    {
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center);
        ui.Back();
    }

    // 판매
    private void RequestItemSell()
    {
        // Sends the user number, item id and chosen count; the result arrives in the callback.
        NetworkManager.SellItem(DataManager.instance.UdUserInfo.sNo, _itemIdx, _nowCount, (req, res) =>
        {
            NetworkManager.SellItemResult resData = res.GetData<NetworkManager.SellItemResult>();

            // Result code "0" means success. Any other code is passed to APIError, and the panel
            // stays open.
            if (resData.Code.Equals("0"))
            {
                SoundManager.PlaySFX("Snd_SE_Get_Gold");

                {   // 전역 데이터 업데이트
                    DataManager.instance.UdUserInfo.userGold = resData.userGold;
                    EvriViaUI commonTopUi = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
                    if (commonTopUi != null)
                        (commonTopUi as EvriViaCommonTopUI).RefreshGold(true);
                        
                    // The returned item record replaces the local entry under its own id, so later
                    // lookups see the reduced count.
                    DataManager.instance.UdItemInfo[resData.UdItem.itemId] = resData.UdItem;
                }
                
                // UI 업데이트
                EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center).Back();
                // This panel is backed out before the inventory refreshes the selected item.
                EvriViaUIManager.Inst.GetUI<Inventory>(EvriViaUIManager.Kind.Inventory).RefreshSelectItem(_itemIdx);
                
				// 미션 완료
                EvriViaUIMissionCleared.CheckNewMission(resData.MissionClearList);
            }
            else
            {
                NetworkManager.APIError(resData.Code);
            }
        });
    }
}
