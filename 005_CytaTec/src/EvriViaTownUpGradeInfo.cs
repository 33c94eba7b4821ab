/*
 * Fills the upgrade popup for the town's first structure: the required items with owned and needed
 * counts, the gold cost, the build time, the ability change to the next level, and the upgrade
 * button state. InitData resets _isUpgrade, wires the close and upgrade listeners once, and
 * returns earlier item slots to a pool. InitUI then reads the structure, level-up and ability rows
 * and fills each part. InitCostItem must run before InitMainUI, because it clears _isUpgrade when
 * an item is short and InitMainUI reads that flag to set the button. Item slots are GameObjects
 * that move between _list, the shown slots, and _listTemp, the hidden pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaTownUpGradeInfo : EvriViaUI
{
    #region Variables (Public)<<
    public UILabel _labelTitle = null;
    public UILabel _labelObjName = null;
    public UILabel _labelBuildUpTime = null;
    public UILabel _labelUpGradeText = null;
    /// <summary>
    /// Indexed by the Type enum value; only the slot that matches the ability type is shown.
    /// </summary>
    public Transform[] _upgradeInfoParent = null;
    public UILabel _labelCost = null;
    public GameObject _goResource = null;
    public GameObject _goParent = null;
    public UI2DSprite _spriteImg = null;
    #endregion >>


    #region Methods (Public)<<
    public override void InitData()
    {
        base.InitData();

        // Starts as true; InitCostItem sets it false for any item the user has too few of.
        _isUpgrade = true;
        InitAddEvnet();
        // Clear runs before Init so the slots from the last opening are back in the pool before
        // new ones are taken.
        Clear();
        Init();
    }


    public override void Hide()
    {
        base.Hide();
    }


    private GameObject CreateItem()
    {
        GameObject goRet = null;
        // Takes the last pooled slot when there is one, otherwise instantiates _goResource under
        // _goParent; either way the slot ends up active and listed in _list.
        if (_listTemp.Count == 0)
        {
            goRet = NGUITools.AddChild(_goParent, _goResource);
        }
        else
        {
            int idx = _listTemp.Count - 1;
            goRet = _listTemp[idx];
            _listTemp.RemoveAt(idx);
        }
        if (goRet.activeSelf == false)
        {
            goRet.SetActive(true);
        }
        _list.Add(goRet);

        return goRet;
    }


    private void Clear()
    {
        // Hides every shown slot and moves it to the pool; nothing is destroyed, so the number of
        // slots only grows to the largest item list seen.
        for (int i = 0; i < _list.Count; i++)
        {
            _list[i].SetActive(false);
            _listTemp.Add(_list[i]);
        }
        _list.Clear();
    }
    #endregion >>


    #region Methods (Private)<<
    private void InitAddEvnet()
    {
        if (_isInit == true)
        {
            return;
        }

        _isInit = true;

        Transform t = null;

        // Both the close icon and the background close the popup.
        t = gameObject.transform.FindChild("Sprite_Close");
        if (t != null)
        {
            UIEventListener.Get(t.gameObject).onClick = OnClickClose;
        }

        t = gameObject.transform.FindChild("Sprite_Background");
        if (t != null)
        {
            UIEventListener.Get(t.gameObject).onClick = OnClickClose;
        }

        t = gameObject.transform.FindChild("Obj_UPGradeButton");
        // The upgrade handler is set on the button root here; InitMainUI controls the
        // Sprite_Button child separately on each opening.
        UIEventListener.Get(t.gameObject).onClick = OnClickUpgrade;
    }


    private void Init()
    {
        InitUI();
    }


    private void InitUI()
    {
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        EvriViaTownMgr townMgr = (EvriViaTownMgr)ui;
        UdTownStructure structure = townMgr.GetUDTownStructure(0);
        // The level-up row is looked up by the same structureId as the structure row.
        GdTownStructure gdTownStructure = DataManager.instance.GdTownStructureInfo[structure.structureId];
        GdTownLevelUp gdTownLevelUp = DataManager.instance.GdTownLevelUpInfo[structure.structureId];

        // Order matters: cost items come first so _isUpgrade is final when InitMainUI picks the
        // button state.
        InitCostItem(gdTownLevelUp);
        InitMainUI(gdTownStructure, gdTownLevelUp);
        // The level-up row's id and its next structure id serve as keys into the ability table,
        // giving the current and next ability rows.
        InitUpgradeInfo(gdTownLevelUp.id, gdTownLevelUp.nextStructureId);
    }


    private void InitUpgradeInfo(int structureID, int nextStructureID)
    {
        GdTownStructureAbility ability = DataManager.instance.GdTownStructureAbilityInfo[structureID];
        GdTownStructureAbility nextAbility = DataManager.instance.GdTownStructureAbilityInfo[nextStructureID];

        int type = 0;
        for (int i = 0; i < _upgradeInfoParent.Length; i++)
        {
            if (_upgradeInfoParent[i] == null)
            {
                continue;
            }

            // structureAbilityType is matched against the slot index. With the enum order unit 0,
            // resource 1, invenCount 2, status 3, a type of 2 shows slot 2 and calls
            // InitInvenCount. Null slots are skipped.
            if (i == ability.structureAbilityType)
            {
                _upgradeInfoParent[i].gameObject.SetActive(true);
                type = i;
            }
            else
            {
                _upgradeInfoParent[i].gameObject.SetActive(false);
            }
        }


        switch ((Type)type)
        {
            case Type.status:
                InitStatus(ability, nextAbility, _upgradeInfoParent[type]);
                break;
            case Type.resource:
                InitResource(ability, nextAbility, _upgradeInfoParent[type]);
                break;
            case Type.invenCount:
                InitInvenCount(ability, nextAbility, _upgradeInfoParent[type]);
                break;
            case Type.unit:
                InitTownHallType(ability, nextAbility, _upgradeInfoParent[type]);
                break;
            // Type.end and any larger index only log.
            default:
                Debug.LogError((Type)type);
                break;
        }
    }


    private void InitTownHallType(GdTownStructureAbility ability, GdTownStructureAbility nextAbility, Transform tParent)
    {
        UILabel label = null;
        Transform t = null;

        // Level 1 gives 196 and each level adds 49, so going from level 1 to 2 the label reads 196
        // (+49). The NGUI colour tags give the current value and the bracketed increase different
        // colours.
        int startMasteryLevel = 196 + (ability.structureLevel - 1) * 49;
        int endMasteryLevel = 196 + (nextAbility.structureLevel - 1) * 49;

        t = tParent.FindChild("Label_Status02/Label_Percent");
        label = t.GetComponent<UILabel>();
        label.text = string.Format("[00ffff]{0} [ff9600](+{1})", startMasteryLevel, endMasteryLevel - startMasteryLevel);
    }


    private void InitInvenCount(GdTownStructureAbility ability, GdTownStructureAbility nextAbility, Transform tParent)
    {
        UILabel label = null;
        Transform t = null;

        // Shows the current inventory count and the increase to the next level's count.
        short invenCount = ability.inventoryCount;
        short endInvenCount = nextAbility.inventoryCount;
        short maxTime = GdTownStructureAbility.GetMaxInventoryCount(ability.id);

        t = tParent.FindChild("Label_Status/Label_Percent");
        label = t.GetComponent<UILabel>();
        label.text = string.Format("[00ffff]+{0} [ff9600](+{1})", invenCount, endInvenCount - invenCount);
    }


    private void InitResource(GdTownStructureAbility ability, GdTownStructureAbility nextAbility, Transform tParent)
    {
        UISprite sprite = null;
        UILabel label = null;
        Transform t = null;

        // hourPerCount and maxResourceCount fill the first and second rows. The format adds
        // thousand separators and up to two decimals, so 1234.5 prints as 1,234.5.
        float birthCycle = ability.hourPerCount;
        float endBirthCycle = nextAbility.hourPerCount;
        float maxBirthCycle = GdTownStructureAbility.GetMaxHourPerCount(ability.id);

        t = tParent.FindChild("Label_Status01/Label_Percent");
        label = t.GetComponent<UILabel>();
        label.text = string.Format("[00ffff]+{0:#,##0.##} [ff9600](+{1:#,##0.##})", birthCycle, endBirthCycle - birthCycle);


        float maxResourceCount = ability.maxResourceCount;
        float endMaxResourceCount = nextAbility.maxResourceCount;
        float maxResourceCountCfg = GdTownStructureAbility.GetMaxResourceCount(ability.id);

        t = tParent.FindChild("Label_Status02/Label_Percent");
        label = t.GetComponent<UILabel>();
        label.text = string.Format("[00ffff]+{0:#,##0.##} [ff9600](+{1:#,##0.##})", maxResourceCount, endMaxResourceCount - maxResourceCount);
    }


    private void InitStatus(GdTownStructureAbility ability, GdTownStructureAbility nextAbility, Transform tParent)
    {
        // 하위개체 빼고
        for (int i = 0; i < tParent.childCount; i++)
        {
            tParent.GetChild(i).gameObject.SetActive(false);
        }

        // Every row was hidden above, so applyType 0 or an unknown value returns and leaves the
        // panel empty.
        string percent = string.Empty;
        int applyValue = 0;
        // Types 1 and 2 both set applyValue to 1, so values print unscaled; the suffix that is
        // printed is szPercent from GetStatName.
        switch (ability.applyType)
        {
            case 0: // 증가하지 않음.
                return;
            case 1: // 증가(값)
                percent = string.Empty;
                applyValue = 1;
                break;
            case 2: // 증가(%)
                percent = "%";
                applyValue = 1;
                break;
            default:
                Debug.LogError(ability.applyType);
                return;
        }

        // 스탯 정보
        short[] type = ability.GetStatType();
        float[] value = ability.GetStatValue();

        short[] nextType = nextAbility.GetStatType();
        float[] nextValue = nextAbility.GetStatValue();

        float[] maxValue = GdTownStructureAbility.GetMaxStatValue(ability.id);


        string szStatName = string.Empty;
        Transform t = null;
        UILabel label = null;
        string szPercent = string.Empty;
        // Walks the next level's stat types and reads value[i] at the same index, so the current
        // arrays must be at least as long. Row i uses the child named Label_Status0 followed by
        // i+1, which matches names up to Label_Status09.
        for (int i=0; i<nextType.Length; i++)
        {
            szStatName = GdTownStructureAbility.GetStatName(nextType[i], ref szPercent);
            t = tParent.FindChild(string.Format("Label_Status0{0}", i+1));
            if (szStatName != string.Empty) // 해당 스탯명에 들어갈 값들 있을때만 그려줌.
            {
                t.gameObject.SetActive(true);
                label = t.GetComponent<UILabel>();
                label.text = szStatName;

                label = t.FindChild("Label_Percent").GetComponent<UILabel>();
                // With value 10, next value 15 and suffix %, the label reads +10% (+5%).
                label.text = string.Format("[00ffff]+{0}{2} [ff9600](+{1}{2})", value[i] * applyValue, (nextValue[i] - value[i]) * applyValue, szPercent);
            }
            else
            {
                t.gameObject.SetActive(false);
            }
        }
    }


    private void InitCostItem(GdTownLevelUp gdTownLevelUp)
    {
        int[] itemIDs = gdTownLevelUp.GetItems();
        int[] itemCounts = gdTownLevelUp.GetItemCount();
        // Mismatched lengths log and show no items, and _isUpgrade then stays true as far as items
        // go.
        if (itemIDs.Length != itemCounts.Length)
        {
            Debug.LogError("Error!");
            return;
        }

        Transform tempTransform = null;
        for (int i = 0; i < itemIDs.Length; i++)
        {
            // item 생성.
            GameObject goItem = CreateItem();
            GdItem gdItem = DataManager.instance.GdItemInfo[itemIDs[i]];
            UdItem udItem = default(UdItem);
            DataManager.instance.UdItemInfo.TryGetValue(itemIDs[i], out udItem);

            // 아이템 보유 개수 Setting
            goItem.name = gdItem.id.ToString();
            tempTransform = goItem.transform.FindChild("Sprite_Icon");
            UI2DSprite sprite = tempTransform.GetComponent<UI2DSprite>();
            sprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(gdItem.iconName);

            // gdItem and goItem are declared inside the loop, so each closure captures its own
            // item. Handlers are assigned, not added, so a reused slot drops the previous item's
            // handlers.
            UIEventListener.Get(goItem).onPress = (goValue, isPress) =>
            {
                if (isPress == true)
                {
                    // Test builds pass the item id text to the popup; other builds pass an empty
                    // string.
                    EvriViaUIManager.Inst.ShowPressPopup(goItem, gdItem.name, gdItem.getPlace, EvriViaConfiguration.isTestBuild == true ? "id : " + gdItem.id.ToString() : string.Empty);
                }
                else
                {
                    EvriViaUIManager.Inst.HidePressPopup();
                }
            };

            UIEventListener.Get(goItem).onClick = (goValue) =>
            {
                EvriViaTooltipMaterial uiTooltipMaterial = (EvriViaTooltipMaterial)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.ToolTip_Material);
                uiTooltipMaterial.Set(gdItem.id);
            };

            // 등급 설정
            tempTransform = goItem.transform.FindChild("Sprite_Icon/Sprite_ItemGrade");
            if (tempTransform.gameObject.activeSelf == false)
            {
                tempTransform.gameObject.SetActive(true);
            }
            UISprite itemGradeSprite = tempTransform.GetComponent<UISprite>();
            // The grade is padded to two digits, so grade 3 selects Img_grade_star_03.
            itemGradeSprite.spriteName = string.Format("Img_grade_star_{0:00}", gdItem.itemGrade);

            // 아이템 갯수 하는 중...
            tempTransform = goItem.transform.FindChild("Label_Amount");
            UILabel label = tempTransform.GetComponent<UILabel>();
            long haveCount = udItem.itemCount;
            // Shows owned over needed; owning 3 of 5 prints 3/5 in red and blocks the upgrade.
            label.text = string.Format("{0}/{1}", haveCount, itemCounts[i]);
            if (haveCount < itemCounts[i])
            {
                label.color = Color.red;
                _isUpgrade = false;
            }
            else
            {
                label.color = Color.white;
            }
        }

        UIGrid grid = _goParent.GetComponent<UIGrid>();
        // Slots are named by item id, so Alphabetic sorting orders them by id as text; 100 sorts
        // before 20.
        grid.sorting = UIGrid.Sorting.Alphabetic;
        grid.Reposition();
        // Also flags the grid so NGUI lays it out again on its next update.
        grid.repositionNow = true;
    }


    private void InitMainUI(GdTownStructure gdTownStructure, GdTownLevelUp gdTownLevelUp)
    {
        // The title shows the next level, one above the current structureLevel.
        _labelTitle.text = string.Format("Lv.{0} {1}", gdTownStructure.structureLevel + 1, LocalizationManager.GT_Etc("30106"));
        if (_spriteImg != null)
        {
            _spriteImg.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasBuild(string.Format("Ui_Nb_{0}", gdTownStructure.structureObjName));
        }

        UISprite sprite = null;

        // 건설 시간
        int buildUpTime = gdTownLevelUp.structureLevelUpTime;       // 건설시간(초)
        // Splits the seconds into days, hours, minutes and seconds. 93784 seconds gives 26 hours,
        // 3 minutes and 4 seconds, which then becomes 1 day and 2 hours. Zero parts are left out,
        // so 0 seconds leaves the label empty.
        int hour = buildUpTime / 3600;                      // 시간
        int min = (buildUpTime % 3600) / 60;                    // 분
        int second = buildUpTime % 60;                          // 초
        int day = hour / 24;
        hour = hour % 24;
        string szBuildUpTime = string.Empty;
        if (day != 0)
        {
            szBuildUpTime += string.Format("{0}{1} ", day, LocalizationManager.GT_Etc("413"));
        }
        if (hour != 0)
        {
            szBuildUpTime += string.Format("{0}{1} ", hour, LocalizationManager.GT_Etc("410"));
        }
        if (min != 0)
        {
            szBuildUpTime += string.Format("{0}{1} ", min, LocalizationManager.GT_Etc("411"));
        }
        if (second != 0)
        {
            szBuildUpTime += string.Format("{0}{1} ", second, LocalizationManager.GT_Etc("412"));
        }
        _labelBuildUpTime.text = szBuildUpTime;


        // 비용
        bool canMoney = (gdTownLevelUp.costGold > DataManager.instance.UdUserInfo.userGold) ? true : false;
        // canMoney is true when the cost exceeds the user's gold; the cost then shows red and the
        // button is later disabled.
        _labelCost.text = gdTownLevelUp.costGold.ToString("N0");
        _labelCost.color = (canMoney == true) ? Color.red : Color.white;

        // 버튼
        int townHallLevel = EvriViaUIManager.Inst.GetUI<EvriViaTownMgr>(EvriViaUIManager.Kind.Town).TownMgr.TownHallLevel;
        Transform t = gameObject.transform.FindChild("Obj_UPGradeButton");
        t = t.FindChild("Sprite_Button");
        sprite = t.GetComponent<UISprite>();
        // The sprite's handler is cleared first so a handler from an earlier opening does not
        // carry over.
        UIEventListener.Get(t.gameObject).onClick = null;
        // Checks run in order and the first failure decides: rank limit, town hall level, gold,
        // then items. Only the rank and town hall cases set a click that explains the limit.
        if (gdTownLevelUp.levelUpLimitRank > DataManager.instance.UdUserInfo.userRank)
        {
            string szMsg = string.Format("Lv.{0}{1}", gdTownStructure.structureLevel + 1, string.Format(LocalizationManager.GT_Etc("30107", false), gdTownLevelUp.levelUpLimitRank));
            _labelObjName.text = szMsg;
            UIEventListener.Get(t.gameObject).onClick = (go) =>
            {
                EvriViaUIManager.Inst.ShowPopup(szMsg);
            };
            sprite.spriteName = "Btn_start_disable";
            _labelUpGradeText.color = Color.gray;
        }
        else if (gdTownLevelUp.levelUpLimitTown > townHallLevel)
        {
            string szMsg = string.Format("Lv.{0}{1}", gdTownStructure.structureLevel + 1, string.Format(LocalizationManager.GT_Etc("30108", false), gdTownLevelUp.levelUpLimitTown));
            _labelObjName.text = szMsg;
            UIEventListener.Get(t.gameObject).onClick = (go) =>
            {
                EvriViaUIManager.Inst.ShowPopup(szMsg);
            };
            sprite.spriteName = "Btn_start_disable";
            _labelUpGradeText.color = Color.gray;
        }
        else if (canMoney == true)
        {
            _labelObjName.text = gdTownStructure.infoText;
            sprite.spriteName = "Btn_start_disable";
            _labelUpGradeText.color = Color.gray;
        }
        else if (_isUpgrade == false)
        {
            _labelObjName.text = gdTownStructure.infoText;
            sprite.spriteName = "Btn_start_disable";
            _labelUpGradeText.color = Color.gray;
        }
        else
        {
            _labelObjName.text = gdTownStructure.infoText;
            UIEventListener.Get(t.gameObject).onClick = OnClickUpgrade;
            sprite.spriteName = "Btn_start";
            // Colour components are written on a 0 to 255 scale and divided into Unity's 0 to 1
            // range.
            _labelUpGradeText.color = new Color(255f / 255f, 245f / 255f, 178f / 255f);
        }
    }


    private void OnClickClose(GameObject go)
    {
        SoundManager.PlaySFX("WindowClose");
        // Closing calls Back on the Town UI.
        EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town).Back();
    }


    /// <summary>
    /// 건물의 업그레이드를 진행한다.
    /// </summary>
    /// <param name="go"></param>
    private void OnClickUpgrade(GameObject go)
    {
        SoundManager.PlaySFX("WindowClose");

        // Send to update
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        EvriViaTownMgr townMgr = (EvriViaTownMgr)ui;
        // The town manager carries out the level-up itself.
        townMgr.LevelUpTownStructure();
    }
    #endregion >>

    // <<Variables (Privates)
    public enum Type
    {
        /// <summary>
        /// The order fixes the numeric values that index _upgradeInfoParent and match
        /// structureAbilityType.
        /// </summary>
        unit,
        resource,
        invenCount,
        status,

        end,
    }

    private bool _isInit = false;
    /// <summary>
    /// False once any required item is short; InitMainUI reads it.
    /// </summary>
    private bool _isUpgrade = false;

    // item 객체 pooling 
    private List<GameObject> _list = new List<GameObject>();
    /// <summary>
    /// Hidden slots ready for reuse by CreateItem; _list holds the slots currently shown.
    /// </summary>
    private List<GameObject> _listTemp = new List<GameObject>();
    // >>
}
