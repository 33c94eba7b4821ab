/*
 * Holds one reusable list cell's unit, click callback, focus flag and index.
 */
using UnityEngine;

public class UnitCellData : IReuseCellData
{
    public long unitSeq;
    public System.Action action;
    public bool isFocus;

    public int Index
    {
        get;
        set;
    }
}
