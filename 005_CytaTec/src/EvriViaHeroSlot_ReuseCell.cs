/*
 * Adapts EvriViaHeroSlot to a reusable scroll list. Each row's state lives in a CellData, and when
 * the list assigns data to a recycled cell, UpdateData copies the flags onto the slot on the same
 * GameObject and redraws it through Set.
 */
using UnityEngine;

/// <summary>
/// Scroll-list cell that passes CellData flags into the attached EvriViaHeroSlot and redraws it.
/// </summary>
public class EvriViaHeroSlot_ReuseCell : UIReuseScrollViewCell
{
    public class CellData : IReuseCellData
    {
        public long unitSeq;
        public bool isJoined;
        public bool check;
        public bool focus;
        public bool markX;
        public bool black;
        public bool disable;
        public string name;

        public CellData(long unitSeq)
        {
            this.unitSeq = unitSeq;
        }

        public int Index { get; set; }

        /// <summary>
        /// Returns 0 when unitSeq has no entry in UdUnitInfo.
        /// </summary>
        public int unitId
        {
            get
            {
                UdUnit ud;
                ud = new UdUnit();
                if (DataManager.instance.UdUnitInfo.TryGetValue(unitSeq, out ud) == false)
                    return 0;

                return ud.unitId;
            }
        }
    }

    EvriViaHeroSlot _slot = null;
    public EvriViaHeroSlot slot
    {
        get
        {
            // Queried again on each access while no EvriViaHeroSlot has been found.
            if (_slot == null)
            {
                _slot = GetComponent<EvriViaHeroSlot>();
            }
            return _slot;
        }
    }

    public CellData cellData
    { get; private set; }

    public override int Index
    {
        get
        {
            // Returns 0 before any data has been assigned.
            return cellData != null ? cellData.Index : 0;
        }
    }

    public override void UpdateData(IReuseCellData data)
    {
        cellData = data as CellData;
        if (slot != null)
        {
            // Flags are copied before Set because Set calls Refresh, which applies check, markX,
            // focus and disable. The name field is not copied.
            slot.check = cellData.check;
            slot.markX = cellData.markX;
            slot.focus = cellData.focus;
            slot.disable = cellData.disable;
            slot.black = cellData.black;
            slot.Set(cellData.unitSeq, cellData.isJoined);
        }
    }
}
