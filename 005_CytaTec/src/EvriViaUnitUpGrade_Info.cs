/*
 * Shows a preview of a unit's upgrade to the next grade: before and after portraits, four stat
 * rows with the current value and the gain, and the gold and material costs that decide whether
 * the two upgrade buttons look enabled. UnitSeq must be set before InitData, which looks up the
 * unit and then fills portraits, stats and materials in that order. InitSlot instead blanks every
 * widget and clears the key. Material slots are named by item id so that _RePosition can sort the
 * grid by that text. A button is shown enabled or disabled only by swapping its normal sprite
 * name.
 */
using UnityEngine;

/// <summary> 유닛 승급 정보 페이지 </summary>
public class EvriViaUnitUpGrade_Info : EvriViaUI {
    // UI Property
    /// <summary> 대상 the UnitSlot </summary>
    public EvriViaHeroSlot _unitSlotBefore = null;
    public EvriViaHeroSlot _unitSlotAfter = null;
    /// <summary>
    /// Stat rows that InitStatus fills at indices 0 to 3, in the order strength, dexterity,
    /// intelligence, constitution.
    /// </summary>
    public Transform[] _parentStatus = new Transform[5];

    public Transform _skill = null;
    public UILabel _labelSkillText = null;

    /// <summary>
    /// Top-route material slots. InitMaterial reads ids[i] and cnts[i] for each index, so both cost
    /// arrays need at least this many entries.
    /// </summary>
    public Transform[] _materials = new Transform[4];
    /// <summary>
    /// Single slot that shows the universal-rune cost of the bottom route.
    /// </summary>
    public Transform _materialAllrune = null;

    public UISprite _spriteTopBtn = null;
    public UIButton _btnUpgradeTop = null;
    public UILabel _labelCostGoldTop = null;
    public UIGrid _gridMaterialsTop = null;

    public UISprite _spriteBotBtn = null;
    public UIButton _btnUpgradeBot = null;
    public UILabel _labelCostGoldBot = null;

    /// <summary>
    /// Key into DataManager.instance.UdUnitInfo. InitSlot sets it to zero, and InitStatus
    /// overwrites it from the unit it looks up.
    /// </summary>
    private long _unitSeq = 0;
    /// <summary>
    /// The order Str, Dex, Int, Stamina matches the _parentStatus rows 0 to 3, and End equals 4.
    /// </summary>
    public enum Status : int { Str, Dex, Int, Stamina, End }
    public long UnitSeq {
        set { _unitSeq = value; } get { return _unitSeq; } }

    /// <summary>
    /// Returns the page to a blank state: material slots are reactivated and resorted, portraits
    /// hidden, the four stat rows zeroed, every icon, grade and amount cleared, and both buttons
    /// shown disabled at a cost of 0.
    /// </summary>
    public void InitSlot() {
        for (int i = 0; i < _materials.Length; ++i) {
            _materials[i].gameObject.SetActive(true);
        }
        _RePosition();
        _unitSeq = 0;
        _unitSlotBefore.gameObject.SetActive(false);
        _unitSlotAfter.gameObject.SetActive(false);

        InitStatus(_parentStatus[0], 0.0f, 0.0f);
        InitStatus(_parentStatus[1], 0.0f, 0.0f);
        InitStatus(_parentStatus[2], 0.0f, 0.0f);
        InitStatus(_parentStatus[3], 0.0f, 0.0f);

        Transform  trans = null;
        UI2DSprite uiSprite = null;
        UISprite   sprite = null;
        UILabel    labelBefore = null;
        for (int i = 0; i < _materials.Length; ++i) {
            trans = _materials[i].transform.FindChild("Sprite_Icon");
            uiSprite = trans.GetComponent<UI2DSprite>();
            uiSprite.sprite2D = null;
            trans = _materials[i].transform.FindChild("Sprite_Icon/Sprite_ItemGrade");
            sprite = trans.GetComponent<UISprite>();
            sprite.spriteName = string.Empty;
            trans = _materials[i].transform.FindChild("Label_Amount");
            labelBefore = trans.GetComponent<UILabel>();
            labelBefore.text = string.Empty;
        }
        trans = _materialAllrune.transform.FindChild("Sprite_Icon");
        uiSprite = trans.GetComponent<UI2DSprite>();
        uiSprite.sprite2D = null;
        trans = _materialAllrune.transform.FindChild("Sprite_Icon/Sprite_ItemGrade");
        sprite = trans.GetComponent<UISprite>();
        sprite.spriteName = string.Empty;
        trans = _materialAllrune.transform.FindChild("Label_Amount");
        labelBefore = trans.GetComponent<UILabel>();
        labelBefore.text = string.Empty;

        _spriteTopBtn.spriteName = "Btn_start_disable";
        _btnUpgradeTop.normalSprite = _spriteTopBtn.spriteName;
        _labelCostGoldTop.text = "0";

        _spriteBotBtn.spriteName = "Btn_start_disable";
        _btnUpgradeBot.normalSprite = _spriteBotBtn.spriteName;
        _labelCostGoldBot.text = "0";
    }

    public override void InitData() {
        base.InitData();
        Init();
    }
    #region Logic
    private void Init() {
        // 현재 유닛정보를 가져온다
        UdUnit udUnit = new UdUnit();
        // When the key is missing, the page keeps whatever it showed before, because nothing is
        // reset here.
        if (DataManager.instance.UdUnitInfo.TryGetValue(_unitSeq, out udUnit) == false) {
            Debug.LogError("KeyValue Error!");
            return;
        }

        UnitPortrait(udUnit);
        InitStatus(udUnit);
        InitMaterial(udUnit);
    }
    #endregion Logic
    /// <summary> Material </summary>
    private void InitMaterial(UdUnit udUnit) {
        // Cost is looked up by class type and current grade, so it is the price of going from that
        // grade to the next.
        GdUnitGradeCost costdata = GdUnitGradeCost.GetGdUnitGradeCost(udUnit.GetClassType(), udUnit.unitGrade);
        _labelCostGoldTop.text = costdata.costGold.ToString("N0");

        int[] ids = costdata.GetMaterialId();
        int[] cnts = costdata.GetMaterialCount();
        // Gold is enough when costGold is at most userGold; for example, a cost of 5000 with 5000
        // owned stays enabled. The colour also turns the bottom route's gold label red when gold
        // is short.
        bool isActiveBtn = costdata.costGold > DataManager.instance.UdUserInfo.userGold ? false : true;
        Color color = isActiveBtn ? Color.white : Color.red;

        // An empty first material entry means there is no top route. The button is disabled and
        // the slots keep their previous state.
        if (ids[0] == 0 || cnts[0] == 0) isActiveBtn = false;
        else {
            _labelCostGoldTop.text = costdata.costGold.ToString("N0");
            _labelCostGoldTop.color = color;
            for (int i = 0; i < _materials.Length; ++i) {
                _materials[i].gameObject.SetActive(ids[i] != 0);
                // The id text becomes the sort key for _RePosition, so slots are ordered as
                // strings; for example, "1005" comes before "905".
                _materials[i].name = ids[i].ToString();
                InitItemIcon(_materials[i], ids[i], cnts[i]);
                // Icons are filled for every slot, but inventory checks are skipped for zero ids
                // and once the button is already off.
                if (ids[i] == 0) continue;
                if (isActiveBtn == false) continue;
                UdItem udItem = new UdItem();
                // A material that is not in the inventory at all counts as not enough.
                if (DataManager.instance.UdItemInfo.TryGetValue(ids[i], out udItem) == false) {
                    isActiveBtn = false;
                    continue;
                }
                if (udItem.itemCount < cnts[i]) {
                    isActiveBtn = false;
                }
            }
        }
        _RePosition();
        _spriteTopBtn.spriteName = isActiveBtn ? "Btn_start" : "Btn_start_disable";
        _btnUpgradeTop.normalSprite = _spriteTopBtn.spriteName;

        // The bottom button is judged again from scratch: it needs a rune route and enough
        // universal runes. The gold check does not gate it.
        isActiveBtn = costdata.allRuneCount != 0;
        if (costdata.allRuneCount != 0) {
            InitItemIcon(_materialAllrune, Global.UniversalRune, costdata.allRuneCount);
            // The bottom route shows the same gold cost as the top route.
            _labelCostGoldBot.text = costdata.costGold.ToString("N0");
            _labelCostGoldBot.color = color;
        } else {
            _labelCostGoldBot.text = string.Empty;
        }
        if (isActiveBtn) {
            UdItem udItem = new UdItem();
            // A missing rune entry in the inventory turns the bottom button off.
            if (DataManager.instance.UdItemInfo.TryGetValue(Global.UniversalRune, out udItem) == false) {
                isActiveBtn = false;
            }
            if (udItem.itemCount < costdata.allRuneCount) {
                isActiveBtn = false;
            }
        }
        _spriteBotBtn.spriteName = isActiveBtn ? "Btn_start" : "Btn_start_disable";
        _btnUpgradeBot.normalSprite = _spriteBotBtn.spriteName;
    }
    #region UI
    /// <summary>
    /// Sorts the grid's children by GameObject name and lays them out immediately.
    /// </summary>
    private void _RePosition() {
        _gridMaterialsTop.sorting = UIGrid.Sorting.Alphabetic;
        _gridMaterialsTop.repositionNow = true;
        _gridMaterialsTop.Reposition();
    }
    /// <summary>
    /// Fills one item slot from the game data for id and from the player's inventory, then wires
    /// its touch handlers. When the item data has id 0, the icon and amount are hidden and the
    /// press handler is cleared.
    /// </summary>
    private void InitItemIcon(Transform tParent, int id, int cnt) {
        GdItem gdItem = DataManager.instance.GdItemInfo[id];
        UdItem udItem = new UdItem();
        bool isActive = gdItem.id == 0 ? false : true;
        if (DataManager.instance.UdItemInfo.TryGetValue(id, out udItem) == false) {
        }
        Transform trans = null;
        UI2DSprite itemicon = null;
        UISprite itemgrade = null;
        UILabel itemamount = null;
        
        trans = tParent.FindChild("Sprite_Icon");
        itemicon = trans.GetComponent<UI2DSprite>();
        itemicon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(gdItem.iconName);
        
        trans = tParent.FindChild("Sprite_Icon/Sprite_ItemGrade");
        itemgrade = trans.GetComponent<UISprite>();
        // Grade is zero-padded to two digits; for example, grade 3 gives Img_grade_star_03.
        itemgrade.spriteName = string.Format("Img_grade_star_{0:00}", gdItem.itemGrade);

        trans = tParent.FindChild("Label_Amount");
        itemamount = trans.GetComponent<UILabel>();
        // Shows owned over required; for example, 1500 owned of 20 reads 1,500/20, with
        // culture-dependent group separators. The amount turns red when owned is below required.
        itemamount.text = string.Format("{0}/{1}", udItem.itemCount.ToString("N0"), cnt);
        itemamount.enabled = isActive;
        if (udItem.itemCount < cnt) {
            itemamount.color = Color.red;
        } else {
            itemamount.color = Color.white;
        }

        itemicon.enabled = isActive;

        // 아이템 툴팁을 보여줌
        if (isActive) {
            // Holding the slot shows a popup with the item's name and where to get it, plus the id
            // in test builds; releasing hides it. The handlers capture this gdItem.
            UIEventListener.Get(tParent.gameObject).onPress = (go, isPress) => {
                if (isPress == true) {
                    EvriViaUIManager.Inst.ShowPressPopup(go, gdItem.name, gdItem.getPlace
                        , EvriViaConfiguration.isTestBuild ? "id : " + gdItem.id.ToString() : string.Empty);
                } else {
                    EvriViaUIManager.Inst.HidePressPopup();
                }
            };

            // A tap opens the material tooltip for this item id.
            UIEventListener.Get(tParent.gameObject).onClick = (goValue) => {
                EvriViaTooltipMaterial tooltip = (EvriViaTooltipMaterial)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.ToolTip_Material);
                tooltip.Set(gdItem.id);
            };
        } else {
            UIEventListener.Get(tParent.gameObject).onPress = null;
        }
    }
    /// <summary>
    /// Previews the skill unlocked at the next grade. index is that grade's position in
    /// SKILL_OPEN_UNIT_GRADE, or -1 when no entry matches. The skill used is GetSkillId()[index +
    /// 1], so no match picks element 0, and a match at position 1 picks element 2.
    /// </summary>
    private void InitNewSkill(UdUnit udUnit) {
        bool isShow = false;
        // 새로 열리는 스킬이 있으면 true
        bool isNoNewSkill = false;
        // 승급했는데 새로 오픈되는 스킬이 없으면서
        // 최대 장비 착용 가능 수가 증가되면 true
        int index = -1;
        int afterGrade = udUnit.unitGrade + 1;
        for (int i = 0; i < Global.SKILL_OPEN_UNIT_GRADE.Length; ++i) {
            if (afterGrade == Global.SKILL_OPEN_UNIT_GRADE[i]) {
                index = i;
                isShow = true;
                break;
            }
        }
        // When no skill opens, a grade listed in UNIT_ACC_OPEN_GRADE shows the no-new-skill text;
        // otherwise the text label is shown empty.
        for (int i = 0; i < Global.UNIT_ACC_OPEN_GRADE.Length; ++i) {
            if (afterGrade == Global.UNIT_ACC_OPEN_GRADE[i]) {
                isNoNewSkill = true;
            }
        }
        if (afterGrade >= udUnit.gdUnit.unitMaxGrade) {
            afterGrade = udUnit.gdUnit.unitMaxGrade;
        }

        int skillID = udUnit.gdUnit.GetSkillId()[index + 1];
        EvriViaSkill gameSkill = null;
        // A skill id missing from the trigger table hides both the skill panel and the text label.
        if (Global.skillTriggerData.TryGetValue(skillID, out gameSkill) == false) {
            Debug.LogError(string.Format("KeyValue Error! {0}", skillID));
            _skill.gameObject.SetActive(false);
            _labelSkillText.gameObject.SetActive(false);
            return;
        }
        _skill.gameObject.SetActive(isShow);
        _labelSkillText.gameObject.SetActive(!isShow);
        _labelSkillText.text = isNoNewSkill ? LocalizationManager.GT_Etc("unit_nonewskill", false) : string.Empty;
        if (isShow == false) return;

        UI2DSprite uispr = null;
        UILabel uilab = null;
        Transform trans = null;

        trans = _skill.FindChild("Sprite_ImageIcon");
        uispr = trans.GetComponent<UI2DSprite>();
        uispr.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(gameSkill.iconName);
        trans = _skill.FindChild("Label_Info");
        uilab = trans.GetComponent<UILabel>();
        uilab.text = gameSkill.GetSkillExplanation(1);
        trans = _skill.FindChild("Label_SkillName");
        uilab = trans.GetComponent<UILabel>();
        uilab.text = gameSkill.GetName();

        trans = _skill.FindChild("Sprite_TitleBack/Label_SkillType");
        uilab = trans.GetComponent<UILabel>();
        // Position 0 in the open-grade list is labelled leader, and positions 1 and 2 are labelled
        // passive; any other position only logs an error.
        switch (index) {
            case 0: uilab.text = LocalizationManager.GT_Etc("skill_name_leader_l", false); break;
            case 1:
            case 2: uilab.text = LocalizationManager.GT_Etc("skill_name_passive_l", false); break;
            default: Debug.LogError("Error!!!"); break;
        }
    }

    /// <summary> 캐릭터 초상화(+인장) 표기 </summary>
    private void UnitPortrait(UdUnit udUnitBefore) {
        //before
        _unitSlotBefore.gameObject.SetActive(true);
        // Both slots start from the same unit, and only the after slot's grade is then replaced.
        _unitSlotBefore.Set(_unitSeq, false, true);
        //after
        _unitSlotAfter.gameObject.SetActive(true);
        _unitSlotAfter.Set(_unitSeq, false, true);
        
        // The next grade is capped at the unit's maximum; for example, grade 5 with a maximum of 6
        // gives 6, and grade 6 with a maximum of 6 stays 6.
        int afterGrade = udUnitBefore.unitGrade + 1;
        if (afterGrade >= udUnitBefore.gdUnit.unitMaxGrade) {
            afterGrade = udUnitBefore.gdUnit.unitMaxGrade;
        }
        _unitSlotAfter.SetGrade(afterGrade);
    }

    private void InitStatus(UdUnit udUnit) {
        GdUnit gdUnit = udUnit.gdUnit;
        _unitSeq = udUnit.unitSeq;

        CytaTec.StatInfo statInfo = udUnit.GetStatInfo();

        int afterGrade = udUnit.unitGrade + 1;
        if (afterGrade >= udUnit.gdUnit.unitMaxGrade) {
            afterGrade = udUnit.gdUnit.unitMaxGrade;
        }
        // Projects the stat at the next grade and current level as base + (next grade − data
        // grade) × per-limit + (level − 1) × (per-level + (next grade − 1) × per-grade). For
        // example, base 10, data grade 1, next grade 3, per-limit 2, level 5, per-level 1 and
        // per-grade 0.5 give 10 + 4 + 4 × 2 = 22. Dex, int and con use the same formula.
        float str = gdUnit.unitStr + (afterGrade - gdUnit.unitGrade) * gdUnit.strPerLimit + (udUnit.unitLevel - 1) * (gdUnit.strPerLv + (afterGrade - 1) * gdUnit.strPerGrade);
        InitStatus(_parentStatus[0], (float)statInfo[CytaTec.StatType.Strength], str);

        float dex = gdUnit.unitDex + (afterGrade - gdUnit.unitGrade) * gdUnit.dexPerLimit + (udUnit.unitLevel - 1) * (gdUnit.dexPerLv + (afterGrade - 1) * gdUnit.dexPerGrade);
        InitStatus(_parentStatus[1], (float)statInfo[CytaTec.StatType.Dexterity], dex);

        float intl = gdUnit.unitInt + (afterGrade - gdUnit.unitGrade) * gdUnit.intPerLimit + (udUnit.unitLevel - 1) * (gdUnit.intPerLv + (afterGrade - 1) * gdUnit.intPerGrade);
        InitStatus(_parentStatus[2], (float)statInfo[CytaTec.StatType.Intelligence], intl);

        float stamina = gdUnit.unitCon + (afterGrade - gdUnit.unitGrade) * gdUnit.conPerLimit + (udUnit.unitLevel - 1) * (gdUnit.conPerLv + (afterGrade - 1) * gdUnit.conPerGrade);
        InitStatus(_parentStatus[3], (float)statInfo[CytaTec.StatType.Constitution], stamina);
    }

    /// <summary>
    /// Writes the rounded current value and the gain, with the gain rounded from the float
    /// difference. The two labels need not add up; for example, 18.6 to 22.2 shows 19 and 4.
    /// </summary>
    private void InitStatus(Transform tParent, float before, float after) {
        UILabel label = null;
        Transform trans = null;
        trans = tParent.FindChild("Label_Before");
        label = trans.GetComponent<UILabel>();
        label.text = Mathf.RoundToInt(before).ToString("N0");
        trans = tParent.FindChild("Label_AddValue");
        label = trans.GetComponent<UILabel>();
        label.text = Mathf.RoundToInt(after - before).ToString("N0");
    }
    #endregion UI
}
