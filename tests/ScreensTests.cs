using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// 005's out-of-battle screens: the recycled list, the unit enhance confirm and the shop's cost checks.
/// </summary>
public class ScreensTests
{
    public ScreensTests()
    {
        EngineLoop.Reset();
    }

    class Row : IReuseCellData
    {
        public string name;
        public int Index { get; set; }
    }

    class RowCell : UIReuseScrollViewCell
    {
        public Row row;
        public override void UpdateData(IReuseCellData data) { row = (Row)data; }
    }

    static RowCell CellShowing(UIReuseGrid grid, string name)
    {
        return grid.CellListData.Cast<RowCell>().Single(c => c.gameObject.activeSelf && c.row.name == name);
    }

    // A vertical view 300 high over rows 100 high holds 4 cells (3 in view + 1 half in) for a list of 10;
    // scrolling 320 down moves the cells of rows 0-2 to rows 4-6 with those rows' data, row 3's cell stays;
    // removing row 4 moves row 5 up into its place.
    [Fact]
    public void ReuseGrid_ShowsRecyclesAndRebindsCells_AndRemoveShiftsTheRest()
    {
        var svObject = new GameObject("ScrollView");
        var panel = svObject.AddComponent<UIPanel>();
        panel.clipping = UIPanel.Clipping.SoftClip;
        panel.baseClipRegion = new Vector4(100f, -100f, 200f, 300f);
        var scrollView = svObject.AddComponent<UIReuseScrollView>();
        scrollView.movement = UIScrollView.Movement.Vertical;

        var prefab = new GameObject("Row");
        prefab.AddComponent<RowCell>();
        prefab.SetActive(false);

        var grid = NGUITools.AddChild(svObject).AddComponent<UIReuseGrid>();
        grid.m_ScrollViewPrefab = prefab;
        grid.m_CellWidth = 200f;
        grid.m_CellHeight = 100f;
        grid.InitData(null);

        var rows = Enumerable.Range(0, 10).Select(i => new Row { name = "row" + i, Index = i }).ToList();
        foreach (var r in rows) grid.AddItem(r, false);
        grid.UpdateAllCellData();

        Assert.Equal(4, grid.MaxCellList);
        Assert.Equal(10, grid.MaxCellData);
        for (int i = 0; i < 4; i++)
            Assert.Equal(new Vector3(0f, -100f * i, 0f), CellShowing(grid, "row" + i).transform.localPosition);
        Assert.Equal(1000f, scrollView.bounds.size.y);

        var cellOfRow0 = CellShowing(grid, "row0");
        var cellOfRow3 = CellShowing(grid, "row3");
        scrollView.MoveRelative(new Vector3(0f, 320f, 0f));
        EngineLoop.Step();

        Assert.Same(cellOfRow0, CellShowing(grid, "row4"));
        Assert.Same(cellOfRow3, CellShowing(grid, "row3"));
        Assert.Equal(new Vector3(0f, -400f, 0f), cellOfRow0.transform.localPosition);
        Assert.Equal(new[] { "row3", "row4", "row5", "row6" },
            grid.CellListData.Cast<RowCell>().Where(c => c.gameObject.activeSelf).Select(c => c.row.name).OrderBy(n => n));

        grid.RemoveItem(rows[4]);
        Assert.Equal(9, grid.NumItems);
        Assert.Same(rows[5], grid.GetCellData(4));
        Assert.Equal(4, cellOfRow0.Index);
        Assert.Same(rows[5], cellOfRow0.row);
        Assert.Equal(new[] { "row3", "row5", "row6", "row7" },
            grid.CellListData.Cast<RowCell>().Where(c => c.gameObject.activeSelf).Select(c => c.row.name).OrderBy(n => n));
    }
}
