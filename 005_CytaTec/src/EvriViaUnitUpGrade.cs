/*
 * Raises a unit's grade by consuming a second copy of the same unit, either through two tabs or
 * through an upgrade button. The SelectUnit tab lists candidate units: enchant at the maximum, and
 * grade below both the unit's maximum and 5. Clicking a candidate records selectUnitSeq, loads it
 * into _unitUpgrade_Info and switches to the MaterialUnit tab. That tab lists other copies with
 * the same id and grade that are not the leader, the delegate or a party member, and picking one
 * fills the material slots. OnClickUpgrade checks gold, grade, the chosen material and rune stock,
 * then GradeUpUnit calls the server and refreshes local data on success. Slot objects are pooled
 * between _list and _listTemp instead of being destroyed.
 */
using System.Collections.Generic;
using MsgPack.Serialization;
using MsgPack;
using System;
using UnityEngine;

public class EvriViaUnitUpGrade : EvriViaUI
{
	/// <summary>
	/// Slots shown in the grid; DeleteUnitSlot moves them to _listTemp.
	/// </summary>
	private List<EvriViaHeroSlot> _list = new List<EvriViaHeroSlot> ();

	/// <summary>
	/// Hidden slots waiting for reuse by CreateUnitSlot.
	/// </summary>
	List<EvriViaHeroSlot> _listTemp = new List<EvriViaHeroSlot> ();

	private Sortbutton sortbuttonTemp;

	public EvriViaUnitUpGrade_Info _unitUpgrade_Info;
	public EvriViaHeroSlot _goHeroSlotResource;
	public UIGrid _gridHeroSlot;
	public UIScrollView _scrollViewHeroslot;
	public UILabel labelMsg;
	public UIToggle[] toggleUnit; //선택유닛, 재료유닛
	public EvriViaHeroSlot[] materialUnitSlot;
	public UILabel[] labelMaterial;

	EvriViaHeroSlot _selectedSlot = null; //유닛랩
	EvriViaHeroSlot selectedMaterialUnit = null; //재료유닛

	long selectUnitSeq = 0;
	public enum UnitTab
	{
		SelectUnit = 0,
		MaterialUnit,
		End
	}
	UnitTab unitTab;

	/// <summary>
	/// Creates the sort button from a prefab under this object on first access, then returns the
	/// same instance.
	/// </summary>
	public Sortbutton _sortbutton 
	{
		get{
			if (this.sortbuttonTemp == null) {
				GameObject prefab = Resources.Load ("UI/Common/Obj_AlignButton") as GameObject;
				prefab = NGUITools.AddChild (gameObject, prefab);
				prefab.transform.localPosition = new Vector3 (455, 145, 0);
				sortbuttonTemp = prefab.GetComponent<Sortbutton> ();
			}
			return this.sortbuttonTemp; 
		}
		set{ this.sortbuttonTemp = value; }
	}
	public override void InitData()
	{
		base.InitData();
		_selectedSlot = null;
		selectUnitSeq = 0;
		// Vector3.back is (0,0,-1), so this places the panel at z = -1000.
		gameObject.transform.localPosition = Vector3.back * 1000;
		_sortbutton.onClick = OnClickSortButton;
		for (int i = 0; i < toggleUnit.Length; i++) {
			// The for-loop variable is shared across iterations, so each closure needs its own
			// copy of the index.
			int idx = i;
			UIEventListener.Get (toggleUnit[i].gameObject).onClick = delegate(GameObject go) {
				_OnClickUnitTab ((UnitTab)idx);
			};
			// Starts with only the first toggle on, matching the SelectUnit tab set in Init.
			toggleUnit[i].Set(i == 0, true);
		}
		Init ();
		// Init builds the unit list before the info panel's slot is initialised.
		_unitUpgrade_Info.InitSlot ();
	}

	private EvriViaHeroSlot CreateUnitSlot(GameObject goParent)
	{
		EvriViaHeroSlot script = null;
		// Reuses the last pooled slot when one exists; only an empty pool creates a new child from
		// _goHeroSlotResource.
		if (_listTemp.Count != 0) {
			int index = _listTemp.Count - 1;
			script = _listTemp [index];
			_listTemp.Remove (script);
		} else {
			GameObject go = NGUITools.AddChild (goParent, _goHeroSlotResource.gameObject);
			script = go.GetComponent<EvriViaHeroSlot> ();
		}
		if(script.gameObject.activeSelf == false)
		{
			script.gameObject.SetActive(true);
		}
		_list.Add (script);
		return script;
	}
	private void DeleteUnitSlot()
	{
		for (int i = 0; i < _list.Count; i++) {
			_list[i].gameObject.SetActive(false);
			_listTemp.Add(_list[i]);
		}
		_list.Clear ();
	}
	private void Reposition(bool isSelect)
	{
		// Alphabetic sorting orders slots by GameObject name, which is why slot names are built by
		// _sortbutton.GetObjName.
		_gridHeroSlot.sorting = UIGrid.Sorting.Alphabetic;
		_gridHeroSlot.onReposition = delegate() {
			// After each reposition, the scroll view returns to its start position.
			_scrollViewHeroslot.ResetPosition ();
		};
		_gridHeroSlot.Reposition ();
		_gridHeroSlot.repositionNow = true;
	}

	public override void Back ()
	{
		base.Back ();
		Hide ();
	}
	public override void Hide ()
	{
    	base.Hide();
		SoundManager.PlaySFX ("WindowClose");
		// Returns every slot to the pool so the next InitData can reuse them.
		DeleteUnitSlot ();
		EvriViaHeroMgr_UIMenu ui = EvriViaUIManager.Inst.GetUI<EvriViaHeroMgr_UIMenu>(EvriViaUIManager.Kind.HeroSide);
		if(ui != null){
			ui.ActiveBlackLayer(true);
		}
	}

	/// <summary>
	/// Returns the material area to empty: hint labels shown, previous material unfocused and
	/// cleared, material slots hidden.
	/// </summary>
	private void InitSelectMaterialSlot()
	{
		for (int i = 0; i < labelMaterial.Length; i++) {
			labelMaterial[i].gameObject.SetActive(true);
		}
		if (selectedMaterialUnit != null) {
			selectedMaterialUnit.focus = false;
			selectedMaterialUnit.Refresh();
			selectedMaterialUnit = null;
		}
		for (int i = 0; i < materialUnitSlot.Length; i++) {
			materialUnitSlot[i].gameObject.SetActive(false);
		}
	}

	private void Init()
	{
		unitTab = UnitTab.SelectUnit;
		InitSelectMaterialSlot ();
		DeleteUnitSlot ();
		CreateUnitSlot ();
	}

	private void CreateUnitSlot()
	{
		EvriViaHeroSlot slot = null;
		int cnt = 0;
		foreach (var unit in DataManager.instance.UdUnitInfo)
		{
			UdUnit ud = unit.Value;
			if(ud.unitEnchant != Global.MAX_UNIT_ENCHANT)//초월 유닛이 아니면 제외
			{
				continue;
			}
			// Example: with unitMaxGrade 6, a grade-5 unit passes this check but is skipped by the
			// grade-5 limit below.
			if(ud.unitGrade >= ud.gdUnit.unitMaxGrade){
				continue;
			}
			if (ud.unitGrade >= 5) {
				continue;
			}
			bool isParty = EvriViaUserSettings.IsPartyMember(ud.unitSeq);
			slot = CreateUnitSlot (_gridHeroSlot.gameObject);
			slot.name = _sortbutton.GetObjName(ud, ud.gdUnit, ud.unitId != 0, isParty);
			// Restores focus on the already chosen unit when the list is rebuilt.
			slot.focus = selectUnitSeq == unit.Key ? true : false;
			slot.Set(unit.Key, isParty, true);
			UIEventListener.Get (slot.gameObject).onClick = delegate(GameObject goTemp) {
				OnClickUnitslot(goTemp);
			};
			cnt++;
		}
		Reposition (true);
		// Scrolling is enabled only for more than three slots.
		_scrollViewHeroslot.enabled = cnt > 3;

		// With no candidates the info panel is hidden and the no-unit message is shown instead.
		_unitUpgrade_Info.transform.parent.gameObject.SetActive(cnt != 0);
		labelMsg.gameObject.SetActive(cnt == 0);
		labelMsg.text = LocalizationManager.GT_Etc("limit_nounit");
	}
 
	private void CreateMaterialUnitSlot()
	{
		int cnt = 0;
		// The target comes from the info panel, which OnClickUnitslot sets before this list is
		// built.
		UdUnit unit = DataManager.instance.UdUnitInfo[_unitUpgrade_Info.UnitSeq];
		int unitId = unit.unitId;
		long uLeader = DataManager.instance.UdUserInfo.userLeaderUnit;
		long uDelegate = DataManager.instance.UdUserInfo.userDelegateUnit;
		foreach (var temper in DataManager.instance.UdUnitInfo) {
			if (temper.Value.unitSeq == unit.unitSeq) {//유닛승급 대상은 제외
				continue;
			}
			if (temper.Value.unitId != unitId) { //유닛 번호가 다르면 제외
				continue;
			}
			if (temper.Value.unitGrade != unit.unitGrade) { //등급이 다르면 제외
				continue;
			}
			if (temper.Value.unitEnchant != 5) { //초월유닛이 아니면 제외
				continue;
			}
			if (temper.Value.unitSeq == uLeader) {//리더 유닛
				continue;
			}
			if (temper.Value.unitSeq == uDelegate) {//대표 유닛
				continue;
			}

			bool isParty = EvriViaUserSettings.IsPartyMember (temper.Value.unitSeq);

			if(isParty)
			{
				continue;
			}
			EvriViaHeroSlot heroSlot = CreateUnitSlot(_gridHeroSlot.gameObject);
			UdUnit ud = temper.Value;
			heroSlot.name = _sortbutton.GetObjName(ud, ud.gdUnit, ud.unitId != 0, isParty);
			heroSlot.focus = false;
			heroSlot.Set((long)temper.Key, isParty, true);
			// heroSlot is declared inside the loop, so each delegate captures its own slot.
			UIEventListener.Get (heroSlot.gameObject).onClick = delegate(GameObject goTemp)
			{
				_OnClickUnitMaterial(heroSlot);
			};
			cnt++;
		}
		Reposition (false);
		_scrollViewHeroslot.enabled = cnt > 3;
		labelMsg.gameObject.SetActive(cnt == 0);
		labelMsg.text = LocalizationManager.GT_Etc("limit_no_material");
	}

	void _OnClickUnitMaterial(EvriViaHeroSlot heroSlot)
	{
		// Equipped units need confirmation before being used as material; cancel does nothing.
		if (heroSlot.unit.IsEquip ()) {
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("unit_temper_warning_msg"), LocalizationManager.GT_Etc("yes"), delegate(EvriViaUIPopup.Result okAction){
				AddMaterial(heroSlot);
			}, LocalizationManager.GT_Etc("cancel"), delegate(EvriViaUIPopup.Result cancel) {
			});
		} else {
			AddMaterial(heroSlot);
		}
	}

	/// <summary>
	/// Only one material is held: the previous one is unfocused first, and every material slot
	/// shows the same chosen unit.
	/// </summary>
	void AddMaterial(EvriViaHeroSlot heroSlot)
	{
		InitSelectMaterialSlot ();
		selectedMaterialUnit = heroSlot;
		selectedMaterialUnit.focus = true;
		selectedMaterialUnit.Refresh ();
        
		for (int i = 0; i < materialUnitSlot.Length; i++) {
			materialUnitSlot [i].gameObject.SetActive (true);
			materialUnitSlot [i].Set (heroSlot.unitSeq, false, true);
		}
		for (int i = 0; i < labelMaterial.Length; i++) {
			labelMaterial[i].gameObject.SetActive(false);
		}
	}
	void _OnClickUnitTab(UnitTab tab)
	{
		// Clicking the current tab does nothing.
		if (unitTab == tab) {
			return;
		}
		switch (tab) {
		case UnitTab.SelectUnit:
			DeleteUnitSlot ();
			InitSelectMaterialSlot ();
			CreateUnitSlot ();
			break;
		case UnitTab.MaterialUnit:
			// Without a chosen unit, the toggles snap back to the first tab, a popup is shown and
			// unitTab stays unchanged.
			if (selectUnitSeq == 0) {
				for (int i = 0; i < toggleUnit.Length; i++) {
					toggleUnit [i].Set (i == 0, true);
				}
				EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("unit_pleaseselect"));
				return;
			}
			DeleteUnitSlot ();
			InitSelectMaterialSlot ();
			CreateMaterialUnitSlot ();
			break;
		default:
			Debug.LogError(tab);
			break;
		}
		this.unitTab = tab;
		for (int i = 0; i < toggleUnit.Length; i++) {
			toggleUnit[i].Set(i == (int)tab, true);
		}
	}
	
	/// <summary>
	/// Moves focus to the clicked slot, loads that unit into the info panel, then switches to the
	/// material list.
	/// </summary>
	void OnClickUnitslot(GameObject go, bool isPlaySfx = true)
	{
		if (isPlaySfx)
		{
			SoundManager.PlaySFX ("Snd_UI_Button_Click");
		}
		EvriViaHeroSlot curScript = go.GetComponent<EvriViaHeroSlot>();
		if(_selectedSlot != null && _selectedSlot != curScript)
		{
			_selectedSlot.focus = false;
			_selectedSlot.Refresh();
		}
		_selectedSlot = curScript;
		_selectedSlot.focus = true;
		_selectedSlot.Refresh();
		selectUnitSeq = _selectedSlot.unitSeq;
		_unitUpgrade_Info.UnitSeq = _selectedSlot.unitSeq;
		_unitUpgrade_Info.InitData ();

		_OnClickUnitTab (UnitTab.MaterialUnit);
	}

	/// <summary>
	/// Renames every slot with its sort key and repositions, so the grid's alphabetic sort yields
	/// the new order.
	/// </summary>
	void OnClickSortButton()
	{
		bool isUnit = false;
		UdUnit udUnit;
		GdUnit gdUnit;
		EvriViaHeroSlot slot = null;
		for (int i = 0; i < _list.Count; i++) {
			slot = _list[i].GetComponent<EvriViaHeroSlot>();
			DataManager.instance.UdUnitInfo.TryGetValue(slot.unitSeq, out udUnit);
			gdUnit = DataManager.instance.GdUnitInfo [udUnit.unitId];
			isUnit = udUnit.unitId == 0 ? false : true;
			_list[i].name = _sortbutton.GetObjName(udUnit, gdUnit, isUnit);
		}
		Reposition (unitTab == UnitTab.SelectUnit);
	}

	/// <summary>
	/// Checks run in order: chosen unit, gold, grade cap, chosen material, then the button's rune
	/// cost and the stock for it; any failure shows a popup and stops.
	/// </summary>
	public void OnClickUpgrade(GameObject go)
	{
		long unitSeq = _unitUpgrade_Info.UnitSeq;
		SoundManager.PlaySFX ("Snd_UI_Button_Click");
		if (unitSeq == 0) {
			EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("unit_pleaseselect"));
			return;
		}
		UdUnit ud = DataManager.instance.UdUnitInfo [unitSeq];
		GdUnit gd = ud.gdUnit;
		GdUnitGradeCost gdCost = GdUnitGradeCost.GetGdUnitGradeCost(ud.GetClassType(), ud.unitGrade);
		List<long> itemSeq = new List<long> ();
		List<int> itemCount = new List<int> ();
		int runeType = 0;
		if (gdCost.costGold > DataManager.instance.UdUserInfo.userGold) {
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1006"));//골드부족
			return;
		}
		if(ud.unitGrade >= gd.unitMaxGrade) {
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1010"));
			return;
		}
		if(selectedMaterialUnit == null) {
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("limit_please_select"));
			return;
		}
		// The button name chooses payment: Top pays the grade's material list with runeType 0, Bot
		// pays the universal rune count with runeType 99.
		switch (go.name) {
		case "Obj_ButtonUpgradeTop":
			runeType = 0;
			int[] rId = gdCost.GetMaterialId ();
			int[] rCount = gdCost.GetMaterialCount();
			if(rId[0] == 0 || rCount[0] == 0)
			{
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("limit_error"));
				return;
			}
			// Entries are read up to the first zero id or count; ids [a, b, 0] give two required
			// items.
			for (int i = 0; i < rId.Length; i++)
			{
				if(rId[i] == 0 || rCount[i] == 0)
				{
					break;
				}
				itemSeq.Add (rId[i]);
				itemCount.Add (rCount[i]);
			}
			break;
		case "Obj_ButtonUpgradeBot":
			if(gdCost.allRuneCount == 0)
			{
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("limit_error"));
				return;
			}
			runeType = 99;
			itemSeq.Add (Global.UniversalRune);
			itemCount.Add (gdCost.allRuneCount);
			break;
		default :
			Debug.LogError (go.name);
			break;
		}
		UdItem udItem;
		for (int i = 0; i < itemSeq.Count; i++) {
			// Each required item must be in the inventory with at least the required count.
			if(DataManager.instance.UdItemInfo.TryGetValue(itemSeq[i], out udItem) == false || udItem.itemCount < itemCount[i])
			{
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1011"));//룬 없다.
				return;
			}
		}
		GradeUpUnit (runeType);
	}
	
	public void OnClickGuide()
	{
		GlobalFunc.ShowRENRELIAWebView("http://guide.example/wv/info/detail?docid=10069291", LocalizationManager.GT_Etc("menu_notification_webview"));
	}
	void GradeUpUnit(int runeType)
	{
		long unitSeq = _unitUpgrade_Info.UnitSeq;
		// Sends the target and the material to the server; the handler runs when the response
		// arrives.
		NetworkManager.GradeUpUnit(DataManager.instance.UdUserInfo.sNo, unitSeq, selectedMaterialUnit.unitSeq, runeType, new NetworkManager.APIHandler((req, res)=>{
			NetworkManager.GradeUpUnitResult result = res.GetData<NetworkManager.GradeUpUnitResult>();
			// Code "0" means success; any other code goes to APIError and no local data changes.
			if(result.Code.Equals("0")){
				SoundManager.PlaySFX ("Snd_SE_Get_Gold");
				DataManager.instance.UdUserInfo.userGold = result.userGold;
				EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
				((EvriViaCommonTopUI)ui).RefreshGold(true);
				// Stores the upgraded unit and deletes the consumed material from local data.
				DataManager.instance.UpdateUdUnitInfo(result.udUnit, true);
				DataManager.instance.RemoveUdUnit(selectedMaterialUnit.unitSeq);
				ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroManagementList);
				if(ui != null && ui.gameObject.activeSelf == true)
				{
					EvriViaUnitList unitList = (EvriViaUnitList)ui;
					unitList.RefreshUnit(unitSeq);
				}
				for (int i = 0; i < result.udItem.Length; i++) {
					// Returned items overwrite the inventory entries keyed by itemId.
					DataManager.instance.UdItemInfo[result.udItem[i].itemId] = result.udItem[i];
				}
				// InitData rebuilds the SelectUnit list with nothing chosen; the loop below
				// refreshes the upgraded unit's slot only if it still qualifies for the list.
				InitData();
				_unitUpgrade_Info.InitSlot();
				for (int i = 0; i < _list.Count; i++) {
					if(_list[i].unitSeq == unitSeq)
					{
						_list[i].Refresh();
						break;
					}
				}
				string msg = string.Empty;
				UdUnit ud = DataManager.instance.UdUnitInfo [unitSeq];
				// Adds the max-grade note once the unit reaches its unitMaxGrade.
				if (ud.unitGrade < ud.gdUnit.unitMaxGrade) {
					msg = LocalizationManager.GT_Etc ("unit_upgrade_success");
				} else {
					msg = string.Format ("{0}\n{1}", LocalizationManager.GT_Etc ("unit_upgrade_success"), LocalizationManager.GT_Etc ("limit_max"));
				}
				EvriViaUIManager.Inst.ShowPopup(msg);
				EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);
			    Reposition(unitTab == UnitTab.SelectUnit);
			    // Clears the material only after the list has been rebuilt, so the next upgrade
			    // needs a new pick.
			    selectedMaterialUnit = null;
			}else{
				NetworkManager.APIError(result.Code);
			}
		}));
	}
}
