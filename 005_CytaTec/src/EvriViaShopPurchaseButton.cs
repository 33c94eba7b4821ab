/*
 * Shows the price and title for one hero or equipment gacha offer and runs the purchase when
 * tapped. SetData picks either the regular store record or, when a step-up event applies, the
 * step-up record, which the unitStoreData and equipStoreData getters then return. A tap checks the
 * cost and opens the gacha window with _StartGacha as its confirm callback, which sends the gamble
 * request. The response handler stores the returned user data, redraws this button, refreshes the
 * top bar, shows the result with _ReDrawEvent as a draw-again callback, and hooks _ClosedResult to
 * the window's hide event.
 */
using UnityEngine;
using System;

public class EvriViaShopPurchaseButton : MonoBehaviour
{
    public UISprite name;
    public UISprite number;
    public UILabel cost;
    public UISprite money;

    public UI2DSprite money2DSprite;
    UnitStoreList _unitStepUpData;
    UnitStoreList _unitStoreData;
    GdEquipStore _equipStepUpData;
    GdEquipStore _equipStoreData;
    public enum PurchaseType
    {
        Hero,
        Equip,
        Item
    }
    public PurchaseType purchaseType = PurchaseType.Hero;
    public GameObject cell;


    public int purchaseID { get; private set; }
    public int groupID { get; private set; }
    public int levelType { get; private set; }
    private StoreCost _costData;

    private bool _stepUp;
    /// <summary>
    /// Returns the step-up record only while _stepUp is set and that record has a nonzero id; the
    /// setter always writes the regular record, so assigning and then reading can give a different
    /// record.
    /// </summary>
    public UnitStoreList unitStoreData { get { return _stepUp && _unitStepUpData.id > 0 ? _unitStepUpData : _unitStoreData; } set { _unitStoreData = value; } }
    public GdEquipStore equipStoreData { get { return _stepUp && _equipStepUpData.id > 0 ? _equipStepUpData : _equipStoreData; } set { _equipStoreData = value; } }

    void Awake()
    {
        purchaseID = 0;
        groupID = 0;
        levelType = 0;
        UIEventListener.Get(this.gameObject).onClick = this._OnClickEvent;
    }

    public void SetData(UnitStoreList data)
    {
        if (data.id == 0) return;

        UdEvent eventData = DataManager.instance.GetUnitStepUpEventData();
        // Step-up applies to multi-draw sale offers while fewer than 3 step-up buys have been
        // made, e.g. saleType 1, unitCount 10 and buyCount 2 qualify, while buyCount 3 does not.
        _stepUp = data.saleType == 1 && data.unitCount > 1 && eventData.buyCount < 3;
        if (_stepUp)
        {
            UnitStoreList stepUpData = DataManager.instance.GetUnitStepUpStoreData().GetUnitStoreList();
            // The step-up record is used only between its start and end time, compared against
            // EvriViaUserPointManager.dateTime; otherwise the offer falls back to the regular
            // record.
            if (stepUpData.id > 0
                && stepUpData.startTime <= EvriViaUserPointManager.dateTime
                && stepUpData.endTime >= EvriViaUserPointManager.dateTime)
                _unitStepUpData = stepUpData;
            else
                _stepUp = false;
        }

        purchaseType = PurchaseType.Hero;
        unitStoreData = data;
        this.gameObject.SetActive(true);
        // Read through the getter, so this is the step-up record's id while step-up is active.
        purchaseID = unitStoreData.id;
        _costData = unitStoreData.storeCost;

        // Cost types other than Diamond and FriendShipPoint leave the current title sprite
        // unchanged.
        if (name != null)
        {
            if (_costData.costType == StoreCostType.Diamond)
                name.spriteName = "Txt_unit_gacha";
            if (_costData.costType == StoreCostType.FriendShipPoint)
                name.spriteName = "Txt_friend_gacha";
        }
        if (money != null)
        {
            money.spriteName = _costData.spriteName;
        }

        // Formats with group separators and no decimals, e.g. 1500 shows as 1,500 in an English
        // culture.
        if (cost != null) cost.text = _costData.cost.ToString("n0");
        if (money2DSprite != null)
        {
            // The item icon is shown only for item-priced offers and is loaded by the cost's
            // sprite name; other cost types hide it.
            money2DSprite.gameObject.SetActive(_costData.costType == StoreCostType.Item);
            if (_costData.costType == StoreCostType.Item)
                money2DSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(_costData.spriteName);
        }
    }

    public void SetData(GdEquipStore data)
    {
        if (data.id == 0) return;

        UdEvent eventData = DataManager.instance.GetEquipStepUpEventData();
        _stepUp = data.saleType == 1 && data.weaponCount > 1 && eventData.buyCount < 3;
        if (_stepUp)
        {
            GdEquipStore stepUpData = DataManager.instance.GetEquipStepUpStoreData();
            if (stepUpData.id > 0
                && stepUpData.startTime <= EvriViaUserPointManager.dateTime
                && stepUpData.endTime >= EvriViaUserPointManager.dateTime)
                _equipStepUpData = stepUpData;
            else
                _stepUp = false;
        }

        purchaseType = PurchaseType.Equip;
        equipStoreData = data;
        this.gameObject.SetActive(true);
        // Takes the passed record's id, so it stays the regular id even while step-up is active.
        purchaseID = data.id;
        _costData = equipStoreData.storeCost;

        if (name != null)
        {
            if (_costData.costType == StoreCostType.Diamond)
                name.spriteName = "Txt_weapon_gacha";
            if (_costData.costType == StoreCostType.FriendShipPoint)
                name.spriteName = "Txt_friend_gacha";
        }
        if (money != null) money.spriteName = equipStoreData.storeCost.spriteName;
        if (cost != null) cost.text = _costData.cost.ToString("n0");
        if (money2DSprite != null)
        {
            money2DSprite.gameObject.SetActive(_costData.costType == StoreCostType.Item);
            if (_costData.costType == StoreCostType.Item)
                money2DSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(_costData.spriteName);
        }
    }

    public void SetData(GdItemStore data)
    {
        purchaseType = PurchaseType.Item;
    }

    private void _OnClickEvent(GameObject go)
    {
        SoundManager.PlaySFX("Click");

        // When CheckCost rejects the stored cost, nothing happens beyond the click sound.
        if (EvriViaShop.CheckCost(_costData))
        {
            EvriViaGacha gacha = (EvriViaGacha)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Gacha, true);
            switch (this.purchaseType)
            {
                case PurchaseType.Hero:
                    // The server request is sent only after the player confirms in the gacha
                    // window, which calls _StartGacha.
                    gacha.SetData(unitStoreData, () => { _StartGacha(); });
                    break;
                case PurchaseType.Equip:
                    gacha.SetData(equipStoreData, () => { _StartGacha(); });
                    break;
            }
        }
    }

    public void Refresh()
    {
        // Each overload returns at once when the stored record's id is 0, so only the populated
        // record is redrawn; passing the regular record lets SetData run the step-up check again.
        SetData(_unitStoreData);
        SetData(_equipStoreData);
    }

    private void _ReDrawEvent()
    {
        // Same flow as a tap but without the sound; used as the draw-again callback on the result
        // screen, so a repeat draw is cost-checked and confirmed again.
        if (EvriViaShop.CheckCost(_costData))
        {
            EvriViaGacha gacha = (EvriViaGacha)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Gacha, true);
            switch (this.purchaseType)
            {
                case PurchaseType.Hero:
                    gacha.SetData(unitStoreData, () => { _StartGacha(); });
                    break;
                case PurchaseType.Equip:
                    gacha.SetData(equipStoreData, () => { _StartGacha(); });
                    break;
            }
        }
    }

    private void _StartGacha()
    {
        switch (this.purchaseType)
        {
            case PurchaseType.Hero:
                // 유닛 가챠 API 호출
                NetworkManager.UnitGamble(DataManager.instance.UdUserInfo.sNo, this.unitStoreData.id, this._UnitGambleResponse);
                break;
            case PurchaseType.Equip:
                // 장비 가챠 API 호출
                NetworkManager.EquipGamble(DataManager.instance.UdUserInfo.sNo, this.equipStoreData.id, this._EquipGambleResponse);
                break;
            case PurchaseType.Item:
                break;
        }            
    }

    private void _UnitGambleResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.UnitGambleResult response = res.GetData<NetworkManager.UnitGambleResult>();
        // A code of "0" marks success; any other code goes to NetworkManager.APIError.
        if (response.Code.Equals("0"))
        {            
            // 유저 정보 갱신            
            DataManager.instance.UdUserInfo = response.UdUser;
            DataManager.instance.UpdateUdUnitInfo(response.UdUnit, false);
            DataManager.instance.UpdateUdEquipInfo(response.UdEquip, false);
            DataManager.instance.UpdateUdItemInfo(response.UdItem);
            DataManager.instance.UpdateUdEvent(response.UdEvent);
            // Runs after the event data is stored, so the step-up test inside SetData reads the
            // updated buy count.
            SetData(this._unitStoreData);

            EvriViaCommonTopUI commontopTopUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
            // Falls back to the adventure variant of the top bar when the common one is not found,
            // and skips the refresh when neither exists.
            if (commontopTopUI == null)
            {
                commontopTopUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
            }
            if (commontopTopUI != null)
            {
                commontopTopUI.Refresh(true);
            }
            
            EvriViaGacha gacha = (EvriViaGacha)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Gacha, true);
            // Shows the gacha window again to hand it the record as read after the redraw, which
            // may now be a different step-up or regular record.
            gacha.RefreshData(this.unitStoreData);
            gacha.SetResultData(response.UdUnit, ()=> { _ReDrawEvent(); });
            // _ClosedResult removes itself from onHide, so each result adds and removes one
            // handler.
            gacha.onHide += this._ClosedResult;

            this._PurchaseComplete();

            EvriViaUIMissionCleared.CheckNewMission(response.MissionClearList, false);
        }
        else
        {
            NetworkManager.APIError(response.Code, string.Empty);
        }
    }

    private void _EquipGambleResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.EquipGambleResult response = res.GetData<NetworkManager.EquipGambleResult>();
        if (response.Code.Equals("0"))
        {
            // 유저 정보 갱신
            DataManager.instance.UdUserInfo = response.UdUser;
            DataManager.instance.UpdateUdEquipInfo(response.UdEquip, false);
            DataManager.instance.UpdateUdEvent(response.UdEvent);
            DataManager.instance.UpdateUdItemInfo(response.UdItem);
            SetData(_equipStoreData);

            // A null SendMail counts as "N"; only "Y" flags new mail.
            if ((response.SendMail ?? "N").Equals("Y"))
            {
                Global.NewMail = true;
            }

            EvriViaCommonTopUI commontopTopUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
            
            if (commontopTopUI == null)
            {
                commontopTopUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
            }
            
            if (commontopTopUI != null)
            {
                commontopTopUI.Refresh(true);
            }

            EvriViaGacha gacha = (EvriViaGacha)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Gacha, true);
            gacha.SetResultData(response.UdEquip, () => { _ReDrawEvent(); });
            gacha.onHide += this._ClosedResult;
            
            this._PurchaseComplete();

            EvriViaUIMissionCleared.CheckNewMission(response.MissionClearList, false);
        }
        else
        {
            NetworkManager.APIError(response.Code, string.Empty);
        }
    }

    /// <summary>
    /// Runs when the result window hides: brings back the hero model hidden in _PurchaseComplete
    /// and unsubscribes itself.
    /// </summary>
    void _ClosedResult()
    {
        if (this.purchaseType == PurchaseType.Hero)
        {
            this.cell.GetComponent<EvriViaShopHeroCell>().ShowModel(true);
        }
        EvriViaGacha gacha = (EvriViaGacha)EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Gacha);
        gacha.onHide -= this._ClosedResult;
    }

    /// <summary>
    /// Hides the hero model while the result is on screen, advances the linked cell's step-up
    /// display and redraws this button; a branch is skipped when the linked cell lacks the expected
    /// component. The shop's friendship point display is refreshed last, when the shop UI exists.
    /// </summary>
    private void _PurchaseComplete()
    {
        if (this.purchaseType == PurchaseType.Hero)
        {
            EvriViaShopHeroCell cell = this.cell.GetComponent<EvriViaShopHeroCell>();
            
            if (cell != null)
            {
                cell.ShowModel(false);
                cell.RefreshStepUp();
                Refresh();
            }
            
        }
        else if (this.purchaseType == PurchaseType.Equip)
        {
            EvriViaShopEquipCell cell = this.cell.GetComponent<EvriViaShopEquipCell>();
            
            if (cell != null)
            {
                cell.RefreshStepUp();
                Refresh();
            }

        }
        
        EvriViaShop shop = EvriViaUIManager.Inst.GetUI<EvriViaShop>(EvriViaUIManager.Kind.Shop);
        if (shop != null)
            shop.RefreshFriendShipPoint(true);
    }
}
