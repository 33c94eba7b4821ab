/*
 * Equipment tab of the details view. For the slot unit and for the candidate it shows four equip
 * positions in a fixed order: main weapon, sub weapon and two protective slots. A position shows a
 * lock label when the unit's grade is below that position's opening grade and nothing is equipped.
 * It shows an item icon, created lazily, when something is equipped. Clicking the icon opens the
 * equipment info panel.
 */
using UnityEngine;

public class EvriViaPartyManagementUIDetailsEquipInfo : MonoBehaviour {
	public EvriViaPartyManagementUIDetails detailsView;

	// 레이아웃 정보
	public GameObject   objSwitchBeforeInfo;
	public GameObject   objSwitchAfterInfo;
	public GameObject[] fromEquipSlots;
	public GameObject[] toEquipSlots;
	public GameObject   imgArrow;

	// 런타임 정보
	private InventoryItemSlot[] _fromSlots = new InventoryItemSlot[4];
	private InventoryItemSlot[] _toSlots   = new InventoryItemSlot[4];

	public void Init() {
		var fromSeq   = detailsView.fromSeq;
		var toSeq     = detailsView.toSeq;
		var slotPrefab = EvriViaResourceManager.Load<InventoryItemSlot>("UI/Icon/Obj_AllIcon");

		objSwitchBeforeInfo.SetActive(fromSeq != 0L);
		if (fromSeq != 0L)
			_Set(fromSeq, fromEquipSlots, _fromSlots, slotPrefab);
		// The candidate side and its arrow appear only when a candidate exists.
		objSwitchAfterInfo.SetActive(toSeq != 0L);
		imgArrow.SetActive(toSeq != 0L);
		if (toSeq != 0L)
			_Set(toSeq, toEquipSlots, _toSlots, slotPrefab);
	}

	private void _Set(long unitSeq, GameObject[] equipSlotPos, InventoryItemSlot[] equipSlots, InventoryItemSlot slotPrefab) {
		var udUnit = DataManager.instance.GetUdUnit(unitSeq);
		var udEquips = new UdEquip[] {
			DataManager.instance.GetUdEquipOfUnit(unitSeq, UdEquipDummyType.MainWeapon),
			DataManager.instance.GetUdEquipOfUnit(unitSeq, UdEquipDummyType.SubWeapon),
			DataManager.instance.GetUdEquipOfUnit(unitSeq, UdEquipDummyType.Protective1),
			DataManager.instance.GetUdEquipOfUnit(unitSeq, UdEquipDummyType.Protective2)
		};
		// Opening grade per position, in the same order as udEquips: the weapons use 0 and the
		// protective slots use UNIT_ACC_OPEN_GRADE.
		var grades = new int[] {
			0, //MainWeapon
			0, //SubWeapon
			Global.UNIT_ACC_OPEN_GRADE[0], //Prtectiv1Acce
			Global.UNIT_ACC_OPEN_GRADE[1]  //Protective2Acce
		};
		for (int i = 0; i < udEquips.Length; i++) {
			UdEquip udEquip = udEquips[i];
			Transform obj_ItemIconLock = equipSlotPos[i].transform.Find("Obj_ItemIconLock");
			if (obj_ItemIconLock != null) {
				// The lock shows only if the grade is too low and the position is empty; an item
				// already equipped there hides it.
				if (udUnit.unitGrade < grades[i] && udEquip.equipSeq == 0) {
					obj_ItemIconLock.gameObject.SetActive(true);
					UILabel label = obj_ItemIconLock.GetComponentInChildren<UILabel>();
					if (label != null) {
						// Opening grades above 5 use the fixed text "298", while lower ones are
						// formatted into "unit_skillLimit".
						if (grades[i] > 5) {
							label.text = LocalizationManager.GT_Etc("298");
						}
						else {
							label.text = string.Format(LocalizationManager.GT_Etc("unit_skillLimit"), grades[i]);
						}
					}
				}
				else {
					obj_ItemIconLock.gameObject.SetActive(false);
				}
			}

			if (equipSlots[i] == null) {
				equipSlots[i] = NGUITools.AddChild(equipSlotPos[i].gameObject, slotPrefab.gameObject).GetComponent<InventoryItemSlot>();
				equipSlots[i].SetSize(90);
			}

			// Icons for empty positions are hidden but kept for reuse.
			equipSlots[i].gameObject.SetActive(udEquip.equipSeq != 0L);
			if (udEquip.equipSeq != 0L) {
				equipSlots[i].SetItem(udEquip);

				// udEquip is declared inside the loop, so each click handler keeps its own
				// equipment record.
				equipSlots[i].onClick = () => {
					// Callbacks
					EvriViaUIManager.Inst.ShowLoadingIndicator();
					// The loading indicator covers the async panel load and is hidden in its
					// callback.
					EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.Panel_Center, ui => {
						EvriViaUIManager.Inst.HideLoadingIndicator();

						var panel = (EvriViaPanelCenter)ui;
						panel.AllHide();

						var equipInfoUI = (EvriViaPanelHeroEquipInfo)panel.ShowSubPanel(EvriViaPanelCenter.KIND.HERO_EQUIP_INFO, true);
						equipInfoUI.NowBtnType = EvriViaPanelHeroEquipInfo.BTN_TYPE.BTN_04;
						equipInfoUI.InitVariables(udEquip.equipId, udEquip.equipSeq, 0, true, false, false, 0, 0, true, "601");
						equipInfoUI.InitData();

						equipInfoUI.transform.localPosition = new Vector3(0, -30, -500);
					});
				};
			}
		}
	}
}
