/*
 * Shows one unit's stats, its hero slot and its four equipment slots, and opens a shared
 * EvriViaEquipPanel for the selected slot. Set stores the unit seq and the panel's button type.
 * Init then fills the stats, hero slot and slots, and reselects the last chosen slot or the first
 * one, without sound or a tab change. The panel is created on the first selection and reused; its
 * button and guide clicks are forwarded through onClickEquipPanelBtn and onClickGuideBtn, and slot
 * clicks report their index through onClickItemSlot.
 */
using System;
using UnityEngine;

public class EvriViaUnitEquipInfo : EvriViaUI
{
    public delegate void delegateEquipPanelBtn( long equipSeq );
    public delegateEquipPanelBtn onClickEquipPanelBtn;

    //장비 가이드 버튼 클릭
    public delegate void delegateGuideBtn();
    public delegateGuideBtn onClickGuideBtn;

    /// <summary>
    /// Handed to the equipment panel on every selection; it also decides whether the panel's guide
    /// is shown.
    /// </summary>
    private EvriViaEquipPanel.BTN_TYPE _equipPanelBtnType = EvriViaEquipPanel.BTN_TYPE.Normal;



    /// <summary>
    /// Binding
    /// </summary>
    public EvriViaHeroSlot _heroSlot;                 // 영혼석
    /// <summary>
    /// InitStat writes indexes 0 to 12: 0 is HP, 1 is attack or spell power, 2 armor, 3 resist, 4
    /// to 7 percentage stats, 8 to 11 primary attributes and 12 penetration.
    /// </summary>
    public UILabel[] _labelValue;					// 능력치
    public InventoryItemSlot[] _equipSlot;			// 장비
    /// <summary>
    /// Entry 0 covers the third slot and entry 1 the fourth.
    /// </summary>
    public GameObject[] _goEquipLock;				// 장비 세번째와 네번째 슬롯 잠금

    public UILabel _labelAtkText;
    public UILabel _labelPenetration;				// 능력치 Name
    public UILabel[] _labelLockSlotText;				// Item Lock Text

    public delegate void delegateMoveTab( int slotIdx );
    public delegateMoveTab onClickItemSlot;         // 클릭



    


    private long _unitSeq = 0L;
    /// <summary>
    /// Kept between Set calls so a refresh reselects the same slot; InitEquipSlot clears it.
    /// </summary>
    private InventoryItemSlot _nowEquipSlot;
    public InventoryItemSlot NowEquipSlot
    {
        get { return _nowEquipSlot; }
        private set { _nowEquipSlot = value; }
    }
    private EvriViaEquipPanel _equipPanel;            // ingameui를 보여주기 전에


    // 초기화
    public void Set( long unitSeq, EvriViaEquipPanel.BTN_TYPE btnType = EvriViaEquipPanel.BTN_TYPE.Normal )
    {
        _unitSeq = unitSeq;
        _equipPanelBtnType = btnType;

        Init();
    }

    /// <summary>
    /// After this, the next Init selects the first slot again.
    /// </summary>
    public void InitEquipSlot()
    {
        _nowEquipSlot = null;
    }

    void Init()
    {
        // The unit is read through the indexer with no prior check, so it has to exist in
        // UdUnitInfo.
        UdUnit udUnit = DataManager.instance.UdUnitInfo[_unitSeq];
        GdUnit gdUnit = udUnit.gdUnit;

        InitStat( udUnit, gdUnit );
        InitHeroSlot( udUnit );
        InitEquipInfo( udUnit, gdUnit );


        // Selection runs last because it reads the slots filled just above.
        OnClickItemslot( ( _nowEquipSlot == null ) ? _equipSlot[ 0 ] : _nowEquipSlot, false, false );
    }

    // 장비 슬롯 셋팅
    void InitEquipInfo(UdUnit udUnit, GdUnit gdUnit)
    {
        // 장비 슬롯 잠금
        //유닛 등급에 따라 장비슬롯이 개방됨 (UNIT_ACC_OPEN_GRADE[0] 이상이면 3번째 슬롯, UNIT_ACC_OPEN_GRADE[1] 이상이면 4번째 슬롯이 개방됨)
        if (udUnit.unitGrade >= Global.UNIT_ACC_OPEN_GRADE[1])
        {
            _equipSlot[2].gameObject.SetActive(true);
            _equipSlot[3].gameObject.SetActive(true);
            _goEquipLock[0].SetActive(false);
            _goEquipLock[1].SetActive(false);
        }
        else if (udUnit.unitGrade >= Global.UNIT_ACC_OPEN_GRADE[0])
        {
            _equipSlot[2].gameObject.SetActive(true);
            _equipSlot[3].gameObject.SetActive(false);
            _goEquipLock[0].SetActive(false);
            _goEquipLock[1].SetActive(true);
        }
        else
        {
            _equipSlot[2].gameObject.SetActive(false);
            _equipSlot[3].gameObject.SetActive(false);
            _goEquipLock[0].SetActive(true);
            _goEquipLock[1].SetActive(true);
        }

        // 해금 슬롯 클릭시 나오는 팝업 Callback 함수
        if (null != _goEquipLock[0])
            UIEventListener.Get( _goEquipLock[ 0 ] ).onClick = ( GameObject go ) =>
            {
                _OnClickLockButton(1);
            };

        if (null != _goEquipLock[1])
            UIEventListener.Get(_goEquipLock[1] ).onClick = ( GameObject go ) =>
            {
                _OnClickLockButton(2);
            };


        int[] defaultWeapon = gdUnit.GetDefaultWepon();

        Transform trans = null;
        // Slot positions 1 to 4 are cast to UdEquipDummyType to fetch each slot's equipment, which
        // is stored at index i - 1. This loop runs after the lock step, so it sets each slot's
        // active state again based on whether equipment is found.
        for (int i = 1; i <= 4; ++i)
        {
            int idx = i - 1;
            UdEquip udEquip = DataManager.instance.GetUdEquipOfUnit( udUnit.unitSeq, (UdEquipDummyType)(Byte)i );
            
            // TryGetValue reloads the record by its seq and replaces udEquip; a miss is treated as
            // an empty slot.
            if ( DataManager.instance.UdEquipInfo.TryGetValue(udEquip.equipSeq, out udEquip) )
            {
                InventoryItemSlot slot = _equipSlot[ idx ];
                slot.gameObject.SetActive( true );

                slot.SetItem( udEquip, false, true, false );
                // slot is declared inside the loop, so each handler selects its own slot. For a
                // filled slot the icon takes the clicks, and the parent's collider is turned off.
                slot.onClick = ()=> OnClickItemslot( slot, true, false );

                trans = slot.transform.parent;
                trans.GetComponent< BoxCollider >().enabled = false;
                UIEventListener.Get( trans.gameObject ).onClick = null;
            }
            else
            {
                InventoryItemSlot slot = _equipSlot[ idx ];
                slot.gameObject.SetActive(false);
                slot.onClick = null;

                trans = slot.transform.parent;
                // An empty slot is hidden, so clicks go to its parent. Selecting it hides the
                // panel, because the panel follows the slot's active state, and reports the index
                // with the click sound.
                trans.GetComponent< BoxCollider >().enabled = true;
                // 장착되지않은 슬롯 클릭시 기본 무기 Ingameui 팝업
                UIEventListener.Get( trans.gameObject ).onClick = (GameObject go) =>
                {
                    OnClickItemslot(slot, true, true);
                };
            }
        }
    }



    // hero slot 셋팅
    void InitHeroSlot( UdUnit udUnit )
    {
        // Created from a prefab only when no hero slot is bound; it is refreshed on every Init.
        if ( null == _heroSlot )
        {
            GameObject go = null;
            go = Resources.Load( "UI/Icon/Obj_HeroSlot_L" ) as GameObject;
            go = GameObject.Instantiate( go ) as GameObject;
            go.transform.parent = gameObject.transform;
            go.transform.localEulerAngles = Vector3.zero;
            go.transform.localPosition = new Vector3(-223f, 252f);
            go.transform.localScale = Vector3.one * .8f;
            go.name = "HeroSlot";

            _heroSlot = go.GetComponent<EvriViaHeroSlot>();
        }

        _heroSlot.Set(udUnit.unitSeq, false, true);
    }



    // 스탯 셋팅
    void InitStat( UdUnit udUnit, GdUnit gdUnit )
    {
        CytaTec.StatBuffer outputs = null;

        // Percentage stats in outputs are ratios, so 0.153 is shown as "15.3%".
        outputs = udUnit.GetStatInfo(true, true).outputs;
               
        _labelValue[0].text = outputs[CytaTec.StatType.HP].ToString("N0");

        _labelValue[2].text = outputs[CytaTec.StatType.Armor].ToString("N0");
        _labelValue[3].text = outputs[CytaTec.StatType.Resist].ToString("N0");

        _labelValue[4].text = string.Format("{0:#,##0.##}%", outputs[CytaTec.StatType.HitRating] * 100.0);
        _labelValue[5].text = string.Format("{0:#,##0.##}%", outputs[CytaTec.StatType.Dodge] * 100.0);
        _labelValue[6].text = string.Format("{0:#,##0.##}%", outputs[CytaTec.StatType.CriticalRate] * 100.0);

        _labelValue[7].text = string.Format("{0:#,##0.##}%", outputs[CytaTec.StatType.CriticalDamage] * 100.0);

        _labelValue[8].text = outputs[CytaTec.StatType.Strength].ToString("N0");
        _labelValue[9].text = outputs[CytaTec.StatType.Dexterity].ToString("N0");
        _labelValue[10].text = outputs[CytaTec.StatType.Intelligence].ToString("N0");
        _labelValue[11].text = outputs[CytaTec.StatType.Constitution].ToString("N0");

        int classType = gdUnit.classType;


        // Class types 5 and 6 show spell power and spell penetration; all other classes show
        // attack power and armor penetration.
        if (classType == 5 || classType == 6)
        {
            _labelAtkText.text = LocalizationManager.GT_Etc("st_magic");
            _labelPenetration.text = LocalizationManager.GT_Etc("st_magic_penetration");
            _labelValue[1].text = outputs[CytaTec.StatType.SpellPower].ToString("N0");
            _labelValue[12].text = string.Format("{0:#,##0.##}%", outputs[CytaTec.StatType.SpellPenetration] * 100.0);
        }
        else
        {
            _labelAtkText.text = LocalizationManager.GT_Etc("st_atk");
            _labelPenetration.text = LocalizationManager.GT_Etc("st_armor_penetration");
            _labelValue[1].text = outputs[CytaTec.StatType.AttackPower].ToString("N0");
            _labelValue[12].text = string.Format("{0:#,##0.##}%", outputs[CytaTec.StatType.ArmorPenetration] * 100.0);
        }
    }



    // 슬롯 선택시 장비정보창을 갱신
    void OnClickItemslot( InventoryItemSlot itemSlot, bool isMoveTab = true, bool isPlaySfx = true)
    {
        if(isPlaySfx)
            SoundManager.PlaySFX("Snd_UI_Button_Click");

        // The slot's parent must carry a UIToggle; turning it on marks the slot as selected.
        UIToggle itemToggle = itemSlot.transform.parent.GetComponent< UIToggle >();
        itemToggle.Set( true, true );

        // If the slot is not in _equipSlot, index 0 is reported.
        int idx = 0;
        for (int i = 0; i < _equipSlot.Length; ++i)
        {
            if (_equipSlot[i] == itemSlot)
            {
                idx = i;
                break;
            }
        }
        _nowEquipSlot = itemSlot;

        if ( null==_equipPanel )
            _equipPanel = GlobalFunc.CreateEquipPanel( this.gameObject );


        // 보이기
        _equipPanel.gameObject.SetActive( itemSlot.gameObject.activeSelf );

        // 클릭가능 설정
        if ( _equipPanel.gameObject.activeSelf )
        {
            // The properties are set before InitData because Init reads them. InitData leaves the
            // guide hidden, so it is shown afterwards only for the refinement button types.
            _equipPanel.EquipSeq = itemSlot.userItemId;
            _equipPanel.BtnType = _equipPanelBtnType;
            _equipPanel.onBtnClick = OnClickEquipPanelBtn;
            _equipPanel.onClickGuide = _OnClickGuide;           // 장비정보 가이드 버튼
            _equipPanel.InitData();            
            _equipPanel.SetActiveGuide(_equipPanelBtnType == EvriViaEquipPanel.BTN_TYPE.RefinementBot || _equipPanelBtnType == EvriViaEquipPanel.BTN_TYPE.RefinementTop);
        }

        // isMoveTab lets Init reselect a slot silently without reporting a tab change.
        if (isMoveTab)
        {
            if (onClickItemSlot != null)
            {
                onClickItemSlot(idx);
            }
        }

    }

    #region 장비 슬롯 잠금 팝업 창
    void _OnClickLockButton(int lockIdx)
    {
        // 장비 슬롯 잠금 클릭 Sfx
        SoundManager.PlaySFX("Snd_UI_Select_Item");

        // lockIdx 1 is the third slot and 2 the fourth; any other value does nothing.
        if (lockIdx.Equals(1))
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("unit_popup_accslot1_error"), null, null);
        }
        else if (lockIdx.Equals(2))
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("unit_popup_accslot2_error"), null, null);
        }
    }
    #endregion


    #region Delegater
    // 장비정보창 버튼 클릭
    void OnClickEquipPanelBtn( long equipSeq )
    {
        if ( null!=onClickEquipPanelBtn ) onClickEquipPanelBtn( equipSeq );
    }

    //장비 가이드 버튼 클릭 시
    public void _OnClickGuide()
    {
        if (onClickGuideBtn != null)
        {
            onClickGuideBtn();
        }
    }
    #endregion

}
