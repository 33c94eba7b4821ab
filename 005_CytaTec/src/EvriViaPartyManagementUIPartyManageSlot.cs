/*
 * Makes one party position interactive. It wraps the hero icon on the same object, turns taps into
 * selection changes on the owning party view, and adds a drag handler that swaps positions or
 * removes a unit. A tap while a different hero-list unit is also selected either opens the details
 * view for the pair or clears both selections. A drag remembers whether the slot was selected,
 * clears the selection while dragging, and restores it afterwards unless the unit was swapped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EvriViaPartyManagementUIPartyManageSlot : MonoBehaviour
{
    private EvriViaHeroSlot _slot;
    private _Draggable _dragDropScript;

    public EvriViaPartyManagementUIPartyManage parentUI;

    /// <summary>
    /// Looked up on first use and then cached.
    /// </summary>
    public EvriViaHeroSlot slot
    {
        get {
            if (_slot == null)
            {
                _slot = GetComponent<EvriViaHeroSlot>();
            }
            return _slot; }
    }

    public long seq
    {
        get { return slot.unitSeq; }
    }

    public bool check
    {
        get
        {
            return slot.check;
        }
        set
        {
            slot.check = value;
        }
    }

    /// <summary>
    /// 1-based position, set by the party view when it creates the slot.
    /// </summary>
    public int slotNumber
    {
        get; set;
    }

    public void Start()
    {
        // Uses the assigned parent view or finds the nearest one above in the hierarchy; the drag
        // handler gets the same reference.
        if (parentUI == null)
        {
            parentUI = GetComponentInParent<EvriViaPartyManagementUIPartyManage>();
        }
        if (_dragDropScript == null)
        {
            _dragDropScript = GetComponent<_Draggable>();
            if (_dragDropScript == null)
            {
                _dragDropScript = gameObject.AddComponent<_Draggable>();
            }
            _dragDropScript.parentUI = parentUI;
        }
        UIEventListener.Get(gameObject).onClick = _OnClick;
    }

    private void _OnClick(GameObject go)
    {
        SoundManager.PlaySFX("Click");
        // Tapping the selected slot clears the selection; tapping another slot selects its unit.
        if (parentUI.selectedSlot != this)
        {
            parentUI.SelectUnitInParty(slot.unitSeq);
        }
        else
        {
            parentUI.SelectUnitInParty(0L);
        }
        EvriViaHeroSlot heroSlot = go.GetComponent<EvriViaHeroSlot>();
        //-- EvriViaPartyManagementUI
        EvriViaPartyManagementUI uiRoot = parentUI.parentUI;
        long partyManageUISeq = parentUI.selectedUnitSeq;
        long heroListUISeq = uiRoot.heroListView.selectedUnitSeq;
        // Acts further only when both a party unit and a hero-list unit are selected.
        if (partyManageUISeq != 0L && heroListUISeq != 0L)
        {
            if (uiRoot.heroListView.selectedUnitSeq != partyManageUISeq)
            {
                // If both units have the same unit id, or isCheck returns true for the hero-list
                // unit against the current party, the party view is hidden and the details view
                // opens with this position and both seqs. Any other pair clears both selections.
                if (DataManager.instance.GetUdUnit(partyManageUISeq).unitId == DataManager.instance.GetUdUnit(uiRoot.heroListView.selectedUnitSeq).unitId ||
                    uiRoot.isCheck(uiRoot.GetPartyMembers(uiRoot.partyNumber), uiRoot.heroListView.selectedUnitSeq))
                {
                    uiRoot.partyManageView.gameObject.SetActive(false);
                    uiRoot.detailsView.gameObject.SetActive(true);

                    uiRoot.detailsView.Init(slotNumber, parentUI.selectedSlot.seq, uiRoot.heroListView.selectedUnitSeq);
                }
                else
                {
                    parentUI.SelectUnitInParty(0L);
                    uiRoot.heroListView.selectedHeroCellData.focus = false;
                    uiRoot.heroListView.grid.UpdateCellData(uiRoot.heroListView.selectedHeroCellData.Index);
                    uiRoot.heroListView.selectedHeroCellData = null;
                }
            }
            else
            {
                // When the same unit is selected in both places, both selections are cleared.
                parentUI.SelectUnitInParty(0L);
                uiRoot.heroListView.selectedHeroCellData.focus = false;
                uiRoot.heroListView.grid.UpdateCellData(uiRoot.heroListView.selectedHeroCellData.Index);
                uiRoot.heroListView.selectedHeroCellData = null;
            }
        }
    }

    /// <summary>
    /// Drag handler for a slot icon: a drop on another party position swaps the two, and a drop
    /// elsewhere at least 200 units from the start removes the unit.
    /// </summary>
    class _Draggable : UIDragDropItem
    {
        private Vector3 _fromPos = Vector3.zero;

        public EvriViaPartyManagementUIPartyManage parentUI;
        private EvriViaPartyManagementUIPartyManageSlot _slotScript;

        private bool _prevIsCheck;

        private bool _alpha = false;

        /// <summary>
        /// Squared threshold for 200 units, compared against sqrMagnitude so no square root is
        /// needed.
        /// </summary>
        private const float RELEASE_RANGE_SQR = 200f*200f;

        protected override void OnDragDropStart()
        {
            base.OnDragDropStart();
            _fromPos = this.transform.localPosition;
            _slotScript = GetComponent<EvriViaPartyManagementUIPartyManageSlot>();
            // Remembers whether this slot was selected so the selection can be restored after the
            // drop.
            _prevIsCheck = _slotScript.parentUI.selectedSlot == _slotScript;
            _slotScript.parentUI.SelectUnitInParty(0L);
        }
        protected override void OnDrag(Vector2 delta)
        {
            base.OnDrag(delta);
            Vector3 nowPos = this.transform.localPosition;
            float distanceSqr = (_fromPos - nowPos).sqrMagnitude;
            GameObject hoveredObject = UICamera.hoveredObject;
            if (hoveredObject != null && hoveredObject.transform.parent != null && hoveredObject.transform.parent.name.StartsWith("Obj_PartySlot"))
            {
                // Hovering any party position counts as zero distance, which keeps the icon opaque
                // where a drop would swap.
                distanceSqr = 0f;
            }

            // Fades to half alpha once the icon is dragged past the threshold, and back to full
            // alpha when it comes back within it.
            if (!_alpha && distanceSqr >= RELEASE_RANGE_SQR)
            {
                _alpha = true;
                TweenAlpha.Begin(gameObject, 0.166f, 0.5f);
            }
            else if (_alpha && distanceSqr < RELEASE_RANGE_SQR)
            {
                _alpha = false;
                TweenAlpha.Begin(gameObject, 0.166f, 1.0f);
            }
        }
        protected override void OnDragDropRelease(GameObject surface)
        {
            UICamera.Notify(this.gameObject, "OnPress", false);
            if (surface != null && surface.transform.parent != null && surface.transform.parent.name.StartsWith("Obj_PartySlot"))
            {
                bool isBg = surface.name.Equals("Sprite_IconFrame");
                int toParentNum;
                // The target number comes from the parent's name after the Obj_PartySlot prefix,
                // e.g. Obj_PartySlot3 gives 3.
                if (int.TryParse(surface.transform.parent.name.Remove(0, "Obj_PartySlot".Length), out toParentNum))
                {
                    // A drop on this slot's own frame background does nothing; any other target
                    // swaps, and a swap skips restoring the selection.
                    if (!isBg || _slotScript.slotNumber != toParentNum)
                    {
                        _slotScript.parentUI.SwapSlots(_slotScript.slotNumber, toParentNum);
                        _slotScript.parentUI.Refresh();

                        _slotScript.parentUI.parentUI.heroListView.Refresh();
                        _prevIsCheck = false;
                    }
                }
            }
            else
            {
                Vector3 nowPos = this.transform.localPosition;
                float distanceSqr = (_fromPos - nowPos).sqrMagnitude;
                // Away from a party position, only a drop at least 200 units from the start
                // removes the unit; shorter drops just redraw.
                if (distanceSqr >= RELEASE_RANGE_SQR)
                {
                    _slotScript.parentUI.ReleaseUnitAtSlot(_slotScript.slotNumber);
                }
                _slotScript.parentUI.Refresh();
                _slotScript.parentUI.parentUI.heroListView.Refresh();
            }
            // The icon always snaps back to its start position at full alpha, because the redraw
            // places the units.
            this.transform.localPosition = _fromPos;
            TweenAlpha.Begin(gameObject, 0.166f, 1.0f);
            if (_prevIsCheck)
            {
                _slotScript.parentUI.SelectUnitInParty(_slotScript.seq);
            }
            base.OnDragDropRelease(surface);
        }
        protected override void OnDragDropEnd()
        {
            base.OnDragDropEnd();
            _slotScript = null;
        }
    }
}
