/*
 * Lists every unit the player owns in a reusable grid and lets the player pick one to place in a
 * party slot or to compare. EvriViaPartyManagementUIHeroList builds one cell per unit key in
 * DataManager, sorts the cells by the sort button's name key, and refreshes each cell's joined and
 * X marks before pushing them into the grid. EvriViaPartyManagementUIHeroListSlot is the grid
 * cell. Clicking it toggles the shared selection and may open the details view. Its nested
 * _Draggable clones the cell while dragging, and dropping it on a party slot either assigns the
 * unit or opens the details view to compare it with the unit already in that slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 카드 융합창에서 카드 리스트를 관리하는 스크립트
/// </summary>
public class EvriViaPartyManagementUIHeroList : EvriViaPartyManagementUI.SubViewBase
{
	private Sortbutton sortbuttonTemp = null;
	/// <summary>
	/// The button is created on first access from a Resources prefab, added under this object at a
	/// fixed local position, and cached; setting the property to null causes another button to be
	/// created on the next access.
	/// </summary>
	public Sortbutton sortButton
	{
		get
		{
			if (sortbuttonTemp == null)
			{
				GameObject go = Resources.Load("UI/Common/Obj_AlignButton") as GameObject;
				GameObject button = NGUITools.AddChild(this.gameObject, go);
				button.transform.localPosition = new Vector3(157, 249, 0);
				sortbuttonTemp = button.GetComponent<Sortbutton>();
			}

			return sortbuttonTemp;
		}
		set
		{
			sortbuttonTemp = value;
		}
	}
	public UIReuseScrollView scrollView = null;
	public UIReuseGrid grid = null;
	public UILabel amountLabel = null;

	/// <summary>
	/// A hidden template cell, built once from the large hero slot prefab, that the grid copies for
	/// each visible row.
	/// </summary>
	EvriViaPartyManagementUIHeroListSlot _reuseSlotPrefab = null;
	List<EvriViaHeroSlot_ReuseCell.CellData> _heroCellDatas = new List<EvriViaHeroSlot_ReuseCell.CellData>();
	public List<EvriViaHeroSlot_ReuseCell.CellData> heroCellDatas
	{
		get { return _heroCellDatas; }
	}
	public long selectedUnitSeq
	{
		get
		{
			// Returns 0 when nothing is selected, which is the same value used elsewhere for "no
			// unit".
			return ((selectedHeroCellData != null) ? selectedHeroCellData.unitSeq : 0);
		}
	}
	public EvriViaHeroSlot_ReuseCell.CellData selectedHeroCellData { get; set; }

	public void Init()
	{
		if (_reuseSlotPrefab == null)
		{
			EvriViaHeroSlot prefab = EvriViaResourceManager.Load<EvriViaHeroSlot>("UI/Icon/Obj_HeroSlot_L");
			_reuseSlotPrefab = NGUITools.AddChild(this.gameObject, prefab.gameObject).AddComponent<EvriViaPartyManagementUIHeroListSlot>();
			_reuseSlotPrefab.name = prefab.name;
			_reuseSlotPrefab.gameObject.SetActive(false);
		}

		// Selection and cells are rebuilt from scratch on every Init, so the cell objects from any
		// earlier list are discarded.
		selectedHeroCellData = null;
		_heroCellDatas.Clear();

		grid.m_ScrollViewPrefab = _reuseSlotPrefab.gameObject;
		// The grid is initialised only once; later calls reuse it and only replace its items in
		// Refresh.
		if (grid.IsInit() == false)
		{
			grid.InitData(null);
		}

		sortButton.onClick = SortViaSortButton;

		foreach (long unitSeq in DataManager.instance.UdUnitInfo.Keys)
		{
			EvriViaHeroSlot_ReuseCell.CellData cellData = new EvriViaHeroSlot_ReuseCell.CellData(unitSeq);
			_heroCellDatas.Add(cellData);
		}
		// Sorting also assigns Index and calls Refresh, so the grid is filled by this call.
		SortViaSortButton();
		scrollView.ResetPosition();
	}

	public void SortViaSortButton()
	{
		for (int i = 0; i < _heroCellDatas.Count; ++i)
		{
			UdUnit udUnit = DataManager.instance.GetUdUnit(_heroCellDatas[i].unitSeq);
			GdUnit gdUnit = udUnit.gdUnit;
			// Each cell's name is overwritten with the sort key the sort button produces for that
			// unit, and the list is then ordered by plain string comparison of those keys.
			_heroCellDatas[i].name = sortButton.GetObjName(udUnit, gdUnit, true, false);
		}

		_heroCellDatas.Sort((a, b) => {
			return a.name.CompareTo(b.name);
		});

		for (int i = 0; i < _heroCellDatas.Count; ++i)
		{
			// Index must match the cell's position in the sorted list, because clicks call
			// grid.UpdateCellData(selectedCell.Index).
			_heroCellDatas[i].Index = i;
		}

		Refresh();
	}

	public void Refresh()
	{
		// The grid is cleared and refilled from _heroCellDatas in list order, so Refresh needs no
		// re-sort and keeps the current order.
		long[] partyMembers = parentUI.GetPartyMembers(partyNumber);

		grid.ClearItem(false);
		for (int i = 0; i < _heroCellDatas.Count; ++i)
		{
			long unitSeq = _heroCellDatas[i].unitSeq;
			_heroCellDatas[i].isJoined = EvriViaUserSettings.IsPartyMember(partyMembers, unitSeq);

			if (parentUI.isDimensionMode == true)
			{
				UdDimensionUnit ddUnit = DataManager.instance.GetUdDimensionUnit(unitSeq);
				// In dimension mode, a unit is X-marked only when its isAlive value is "N"; a null
				// value counts as "Y", so that unit is not marked.
				_heroCellDatas[i].markX = (ddUnit.isAlive ?? "Y").Equals("N");
			}
			else
			{
				_heroCellDatas[i].markX = false;
			}

			grid.AddItem(_heroCellDatas[i]);
		}

		grid.UpdateAllCellData();

		// The label reads owned count over the capacity of the user's current unit inventory, for
		// example 37/100.
		amountLabel.text = string.Format("{0}/{1}", _heroCellDatas.Count, DataManager.instance.GdUnitInvenInfo[DataManager.instance.UdUserInfo.unitInvenId].maxCount);
	}
}

/// <summary>
/// 카드 융합창에서 카드 리스트의 슬롯의 역할을 하는 스크립트
/// </summary>
public class EvriViaPartyManagementUIHeroListSlot : EvriViaHeroSlot_ReuseCell
{
	class _Draggable : UIDragDropItem
	{
		public EvriViaPartyManagementUIHeroList parentUI;

		bool _hover = false;
		long _unitSeq = 0;
		UIReuseDragScrollView _reuseDragScrollView = null;
		EvriViaHeroSlot _heroSlotS = null;
		bool _isClone = false;

		protected override void Awake()
		{
			base.Awake();

			// Dragging starts as horizontal only and drags a clone rather than the cell itself, so
			// the list stays in place.
			restriction = Restriction.Horizontal;
			cloneOnDrag = true;

			EvriViaPartyManagementUIHeroListSlot parentScript = GetComponent<EvriViaPartyManagementUIHeroListSlot>();
			if (parentScript.cellData != null && parentScript.cellData.markX == true)
			{
				// An X-marked cell starts with dragging disabled; UpdateData keeps this flag in
				// step when the cell is reused for other data.
				this.enabled = false;
			}
		}

		protected override void OnClone(GameObject original)
		{
			base.OnClone(original);

			EvriViaPartyManagementUIHeroListSlot compOri = original.GetComponent<EvriViaPartyManagementUIHeroListSlot>();
			if (compOri != null)
			{
				// The clone records the dragged unit from the original cell, because drop handling
				// reads _unitSeq and not the clone's own cell data.
				_unitSeq = compOri.cellData.unitSeq;
			}

			EvriViaPartyManagementUIHeroListSlot compHere = GetComponent<EvriViaPartyManagementUIHeroListSlot>();
			compHere.slot.focus = false;
			compHere.slot.isJoined = false;
			compHere.slot.Refresh();

			if (_heroSlotS == null)
			{
				EvriViaHeroSlot prefab = EvriViaResourceManager.Load<EvriViaHeroSlot>("UI/Icon/Obj_HeroSlot_S");
				_heroSlotS = NGUITools.AddChild(this.gameObject, prefab.gameObject).GetComponent<EvriViaHeroSlot>();
			}
			// Colliders on the small preview are disabled so it cannot become the hovered or drop
			// surface under the pointer.
			Collider[] cols = _heroSlotS.GetComponentsInChildren<Collider>();
			foreach (Collider col in cols)
			{
				col.enabled = false;
			}
			_heroSlotS.gameObject.SetActive(false);
			_heroSlotS.unitSeq = _unitSeq;
			_heroSlotS.Refresh();
			// The preview is scaled up to make up for the 0.48 scale that _SetHover applies to the
			// clone.
			_heroSlotS.transform.localScale = Vector3.one * 1.6666f;

			TweenAlpha.Begin(this.gameObject, 0.16f, 0.66f);

			// Only a clone follows the pointer and reacts to hover; the original cell keeps this
			// flag false.
			_isClone = true;
		}

		protected override void OnDragDropStart()
		{
			base.OnDragDropStart();

			if (_reuseDragScrollView == null)
			{
				_reuseDragScrollView = GetComponent<UIReuseDragScrollView>();
			}
			if (_reuseDragScrollView != null)
			{
				// Scrolling is switched off while dragging so the drag does not also move the
				// list; OnDragDropEnd switches it back on.
				_reuseDragScrollView.enabled = false;
			}
		}

		protected override void OnDragDropEnd()
		{
			base.OnDragDropEnd();

			if (_reuseDragScrollView != null)
			{
				_reuseDragScrollView.enabled = true;
			}
		}

		protected override void Update()
		{
			base.Update();

			if (mDragging && _isClone == true)
			{
				Vector3 destLocalPos = UICamera.lastWorldPosition;
				destLocalPos = transform.parent.InverseTransformPoint(destLocalPos);
				destLocalPos.z = 0;
				// The clone eases toward the pointer at a rate of deltaTime times 10. Once it is
				// within 2 units (squared distance 4), it snaps to the pointer so the easing does
				// not go on forever.
				if ((transform.localPosition - destLocalPos).sqrMagnitude > 4)
				{
					transform.localPosition = Vector3.Lerp(transform.localPosition, destLocalPos, Time.deltaTime * 10);
				}
				else
				{
					transform.localPosition = destLocalPos;
				}
			}
		}

		protected override void OnDrag(Vector2 delta)
		{
			base.OnDrag(delta);

			GameObject go = UICamera.hoveredObject;
			bool newHover = false;
			// A target counts as a party slot only if its parent's name starts with
			// "Obj_PartySlot" and the target is either the empty frame or a small hero slot.
			if (go != null && go.transform.parent != null && go.transform.parent.name.StartsWith("Obj_PartySlot"))
			{
				bool isSprite_IconFrame = go.name.Equals("Sprite_IconFrame");
				bool isObj_HeroSlot_S = go.name.StartsWith("Obj_HeroSlot_S");
				newHover = (isSprite_IconFrame || isObj_HeroSlot_S);
			}
			_SetHover(newHover);
		}

		protected override void OnDragDropRelease(GameObject surface)
		{
			if (surface != null && surface.transform.parent != null && surface.transform.parent.name.StartsWith("Obj_PartySlot"))
			{
				bool isSprite_IconFrame = surface.name.Equals("Sprite_IconFrame");
				bool isObj_HeroSlot_S = surface.name.StartsWith("Obj_HeroSlot_S");

				int slotNumber = 0;
				// The slot number is the text after the prefix, so a parent named "Obj_PartySlot3"
				// gives 3; if the suffix is not a number, the drop does nothing.
				if (int.TryParse(surface.transform.parent.name.Remove(0, "Obj_PartySlot".Length), out slotNumber))
				{
					EvriViaPartyManagementUIHeroListSlot myScript = GetComponent<EvriViaPartyManagementUIHeroListSlot>();
					EvriViaPartyManagementUI parentUI = myScript.parentUI.parentUI;
					EvriViaPartyManagementUIPartyManage partyManageView = parentUI.partyManageView;

					if (isSprite_IconFrame)
					{
						EvriViaPartyManagementUIHeroList heroListView = parentUI.heroListView;

						// 카드를 슬롯에 넣을 때
						if (partyManageView.selectedUnitSeq == this._unitSeq)
						{
							// If the party view had this same unit selected, that selection is
							// cleared before the unit is moved into the new slot.
							partyManageView.SelectUnitInParty(0);
						}
						parentUI.SetPartyMember(myScript.parentUI.partyNumber, this._unitSeq, slotNumber);
						if (heroListView.selectedHeroCellData != null)
						{
							heroListView.selectedHeroCellData.focus = false;
							heroListView.selectedHeroCellData = null;
						}
						partyManageView.Refresh();
						heroListView.Refresh();
					}
					else if (isObj_HeroSlot_S)
					{
						EvriViaHeroSlot heroSlot = surface.GetComponent<EvriViaHeroSlot>();
						if (heroSlot != null && heroSlot.unitSeq != _unitSeq)
						{
							long[] arr;
							arr = this.parentUI.parentUI.PartyMembers;
							for (int i = 0; i < arr.Length; ++i)
							{
								// Slot numbers are 1-based, so array entry i belongs to slot i +
								// 1. The target slot is skipped because its unit is the one being
								// replaced.
								if (slotNumber == i + 1)
								{
									continue;
								}

								if (arr[i] == 0)
								{
									continue;
								}

								UdUnit udUnit1 = DataManager.instance.UdUnitInfo[arr[i]];
								UdUnit udUnit2 = DataManager.instance.UdUnitInfo[_unitSeq];
								// The dragged unit is refused if another occupied slot already
								// holds a unit with the same base unit id. In that case the base
								// release still runs before returning.
								if (udUnit1.gdUnit.id == udUnit2.gdUnit.id)
								{
									EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("party_unit_put_error")
										, null, null);
									base.OnDragDropRelease(surface);
									return;
								}
							}

							EvriViaPartyManagementUIDetails details = parentUI.detailsView;

							partyManageView.gameObject.SetActive(false);
							details.gameObject.SetActive(true);
							// Dropping onto an occupied slot does not swap units directly. It
							// opens the details view with the slot number, the unit already there
							// as "from", and the dragged unit as "to".
							details.Init(slotNumber, heroSlot.unitSeq, _unitSeq);
						}
					}
				}
			}

			base.OnDragDropRelease(surface);
		}

		void _SetHover(bool newHover)
		{
			// Hover visuals apply only to the clone, and only when the hover state actually
			// changes, so tweens are not restarted on every drag event.
			if (_isClone == false) return;
			if (_hover == newHover) return;
			_hover = newHover;

			if (_hover)
			{
				TweenAlpha.Begin(this.gameObject, 0.16f, 1);
				// On hover, the clone becomes fully opaque and shrinks while the small preview
				// fades in from 0; leaving the slot reverses this.
				TweenScale.Begin(this.gameObject, 0.16f, Vector3.one * 0.48f);

				if (_heroSlotS != null)
				{
					_heroSlotS.gameObject.SetActive(true);

					TweenAlpha twAlpha = TweenAlpha.Begin(_heroSlotS.gameObject, 0.16f, 1);
					twAlpha.from = 0;
					twAlpha.ResetToBeginning();
					twAlpha.SetOnFinished(() =>
					{
					});
					twAlpha.PlayForward();
				}
			}
			else
			{
				TweenAlpha.Begin(this.gameObject, 0.16f, 0.66f);
				TweenScale.Begin(this.gameObject, 0.16f, Vector3.one);

				if (_heroSlotS != null)
				{
					TweenAlpha twAlpha = TweenAlpha.Begin(_heroSlotS.gameObject, 0.16f, 0);
					twAlpha.SetOnFinished(() =>
					{
						// The preview is deactivated only after its fade-out finishes, so the fade
						// stays visible.
						_heroSlotS.gameObject.SetActive(false);
					});
				}
			}
		}
	}

	public EvriViaPartyManagementUIHeroList parentUI;
	_Draggable _dragDropScript = null;

	public void Start()
	{
		if (parentUI == null)
		{
			// parentUI may be set beforehand; otherwise it is taken from the nearest list above
			// this cell in the hierarchy.
			parentUI = GetComponentInParent<EvriViaPartyManagementUIHeroList>();
		}

		if (_dragDropScript == null)
		{
			// 드래그 컴포넌트
			_dragDropScript = GetComponent<_Draggable>();
			if (_dragDropScript == null)
			{
				// The drag component is added at runtime if the cell does not have one yet, and it
				// shares this cell's parentUI.
				_dragDropScript = gameObject.AddComponent<_Draggable>();
			}
			_dragDropScript.parentUI = this.parentUI;
		}

		UIEventListener.Get(this.gameObject).onClick = _OnClick;
	}

	public override void UpdateData(IReuseCellData data)
	{
		base.UpdateData(data);

		// X마크인 아이템은 드래그 불가능하게 한다.
		if (_dragDropScript != null)
		{
			// Cells are reused for different units, so drag permission is reset on every data
			// update.
			_dragDropScript.enabled = !cellData.markX;
		}
	}

	void _OnClick(GameObject go)
	{
		if (cellData == null)
		{
			// Clicks are ignored for cells with no data or with an X mark.
			return;
		}

		if (cellData.markX == true)
		{
			return;
		}

		// 사운드 재생
		SoundManager.PlaySFX("Click");

		EvriViaPartyManagementUI partyManageUI = parentUI.parentUI;
		EvriViaPartyManagementUIHeroList heroListView = partyManageUI.heroListView;
		EvriViaPartyManagementUIPartyManage partyManageView = partyManageUI.partyManageView;
		EvriViaPartyManagementUIDetails detailsView = partyManageUI.detailsView;

		// 미리 설정한 융합하기 상세창을 보여줌.
		EvriViaHeroSlot_ReuseCell.CellData selectedCell = parentUI.selectedHeroCellData;
		if (selectedCell != null)
		{
			selectedCell.focus = false;
			heroListView.grid.UpdateCellData(selectedCell.Index);
		}

		if ((selectedCell == null || selectedCell.unitSeq != cellData.unitSeq) && cellData.markX == false)
		{
			// 최근 선택된 카드 업데이트시킴
			selectedCell = cellData;

			selectedCell.focus = true;
			heroListView.selectedHeroCellData = selectedCell;
			heroListView.grid.UpdateCellData(selectedCell.Index);
		}
		else
		{
			parentUI.selectedHeroCellData = null;
		}

		// Comparison is attempted only while a party slot is selected and this click left the cell
		// focused.
		if (partyManageView.selectedUnitSeq != 0 && cellData.focus)
		{
			// The details view opens when the clicked unit differs from the selected party unit
			// and either shares its unitId or passes partyManageUI.isCheck against the current
			// party members.
			if (partyManageView.selectedUnitSeq != cellData.unitSeq &&
				(DataManager.instance.GetUdUnit(cellData.unitSeq).unitId == DataManager.instance.GetUdUnit(partyManageView.selectedUnitSeq).unitId ||
				partyManageUI.isCheck(partyManageUI.GetPartyMembers(partyManageUI.partyNumber), cellData.unitSeq)))
			{
				partyManageView.gameObject.SetActive(false);
				detailsView.gameObject.SetActive(true);
				int slotNumber = partyManageView.selectedSlotNumber;
				long fromUnit = partyManageView.selectedUnitSeq;
				long toUnit = cellData.unitSeq;
				if (fromUnit == toUnit || !cellData.focus)
					toUnit = 0;
				detailsView.Init(slotNumber, fromUnit, toUnit);
			}
			else
			{
				// Otherwise, both the party selection and this cell's focus are cleared, so
				// neither view keeps a half-made pairing.
				partyManageView.SelectUnitInParty(0);
				cellData.focus = false;
				heroListView.selectedHeroCellData = null;
				heroListView.grid.UpdateCellData(cellData.Index);
			}
		}
	}
}
