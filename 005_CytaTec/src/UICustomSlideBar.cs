/*
 * Keeps a row of page toggles in step with a scroll bar: Init sizes the row to the page count and
 * selects the first toggle, and SetPage maps the bar's 0..1 value to the matching toggle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class UICustomSlideBar : MonoBehaviour {

    public UIScrollBar scrollBar;

    public UIGrid tabGrid;
    public GameObject buttonOriginal;
    private int _totalPage = 1;
    private int _currentPage = 1;

    private List<UIToggle> buttons = new List<UIToggle>();

    // Use this for initialization
    void Start ()
    {
        // Uses the bar on this object, adding one when none exists.
        if (scrollBar == null)
        {
            scrollBar = this.gameObject.GetComponent<UIScrollBar>();

            if (scrollBar == null)
            {
                scrollBar = this.gameObject.AddComponent<UIScrollBar>();
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void Init(int page)
    {        
        this._totalPage = page;
        int original_count = tabGrid.GetChildList().Count;
        // Only adds toggles and never removes any, so existing extra children stay.
        for (int i = 0; i < _totalPage - original_count; i++)
        {
            GameObject go = NGUITools.AddChild(tabGrid.gameObject, buttonOriginal);
        }
        // The list is rebuilt from the grid children on every call.
        this.buttons.Clear();
        foreach (Transform button in tabGrid.GetChildList())
        {
            this.buttons.Add(button.GetComponent<UIToggle>());
        }
        tabGrid.Reposition();

        // A single page hides the row.
        tabGrid.gameObject.SetActive(this.buttons.Count > 1);

        this.buttons[0].Set(true, true);
    }

    public void SetPage()
    {
        float value = scrollBar.value;
        // E.g. 4 pages and a value of 0.7 give round(2.1) = 2, which selects the third toggle.
        _currentPage = (int)Mathf.Round(value * (_totalPage-1));

        _currentPage = Mathf.Clamp(_currentPage, 0, _totalPage - 1);
        
        if ( _currentPage < this.buttons.Count)
        {

            for (int i = 0; i < this.buttons.Count; i++)
            {
                this.buttons[i].Set(this._currentPage == i, true);
            }
        }
    }
}
