/*
 * Draws one formation row: its name, level and sprite, the front, rear and all-party buff rows of
 * its current level, and the upgrade cost. The cost button is enabled only when the user has
 * enough gold. Refresh reads the static formation, the user's level for it and the level set keyed
 * by both. LevelUp passes the id and this slot's Refresh to the upgrade popup. A click forwards
 * the id to the party layout, which moves the hero anchors and saves the choice.
 */
using UnityEngine;

public class EvriViaPartyChangeFormationUIFormationListSlot : MonoBehaviour
{
    public EvriViaPartyChangeFormationUIUpgradePopup _formationUpgradePopup;

    private EvriViaPartyChangeFormationUI _formationUI;
    public EvriViaPartyChangeFormationUI formationUI
    {
        get
        {
            // Looked up on first use and cached for later calls.
            if (_formationUI == null)
            {
                _formationUI = EvriViaUIManager.Inst.GetUI<EvriViaPartyChangeFormationUI>(EvriViaUIManager.Kind.PartyManager_ChangeFormation);
            }
            return _formationUI;
        }
    }
    public int formationId;
    public UILabel nameLabel;
    public UILabel lvlLabel;
    public UISprite formationSprite;
    public UIButton upgradeButton;
    public UIWidget selected;
    public GameObject objLimit;
    public UILabel partyBuffFront, partyBuffRear, partyBuffAll;
    public UILabel cost;
    public BoxCollider _boxCollider;
    public UIButton _button;
    public UISprite _btnSprite;
    public UISprite _spriteGold;
    public UILabel _labelBtnText;

    public void Set(int newFormationId)
    {
        formationId = newFormationId;

        Refresh();
    }

    /**
     * 슬롯 정보 갱신 함수...
     */
    public void Refresh()
    {
        GdFormation gdFormation = DataManager.instance.GdFormationInfo[formationId];        
        UdFormation udFormation;
        udFormation = new UdFormation();
        DataManager.instance.UdFormationInfo.TryGetValue(formationId, out udFormation);
       // Level data is keyed by id times 100 plus level, so formation 3 at level 7 reads entry
       // 307.
       GdFormationSet currSet = DataManager.instance.GdFormationSetInfo[formationId * 100 + udFormation.formationLevel];
        
        EvriViaUnitFormation.EvriViaFormation formationDivision = new EvriViaUnitFormation.EvriViaFormation();

        // Nothing is redrawn unless the formation's type has player data; the lookup result itself
        // is not used further here.
        if (Global.playerFormations != null && Global.playerFormations.TryGetValue(gdFormation.formationType, out formationDivision) == true)
        {
            nameLabel.text = LocalizationManager.GT_Etc(gdFormation.formationKey);

            int maxLevel = GdFormationSet.GetMaxLevel(formationId);
            // The max check uses the level read above, which is the default for a formation
            // that is not owned.
            if(udFormation.formationLevel >= maxLevel)
            {
                lvlLabel.text = "Max";
            }
            else
            { 
            // Shows the current level over 30, for example Lv.7/30.
            lvlLabel.text = string.Format("Lv.{0}/{1}", udFormation.formationLevel, 30);
            }
            // Sprites are numbered from 00, so formation 1 uses Img_formation_00.
            formationSprite.spriteName = string.Format("Img_formation_{0:00}", (formationId - 1));

            // Below level 1, all buff rows are hidden, the upgrade button is shown and the limit
            // marker is hidden.
            if (udFormation.formationLevel < 1)
            {
                partyBuffFront.cachedTransform.parent.gameObject.SetActive(false);
                partyBuffRear.cachedTransform.parent.gameObject.SetActive(false);
                partyBuffAll.cachedTransform.parent.gameObject.SetActive(false);
                upgradeButton.gameObject.SetActive(true);
                objLimit.SetActive(false);
            }
            else
            {
                upgradeButton.gameObject.SetActive(udFormation.formationLevel < 30);
                // The limit marker shows exactly when the upgrade button is hidden, which is from
                // level 30 up.
                objLimit.SetActive(!upgradeButton.gameObject.activeSelf);
                // Each buff row shows only when at least one of its two values is nonzero, and its
                // text is written only when it is shown.
                partyBuffFront.cachedTransform.parent.gameObject.SetActive(currSet.meleeATK == 0f && currSet.meleeDEF == 0f ? false : true);
                if (partyBuffFront.cachedTransform.parent.gameObject.activeSelf)
                {
                    partyBuffFront.text = currSet.GetFrontValueToString();
                }
                partyBuffRear.cachedTransform.parent.gameObject.SetActive(currSet.rangeATK == 0f && currSet.rangeDEF == 0f ? false : true);
                if (partyBuffRear.cachedTransform.parent.gameObject.activeSelf)
                {
                    partyBuffRear.text = currSet.GetBackValueToString();
                }

                partyBuffAll.cachedTransform.parent.gameObject.SetActive(currSet.rareStatType == 0f && currSet.rareStatValue == 0f ? false : true);
                if (partyBuffAll.cachedTransform.parent.gameObject.activeSelf)
                {
                partyBuffAll.text = currSet.GetRareStatValue();
            }
            }

            int goldCost = currSet.goldCost;
            // Gold must exceed the cost: with 500 gold and a cost of 500, the button is greyed out
            // and its collider disabled.
            bool costIsOK = DataManager.instance.UdUserInfo.userGold > goldCost;
            Color c = costIsOK ? Color.white : Color.gray;
            cost.text = goldCost.ToString("N0");
            cost.color = c;
            _boxCollider.enabled = costIsOK;
            _btnSprite.spriteName = costIsOK ? "Btn_shop_buy" : "Btn_shop_buy_disable";
            _button.enabled = costIsOK;
            // The button's normal sprite follows the chosen sprite, so it keeps the enabled or
            // disabled look when not pressed.
            _button.normalSprite = _btnSprite.spriteName;
            _spriteGold.color = c;
            _labelBtnText.color = c;
        }
    }

    /**
     * 선택 해제.
     */
    public void Deselect()
    {
    }

    /**
     * 레벨업.
     */
    public void LevelUp()
    {
        int maxLevel = GdFormationSet.GetMaxLevel(formationId);
        // At max level a localized message is shown instead of the popup.
        if(DataManager.instance.UdFormationInfo[formationId].formationLevel >= maxLevel)
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1025"));
            return;
        }
        
        // The id and the refresh callback are set before Show, so the popup's Refresh reads this
        // formation and can redraw this slot.
        _formationUpgradePopup._formationId = formationId;
        _formationUpgradePopup.actionRefresh = Refresh;
        _formationUpgradePopup.Show();
        _formationUpgradePopup.Refresh();
    }

    /**
     * 선택 시
     */
    public void OnClick()
    {
        // The formation is applied through the party layout, which moves the hero anchors and
        // stores the formation for the current party.
        if (formationUI.partyManage != null)
        {
            formationUI.partyManage.ChangeFormation(formationId);
        }
    }
} // FormationUI
