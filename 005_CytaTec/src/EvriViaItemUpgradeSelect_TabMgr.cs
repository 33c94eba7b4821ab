/*
 * Switches between a unit list (tab 0) and an equipment list (tab 1), creating each panel on first
 * use. It also shows a floating equipment panel whose upgrade button forwards to the select
 * window. _nowTabIdx survives between InitData calls, so reopening restores the last tab.
 * _panelEquip is created on the first icon click and hidden on every tab change. Callbacks reach
 * the select window through a UI manager lookup.
 */
using UnityEngine;

public class EvriViaItemUpgradeSelect_TabMgr : EvriViaUI {

	public UIToggle[] _toggle;
	
	private EvriViaPanelUnitList _panelUnitList;
	private EvriViaPanelEquipList _panelEquipList;
	
	EvriViaEquipPanel _panelEquip;
	private int _nowTabIdx;	
	
	/// <summary>
	/// Returns true only when the panel exists and is visible, which lets Back spend one press on
	/// closing it.
	/// </summary>
	public bool HideEquipPanel()		{
		if(_panelEquip != null && _panelEquip.gameObject.activeSelf){
			_panelEquip.Hide();
			return true;
		}
		return false;
	}
	
	// Use this for initialization
	public override void InitData () {
		base.InitData ();
		
		for(int i=0; i<_toggle.Length; ++i){
			// Copies the index because every closure would otherwise share i and see its final
			// value, _toggle.Length.
			int idx=i;
			UIEventListener.Get (_toggle[i].gameObject).onClick = delegate (GameObject go) {	
				this.OnClickTab(idx);
			};
		}
		
		// Restores the remembered tab without a click sound; _nowTabIdx starts at 0, so the first
		// open shows the unit list.
		OnClickTab (_nowTabIdx, false);
		
		if(_panelEquip != null)
			_panelEquip.SetActive (false);


		Init ();
	}

	void Init()		{

	}
	
	void OnClickTab (int tabIdx, bool isPlaySfx = true)	{
		if(isPlaySfx){
			SoundManager.PlaySFX ("Snd_UI_Button_Click");
		}
		
		if(_panelEquip != null)
			_panelEquip.Hide();
		
		_nowTabIdx = tabIdx;
		
		// 유닛 리스트 탭 ==============================
		// 리스트 생성
		if(_panelUnitList == null)		_panelUnitList = GlobalFunc.CreatePanelUnitList (this.gameObject, new Vector3());
		// Each panel is active only for its own index: tabIdx 1 turns the unit list off and the
		// equipment list on, and any index other than 0 or 1 hides both.
		_panelUnitList.SetActive (tabIdx == 0);
		// Callbacks and InitData are applied only to the visible list, so the hidden one is not
		// refreshed.
		if(_panelUnitList.gameObject.activeSelf) {
			_panelUnitList.onClickUnitSlot = this.OnClickUnitSlot;
			_panelUnitList.IsGuideButton = true;
			_panelUnitList.onClickGuide = this.OnClickGuide;
			_panelUnitList.InitData();
		}
		
		// 장비 리스트 탭 ====================
		// 리스트 생성
		if(_panelEquipList == null)		_panelEquipList = GlobalFunc.CreatePanelEquipList (this.gameObject, new Vector3());
		_panelEquipList.SetActive (tabIdx == 1);
		if(_panelEquipList.gameObject.activeSelf) {
			_panelEquipList.EquipListType = EvriViaPanelEquipList.ListType.EquipUpgrade;
			_panelEquipList.onClickEquipIcon = this.OnClickEquipIcon;
			_panelEquipList.TextNoEquip = LocalizationManager.GT_Etc("1059");
			_panelEquipList.IsSortBtnActive = false;
			_panelEquipList.InitData();
		}else{
			this.HideEquipPanel();
		}
	}
	
	void OnClickUnitSlot(long unitSeq)		{
		EvriViaItemUpgradeSelect ui = EvriViaUIManager.Inst.GetUI<EvriViaItemUpgradeSelect> (EvriViaUIManager.Kind.Obj_ItemUpgradeSelect);
		ui.OnClickUnitSeq (unitSeq);
	}
	
	void OnClickEquipIcon(long equipSeq)	{		
		// Parented to this object's parent at a fixed offset, so the panel sits beside the tab
		// content.
		if(_panelEquip == null)
			_panelEquip = GlobalFunc.CreateEquipPanel (this.gameObject.transform.parent.gameObject, new Vector3(-316,-26,0));
		// Settings are reapplied on every click, so the same panel is reinitialized and shown for
		// the newly chosen equipSeq.
		_panelEquip.onBtnClick = this.OnClickUpgrade;
		_panelEquip.BtnType = EvriViaEquipPanel.BTN_TYPE.EquipUpgrade;
		_panelEquip.FrameType = EvriViaEquipPanel.FRAME_TYPE.EquipUpgrade;
		_panelEquip.PanelDepth = 12;
		_panelEquip.EquipSeq = equipSeq;
		_panelEquip.InitData ();
		_panelEquip.SetActive (true);
	}
	
	void OnClickUpgrade(long equipSeq)		{
		EvriViaItemUpgradeSelect ui = EvriViaUIManager.Inst.GetUI<EvriViaItemUpgradeSelect> (EvriViaUIManager.Kind.Obj_ItemUpgradeSelect);
		ui.OnClickUpgrade (equipSeq);
	}
	
	void OnClickGuide()		{
		GlobalFunc.ShowRENRELIAWebView ("http://guide.example/info/detail?docid="+10069293+"&page="+1, LocalizationManager.GT_Etc("menu_notification_webview"));
	}
}
