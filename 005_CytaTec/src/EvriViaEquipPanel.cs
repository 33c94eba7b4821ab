/*
 * Fills an equipment detail panel from one equipment record. InitData finds the stat rows once.
 * Init then looks the record up by EquipSeq, or keeps UdEquipValue when EquipSeq is 0, and hides
 * the panel if the lookup fails. Otherwise it fills the name, force level, main value, class
 * icons, icon, stats and special skills, and then chooses which notice, button and frame to show.
 * Init reads the BtnType, NoticeType, FrameType, PanelDepth and EquipSeq properties, so callers
 * set them before calling InitData. The action buttons report back through onBtnClick with the
 * equipment seq, and the guide button reports through onClickGuide.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// /장비정보창.
/// </summary>
public class EvriViaEquipPanel : EvriViaUI
{
    /// <summary>
    /// Only TemperNormal, TemperRandom and EquipUpGrade put text on screen; Normal, Notice and
    /// WearEquip leave every notice object hidden (see InitNoticeType).
    /// </summary>
    public enum NOTICE_TYPE
    {
        Normal = -1,

        Notice = 0,			// 기본 메세지

        WearEquip,			// 장착중인 장비
        TemperNormal,		// 연마하면 업그레이드 가능
        TemperRandom,		// 연마하면 스탯상승
        EquipUpGrade,		// 장비 업그레이드 하면 추가 효과

        End,
    }

    /// <summary>
    /// Values 0 to 5 double as indexes into _goBtn, so this order must match the button objects;
    /// Normal (-1) matches no index and hides them all.
    /// </summary>
    public enum BTN_TYPE
    {
        Normal = -1,		// 기본

        RefinementTop = 0,	// 강화
        RefinementBot,

        TemperTop,			// 연마
        TemperBot,

        EquipUpgrade,		// 강화/해제
        EquipRelease,
    }

    /// <summary>
    /// Values double as indexes into _goFrame; Normal (-1) matches no index and hides every frame.
    /// </summary>
    public enum FRAME_TYPE
    {
        Normal = -1,

        EquipList = 0,		// 장비 리스트에서 사용

        EquipUpgrade,		// 장비강화

        End,
    }





#region Property

    // 장비 seq
    private long _equipSeq = 0;
    /// <summary>
    /// Zero skips the saved-equipment lookup in Init, which then displays whatever UdEquipValue
    /// already holds.
    /// </summary>
    public long EquipSeq
    {
        get { return _equipSeq; }
        set
        {
            _equipSeq = value;

        }
    }

    /// <summary>
    /// Receives the panel's EquipSeq only; which button was pressed is not passed, so a handler has
    /// to rely on the BtnType it set.
    /// </summary>
    public delegate void delegateBtnClick( long equipSeq );
    public delegateBtnClick onBtnClick;				// 버튼 클릭

    // 레이어 depth
    private int _panelDepth = 0;
    /// <summary>
    /// Zero leaves the depth untouched; any other value is applied to a UIPanel on this object,
    /// which is added if absent.
    /// </summary>
    public int PanelDepth
    {
        get { return _panelDepth; }
        set { _panelDepth = value; }
    }



    // 공지사항 보여주는 타입
    private NOTICE_TYPE _noticeType = NOTICE_TYPE.Normal;
    public NOTICE_TYPE NoticeType
    {
        get { return _noticeType; }
        set { _noticeType = value; }
    }



    // 버튼 타입
    private BTN_TYPE _btnType = BTN_TYPE.Normal;
    public BTN_TYPE BtnType
    {
        get { return _btnType; }
        set { _btnType = value; }
    }



    // 프레임 타입
    private FRAME_TYPE _frameType = FRAME_TYPE.Normal;
    public FRAME_TYPE FrameType
    {
        get { return _frameType; }
        set { _frameType = value; }
    }


    /// <summary>
    /// Replaced by the lookup in Init whenever EquipSeq is non-zero.
    /// </summary>
    private UdEquip _udEquip = new UdEquip();
    public UdEquip UdEquipValue
    {
        get { return _udEquip; }
        set { _udEquip = value; }
    }



    /// <summary>
    /// Applied to the guide during InitData, but InitData hides the guide again at its end, so
    /// callers show it afterwards with SetActiveGuide.
    /// </summary>
    private bool _isGuideBtn = true;
    public bool IsGuideBtn
    {
        get { return _isGuideBtn; }
        set { _isGuideBtn = value; }
    }



    #endregion



    /// <summary>
    /// Struct
    /// </summary>
    public struct StatusWidgetGroup
    {
        public UILabel nameLabel;
        public UILabel valueLabel;

        /// <summary>
        /// A value below 1 is treated as a ratio and shown as a percentage: value 0.125 gives
        /// "12.5%", while value 250 gives "250".
        /// </summary>
        public void Set( string name, float value, float change )
        {
            Show();

            if ( null!=nameLabel ) nameLabel.text = name;
            if (null!=valueLabel)
            {
                string element = string.Empty;
                if (value < 1.0f)
                    element = string.Format("{0:0.##}%", (value * 100.0f));
                else
                    element = string.Format("{0:0.##}", value);

                // A change below 1 is scaled by 100 the same way, so 0.05 becomes 5 and is
                // appended as "+5%" after a percentage value; a zero change appends nothing.
                if (change < 1.0f)
                    change = change * 100.0f;

                if ( 0.0f != change )
                {
                    if (value < 1.0f)
                        element = string.Format("{0}[00ff00]+{1:#,##0.##}%", element, change);
                    else
                        element = string.Format("{0}[00ff00]+{1:#,##0.##}", element, change);
                }

                valueLabel.text = element;
            }
        }

        public void Set( string name, string value )
        {
            Show();

            if (null != nameLabel ) nameLabel.text = name;
            if (null != valueLabel ) valueLabel.text = value;
        }

        /// <summary>
        /// Both Set overloads call this first, so a row hidden by an earlier fill reappears when it
        /// is reused.
        /// </summary>
        public void Show()
        {
            if (null != nameLabel ) nameLabel.cachedGameObject.SetActive( true );
            if (null != valueLabel ) valueLabel.cachedGameObject.SetActive( true );
        }

        public void Hide()
        {
            if ( null!=nameLabel ) nameLabel.cachedGameObject.SetActive( false );
            if ( null!=valueLabel ) valueLabel.cachedGameObject.SetActive( false );
        }
    }




    /// <summary>
    /// binding for widgets
    /// </summary>

    //장비명

    public UILabel _labelName;
    //무기타입
    public UILabel _labelAtkType;
    //무기 공격력 value
    public UILabel _labelAtkValue;
    //공격속도 value
    public UILabel _labelAtkSpeed;
    /// <summary>
    /// Parent of the attack speed row, hidden as a whole when the equipment has no attack speed.
    /// </summary>
    public Transform _parentAtkSpeed;
    //강화수치
    public UILabel _labelForceText;
    public UILabel _labelForceValue;

    //장비스킬
    public GameObject[] _equipSkill;
    //버튼
    public GameObject[] _goBtn;
    //프레임
    public GameObject[] _goFrame;
    //공지(강화/연마)
    public GameObject[] _goNotice;
    //장비정보 가이드 버튼
    public GameObject goGuide;


    //장비 가이드 클릭시 장비정보가이드ui 나오게
    public delegate void delegateGuideClick();
    public delegateGuideClick onClickGuide;


    /// <summary>
    /// Created from a prefab on first use and reused by every later Init.
    /// </summary>
    InventoryItemSlot _iconSlot;							// item icon


    /// <summary>
    /// Built once by _FindWidgets; its length caps how many stat lines can be displayed.
    /// </summary>
    private StatusWidgetGroup[] _statusGroups;
    private bool _firstInit = false;

    static Dictionary<string, int> avp;


    #region Handler
    /// <summary>
    /// Widgets are found only on the first call, the guide visibility is applied, Init fills the
    /// panel, and the guide is then hidden again, leaving callers to show it.
    /// </summary>
    public override void InitData()
    {
        base.InitData();

        if (false == _firstInit)
        {
            _FindWidgets();
        }
        
        if (goGuide != null)
            goGuide.SetActive(_isGuideBtn);

        Init();
        if (goGuide != null) SetActiveGuide(false);
    }

    void AddEvent()
    {
        // Plain assignment rather than adding a handler, so repeated Init calls do not stack
        // handlers on the same button.
        UIEventListener.Get(_goBtn[0]).onClick = OnClickBtn;
        UIEventListener.Get(_goBtn[1]).onClick = OnClickBtn;
        UIEventListener.Get(_goBtn[2]).onClick = OnClickBtn;
        UIEventListener.Get(_goBtn[3]).onClick = OnClickBtn;
        UIEventListener.Get(_goBtn[4]).onClick = OnClickBtn;
        UIEventListener.Get(_goBtn[5]).onClick = OnClickBtn;
    }
    #endregion



    /// <summary>
    /// Each child of Obj_ItemSubStatus is one stat row: its own UILabel is the name and its child
    /// Label_Value is the value. Other children are logged as errors, but the row is still kept. If
    /// Obj_ItemSubStatus is not found, the array is empty and no stats are shown.
    /// </summary>
    private void _FindWidgets()
    {
        _firstInit = true;

        Transform trans = null;

        List<StatusWidgetGroup> groups = new List<StatusWidgetGroup>();
        trans = transform.Find("Obj_ItemSubStatus");

        if (null != trans)
        {
            for (int i = 0; i < trans.childCount; ++i)
            {
                Transform child = trans.GetChild(i);
                if (null != child)
                {
                    StatusWidgetGroup group = new StatusWidgetGroup();
                    group.nameLabel = child.GetComponent<UILabel>();

                    foreach (Transform childChild in child)
                    {
                        switch (childChild.name)
                        {
                            case "Label_Value":
                                group.valueLabel = childChild.GetComponent<UILabel>();
                                break;
                            
                            default:
                                Debug.LogError(string.Format("Error : {0}", childChild.name));
                                break;
                        }
                    }
                    groups.Add(group);
                }
            }
        }

        _statusGroups = groups.ToArray();
    }

    // 장비 가이드 UI 켜고 끄기
    public void SetActiveGuide(bool isActive)
    {
        goGuide.SetActive(isActive);
    }

    //장비창 셋팅
    void Init()
    {
        // With EquipSeq 0 the lookup is skipped; a seq that is not found in UdEquipInfo hides the
        // panel and nothing else is filled.
        if (0!=EquipSeq&&
            false==DataManager.instance.UdEquipInfo.TryGetValue( EquipSeq, out _udEquip ) )
        {
            Hide();
            return;
        }

        Show();

        GdEquip gdEquip = DataManager.instance.GdEquipInfo[ _udEquip.equipId ];
        
        InitMain( gdEquip, _udEquip );



        // Runs after InitMain, so the name and color it writes replace the name that InitMain set.
        InitEquipView(gdEquip, _udEquip);

        InitEquipIcon( _udEquip );
        InitEquipStatus( gdEquip, _udEquip );


        InitNoticeType();
        // Runs after the equipment data is loaded because it reads _udEquip, and for refinement
        // types it may rewrite _btnType.
        InitBtnType();
        InitFrameType();
        InitPanelDepth();

        /// Event 연결
        AddEvent();
    }



    private void InitPanelDepth()
    {
        if ( 0==_panelDepth ) return;


        UIPanel panel = gameObject.GetComponent< UIPanel >();
        if ( null==panel ) panel = gameObject.AddComponent< UIPanel >();

        panel.depth = _panelDepth;
    }



    // 프레임 타입
    private void InitFrameType()
    {
        // Frame i is shown only when its index equals the frame type value.
        for (int i = 0; i < _goFrame.Length; ++i)
        {
            _goFrame[ i ].SetActive( (int)_frameType == i );
        }
    }


    // 버튼 타입
    void InitBtnType()
    {
        // Refinement types go through InitTemperBtn, which can rewrite _btnType; the activation
        // loop below uses the rewritten value.
        switch (_btnType)
        {
            case BTN_TYPE.RefinementTop:
            case BTN_TYPE.RefinementBot:
                {
                    InitTemperBtn();
                    break;
                }
            case BTN_TYPE.EquipUpgrade:
                {
                    InitEquipUpgradeBtn();
                    break;
                }
        }

        // Only the button whose index equals the final type stays active; Normal (-1) hides all of
        // them.
        for (int i = 0; i < _goBtn.Length; ++i)
        {
            _goBtn[i].SetActive( (int)_btnType == i);
        }
    }

	void InitEquipUpgradeBtn()
	{
		UdEquip udEquip = _udEquip;
		GdEquipGrade gradeData = DataManager.instance.GdEquipGradeInfo[udEquip.grade];
		UISprite spr = null;

		GameObject goBtn = _goBtn[(int)_btnType];

		// Once the force level equals the grade's maximum, the button switches to the disabled
		// sprite and its collider is turned off.
		bool boMax = gradeData.maxForceLv == udEquip.equipForce;

		spr = goBtn.transform.FindChild("Sprite_Button").GetComponent<UISprite>();
		spr.spriteName = boMax ? "Btn_receive_reward_b1_disable" : "Btn_receive_reward_b";
		goBtn.GetComponent<BoxCollider>().enabled = !boMax;
	}

    /// <summary>
    /// 연마 버튼 셋팅
    /// </summary>
    void InitTemperBtn()
    {
        Transform trans = null;
        UILabel label = null;
        UISprite spr = null;

        UdEquip udEquip = _udEquip;
        // The cost is looked up for the grade one above the current one.
        GdEquipTemperCost temperCost = GdEquipTemperCost.GetEquipTemperCost( udEquip.grade + 1 );
        
        // Grade 6 gets no button: the type becomes Normal, so the loop in InitBtnType hides every
        // button.
        if (udEquip.grade == 6)
        {
            _btnType = BTN_TYPE.Normal;
            return;
        }

        // 6성이하일때
        _btnType = (udEquip.grade < 5) ? _btnType : (_btnType + 2);
        
        GameObject goBtn = _goBtn[ (int)_btnType ];
        
        // item price
        trans = goBtn.transform.FindChild( "Sprite_ItemPrice/Label_ItemPrice" );
        if ( null!=trans )
        {
            label = trans.GetComponent< UILabel >();
            label.text = temperCost.costGold1.ToString( "N0" );
        }

        // 버튼
        trans = goBtn.transform.FindChild( "Sprite_Button" );
        spr = trans.GetComponent< UISprite >();
        
        // 최대강화가 아닐 때, Disable
        bool isMaxEh = udEquip.equipForce == Global.MAX_EQUIP_ENCHANT;

        // 비용 부족시, Disable
        bool isCostGold = temperCost.costGold1 <= DataManager.instance.UdUserInfo.userGold;

        // The enabled sprite needs both conditions: the force is at the maximum enchant level and
        // the user has enough gold for the cost. Otherwise the disabled sprite is used.
        spr.spriteName = (isMaxEh && isCostGold) ? "Btn_receive_reward_b" : "Btn_receive_reward_b1_disable";
        
		// 최대 강화 기능 제한
		goBtn.GetComponent<BoxCollider>().enabled = isMaxEh;
        // The chosen sprite is also set as the button's normal-state sprite, so both show the same
        // sprite.
        goBtn.GetComponent<UIButton>().normalSprite = spr.spriteName;
    }




    // 공지 타입
    void InitNoticeType()
    {
        // All notices start hidden; only index 2 is ever switched back on, with a text chosen by
        // the type.
        for (int i = 0; i < _goNotice.Length; ++i)
        {
            _goNotice[i].SetActive( false );
        }

        UILabel label = null;

        switch ( _noticeType )
        {
            // 강화하면 업그레이드가능
            case NOTICE_TYPE.EquipUpGrade:
                _goNotice[2].SetActive( true );
                label = _goNotice[2].GetComponent< UILabel >();
                label.text = LocalizationManager.GT_Etc( "temper_equip_upgrade_get_random" );
                break;
            
            // 연마하면 무작위
            case NOTICE_TYPE.TemperRandom:
                _goNotice[2].SetActive( true );
                label = _goNotice[2].GetComponent< UILabel >();
                label.text = LocalizationManager.GT_Etc( "awake_equip_upgrade_get_random" );
                break;

            // 연마하면 일반대상
            case NOTICE_TYPE.TemperNormal:
                _goNotice[2].SetActive( true );
                label = _goNotice[2].GetComponent< UILabel >();
                label.text = LocalizationManager.GT_Etc( "awake_equip_upgrade_get_random_stat" );
                break;
            
        }
    }









    /// <param name="gdEquip"></param>
    /// <param name="udEquip"></param>
    void InitEquipStatus(GdEquip gdEquip, UdEquip udEquip)
    {
        GdEquipGrade gradeData = default(GdEquipGrade);
        CytaTec.StatBuffer statBuffer = new CytaTec.StatBuffer();
        // The equipment's attributes are gathered into a stat buffer, and GetStatus turns them
        // into a list of named values for display.
        udEquip.AppendAttributeStats(statBuffer);
        List<DataManager.StatInfo> status = new List<DataManager.StatInfo>();
        DataManager.instance.GetStatus(statBuffer, ref status);

        GdEquipGrade gdg = DataManager.instance.GdEquipGradeInfo[(int)gdEquip.equipGrade];
        // Rows beyond the number of stats are hidden, and stats beyond the number of rows are not
        // shown; the change is passed as 0, so no bonus is appended.
        for (int i = 0; i < _statusGroups.Length; ++i)
        {
            if (i < status.Count)
            {
                _statusGroups[i].Set(status[ i ].name, status[ i ].value, 0);
            }
            else
            {
                _statusGroups[i].Hide();
            }
        }

        // An id of 0 or below marks an empty special slot, and its skill object is hidden.
        int[] spcAttrId = new int[] { udEquip.special01Id, udEquip.special02Id };
        UILabel labelComp = null;
        UISprite spComp = null;
        for (int i = 0; i < spcAttrId.Length; ++i)
        {
            _equipSkill[i].transform.gameObject.SetActive(0 < spcAttrId[ i ]);
            
            if (0 < spcAttrId[i])
            {
                EvriViaSkill skill = null;

                GdEquipSpecialAttrList gdeSpA = DataManager.instance.GdEquipSpecialAttrListInfo[spcAttrId[ i ]];
                // When skill data is missing or the skill id is unknown, the object stays active
                // but its label, icon and press handler are not updated.
                if (null == Global.skillTriggerData) continue;
                if (false == Global.skillTriggerData.TryGetValue(gdeSpA.skillId, out skill))
                {
                    Debug.LogError(string.Format("table idx Error! {0}", spcAttrId[ i ]));
                    continue;
                }

                //equipSkill
                labelComp = _equipSkill[i].transform.FindChild("Label_SkillName").GetComponent<UILabel>();
                labelComp.text = (null == skill) ? string.Empty : string.Format("{0}", skill.GetName());

                spComp = _equipSkill[i].GetComponent<UISprite>();
                spComp.spriteName = skill.GetAttributeIconName();

                EvriViaUISkillExplainPopUpHandler comp = _equipSkill[i].GetComponent<EvriViaUISkillExplainPopUpHandler>();
                if (null != comp) comp.Set(gdeSpA.skillId, 1);
                
                GameObject goSkill = _equipSkill[i];
                UIEventListener uiSkillButton = UIEventListener.Get(goSkill);

                // skill and goSkill are declared inside the loop, so each handler captures its own
                // slot's values. Assigning onPress replaces any handler from an earlier fill
                // instead of adding one. Pressing shows the skill's name and level-1 explanation,
                // and releasing hides the popup.
                uiSkillButton.onPress = (GameObject goObj, bool isPress) => {
                    
                    if (isPress)
                    {
                        EvriViaUIManager.Inst.ShowPressPopup( goSkill, skill.GetName(), skill.GetSkillExplanation(1), null);
                    }
                    else
                    {
                        EvriViaUIManager.Inst.HidePressPopup();
                    }
                };
            }
        }
    }



    void InitEquipIcon( UdEquip udEquip )
    {
        if ( null==_iconSlot )
        {
            // The icon prefab is added as a child at a fixed offset with size 105, and this
            // happens only while _iconSlot is unset.
            GameObject go = Resources.Load( "UI/Icon/Obj_AllIcon" )as GameObject;
            go = NGUITools.AddChild( gameObject, go );
            go.transform.localPosition = new Vector3(-145f, 93f);

            _iconSlot = go.GetComponent< InventoryItemSlot >();
            _iconSlot.SetSize(105);
        }

        _iconSlot.SetItem( udEquip, false, true, false );
    }


    void InitEquipView(GdEquip gdEquip, UdEquip udEquip)
    {
        string itemName = string.Empty;
        // With equipId 0 the catalog name is used. Otherwise the record's own name is used,
        // followed by the force level when it is non-zero, so force 3 gives "name +3".
        if (0 == udEquip.equipId)
            itemName = gdEquip.equipName;
        else
        {
            if (0 == udEquip.equipForce)
            {
                itemName = udEquip.equipName;
            }
            else
            {
                itemName = string.Format("{0} +{1}", udEquip.equipName, udEquip.equipForce);
            }
        }

        Color packItemNameColor;
        packItemNameColor = SceneManager.EquipGradeLabelColor(udEquip.grade.ToString());

        _labelName.text = itemName;
        _labelName.color = packItemNameColor;

        
        Transform trans = gameObject.transform.FindChild("Obj_Atrri");
        Transform trs;
        // Class icons are children named Sprite_0 plus the class id, so id 3 gives Sprite_03. Each
        // icon is shown when that class's main or sub weapon type equals the equipment type, and
        // ids with no matching child are skipped.
        for (int i = 0; i < DataManager.instance.GdClassEquipInfo.list.Length; ++i)
        {
            trs = trans.FindChild(string.Format("Sprite_0{0}", DataManager.instance.GdClassEquipInfo.list[i].id));

            if (null == trs) continue;

            if (DataManager.instance.GdClassEquipInfo.list[i].mainWeaponType == gdEquip.equipType ||
                DataManager.instance.GdClassEquipInfo.list[i].subWeaponType == gdEquip.equipType)
            {
                trs.gameObject.SetActive(true);
            }
            else
            {
                trs.gameObject.SetActive(false);
            }
        }

        // 리포지션
        UIGrid grid = trans.GetComponent<UIGrid>();
        grid.Reposition();
        grid.repositionNow = true;
    }





    // 장비 메인
    void InitMain(GdEquip gdEquip, UdEquip udEquip)
    {

        _labelName.text = udEquip.GetName();

        GdEquipGrade gdGrade = DataManager.instance.GdEquipGradeInfo[(int)gdEquip.equipGrade];

        // 강화수치
        if (0 == udEquip.equipForce)
        {
            _labelForceText.text = string.Empty;
            _labelForceValue.text = string.Empty;
        }
        else
        {
            _labelForceText.text = LocalizationManager.GT_Etc("86");
            _labelForceValue.text = (udEquip.equipForce >= Global.MAX_EQUIP_ENCHANT) ? "(Max)" : string.Format("({0}/{1})", udEquip.equipForce, Global.MAX_EQUIP_ENCHANT);
        }

        string lblType = string.Empty;
        string lblValue = string.Empty;

        int lblVal = 0;

        // 무기 데이터
        switch (udEquip.valueType)
        {
            case 1:
                lblType = LocalizationManager.GT_Etc("st_atk");
                break;
            case 2:
                lblType = LocalizationManager.GT_Etc("st_magic");
                break;
            case 3:
                lblType = LocalizationManager.GT_Etc("st_armor");
                break;
            case 4:
                lblType = LocalizationManager.GT_Etc("st_resist");
                break;
        }


        // 무기 타입
        if (null != _labelAtkType) _labelAtkType.text = lblType;

        // 무기 값
        if (null != _labelAtkValue)
        {
            lblVal = udEquip.itemValue;
            lblValue = string.Format("{0:0}", lblVal);

            if (0!=udEquip.equipForce)
            {
                // The bonus is the base value times forceValueRate in ten-thousandths, times the
                // force level. For example, itemValue 200, rate 500 and force 3 give 200 × 500 /
                // 10000 × 3 = 30, shown as 200 followed by a green +30.
                lblValue = string.Format("{0}[00ff00]+{1:#,##0.##}", lblVal, (( lblVal * gdGrade.forceValueRate / 1e4f) * udEquip.equipForce ));
            }

            _labelAtkValue.text = string.Format("{0:0}", lblValue);
        }

        // 무기 속도
        if (gdEquip.attackSpeed == 0.0f)
            _parentAtkSpeed.gameObject.SetActive(false);
        else
        {
            _parentAtkSpeed.gameObject.SetActive(true);
            _labelAtkSpeed.text = gdEquip.attackSpeed.ToString();
        }
    }


    public void OnUnmountEquip()
    {
        // Passes this panel's EquipSeq to the equipment item UI, which carries out the unmount.
        EvriViaUIManager.Inst.GetUI<EvriViaEquipItem>(EvriViaUIManager.Kind.Obj_EquipItem).OnUnmountEquip(EquipSeq);
    }

    //장비 가이드 클릭
    public void OnClickGuide()
    {
        if (onClickGuide != null)
        {
            onClickGuide();
        }
    }




    /// <summary>
    /// Shared by all six buttons: it plays the click sound and reports the equipment seq without
    /// saying which button was pressed.
    /// </summary>
    void OnClickBtn( GameObject go )
    {
        SoundManager.PlaySFX( "Snd_UI_Button_Click" );

        if ( null!=onBtnClick )
            onBtnClick( _equipSeq ); 
    }
}
