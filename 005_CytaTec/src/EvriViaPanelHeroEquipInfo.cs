/*
 * Shows a detail panel for one piece of equipment: its icon, grade stars, enhancement level, main
 * stat, sub stats, special skills, sell price and one row of action buttons picked by NowBtnType.
 * A caller stores the item through InitVariables and then calls InitData, which fills the view
 * only when the user-item flag is set. In that case SetUserItem reads the static record from
 * GdEquipInfo and the user record from UdEquipInfo, finds the sub-stat widgets once, runs the Init
 * steps that fill each part of the panel, and places it last. Button handlers are wired only on
 * the first InitData. They close the panel through the center panel, open the upgrade screen, or
 * send a sell request whose reply sets gold, removes the item and closes the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaPanelHeroEquipInfo : EvriViaUI
{
	/// <summary>
	/// When true, the next InitPosition leaves localPosition as it is and clears the flag, so one
	/// set skips exactly one placement.
	/// </summary>
	private bool _isRefreshPosPass = false;

	public bool IsRefreshPosPass
	{
		get	{ return _isRefreshPosPass; }
		set	{ _isRefreshPosPass = value; }
	}


	// 공용UI
	public enum BTN_TYPE
	{
		/// <summary>
		/// Each value selects the single button row that InitBtn shows; END has no row of its own
		/// and falls to the default branch, which logs an error.
		/// </summary>
		BTN_01 = 0,
		BTN_02,
		BTN_03,
		BTN_04,
		BTN_05,
		END
	}

	[HideInInspector]
	public long				unitSeq				= 0;

	public GameObject		_goBtn_01;
	public GameObject		_goBtn_02;
	public GameObject		_goBtn_03;
	public GameObject		_goBtn_04;
	public GameObject		_goBtn_05;

	/// <summary>
	/// Starts on the first row (equip, upgrade, sell) unless a caller sets NowBtnType before
	/// InitData runs.
	/// </summary>
	private BTN_TYPE		_nowBtnType = BTN_TYPE.BTN_01;
	public BTN_TYPE			NowBtnType
	{
		get { return _nowBtnType; }
		set { _nowBtnType = value; }
	}

	/// <summary>
	/// equipID keys the static table GdEquipInfo and equipSeq keys the user table UdEquipInfo; an
	/// equipSeq of 0 skips the user lookup, so the panel shows the static item alone.
	/// </summary>
	[HideInInspector]
	public int				equipID				= 0;
	[HideInInspector]
	public long				equipSeq			= 0;
	/// <summary>
	/// Filled by TryGetValue in SetUserItem, and reset to its default by InitVariables so a record
	/// from an earlier item does not carry over.
	/// </summary>
	public UdEquip			udEquip;

	/// <summary>
	/// The item being compared against; InitEquipStatus only reads its value when equipCompareId is
	/// not 0.
	/// </summary>
	[HideInInspector]
	public int				equipCompareId		= 0;
	[HideInInspector]
	public long				equipComparerSeq	= 0;


	[HideInInspector]
	public bool				showsBackground		= true;
	/// <summary>
	/// _isCompare and _isMyEquip choose the panel's x position in InitPosition; _isUserItem decides
	/// whether InitData fills the view at all.
	/// </summary>
	bool _isCompare = false;
	bool _isMyEquip = false;
	bool _isUserItem = false;


	// 프로페셔널 스탯용
	[HideInInspector]
	public UILabel			_powerNameLabel;
	[HideInInspector]
	public UILabel			_labelAtkSpeed;
	[HideInInspector]
	public UILabel			_powerLabel;
	public UILabel			_equipName;

	[HideInInspector]
	public GameObject[]		_equipSkill;

	[HideInInspector]
	public UILabel			_priceLabel;
	[HideInInspector]
	public UIWidget			_backSprite;

	/// <summary>
	/// Built once by _FindWidgets, one entry per child of Obj_ItemSubStatus in child order;
	/// InitEquipStatus fills entries from the front and hides the rest.
	/// </summary>
	EvriViaPanelHeroEquipInfo.StatusWidgetGroup[] _statusGroups;

	[HideInInspector]
	public UILabel			_labelForceCnt;
	[HideInInspector]
	public UILabel			_labelForceText;

	private bool			_isInit = false; // 초기화 중복 처리
	/// <summary>
	/// Set by _FindWidgets, so the child search runs once per instance even if SetUserItem runs
	/// many times.
	/// </summary>
	private bool			_foundWidgets = false;

	private UILabel			_itemId;

	/// <summary>
	/// One sub-stat row made of a name label and a value label; either may be null, and every
	/// method skips a null label.
	/// </summary>
	public struct StatusWidgetGroup
	{
		public UILabel nameLabel;
		public UILabel valueLabel;

		/// <summary>
		/// A value below 1 is read as a fraction and shown as a percent: 0.125 gives "12.5%", while
		/// 1500 gives "1,500". A nonzero change is added after it in green, with a percent sign
		/// when the value is below 1.
		/// </summary>
		public void Set(string name, float value, float change)
		{
			Show();

			if (nameLabel != null)
			{
				nameLabel.text = name;
			}
			
			if (valueLabel != null)
			{
				string valueStr = string.Empty;
				if (value < 1)
				{
					valueStr = string.Format("{0:#,##0.##}%", value * 100);
				}
				else
				{
					valueStr = string.Format("{0:#,##0.##}", value);
				}

				// Any change below 1, negative ones included, is scaled by 100, so 0.05 becomes 5;
				// a change of 0 stays 0 and the next check leaves the text bare.
				if (change < 1)
				{
					change *= 100;
				}

				if (change != 0)
				{
					if (value < 1)
					{
						// [00ff00] is NGUI color markup, so only the added part is drawn in green.
						valueStr = string.Format("{0}[00ff00]+{1:#,##0.##}%", valueStr, change);
					}
					else
					{
						valueStr = string.Format("{0}[00ff00]+{1:#,##0.##}", valueStr, change);
					}
				}

				valueLabel.text = valueStr;
			}
		}

		public void Set(string name, string value)
		{
			Show();

			if (nameLabel != null)
			{
				nameLabel.text = name;
			}

			if (valueLabel != null)
			{
				valueLabel.text = value;
			}
		}
		/// <summary>
		/// Both Set overloads call this, so a row that an earlier item hid is shown again when it
		/// is reused.
		/// </summary>
		public void Show()
		{
			if (nameLabel != null)
			{
				nameLabel.cachedGameObject.SetActive(true);
			}

			if (valueLabel != null)
			{
				valueLabel.cachedGameObject.SetActive(true);
			}
		}
		public void Hide()
		{
			if (nameLabel != null)
			{
				nameLabel.cachedGameObject.SetActive(false);
			}

			if (valueLabel != null)
			{
				valueLabel.cachedGameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Calls the base first, then fills the view, then wires events once, then applies the
	/// background flag that InitVariables stored.
	/// </summary>
	public override void InitData()
	{
		base.InitData();

		// EquipSeq, EquipId 정보 셋팅
		if (_isUserItem)
		{
			SetUserItem();
		}

		InitAddEvent();

		if (_backSprite != null)
		{
			_backSprite.cachedGameObject.SetActive(showsBackground);
		}
	}

	public override void Show()
	{
		base.Show();
	}

	// 개인 정보 셋팅
	private void SetUserItem()
	{
		// The indexer has no fallback, so equipID must be a key of GdEquipInfo.
		GdEquip gdEquip = DataManager.instance.GdEquipInfo[equipID];

		// When equipSeq is 0 this lookup is skipped and udEquip keeps the default from
		// InitVariables; InitEquipView then sees equipId 0 and shows the static name.
		if (equipSeq != 0
		    && DataManager.instance.UdEquipInfo.TryGetValue(equipSeq, out udEquip) == false) {
			Debug.LogError("KeyValue Error!!!");
			Hide();
			return;
		}

		UdEquip udEquipCompare;
		GdEquip gdEquipCompare = DataManager.instance.GdEquipInfo[equipCompareId];
		// The result is ignored, so a missing compare record leaves udEquipCompare at its default.
		DataManager.instance.UdEquipInfo.TryGetValue(equipComparerSeq, out udEquipCompare);

		if (_foundWidgets == false)
		{
			_FindWidgets();
		}

		// Widgets must be found before InitEquipStatus, which walks _statusGroups; InitPosition
		// runs last, after every part is filled.
		InitBtn();
		InitEquipIcon(gdEquip, udEquip);
		InitEquipStatus(gdEquip, udEquip, gdEquipCompare, udEquipCompare);
		InitEquipView(gdEquip, udEquip);
		InitEquipExplain(gdEquip, udEquip);

		InitPosition();
	}

	/// <summary>
	/// Shows the up arrow when ori is larger and the down arrow when compare is larger, for example
	/// 120 against 100 shows up. Both stay hidden when the two are equal or either is 0. The parent
	/// must have children named Sprite_DartUP and Sprite_DartDown.
	/// </summary>
	private void ActiveArrow(Transform tparent, float ori, float compare)
	{
		Transform tUp = null;
		Transform tDown = null;

		if (tparent == null) {
			Debug.LogError("Error!!");
			return;
		}

		tUp = tparent.FindChild("Sprite_DartUP");
		tDown = tparent.FindChild("Sprite_DartDown");
		
		if (ori == 0 || compare == 0) {
			tUp.gameObject.SetActive(false);
			tDown.gameObject.SetActive(false);
			return;
		}

		if (ori > compare) {
			tUp.gameObject.SetActive(true);
			tDown.gameObject.SetActive(false);
		} else if (compare > ori) {
			tUp.gameObject.SetActive(false);
			tDown.gameObject.SetActive(true);
		} else {
			tUp.gameObject.SetActive(false);
			tDown.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Passing 0 for both values takes the both-hidden branch of ActiveArrow for every child of
	/// Grid_Status.
	/// </summary>
	private void AllHideArrow()
	{
		Transform tGrid = null;
		Transform tOriStatus = null;

		tGrid = base.gameObject.transform.FindChild("Obj_EquipView/Obj_EquipInfo/Grid_Status");

		for (int i = 0; i < tGrid.childCount; i++) {
			tOriStatus = tGrid.GetChild(i);
			ActiveArrow(tOriStatus, 0, 0);
		}
	}


	// 공용 UI
	private void InitBtn()
	{
		// Exactly one row is shown. Rows one and two are used without a null check, so the prefab
		// needs them; rows three to five may be missing.
		switch (_nowBtnType)
		{
			case BTN_TYPE.BTN_01: // 장착하기, 강화, 판매하기
				_goBtn_01.SetActive(true);
				_goBtn_02.SetActive(false);
				if (_goBtn_03 != null) _goBtn_03.SetActive(false);
				if (_goBtn_04 != null)	_goBtn_04.SetActive(false);
				if (_goBtn_05 != null)	_goBtn_05.SetActive(false);
				break;

			case BTN_TYPE.BTN_02: // 해제하기, 강화하기
				_goBtn_01.SetActive(false);
				_goBtn_02.SetActive(true);
				if (_goBtn_03 != null)	_goBtn_03.SetActive(false);
				if (_goBtn_04 != null)	_goBtn_04.SetActive(false);
				if (_goBtn_05 != null)	_goBtn_05.SetActive(false);
				break;

			case BTN_TYPE.BTN_03: // 판매하기, 강화하기
				_goBtn_01.SetActive(false);
				_goBtn_02.SetActive(false);
				if (_goBtn_03 != null) _goBtn_03.SetActive(true);
				if (_goBtn_04 != null) _goBtn_04.SetActive(false);
				if (_goBtn_05 != null) _goBtn_05.SetActive(false);
				break;

			case BTN_TYPE.BTN_04:// 닫기버튼(강화에서 오는 경우)
				_goBtn_01.SetActive(false);
				_goBtn_02.SetActive(false);
				if (_goBtn_03 != null) _goBtn_03.SetActive(false);
				if (_goBtn_04 != null) _goBtn_04.SetActive(true);
				if (_goBtn_05 != null) _goBtn_05.SetActive(false);
				break;

			case BTN_TYPE.BTN_05: // 강화하기(강화)
				_goBtn_01.SetActive(false);
				_goBtn_02.SetActive(false);
				if (_goBtn_03 != null) _goBtn_03.SetActive(false);
				if (_goBtn_04 != null) _goBtn_04.SetActive(false);
				if (_goBtn_05 != null) _goBtn_05.SetActive(true);
				break;

			default:
				Debug.LogError("Error!!!!");
				break;
		}
	}

	/// <summary>
	/// Only stores values; nothing on screen changes until InitData runs.
	/// </summary>
	public void InitVariables(int equipID, long equipSeq, long unitSeq, bool showsBackground, bool isCompare = false, bool isMyEquip = false, int equipCompareId = 0, long equipComparerSeq = 0, bool isUserItem = true, string titleEtcId = "601")
	{
		this.equipID = equipID;
		this.equipSeq = equipSeq;
		this.udEquip = default(UdEquip);
		this.equipCompareId = equipCompareId;
		this.equipComparerSeq = equipComparerSeq;
		this.showsBackground = showsBackground;
		this._isCompare = isCompare;
		this._isMyEquip = isMyEquip;
		this.unitSeq = unitSeq;
		this._isUserItem = isUserItem;
	}

	private void InitPosition()
	{
		// Compare mode puts the player's own item at x -230 and the other item at x +230, side by
		// side; otherwise the panel is centered. y is -30 in every case.
		if (_isRefreshPosPass)
		{
			_isRefreshPosPass = false;
			return;
		}

		if (_isCompare)
		{
			if (_isMyEquip)
			{
				base.transform.localPosition = new Vector3(-230, -30, 0);
			}
			else
			{
				base.transform.localPosition = new Vector3(+230, -30, 0);
			}
		}
		else
		{
			base.transform.localPosition = new Vector3(0, -30, 0);
		}
	}

	private void InitAddEvent()
	{
		// Wiring once keeps repeated InitData calls from setting the handlers again.
		if (_isInit)
		{
			return;	
		}
		_isInit = true;

		// Close, row-one equip and sell, row-two unmount and upgrade, and Sprite_BackBG are used
		// without a null check, so the prefab must contain them; the other buttons are optional.
		Transform tButton = null;
		// 닫기 버튼
		tButton = base.gameObject.transform.FindChild("Obj_CloseBtn");
		UIEventListener.Get(tButton.gameObject).onClick = OnBtnEventClose;

		if (_backSprite != null)
		{
			// Tapping the background sprite closes the panel just as the close button does.
			UIEventListener.Get(_backSprite.cachedGameObject).onClick = OnBtnEventClose;
		}


		// 장착하기 버튼
		tButton = base.gameObject.transform.FindChild("Button/Obj_ButtonType_01/Obj_Button_Y");
		UIEventListener.Get(tButton.gameObject).onClick = OnClickEventEquip;

		// 판매하기 버튼
		tButton = base.gameObject.transform.FindChild("Button/Obj_ButtonType_01/Obj_Button_Sell");
		UIEventListener.Get(tButton.gameObject).onClick = OnClickItemSell;

		// 강화하기 버튼
		tButton = base.gameObject.transform.FindChild("Button/Obj_ButtonType_01/Obj_Button_Strenth");
		// Row one may name its upgrade button either Obj_Button_Strenth or Obj_Button_St;
		// whichever exists gets the handler.
		if (tButton != null)
		{
			UIEventListener.Get(tButton.gameObject).onClick = OnClickStrengthen;
		}

		tButton = base.gameObject.transform.FindChild("Button/Obj_ButtonType_01/Obj_Button_St");
		if (tButton != null)
		{
			UIEventListener.Get(tButton.gameObject).onClick = OnClickStrengthen;
		}
		
		// 해제하기 버튼
		tButton = base.gameObject.transform.FindChild("Button/Obj_ButtonType_02/Obj_Button_N");
		UIEventListener.Get(tButton.gameObject).onClick = OnUnmountEquip;

		// 강화하기 버튼
		tButton = base.gameObject.transform.FindChild("Button/Obj_ButtonType_02/Obj_Button_St");
		UIEventListener.Get(tButton.gameObject).onClick = OnClickStrengthen;
		
		// 판매하기 버튼
		tButton = base.gameObject.transform.FindChild("Button/Obj_ButtonType_03/Obj_Button_N");
		if (tButton != null)
		{
			UIEventListener.Get(tButton.gameObject).onClick = OnClickItemSell;
		}
		
		// 강화하기 버튼
		tButton = base.gameObject.transform.FindChild("Button/Obj_ButtonType_03/Obj_Button_St");
		if (tButton != null)
		{
			UIEventListener.Get(tButton.gameObject).onClick = OnClickStrengthen;
		}
		// 닫기버튼(강화-강화불가 아이템)
		tButton = base.gameObject.transform.FindChild("Button/Obj_ButtonType_04/Obj_Button_N");
		if (tButton != null) 
		{
			UIEventListener.Get(tButton.gameObject).onClick = OnBtnEventClose;
		}

		// 강화하기(강화)
		tButton = base.gameObject.transform.FindChild("Button/Obj_ButtonType_05/Obj_Button_St");
		if (tButton != null) 
		{
			UIEventListener.Get(tButton.gameObject).onClick = OnClickStrengthen;
		}

		// 배경 닫기 버튼
		tButton = base.gameObject.transform.FindChild("Sprite_BackBG");
		UIEventListener.Get(tButton.gameObject).onClick = OnBtnEventClose;
	}

	private void InitEquipView(GdEquip gdEquip, UdEquip udEquip)
	{
		Transform tObj = null;
		Transform tTypeObj = null;

		// 아이템 이름 색 구분
		string equipName;
		
		// Without a user record the static name is used; with one, an enhancement of 0 shows the
		// plain name and 3 shows "Name +3".
		if (udEquip.equipId == 0) {
			equipName = gdEquip.equipName;
		} else if (udEquip.equipForce == 0) {
			equipName = udEquip.equipName;
		} else {
			equipName = string.Format("{0} +{1}", udEquip.equipName, udEquip.equipForce);
		}

		// The name color comes from the user record's grade.
		Color unitColor = SceneManager.EquipGradeLabelColor(udEquip.grade.ToString());
		_equipName.text = equipName;
		_equipName.color = unitColor;

		// 장착유닛 타입
		tObj = base.gameObject.transform.FindChild("Obj_ItemStatus/Obj_Atrri");

		// Each class entry maps to a sprite named "Sprite_0" plus its id, so id 3 gives
		// "Sprite_03". A sprite is shown when the class's main or sub weapon type equals this
		// item's equipType, and a missing sprite is skipped.
		for (int i = 0; i < DataManager.instance.GdClassEquipInfo.list.Length; i++) {
			tTypeObj = tObj.FindChild(string.Format("Sprite_0{0}", DataManager.instance.GdClassEquipInfo.list[i].id));
			if (tTypeObj == null) {
				continue;
			}
			
			if (DataManager.instance.GdClassEquipInfo.list[i].mainWeaponType == gdEquip.equipType 
			    || DataManager.instance.GdClassEquipInfo.list[i].subWeaponType == gdEquip.equipType) {
				tTypeObj.gameObject.SetActive(true);
			} else {
				tTypeObj.gameObject.SetActive(false);
			}
		}
		// Asks the grid to lay its children out again after their visibility changed.
		tObj.GetComponent<UIGrid>().repositionNow = true;
	}

	private void InitEquipIcon(GdEquip gdEquip, UdEquip udEquip)
	{
		Transform tObj = null;
		Transform tIconObj = null;

		UISprite sp = null;
		UILabel label = null;
		UI2DSprite sp2d = null;

		tObj = base.gameObject.transform.FindChild("Obj_ItemIcon");
		if (tObj == null) {
			Debug.LogError("Find Error!!!");
			return;
		}

		// The icon comes from the static record; the backing frame comes from the grade of the
		// user record.
		tIconObj = tObj.FindChild("Sprite_Icon");
		sp2d = tIconObj.GetComponent<UI2DSprite>();
		sp2d.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasEquip(gdEquip.objName);

		tIconObj = tObj.FindChild("Sprite_Back");
		sp2d = tIconObj.GetComponent<UI2DSprite>();
		// The grade is padded to two digits, so grade 3 loads "EpuitBack_03".
		sp2d.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasEquip(string.Format("EpuitBack_{0:00}", (int) udEquip.CallItemEquipData.equipGrade));
		
		
		// 장비 등급을 나타내는 별 Sprite
		tIconObj = tObj.FindChild("Sprite_Star");
		sp = tIconObj.GetComponent<UISprite>();
		sp.spriteName = GlobalFunc.GetInstance().GetEquipStar(gdEquip, udEquip);


		// 강화하기 레벨
		tIconObj = tObj.FindChild("Obj_Grade/Label_Grade");
		label = tIconObj.GetComponent<UILabel>();
		
		// The grade label is blank for an item with no enhancement and shows "+N" otherwise.
		if (udEquip.equipForce == 0) {
			label.text = string.Empty;
		} else {
			label.text = string.Format("+{0}", udEquip.equipForce);
		}
	}

	// option1~4, option potential skill
	private void InitEquipStatus(GdEquip gdEquip, UdEquip udEquip, GdEquip gdEquipCompare, UdEquip udEquipCompare)
	{
		Transform tTransform = null;
		int oriValue = 0;
		float oriValue2 = 0;
		float compareValue = 0;
		string strEquipValue = string.Empty;
		GdEquipGrade gdEquipGrade = DataManager.instance.GdEquipGradeInfo[(int) gdEquip.equipGrade];
		// 강화문구
		if (udEquip.equipForce == 0) {
			_labelForceCnt.text = string.Empty;
			_labelForceText.text = string.Empty;
		} else {
			_labelForceText.text = LocalizationManager.GT_Etc("86");
			if (udEquip.equipForce >= Global.MAX_EQUIP_ENCHANT)
				_labelForceCnt.text = "(Max)";
			else
				_labelForceCnt.text = string.Format("({0}/{1})", udEquip.equipForce, Global.MAX_EQUIP_ENCHANT);
		}

		string name = string.Empty;
		EquipType equipType = (EquipType) gdEquip.equipType;
		oriValue = udEquip.itemValue;
		if (gdEquipCompare.id != 0) {
			oriValue2 = (float)oriValue;
			compareValue = udEquipCompare.itemValue;
		}
		// The stat name follows the user record's valueType; any type not listed leaves the name
		// empty.
		switch (udEquip.valueType){
		case (int)ItemEquip.ItemType.Sword:
			name = LocalizationManager.GT_Etc("st_atk");
			break;
		case (int)ItemEquip.ItemType.Magic:
			name = LocalizationManager.GT_Etc("st_magic");
			break;
		case (int)ItemEquip.ItemType.Armor:
			name = LocalizationManager.GT_Etc("st_armor");
			break;
		case (int)ItemEquip.ItemType.MagicArmor:
			name = LocalizationManager.GT_Etc("st_resist");
			break;
		}
		// 배틀파워
		if (_powerNameLabel != null) {
			_powerNameLabel.text = name;
		}

		if(_powerLabel != null){
			// 표시 슷 셋팅
			strEquipValue = string.Format("{0:0}", oriValue);
			// The enhancement bonus is oriValue × forceValueRate / 10000 × equipForce. For example
			// 200, rate 500 and force 3 give 30, shown as "200[00ff00]+30".
			if (udEquip.equipForce != 0) {
			gdEquipGrade = DataManager.instance.GdEquipGradeInfo[(int) gdEquip.equipGrade];
			strEquipValue = string.Format("{0}[00ff00]+{1:#,##0.##}", oriValue, (oriValue * gdEquipGrade.forceValueRate / 10000.0f * udEquip.equipForce));
			}
			_powerLabel.text = string.Format("{0:0}", strEquipValue);
		}
		// 공격속도
		if (gdEquip.attackSpeed == 0) {
			_labelAtkSpeed.transform.parent.gameObject.SetActive(false);
		}
		else{
			_labelAtkSpeed.transform.parent.gameObject.SetActive(true);
			_labelAtkSpeed.text = gdEquip.attackSpeed.ToString();
		}
		
		// 5개 1칸
		List<string> strValues = new List<string>();
		List<double> fValues1 = new List<double>();
		List<double> fValues2 = new List<double>();

		CytaTec.StatBuffer statBufferBefore = new CytaTec.StatBuffer();
		udEquipCompare.AppendAttributeStats(statBufferBefore);

		CytaTec.StatBuffer statBufferAfter = new CytaTec.StatBuffer();
		// The item's attribute stats are gathered into a buffer, and GetStatus turns them into the
		// name and value list shown below.
		udEquip.AppendAttributeStats(statBufferAfter);

		List<DataManager.StatInfo> statInfos = new List<DataManager.StatInfo>();
		DataManager.instance.GetStatus(statBufferAfter, ref statInfos);

		gdEquipGrade = DataManager.instance.GdEquipGradeInfo[(int) gdEquip.equipGrade];

		// Rows are filled with a change of 0 up to the number of stats and the rest are hidden;
		// stats beyond the last row are not shown.
		for (int i = 0; i < _statusGroups.Length; ++i)
		{
			if (i < statInfos.Count)
			{
				_statusGroups[i].Set(statInfos[i].name, statInfos[i].value, 0);
			}
			else
			{
				_statusGroups[i].Hide();
			}
		}

		// Epic option text
		int[] ary = new int[] { udEquip.special01Id, udEquip.special02Id };
		UILabel label = null;
		UISprite sprite = null;
		string icon = string.Empty;

		// Two special slots; a slot's object is active only when its id is above 0, so _equipSkill
		// needs at least two entries.
		for (int i = 0; i < ary.Length; i++) {
			_equipSkill[i].transform.gameObject.SetActive(ary[i] > 0);
			if (ary[i] > 0)
			{
				EvriViaSkill skill = null;

				GdEquipSpecialAttrList gd = DataManager.instance.GdEquipSpecialAttrListInfo[ary[i]];
				// When skillTriggerData is null, an active slot keeps the text and icon it already
				// had.
				if (Global.skillTriggerData != null) {
					// An id missing from the skill table is logged and its slot is left unfilled,
					// but it stays visible.
					if(Global.skillTriggerData.TryGetValue(gd.skillId, out skill) == false){
						Debug.LogError(string.Format("table idx Error! {0}",gd.skillId));
						continue;
					}
					label = _equipSkill[i].transform.FindChild("Label_SkillName").GetComponent<UILabel>();
					label.text = skill == null ? string.Empty : string.Format("{0}", skill.GetName());
					
					sprite = _equipSkill[i].GetComponent<UISprite>();
					
					sprite.spriteName = skill.GetAttributeIconName();

					EvriViaUISkillExplainPopUpHandler onClickHandler = _equipSkill[i].GetComponent<EvriViaUISkillExplainPopUpHandler>();
					if (onClickHandler != null)
					{
						// The popup handler gets the skill id and 1.
						onClickHandler.Set(gd.skillId, 1);
					}
				}
			}
		}
	}

	public void InitEquipExplain(GdEquip gdEquip, UdEquip udEquip)
	{
		if (_priceLabel != null)
		{
			// The price comes from the grade table, so every item of one grade shows the same sell
			// cost.
			GdEquipGrade gdEquipGrade = DataManager.instance.GdEquipGradeInfo[(int)gdEquip.equipGrade];
			_priceLabel.text = string.Format("{0:#,##0}", gdEquipGrade.sellCost);
		}

		if (_itemId != null)
		{
			// The id text appears only in test builds and is blank otherwise.
			_itemId.text = EvriViaConfiguration.isTestBuild ? "id : " + gdEquip.id : string.Empty;
		}
	}

	/// <summary>
	/// For each child of Obj_ItemSubStatus, the child's own UILabel is the name and its Label_Value
	/// child is the value. A child with any other name is logged, but the group is still added.
	/// When Obj_ItemSubStatus is missing the array is empty and no sub-stat row is filled.
	/// </summary>
	void _FindWidgets()
	{
		_foundWidgets = true;

		const string ITEM_SUB_STATUS = "Obj_ItemSubStatus";

		Transform widget = null;
		List<StatusWidgetGroup> statusGroups = new List<StatusWidgetGroup>();

		widget = transform.Find(ITEM_SUB_STATUS);
		if (widget != null)
		{
			for (int i = 0; i < widget.childCount; ++i)
			{
				Transform element = widget.GetChild(i);
				
				if (element != null)
				{
					StatusWidgetGroup statusGroup = new StatusWidgetGroup();
					statusGroup.nameLabel = element.GetComponent<UILabel>();

					foreach (Transform childElement in element)
					{
						switch (childElement.name)
						{
						case "Label_Value":
							statusGroup.valueLabel = childElement.GetComponent<UILabel>();
							break;

						default:
							Debug.LogError("Error : " + childElement.name);
							break;
						}
					}

					statusGroups.Add (statusGroup);
				}
			}
		}

		_statusGroups = statusGroups.ToArray();
	}

	// 닫기 버튼
	private void OnBtnEventClose(GameObject button)
	{
		EvriViaUI tUI = null;
		// When the panel is active, both the compare panel and the info panel are hidden through
		// the center panel; Back runs on the center panel in every case.
		if (base.gameObject.activeInHierarchy)
		{
			tUI = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center);
			((EvriViaPanelCenter)tUI).HideUI(EvriViaPanelCenter.KIND.HERO_COMPARE_EQUIP);
			((EvriViaPanelCenter)tUI).HideUI(EvriViaPanelCenter.KIND.HERO_EQUIP_INFO);
		}

		tUI = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center);
		tUI.Back();
	}

	// 장착하기 클릭
	public void OnClickEventEquip(GameObject btn)
	{
		// Plays the click sound, then hands off to RequestHeroEquipItem.
		SoundManager.PlaySFX("Click");
		// 서버에 장착 통신
		RequestHeroEquipItem();
	}

	/// <summary>
	/// 장비 해제 사용안함.
	/// </summary>
	public void OnUnmountEquip(GameObject btn)
	{
		Debug.LogError("장비 해제 사용안함");
	}

	// 판매 하기
	private void OnClickItemSell(GameObject btn)
	{
		SoundManager.PlaySFX("Click");

		// Asks to confirm selling a count of "1"; only the yes answer goes on to OkHandeler, and
		// no does nothing.
		EvriViaUIManager.Inst.ShowPopup(string.Format(LocalizationManager.GT_Etc("inven_sell_all"), "1"), LocalizationManager.GT_Etc("yes"), (action) => 
		{
			OkHandeler();
		}, LocalizationManager.GT_Etc("no"), null);
	}
	private void OkHandeler()
	{
		// Items of EPIC grade or higher need a second confirmation. The indexer expects equipSeq
		// to still be in UdEquipInfo.
		if (DataManager.instance.UdEquipInfo[equipSeq].grade >= (int)ItemGrade.EPIC)
		{
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("inven_sell_epic_notice"), LocalizationManager.GT_Etc("yes"), (action) => 
			{
				RequestItemSell();
			}, LocalizationManager.GT_Etc("no"), null);
		}
		else
		{
			RequestItemSell();
		}
	}

	// 강화하기
	private void OnClickStrengthen(GameObject btn)
	{
		SoundManager.PlaySFX("Click");

		UdEquip udEquip;
		// The record is read fresh here, so the enhancement level checked is the current one
		// rather than the one shown when the panel opened.
		if (DataManager.instance.UdEquipInfo.TryGetValue(equipSeq, out udEquip) == false) {
			Debug.LogError("KeyValue Error!");
			return;
		}

		// At the maximum level a notice is shown and the panel stays open.
		if (Global.MAX_EQUIP_ENCHANT <= udEquip.equipForce) {
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1034"));
			return;
		}

		// 강화창 화면 이동
		OnBtnEventClose(null);
		// The info panel is closed first. EquipSeq is then set before InitData, so the upgrade
		// screen starts with this item.
		EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_ItemUpgrade, false);
		((EvriViaStrength)ui).EquipSeq = equipSeq;
		ui.InitData();
	}

	// 판매
	private void RequestItemSell()
	{
		NetworkManager.SellEquip(DataManager.instance.UdUserInfo.sNo, equipSeq, (req, res) => 
		{
			NetworkManager.SellEquipResult result = res.GetData<NetworkManager.SellEquipResult>();
			
			// Code "0" means success. The gold is taken from the server's reply, and the local
			// record is removed before the gold bar and an open inventory are refreshed. The panel
			// then closes and new missions are checked; any other code goes to APIError.
			if ("0".Equals(result.Code))
			{
				// 데이터 업데이트
				SoundManager.PlaySFX("Snd_SE_Get_Gold");

				DataManager.instance.UdUserInfo.userGold = result.userGold;

				// 판매된 장비는 즉시 지움
				DataManager.instance.RemoveUdEquip(equipSeq);

				EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
				((EvriViaCommonTopUI)ui).RefreshGold(true);

				ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Inventory);
				if (ui != null && ui.gameObject.activeSelf)
				{
					((Inventory)ui).RemoveItem(null,true);
				}

				this.OnBtnEventClose(null);
				EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);
			}
			else
			{
				NetworkManager.APIError(result.Code, string.Empty);
			}
		});
	}

	/// <summary>
	/// 장착.
	/// </summary>
	private void RequestHeroEquipItem()
	{
	}
}
