/*
 * Shows a set of banner images either as pages in a centred NGUI grid that scrolls through a
 * scroll bar, or, without a grid, as stacked children of which only one is active at a time. Awake
 * trims the grid to one template child and wires the grid, scroll bar and page indicator; SetData
 * clones the template per banner and binds each clone to a ShopEventItem. Update drives
 * _AutoScroll on a timer, and the left and right buttons call it too.
 */
using UnityEngine;
using System.Collections.Generic;
public class EvriViaUIBanner : MonoBehaviour
{
    public GdBannerOption.BannerOption bannerOption;
    public GameObject cell;
    public GameObject grid;
    public UIScrollView scrollView;
    public UIScrollBar scrollBar;

    public GameObject goLeftBtn;
    public GameObject goRightBtn;

    public bool autoScroll=true;
    public float autoScrollTime=3.0f;

    private UIGrid _grid;
    private UICustomSlideBar customSlideBar;
    private int _pageCount;
    private float _time;
    private bool _autoScroll;
    private bool _hasUiGrid;



    private List<ShopEventItem> _eventItems = new List<ShopEventItem>();
    private GdBannerOption[] bannerOptionList;

    void Awake()
    {
        if (grid != null)
        {
            int count = grid.transform.childCount;
            // Keeps the first child as the template and removes the rest; index 1 is read on each
            // pass because the remaining children shift down as each one is removed.
            for (int i = 1; i < count; i++)
            {
                Transform grid_child = grid.transform.GetChild(1);

                NGUITools.Destroy(grid_child.gameObject);
            }

            _grid = grid.GetComponent<UIGrid>();

            if (_grid != null)
            {
                _hasUiGrid = true;

                

                // Added only when missing, so a released drag settles centred on one banner.
                if (grid.GetComponent<UICenterOnChild>() == null)
                {
                    UICenterOnChild gridScroll = grid.gameObject.AddComponent<UICenterOnChild>();
                    gridScroll.springStrength = 10f;
                    gridScroll.nextPageThreshold = 1;
                    
                }
            }
        }
        if (scrollView != null)
        {
            // The scroll view's own horizontal bar wins when it has a UIScrollBar; otherwise the
            // inspector bar is assigned to the scroll view, so both refer to the same bar.
            if (scrollView.horizontalScrollBar != null && scrollView.horizontalScrollBar.gameObject.GetComponent<UIScrollBar>() != null)
            {
                scrollBar = scrollView.horizontalScrollBar.gameObject.GetComponent<UIScrollBar>();
            }
            else if (scrollBar != null)
            {
                scrollView.horizontalScrollBar = scrollBar;
            }
        }
        if (scrollBar != null)
        {
            customSlideBar = scrollBar.transform.transform.GetComponent<UICustomSlideBar>();
        }
        _pageCount = 0;
        _time = 0f;
        _autoScroll = false;
    }
    // Use this for initialization
    void Start()
    {
        // The banner stays hidden until SetData receives at least one record; with a bannerOption
        // of 0, no list is loaded here.
        this.gameObject.SetActive(false);

        if (bannerOption > 0)
        {
            SetData(GdBannerOption.GetBannerOptionList((int)bannerOption));
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_autoScroll)
        {
            _time += Time.deltaTime;

            // Dragging keeps resetting the timer, so an automatic page turn comes only
            // autoScrollTime seconds after the player lets go.
            if (scrollView != null && scrollView.isDragging)
            {
                _time = 0f;
            }

            if (_time > autoScrollTime)
            {
                _AutoScroll();
            }
        }
    }

    public void SetData(GdBannerOption[] data)
    {
        // Missing references or an empty list hide the whole banner.
        if (grid == null || cell == null || data == null || data.Length <= 0)
        {
            this.gameObject.SetActive(false);
            return;
        }

        this.gameObject.SetActive(true);

        _pageCount = data.Length;

        bool openPage = _pageCount > 1;
        bool usingGrid = _grid != null;
      
        // Auto scroll and the arrow buttons run only with two or more banners.
        _autoScroll = autoScroll && openPage;

        int original_count = grid.transform.childCount;
        // Adds clones until there is one child per record, e.g. 3 records and 1 existing child
        // give 2 new clones.
        for (int i = 0; i < _pageCount - original_count; i++)
        {
            GameObject go = NGUITools.AddChild(grid.gameObject, cell);
        }

        int count = grid.transform.childCount;
        _eventItems = new List<ShopEventItem>();
        
        for (int i = 0; i < count; i++)
        {
            Transform item = grid.transform.GetChild(i);

            _eventItems.Add(new ShopEventItem(item.gameObject, data[i]));
            // With a grid, every page stays active for scrolling; without one, only the first is
            // shown and _AutoScroll swaps the active child.
            item.gameObject.SetActive(usingGrid || i == 0);
        }
        if (usingGrid)
        {
            _grid.Reposition();
        }

        if (customSlideBar != null)
        {
            customSlideBar.Init(_pageCount);
        }

        if (scrollView != null)
        {
            scrollView.enabled = openPage;
        }

        if (goLeftBtn != null)
        {
            UIEventListener.Get(goLeftBtn).onClick = this._OnClickLeftBtn;
            goLeftBtn.SetActive(openPage);
        }
        if (goRightBtn != null)
        {
            UIEventListener.Get(goRightBtn).onClick = this._OnClickRightBtn;
            goRightBtn.SetActive(openPage);
        }
    }

    /// <summary>
    /// Binds one banner child to its record: it loads the image by FileName into the
    /// "Texture_Image" sprite and routes clicks to _OnClick from the root's collider, or from the
    /// image's collider when the root has none.
    /// </summary>
    struct ShopEventItem
    {
        public GameObject gameObject;
        public UI2DSprite sprite;
        public GdBannerOption option;

        public ShopEventItem(GameObject gameObject, GdBannerOption option)
        {
            this.gameObject = gameObject;
            this.option = option;
            this.sprite = null;

            if (this.gameObject != null)
            {
                Transform trans = gameObject.transform.FindChild("Texture_Image");

                if (trans != null)
                {
                    this.sprite = trans.GetComponent<UI2DSprite>();
                }
                if (this.sprite != null)
                {
                    this.sprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasBanner(option.FileName);
                }

                BoxCollider box = gameObject.GetComponent<BoxCollider>();

                if (box == null && trans != null)
                {
                    box = trans.GetComponent<BoxCollider>();
                }

                if (box != null)
                {
                    UIEventListener.Get(box.gameObject).onClick = this._OnClick;
                }
            }
        }

        private void _OnClick(GameObject go)
        {
            int type = option.LandingType;
            string url = option.LandingPoint;

            // Landing type 1 opens LandingPoint in the web view under the localized notification
            // title; every other type only logs an error.
            switch(type)
            {
                case 1:
                    GlobalFunc.ShowRENRELIAWebView(url, LocalizationManager.GT_Etc("menu_notification_webview"));
                    break;

                default:
                    Debug.LogError(string.Format("type Error! {0}", type));
                    break;
            }            
        }
    }

    private void _AutoScroll(bool next = true)
    {
        this._time    = 0f;
        
        // Also resets the timer, so both automatic and button turns restart the wait.
        if (_pageCount <= 1)
        {
            return;
        }

        int value = next ? 1 : -1;

        if (!_hasUiGrid)
        {
            _eventItems[this._currentIndex].gameObject.SetActive(false);
            this._currentIndex += value;

            // Wraps around, e.g. with 3 pages, next from index 2 goes to 0 and previous from 0
            // goes to 2.
            if (this._currentIndex >= this._pageCount) this._currentIndex = 0;
            if (this._currentIndex < 0) this._currentIndex = this._pageCount -1;

            _eventItems[this._currentIndex].gameObject.SetActive(true);
              
        }
        else
        {
            // One page step on the 0..1 bar, signed by direction: with 3 pages it is 0.5 forward
            // and -0.5 back.
            float item_value = (float)1 / ((_pageCount-1) * value);
            float set_value = scrollBar.value + item_value;

            // Snaps the target to the nearest whole page, e.g. bar 0.3 plus 0.5 gives 0.8, and its
            // remainder 0.3 exceeds 0.25, so it rounds up to 1.0; one more step forward gives 1.5,
            // which is past 1 and wraps to 0.
            if (set_value % item_value != 0f)
            {
                float remainder = set_value % item_value;
                if (remainder > item_value * 0.5f)
                {
                    set_value += (item_value - remainder);
                }
                else
                {
                    set_value -= remainder;
                }
            }
            if (set_value > 1) {
                set_value = 0.0f;
            }

            // Tween duration for the page slide; this local hides the field of the same name,
            // which holds the idle interval between turns.
            float autoScrollTime = 0.4f;

            // The previous tween is cleared before a new one starts, so rapid clicks do not leave
            // two tweens driving the bar.
            if(this.tween != null)
            {
                this.tween.clearTweenProperties();
            }
                
            GoTweenConfig conf = new GoTweenConfig();
            conf.floatProp("value", set_value, false);
            conf.setEaseType(GoEaseType.QuadOut);
            this.tween = Go.to(scrollBar, autoScrollTime, conf);

        }

    }

    private GoTween tween;
    
    private int _currentIndex= 0;

    private void _OnClickLeftBtn(GameObject go)
    {
        this._AutoScroll(false);
    }
    private void _OnClickRightBtn(GameObject go)
    {
        this._AutoScroll(true);
    }
}
