/*
 * Lets the player pick equipment to upgrade, with a tab manager switching between a unit list and
 * an equipment list. A unit picked in the tab manager comes back through OnClickUnitSeq and fills
 * an equipment info view. That view's button, or the tab manager's own equipment panel, opens the
 * upgrade window with the chosen equipment sequence. InitData must run before OnClickUnitSeq,
 * because that is where the info view is created.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaItemUpgradeSelect : EvriViaUI {

	public EvriViaItemUpgradeSelect_TabMgr _tabMgr;
	
	private GameObject _goIconResource;
	private EvriViaUnitEquipInfo _unitEquipInfo;
	private List<InventoryItemSlot> _list = new List<InventoryItemSlot> ();
	private List<InventoryItemSlot> _listTemp = new List<InventoryItemSlot> ();
	
	// Use this for initialization
	public override void InitData () {
		base.InitData ();
		
		if(_unitEquipInfo == null)	{
			// Created only once, so repeated InitData calls reuse the same view and its callback.
			_unitEquipInfo = GlobalFunc.CreateEquipInfo(this.gameObject, new Vector3());
			_unitEquipInfo.onClickEquipPanelBtn = OnBtnClickEquipPanel;
		}
		
		if(_goIconResource == null)		_goIconResource = Resources.Load("UI/Icon/Obj_AllIcon") as GameObject;
		
		// 탭 메니저 초기화
		_tabMgr.InitData ();
		
		// 버튼 리스너 등록
		Transform ts = null;
		ts = this.gameObject.transform.FindChild ("Obj_CloseBtn");
		// Closing goes through Back, so an open equipment panel is closed first instead of the
		// whole window.
		UIEventListener.Get (ts.gameObject).onClick = delegate (GameObject go) {	
			this.Back();
		};

	}
	
	public override void Hide ()	{
		base.Hide ();

		EvriViaUIInvenMenu ui = EvriViaUIManager.Inst.GetUI<EvriViaUIInvenMenu> (EvriViaUIManager.Kind.Inventory_InvenSide);
		// Restores the dimming layer of the inventory side menu, but only while that menu is still
		// shown.
		if (ui != null && ui.gameObject.activeSelf) {
			ui.ActiveBlackLayer(true);
		}
	}

	public override void Back ()	{
		base.Back();

		// Two-stage close: if the equipment panel was open, this press only closes it and the
		// window stays up.
		if(_tabMgr.HideEquipPanel()) {
			// 효과음
			SoundManager.PlaySFX("WindowClose");
			
		}else{
			// 효과음
			SoundManager.PlaySFX("WindowClose");

			this.Hide();
		}
	}
	
	public void OnClickUnitSeq(long unitSeq)	{
		_unitEquipInfo.Set (unitSeq, EvriViaEquipPanel.BTN_TYPE.EquipUpgrade);
	}
	
	void OnBtnClickEquipPanel (long equipSeq)			{
		EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_ItemUpgrade, false);
		((EvriViaStrength)ui).EquipSeq = equipSeq;
		ui.InitData ();
	}
	
	public void OnClickUpgrade(long equipSeq)			{
		EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_ItemUpgrade, false);
		((EvriViaStrength)ui).EquipSeq = equipSeq;
		ui.InitData ();
	}
}
