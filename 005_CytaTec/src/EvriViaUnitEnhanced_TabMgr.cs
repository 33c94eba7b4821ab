using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Unit enhance screen - tabs: tab 0 picks the unit to enhance, tab 1 checks the material units.
/// Every choice goes to EvriViaUnitEnhanced, which keeps the material slots and the gauge.
/// </summary>
public class EvriViaUnitEnhanced_TabMgr : EvriViaUI
{
	public UIToggle[] _toggle;

	EvriViaPanelUnitList _panelUnitList;
	EvriViaPanelUnitList _panelMaterialList;

	int _nowTabIdx;

	/// <summary>
	/// Material seqs checked through this panel, so Refresh can drop the ones the server spent.
	/// </summary>
	List<long> _listMaterial = new List<long>();

	EvriViaUnitEnhanced Parent
	{
		get { return NGUITools.FindInParents<EvriViaUnitEnhanced>(gameObject); }
	}

	public override void InitData()
	{
		base.InitData();

		// Each tab index is copied into its own local so every click handler keeps its own index.
		for (int i = 0; i < _toggle.Length; ++i)
		{
			int idx = i;
			UIEventListener.Get(_toggle[i].gameObject).onClick = (GameObject go) =>
			{
				OnClickTab(idx);
			};
		}

		// The screen drops its material slots on every InitData, so the checks start over too.
		_listMaterial.Clear();

		OnClickTab(_nowTabIdx, false);
	}

	/// <summary>
	/// Forgets the chosen unit; the screen opens on the unit tab again.
	/// </summary>
	public void InitUnitSeq()
	{
		_nowTabIdx = 0;
		_listMaterial.Clear();

		if (_panelUnitList != null)
		{
			_panelUnitList.InitUnitSeq();
		}
	}

	/// <summary>
	/// Unchecks a material (a tap on its slot in the screen's material row); the list panel calls
	/// back OnClickMaterialSlot, which takes it out of the screen.
	/// </summary>
	public void OnUnSelectUnit(long unitSeq)
	{
		if (_panelMaterialList != null && _panelMaterialList.gameObject.activeSelf)
		{
			_panelMaterialList.OnUnSelect(unitSeq);
		}
		else
		{
			OnClickMaterialSlot(unitSeq);
		}
	}

	/// <summary>
	/// After an enchant: materials the server spent are taken out of the screen, the chosen unit is
	/// shown again from its new data and the lists are rebuilt. A negative tabIdx keeps the current
	/// tab.
	/// </summary>
	public void Refresh(int tabIdx)
	{
		EvriViaUnitEnhanced parent = Parent;

		List<long> listSpent = _listMaterial.FindAll(seq => !DataManager.instance.UdUnitInfo.ContainsKey(seq));
		for (int i = 0; i < listSpent.Count; ++i)
		{
			_listMaterial.Remove(listSpent[i]);
			if (parent.IsMaterial(listSpent[i]))
			{
				parent.OnClickMaterialSlot(listSpent[i]);
			}
		}

		parent.SetUnitInfo();

		OnClickTab(tabIdx < 0 ? _nowTabIdx : tabIdx, false);
	}

	void OnClickTab(int tabIdx, bool isPlaySfx = true)
	{
		if (isPlaySfx)
		{
			SoundManager.PlaySFX("Snd_UI_Button_Click");
		}

		_nowTabIdx = tabIdx;

		// 강화할 유닛 목록
		if (_panelUnitList == null)
		{
			_panelUnitList = GlobalFunc.CreatePanelUnitList(gameObject);
		}
		_panelUnitList.SetActive(tabIdx == 0);
		if (_panelUnitList.gameObject.activeSelf)
		{
			_panelUnitList.CreateType = EvriViaPanelUnitList.CREATE_TYPE.UnitEnchant;
			_panelUnitList.IsSingleCheck = true;
			_panelUnitList.IsFirstSelect = false;
			_panelUnitList.IsGuideButton = true;
			_panelUnitList.onClickGuide = OnClickGuide;
			_panelUnitList.onClickUnitSlot = OnClickUnitSlot;
			_panelUnitList.InitData();
		}

		// 재료 유닛 목록: party members and the chosen unit are never offered.
		if (_panelMaterialList == null)
		{
			_panelMaterialList = GlobalFunc.CreatePanelUnitList(gameObject);
		}
		_panelMaterialList.SetActive(tabIdx == 1);
		if (_panelMaterialList.gameObject.activeSelf)
		{
			_panelMaterialList.CreateType = EvriViaPanelUnitList.CREATE_TYPE.PartyExcept;
			_panelMaterialList.JumpUnitSeq = Parent.SelectUnitSeq;
			_panelMaterialList.IsSingleCheck = false;
			_panelMaterialList.IsFirstSelect = false;
			_panelMaterialList.IsGuideButton = false;
			_panelMaterialList.onClickUnitSlot = OnClickMaterialSlot;
			_panelMaterialList.InitData();

			// The rebuilt slots come unchecked; the materials already in the screen are checked
			// again without calling back.
			for (int i = 0; i < _listMaterial.Count; ++i)
			{
				EvriViaHeroSlot slot = _panelMaterialList.GetUnitSlot(_listMaterial[i]);
				if (slot != null)
				{
					slot.check = true;
					slot.Refresh();
				}
			}
		}
	}

	/// <summary>
	/// 강화할 유닛 선택시. A unit that was checked as a material stops being one.
	/// </summary>
	void OnClickUnitSlot(long unitSeq)
	{
		EvriViaUnitEnhanced parent = Parent;

		if (parent.IsMaterial(unitSeq))
		{
			_listMaterial.Remove(unitSeq);
			parent.OnClickMaterialSlot(unitSeq);
		}

		parent.OnClickUnitSlot(unitSeq);
	}

	/// <summary>
	/// 재료 유닛 체크/해제. Adding needs a chosen unit, fewer than five materials and a gauge that is
	/// not full; a refused check is taken back on the slot without calling back.
	/// </summary>
	void OnClickMaterialSlot(long unitSeq)
	{
		EvriViaUnitEnhanced parent = Parent;

		if (parent.IsMaterial(unitSeq))
		{
			_listMaterial.Remove(unitSeq);
			parent.OnClickMaterialSlot(unitSeq);
			return;
		}

		string refusal = null;
		if (parent.SelectUnitSeq == 0)
		{
			refusal = "unit_pleaseselect";
		}
		else if (!parent.IsCount() || !parent.IsGauge())
		{
			refusal = "limit_max";
		}

		if (refusal != null)
		{
			if (_panelMaterialList != null)
			{
				_panelMaterialList.OnUnSelect(unitSeq, false);
			}
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc(refusal));
			return;
		}

		_listMaterial.Add(unitSeq);
		parent.OnClickMaterialSlot(unitSeq);
	}

	void OnClickGuide()
	{
		GlobalFunc.ShowRENRELIAWebView(Global.URL_UNIT_ENCHANT_GUIDE, LocalizationManager.GT_Etc("menu_notification_webview"));
	}
}
