/*
 * Fills an NGUI grid with shop cells built from store records, tracks the visible cells by id, and
 * switches the tab between a scrolling and a fixed layout depending on how many cells it holds.
 * Each SetData overload clears the dictionary and the grid, adds a cell per record through _Add,
 * repositions the grid and then picks the layout; Refresh later reaches only the cells kept in the
 * dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
public class EvriViaShopItemTab : MonoBehaviour
{
    public UIGrid grid;
    public GameObject cell;
    public UIScrollView scrollView;
    public UIScrollBar scrollBar;
    public int tabType;
    private Dictionary<int, EvriViaShopItemCell> _cells = new Dictionary<int, EvriViaShopItemCell>();
    public void _Add(GdItemStore item)
    {
        var select = NGUITools.AddChild(grid.gameObject, cell);
        var cel = select.GetComponent<EvriViaShopItemCell>();
        cel.SetData(item);
        // Only cells that stay active after their own SetData are kept, so a cell that hides
        // itself is neither counted for the layout nor refreshed; ids must be unique among kept
        // cells because Dictionary.Add throws on a repeat.
        if (cel.gameObject.activeSelf)
        {
            _cells.Add(item.id, cel);
        }
    }
    public void _Add(GdStoreDia item)
    {
        // Records with isUsed of 0 get no cell at all.
        if (item.isUsed == 0) return;

        var select = NGUITools.AddChild(grid.gameObject, cell);
        var cel = select.GetComponent<EvriViaShopItemCell>();
        cel.SetData(item);
        if (cel.gameObject.activeSelf)
        {
            _cells.Add(item.id, cel);
        }
    }
    void OnEnable()
    {
        grid.Reposition();
        scrollBar.value = 0;
    }

    public bool SetData(GdItemStore[] data)
    {
        _cells.Clear();
        NGUITools.DestroyChildren(grid.transform);

        for (int i = 0; i < data.Length; i++)
        {
            if (data[i].tabType == this.tabType)
                _Add(data[i]);
        }
        grid.Reposition();
        scrollBar.value = 0;

        // The layout changes only when it differs from the current state: with 3 cells and
        // scrolling on, scrolling is turned off and the grid is pinned in place; with 4 or more
        // and scrolling off, it is turned back on.
        if( _cells.Count < 4 && scrollView.enabled )
        {
            scrollView.enabled = false;
            scrollBar.gameObject.SetActive(false);
            grid.transform.localPosition = new Vector3(-370, 14 , 0);
        }
        else if( _cells.Count > 3 && scrollView.enabled == false )
        {
            scrollView.enabled = true;
            scrollBar.gameObject.SetActive(true);
            grid.transform.localPosition = new Vector3(-500, 0, 0);
        }

        // True when at least one cell for this tab was shown.
        return _cells.Count > 0;
    }
    public void SetData(GdStoreDia[] data)
    {
        _cells.Clear();
        NGUITools.DestroyChildren(grid.transform);
        for (int i = 0; i < data.Length; i++)
        {
            _Add(data[i]);
        }
        grid.Reposition();
        scrollBar.value = 0;
        // Diamond records use a higher limit: up to 4 cells show without scrolling, and 5 or more
        // scroll.
        if (_cells.Count < 5 && scrollView.enabled)
        {
            scrollView.enabled = false;
            scrollBar.gameObject.SetActive(false);
            grid.transform.localPosition = new Vector3(-385, 0, 0);
        }
        else if (_cells.Count > 4 && scrollView.enabled == false)
        {
            scrollView.enabled = true;
            scrollBar.gameObject.SetActive(true);
            grid.transform.localPosition = new Vector3(-500, 0, 0);
        }
    }

    public void Refresh()
    {
        foreach (KeyValuePair<int, EvriViaShopItemCell> pair in _cells)
        {
            pair.Value.Refresh();
        }
    }
}
