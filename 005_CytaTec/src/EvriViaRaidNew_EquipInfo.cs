/*
 * Lays out three stacked icon sections (equipment, material and consumable) and slides the panel
 * along x between 0 and 445 at y -87. Init runs once per instance: empty sections have their
 * parent deactivated, non-empty grids are repositioned, and each later section is moved down by
 * the height of a section above it. ShowEffect and HideEffect replace any running tween, and
 * HideEffect hides the panel when the slide-out ends. Clicking an equipment icon opens the central
 * panel's hero equipment info.
 */
using UnityEngine;

public class EvriViaRaidNew_EquipInfo : EvriViaUI {

	//	Set
	public Transform	_parentEquip;
	public Transform	_parentMaterial;
	public Transform	_parentConsume;
	public GameObject	_goAllIcon;

	//	Element
	private int			_stageID;
	private bool		_isInit;
	private GoTween		_tween;
	private Vector3		_vStartPos = new Vector3(0f, -87, 0);
	private Vector3		_vEndPos = new Vector3(445f, -87, 0);

	public int StageID
	{
		get
		{
			return _stageID;
		}
		
		set
		{
			_stageID = value;
		}
	}

	public override void InitData()
	{
		base.InitData ();

		Init();
	}
	
	public void ShowEffect()
	{
		if(_tween != null)
		{
			_tween.destroy();
		}
		
		_tween = GlobalFunc.GetInstance().AtoZ(gameObject, _vStartPos, _vEndPos, 0.3f, null, GoEaseType.BackOut);
	}
	
	public void HideEffect()
	{
		// An inactive panel is already hidden, so no slide-out is started.
		if(!gameObject.activeSelf)
			return;
		
		if(_tween != null)
		{
			_tween.destroy();
		}

		_tween = GlobalFunc.GetInstance().AtoZ(gameObject, _vEndPos, _vStartPos, 0.3f, delegate(AbstractGoTween complate) {
			Hide();
		}, GoEaseType.BackOut);
	}

	public override void Show()
	{
		base.Show ();
	}

	public override void Hide()
	{
		base.Hide ();
	}
	
	private void Init()
	{
		// The layout runs only once, so repeated InitData calls never shift the sections down a
		// second time.
		if(_isInit)
		{
			return;
		}
		_isInit = true;

		InitDropItem();

		if(_parentEquip.childCount != 0)
		{
			_parentEquip.GetComponent<UIGrid>().Reposition();
		}
		else
		{
			_parentEquip.parent.gameObject.SetActive(false);
		}

		int gridHeight = 0;
		Vector3 vPos = Vector3.zero;
		if(_parentEquip.transform.childCount != 0)
		{
			// Rows of three icons at 85 each, plus 55 for the header. For example, 7 icons give
			// 3 rows: 255 + 55 = 310. A partial row counts as a full row.
			gridHeight = ((int)_parentEquip.childCount + 2) / 3 * 85;
			gridHeight += 55;
		}

		if(_parentMaterial.childCount != 0)
		{
			_parentMaterial.GetComponent<UIGrid>().Reposition();

			vPos = _parentMaterial.parent.localPosition;
			// With no equipment icons, gridHeight stays 0 and the material section keeps its
			// position.
			_parentMaterial.parent.localPosition = new Vector3(vPos.x, vPos.y + (-gridHeight), 0f);
		}
		else
		{
			_parentMaterial.parent.gameObject.SetActive(false);
		}

		// The consumable offset uses only the material grid's height, or the equipment grid's
		// height when there are no materials. For example, 4 materials give (4+2)/3 = 2 rows, 170
		// + 55 = 225 down.
		gridHeight = 0;
		if(_parentMaterial.childCount != 0)
		{
			gridHeight = ((int)_parentMaterial.childCount + 2) / 3 * 85;
			gridHeight += 55;
		}
		else if(_parentEquip.childCount != 0)
		{
			gridHeight = ((int)_parentEquip.childCount + 2) / 3 * 85;
			gridHeight += 55;
		}

		if(_parentConsume.childCount != 0)
		{
			_parentConsume.GetComponent<UIGrid>().Reposition();

			vPos = _parentConsume.parent.localPosition;
			_parentConsume.parent.localPosition = new Vector3(vPos.x, vPos.y + (-gridHeight), 0f);
		}
		else
		{
			_parentConsume.parent.gameObject.SetActive(false);
		}
	}

	private void InitDropItem()
	{
	}

	private void OnClickItemIcon(InventoryItemSlot item)
	{
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Panel_Center);
		EvriViaPanelCenter center = (EvriViaPanelCenter)EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center);
		center.AllHide();

		Debug.LogError("OnClickItemIcon");
	}

	public void OnClickEquipIcon(InventoryItemSlot item)
	{
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Panel_Center);
		EvriViaPanelCenter center = (EvriViaPanelCenter)EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center);
		center.AllHide();
		
		// InitVariables must come before InitData, so the info panel builds from this item's id
		// with the BTN_04 button layout.
		EvriViaPanelHeroEquipInfo info = (EvriViaPanelHeroEquipInfo)center.ShowSubPanel(EvriViaPanelCenter.KIND.HERO_EQUIP_INFO);
		info.NowBtnType = EvriViaPanelHeroEquipInfo.BTN_TYPE.BTN_04;
		info.InitVariables(item.itemId, 0, 0, true, false, false, 0, 0, false, "601");
		info.InitData();
	}
}
