/*
 * Details sub-view that compares the unit in a party slot (fromSeq) with a candidate unit (toSeq).
 * It fills two hero slot icons and three tab panels (stats, skills, equipment), which are given
 * this view through detailsView. Switch applies the replacement through the parent UI and returns
 * to the party view. Disabling the view clears the hero list's selection and the party's selected
 * unit.
 */
using System;
using System.Linq;
using UnityEngine;

public class EvriViaPartyManagementUIDetails : EvriViaPartyManagementUI.SubViewBase {
	public UIToggle[] toggles;
	public EvriViaPartyManagementUIDetailsStatsInfo objStatsInfo;
	public EvriViaPartyManagementUIDetailsSkillInfo objSkillInfo;
	public EvriViaPartyManagementUIDetailsEquipInfo objEquipInfo;
	public GameObject fromSlotPos;
	public GameObject toSlotPos;
	public UIButton   switchButton;

	public int  slotNumber { get; private set; }
	public long fromSeq    { get; private set; }
	public long toSeq      { get; private set; }

	private EvriViaHeroSlot _slotPrefab;
	private EvriViaHeroSlot _fromSlot;
	private EvriViaHeroSlot _toSlot;

	public void Init(int slotNumber, long fromSeq, long toSeq) {
		// Comparing a unit with itself is treated as having no candidate.
		if (fromSeq == toSeq)
			toSeq = 0L;

		if (_slotPrefab == null)
			_slotPrefab = EvriViaResourceManager.Load<EvriViaHeroSlot>("UI/Icon/Obj_HeroSlot_S");

		this.slotNumber = slotNumber;
		this.fromSeq    = fromSeq;
		this.toSeq      = toSeq;

		// The icons are created once from the prefab and reused on later Init calls.
		if (_fromSlot == null)
			_fromSlot = NGUITools.AddChild(fromSlotPos, _slotPrefab.gameObject).GetComponent<EvriViaHeroSlot>();
		if (_toSlot == null)
			_toSlot = NGUITools.AddChild(toSlotPos, _slotPrefab.gameObject).GetComponent<EvriViaHeroSlot>();

		if (fromSeq != 0L) {
			_fromSlot.gameObject.SetActive(true);
			_fromSlot.Set(fromSeq, false, true);
		}
		else {
			_fromSlot.gameObject.SetActive(false);
		}
		if (toSeq != 0L) {
			_toSlot.gameObject.SetActive(true);
			_toSlot.Set(toSeq, false, true);
		}
		else {
			_toSlot.gameObject.SetActive(false);
		}

		// Switching needs both a slot unit and a candidate.
		switchButton.isEnabled = fromSeq != 0L && toSeq != 0L;

		// The equipment panel's Init reads fromSeq and toSeq through detailsView, so the links are
		// set before the Init calls.
		objStatsInfo.detailsView = this;
		objSkillInfo.detailsView = this;
		objEquipInfo.detailsView = this;


		objStatsInfo.Init();
		objSkillInfo.Init();
		objEquipInfo.Init();

	}

	public void OnEnable() {
		// Each opening resets to the first tab; notify false keeps the toggle handlers from
		// firing.
		objStatsInfo.gameObject.SetActive(true);
		objSkillInfo.gameObject.SetActive(false);
		objEquipInfo.gameObject.SetActive(false);
		for (int i = 0; i < toggles.Length; i++)
			toggles[i].Set(i == 0, notify: false);
	}

	public void OnDisable() {
		// parentUI is null after the parent's _Hide, and no cleanup is attempted then.
		if (parentUI == null)
			return;
		var cellData = parentUI.heroListView.selectedHeroCellData;
		if (cellData != null) {
			cellData.focus = false;
			parentUI.heroListView.grid.UpdateCellData(cellData.Index);
			parentUI.heroListView.selectedHeroCellData = null;
		}
		parentUI.partyManageView.SelectUnitInParty(0L);
	}

	public void Switch() {
		SoundManager.PlaySFX("Click");
		parentUI.ReplacePartyMember(this.partyNumber, this.fromSeq, this.toSeq);
		parentUI.detailsView.gameObject.SetActive(false);
		parentUI.partyManageView.gameObject.SetActive(true);
		parentUI.partyManageView.Refresh();
		if (parentUI.heroListView.selectedHeroCellData != null) {
			parentUI.heroListView.selectedHeroCellData.focus = false;
			parentUI.heroListView.selectedHeroCellData = null;
		}
		parentUI.heroListView.Refresh();
	}

	public void OnDestroy() {
		objStatsInfo.detailsView = null;
	}
}
