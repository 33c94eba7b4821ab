/*
 * Fills an equipment crafting detail panel from static game data keyed by ProductionId, which must
 * be set before InitData runs. InitData makes sure an item icon exists. Init then looks up the
 * production record and its equipment, and fills in order the name and icon, the material slots,
 * the stat lines, the skill slots and the craft button. The shared _isMake flag starts true in
 * Init and is cleared by SetMaterial when a material is short and by SetMakeBtn on its gold or
 * scroll checks, so SetMakeBtn must run last to style the button correctly. Material and skill
 * slots also get press and click handlers.
 */
using UnityEngine;
using System.Security.Cryptography;

public class EvriViaMake_EquipInfo : EvriViaUI
{
    public UILabel _labelEquipName;
    public InventoryItemSlot _itemIcon;
    public Transform _parentClassIcon;

    public UIGrid _gridMaterial;
    public Transform[] _materials = new Transform[0];

    public UILabel _labelAtkName;
    public UILabel _labelAtkValue;
    public UILabel _labelAtkSpeed;
    public Transform _parentAtk;

    public Transform[] _status = new Transform[0];
    public Transform[] _skills = new Transform[0];

    public GameObject _goMakeBtn;

    int _productionId;
    /// <summary>
    /// Whether crafting is allowed; reset to true on each Init and after that only ever cleared
    /// during the same pass.
    /// </summary>
    bool _isMake;

    public int ProductionId { get { return _productionId; } set { _productionId = value; } }

    public override void InitData()
    {
        base.InitData();

        // The icon is built from a prefab only when none was assigned, so repeated InitData calls
        // reuse the first one.
        if (_itemIcon == null) {
            GameObject go = NGUITools.AddChild(gameObject, Resources.Load("UI/Icon/Obj_AllIcon") as GameObject);
            _itemIcon = go.GetComponent<InventoryItemSlot>();
            _itemIcon.transform.localPosition = new Vector3(-145f, 124f, 0f);
        }

        Init();
    }

    private void Init()
    {
        // Reset before the setters run, so a shortfall left from a previous production cannot
        // disable this one's button.
        _isMake = true;

        // The production record supplies equipId, which selects the equipment shown by every
        // setter below.
        GdEquipProduction gdEquipProduction = DataManager.instance.GdEquipProductionInfo[_productionId];
        GdEquip gdEquip = DataManager.instance.GdEquipInfo[gdEquipProduction.equipId];

        //MainInfo
        SetMainInfo(gdEquip);

        //Material
        SetMaterial(gdEquipProduction);

        //Status
        SetStatus(gdEquip);
        
        //Skill
        SetSkill(gdEquip);

        //MakeBtn
        SetMakeBtn(gdEquipProduction);

    }

    /// <summary>
    /// Decides the final craft state and restyles the button to match; it relies on _isMake already
    /// reflecting material counts from SetMaterial. Gold exactly equal to the cost still passes.
    /// </summary>
    private void SetMakeBtn(GdEquipProduction gdEquipProduction)
    {
        UISprite sprite = null;
        UILabel label = null;
        Transform tMake = null;
        
        //골드 체크
        if (gdEquipProduction.costGold > DataManager.instance.UdUserInfo.userGold) { _isMake = false; }

        // A missing scroll entry for this production id also blocks crafting.
        if (!DataManager.instance.UdScrollInfo.ContainsKey(_productionId))
        {
            _isMake = false;
        }



        //제작 이미지
        tMake = _goMakeBtn.transform.FindChild("Sprite_Button");
        sprite = tMake.GetComponent<UISprite>();
        sprite.spriteName = _isMake ? "Btn_start" : "Btn_start_disable";
        // Copies the chosen sprite into the button's normal state so the button does not switch
        // back to the old sprite when its hover or press state resets.
        _goMakeBtn.GetComponent<UIButton>().normalSprite = sprite.spriteName;

        //제작 골드 이미지
        tMake = _goMakeBtn.transform.FindChild("Sprite_ItemPrice");
        sprite = tMake.GetComponent<UISprite>();
        sprite.spriteName = _isMake ? "Icon_gold_up" : "Icon_gold_up_disable";

        //제작 라벨
        tMake = _goMakeBtn.transform.FindChild("Label_Craft");
        label = tMake.GetComponent<UILabel>();
        label.applyGradient = _isMake;
        label.color = _isMake ? Color.white : Color.gray;

        //제작 골드 라벨
        tMake = _goMakeBtn.transform.FindChild("Sprite_ItemPrice/Label_ItemPrice");
        label = tMake.GetComponent<UILabel>();
        label.applyGradient = _isMake;
        label.color = _isMake ? Color.white : Color.gray;
        // N0 adds group separators with no decimals, e.g. 12345 shows as 12,345 under a culture
        // using commas.
        label.text = gdEquipProduction.costGold.ToString("N0");


    }

    private void SetMainInfo(GdEquip gdEquip)
    {
        int grade = gdEquip.equipGrade;

        _labelEquipName.text = gdEquip.equipName;
        _labelEquipName.color = SceneManager.EquipGradeLabelColor(grade.ToString());

        _itemIcon.SetItem(gdEquip, grade, false);

        Transform classIcon = null;
        for (int i = 0; i < DataManager.instance.GdClassEquipInfo.list.Length; ++i)
        {
            // Child names are built as Sprite_0 plus the class id, so id 3 looks for Sprite_03 and
            // id 12 for Sprite_012; classes with no matching child are skipped.
            classIcon = _parentClassIcon.FindChild(string.Format("Sprite_0{0}", DataManager.instance.GdClassEquipInfo.list[i].id));
            if (classIcon == null) { continue; }

            // A class qualifies if the equipment type matches either its main or its sub weapon
            // type.
            if (DataManager.instance.GdClassEquipInfo.list[i].mainWeaponType == gdEquip.equipType || DataManager.instance.GdClassEquipInfo.list[i].subWeaponType == gdEquip.equipType)
            {
                classIcon.gameObject.SetActive(true);
            }
            else
            {
                classIcon.gameObject.SetActive(false);
            }
        }
        // Asks the grid to lay out again only the icons left active.
        _parentClassIcon.GetComponent<UIGrid>().repositionNow = true;
    }

    private void SetMaterial(GdEquipProduction gdEquipProduction)
    {
        // The id and count arrays are read in parallel by index; an id of 0 marks an empty slot,
        // which is hidden.
        int[] materialIds = gdEquipProduction.GetMaterialIdx();
        int[] materialCounts = gdEquipProduction.GetMaterialCount();

        Transform traMaterial = null;
        UILabel label = null;
        UISprite sprite = null;
        UI2DSprite sprite2D = null;

        // Slots beyond the shorter of the two lengths are left as they were.
        for (int i = 0; i < Mathf.Min(_materials.Length, materialIds.Length); ++i)
        {
            if (materialIds[i] == 0)
            {
                _materials[i].gameObject.SetActive(false);
                continue;
            }

            _materials[i].gameObject.SetActive(true);

            traMaterial = _materials[i];

            // Renaming the slot to its item id sets the order for the alphabetic grid sort at the
            // end, so ids compare as strings, e.g. 105 sorts before 23.
            traMaterial.name = materialIds[i].ToString();
            GdItem gdItem = DataManager.instance.GdItemInfo[materialIds[i]];

            UdItem udItem;
            DataManager.instance.UdItemInfo.TryGetValue(gdItem.id, out udItem);


            //Icon
            sprite2D = traMaterial.FindChild("Sprite_Icon").GetComponent<UI2DSprite>();
            sprite2D.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(gdItem.iconName);

            //Icon Grade
            sprite = traMaterial.FindChild("Sprite_Icon/Sprite_ItemGrade").GetComponent<UISprite>();
            // The grade is zero-padded to two digits, so grade 3 gives Img_grade_star_03.
            sprite.spriteName = string.Format("Img_grade_star_{0:00}", gdItem.itemGrade);

            //보유갯수/필요갯수
            label = traMaterial.FindChild("Label_Amount").GetComponent<UILabel>();
            // Shows owned over required, e.g. 3/5, which turns red below because 3 is less than 5.
            label.text = string.Format("{0}/{1}", udItem.itemCount, materialCounts[i]);

            //색깔 구분
            if (udItem.itemCount >= materialCounts[i])
            {
                label.color = Color.white;
            }
            else
            {
                label.color = Color.red;
                // Any short material blocks crafting, and SetMakeBtn then shows that on the
                // button.
                _isMake = false;
            }

            #region Event
            // goMaterial and gdItem are declared inside the loop, so each handler captures the
            // values of its own slot.
            GameObject goMaterial = _materials[i].gameObject;
            UIEventListener.Get(goMaterial).onPress = (goObj, isPress) =>
            {
                if (isPress)
                {
                    // The last popup argument shows the item id only in test builds.
                    EvriViaUIManager.Inst.ShowPressPopup(goMaterial, gdItem.name, gdItem.getPlace, EvriViaConfiguration.isTestBuild ? "id : " + gdItem.id.ToString() : string.Empty);
                }
                else
                {
                    EvriViaUIManager.Inst.HidePressPopup();
                }
            };

            UIEventListener.Get(goMaterial).onClick = (goValue) =>
            {
                EvriViaTooltipMaterial toolTip = (EvriViaTooltipMaterial)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.ToolTip_Material);
                toolTip.Set(gdItem.id);
            };
            #endregion

        }

        _gridMaterial.sorting = UIGrid.Sorting.Alphabetic;
        _gridMaterial.Reposition();
        _gridMaterial.repositionNow = true;
    }

    private void SetStatus(GdEquip gdEquip)
    {
        //equip attr

        switch (gdEquip.valueType)
        {
            case 1:
                _labelAtkName.text = LocalizationManager.GT_Etc("st_atk");
                _parentAtk.gameObject.SetActive(true);
                break;

            case 2:
                _labelAtkName.text = LocalizationManager.GT_Etc("st_magic");
                _parentAtk.gameObject.SetActive(true);
                break;

            case 3:
                _labelAtkName.text = LocalizationManager.GT_Etc("st_armor");
                _parentAtk.gameObject.SetActive(false);
                break;

            case 4:
                _labelAtkName.text = LocalizationManager.GT_Etc("st_resist");
                _parentAtk.gameObject.SetActive(false);
                break;

            default:
                Debug.LogError(string.Format("Error!!!! : {0}", gdEquip.equipType));
                break;
        }

        _labelAtkValue.text = gdEquip.valueMin.ToString("N0");
        // Runs after the switch, so a zero attack speed hides the attack group even for types 1
        // and 2.
        if (gdEquip.attackSpeed == 0.0f)
        {
            _parentAtk.gameObject.SetActive(false);
        }
        _labelAtkSpeed.text = gdEquip.attackSpeed.ToString();

        int[] equipAttrIds = gdEquip.GetFixedAttr();
        // Both equipAttrIds and _status are indexed without checks up to Global.MAX_EQUIP_OPTION,
        // so each must hold at least that many entries.
        for (int i = 0; i < Global.MAX_EQUIP_OPTION; ++i)
        {
            SetStatus(equipAttrIds[i], _status[i], gdEquip.levelMin);
        }
    }

    /// <summary>
    /// Fills one stat line with the range an attribute can roll at the equipment's minimum level;
    /// an attribute record with id 0 hides the line.
    /// </summary>
    private void SetStatus(int equipAttrIdx, Transform tParent, int minLv)
    {
        GdEquipAttr gdEquipAttr = DataManager.instance.GdEquipAttrInfo[equipAttrIdx];
        if (gdEquipAttr.id == 0)
        {
            tParent.gameObject.SetActive(false);
            return;
        }

        tParent.gameObject.SetActive(true);
        Transform tTarget = null;
        UILabel label = null;

        //Name
        label = tParent.GetComponent<UILabel>();
        label.text = GdEquipAttr.GetAttrTypeName(gdEquipAttr.attrType);

        //Value
        tTarget = tParent.FindChild("Label_Value");
        label = tTarget.GetComponent<UILabel>();
        // Gives the value at level minLv, e.g. valueMin 100, valuePerLv 10 and minLv 5 give 140.
        // valueMinRate is in ten-thousandths, so 8000 makes rateValue 140 * 0.8 = 112, shown as
        // 112 ~ 140.
        float minValue = gdEquipAttr.valueMin + (gdEquipAttr.valuePerLv * (minLv - 1));
        float rateValue = minValue * (gdEquipAttr.valueMinRate / 10000.0f);

        switch ((Status)gdEquipAttr.attrType)
        {
            case Status.criticalRate:
            case Status.criticalDmg:
            case Status.hitRate:
            case Status.armorPenetration:
            case Status.spellPenetration:
            case Status.dodge:
                // These stats are stored in hundredths of a percent, so both ends are rounded and
                // then scaled; 1250 shows as 12.5%.
                label.text = string.Format("{0:#,##0.##}% ~ {1:#,##0.##}%", Mathf.Round(rateValue) * 0.01f, Mathf.Round(minValue) * 0.01f);
                break;
            default:
                label.text = string.Format("{0:#,##0} ~ {1:#,##0}", rateValue, minValue);
                break;
        }
    }

    /// <summary>
    /// Fills skill slots from the equipment's special attribute ids. A slot whose skill is absent
    /// from Global.skillTriggerData is hidden, and slots past the shorter array are left untouched.
    /// </summary>
    private void SetSkill(GdEquip gdEquip)
    {
        int[] skillIdxs = gdEquip.GetSpecialIdx();
        GdEquipSpecialAttrList gdEquipSpecialAttrList;
        UISprite sprite = null;
        UILabel label = null;

        for (int i = 0; i < Mathf.Min(_skills.Length, skillIdxs.Length); ++i)
        {
            // goSkill and skill are locals of each iteration, so each press handler shows its own
            // skill.
            GameObject goSkill = _skills[i].gameObject;
            EvriViaSkill skill = null;

            //skill
            gdEquipSpecialAttrList = DataManager.instance.GdEquipSpecialAttrListInfo[skillIdxs[i]];
            if (!Global.skillTriggerData.TryGetValue(gdEquipSpecialAttrList.skillId, out skill))
            {
                _skills[i].gameObject.SetActive(false);
                continue;
            }
            _skills[i].gameObject.SetActive(true);

            //Icon
            sprite = _skills[i].GetComponent<UISprite>();
            sprite.spriteName = skill.GetAttributeIconName();

            //Name
            label = _skills[i].transform.FindChild("Label_SkillName").GetComponent<UILabel>();
            label.text = skill.GetName();
            
            //Event
            #region Event
            UIEventListener.Get(goSkill).onPress = (goObj, isPress) =>
            {
                if (isPress)
                {
                    EvriViaUIManager.Inst.ShowPressPopup(goSkill,skill.GetName(),skill.GetSkillExplanation(1));
                }
                else
                {
                    EvriViaUIManager.Inst.HidePressPopup();
                }
            };
            #endregion

        }
    }
}
