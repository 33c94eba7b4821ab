/*
 * Lists every owned unit in one of two reusable grids, a large-card tab and a small-card tab,
 * rebuilding and showing only the current tab's grid. InitData runs the one-time grid setup and
 * event wiring, then Init. Init updates the unit count, toggles the tab objects, fills the grid
 * with units ordered by the sort button's name strings, and scrolls back to the start. Tab clicks
 * and the sort button rebuild through the same path, and clicking a unit opens the hero info
 * window for it. While the list is shown, the main camera is switched off after half a second, and
 * Hide turns it back on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class EvriViaUnitList : EvriViaUI {
	/// <summary>
	/// Order matters: Init matches _goTabObjParent entries to tabs by casting the array index, and
	/// End serves only as the "no tab" starting value in OnClickTab.
	/// </summary>
	public enum MainTab : int {
		Big,
		Small,

		End,
	}
	public override EvriViaUI.ShowEffect showEff { get { return EvriViaUI.ShowEffect.FadeScale; } }

    public UIToggle[] _toggleTab;
    public GameObject[] _goTabObjParent;

    public UILabel _labelUnitCnt;
    public UIReuseGrid _reuseGrid;
    public UIReuseGrid _reuseGridSmall;

    Sortbutton sortbuttonTemp;
    /// <summary>
    /// Created on first access by loading the align-button prefab from Resources and adding it as a
    /// child at a fixed local position. Later reads return the same instance until the setter
    /// replaces it.
    /// </summary>
    public Sortbutton _sortbutton {
        get {
            if( sortbuttonTemp == null ) {
                var prefab = Resources.Load( "UI/Common/Obj_AlignButton" ) as GameObject;
                GameObject goTemp = NGUITools.AddChild( this.gameObject, prefab );

                goTemp.transform.localPosition = new Vector3( 258f, 207f, 0f );

                sortbuttonTemp = goTemp.GetComponent<Sortbutton>();
            }

            return sortbuttonTemp;
        }
        set { sortbuttonTemp = value; }
    }

    // front
    private bool _isInit = false;
    /// <summary>
    /// Starts as Big, the enum's zero value, and keeps its value between shows, so the window
    /// reopens on the last tab used.
    /// </summary>
    private MainTab _nowMainTab;

    /// <summary>
    /// Holds the camera the coroutine disabled, so Hide can re-enable exactly that one.
    /// </summary>
    private Camera _mainCamera = null;

    public override void InitData() {
        base.InitData();

        // The grids are set up only until the first InitAddEvent call sets _isInit; later calls go
        // straight to the rebuild.
        if( !_isInit ) {
            _reuseGrid.InitData( null );
            _reuseGridSmall.InitData( null );
        }

        Init();
        InitAddEvent();

        _sortbutton.SetActive( true );
    }

    public override void Back() {
        base.Back();

        this.Hide();
    }

	public override void Hide() {
		base.Hide();

        SoundManager.PlaySFX("WindowClose");

		var ui = EvriViaUIManager.Inst.GetUI<EvriViaHeroMgr_UIMenu>( EvriViaUIManager.Kind.HeroSide );

		if( ui != null ) {
			ui.ActiveBlackLayer( true );
		}

		// Stopping by name works because Show starts the coroutine with the same string. The
		// camera is re-enabled and then forgotten, so a later Hide does not touch it again.
		this.StopCoroutine( "_CheckCameraActiveAndDisable" );
		if( _mainCamera != null ) {
			_mainCamera.enabled = true;
			_mainCamera = null;
		}

	}

	public override void Show() {
		base.Show();

		this.StartCoroutine( "_CheckCameraActiveAndDisable" );
	}

	void InitAddEvent() {
        if( _isInit ) {
            return;
        }

        _isInit = true;

        Transform trTemp = null;

        trTemp = this.gameObject.transform.FindChild( "Sprite_BlackLayer" );
        UIEventListener.Get( trTemp.gameObject ).onClick = ( GameObject go ) => { Back(); };

        trTemp = this.gameObject.transform.FindChild( "Obj_CloseBtn" );
        UIEventListener.Get( trTemp.gameObject ).onClick = ( GameObject go ) => { Back(); };

        for( int i = 0; i < _toggleTab.Length; ++i ) {
            UIEventListener.Get( _toggleTab[i].gameObject ).onClick = OnClickTab;
        }

        _sortbutton.onClick = OnClickSort;
    }

    IEnumerator _CheckCameraActiveAndDisable() {
        yield return new WaitForSeconds( 0.5f );

        // The half-second wait lets the window appear before the scene camera is turned off. The
        // isShowing check keeps the camera on if the window is no longer shown by then.
        _mainCamera = Camera.main;

        if( _mainCamera == null ) {
            yield break;
        }

        if( this.isShowing )
            _mainCamera.enabled = false;
    }

    private void Reposition() {
        UIReuseGrid targetGrid = null;

        switch( _nowMainTab ) {
            case MainTab.Big: { targetGrid = _reuseGrid; break; }
            case MainTab.Small: { targetGrid = _reuseGridSmall; break; }
        }

        UIReuseScrollView _scrollview = targetGrid.m_ReuseScrollView;

        // The scroll view is moved to its reset position twice, first with the last argument false
        // and then true. Both scroll bars are then set to 0 before the visible cells are redrawn.
        _scrollview.SetDragAmount( _scrollview.relativePositionOnReset.x, _scrollview.relativePositionOnReset.y, false );
        _scrollview.SetDragAmount( _scrollview.relativePositionOnReset.x, _scrollview.relativePositionOnReset.y, true );

        if( _scrollview.verticalScrollBar )
            _scrollview.verticalScrollBar.Set( 0f, true );

        if( _scrollview.horizontalScrollBar )
            _scrollview.horizontalScrollBar.Set( 0f, true );

        targetGrid.UpdateAllCellData();
    }

    /// <summary>
    /// Counts the objects in the list whose own active flag is set; parent state is not considered.
    /// </summary>
    int GetListCount(List<GameObject> list) {
        int cnt = 0;

        for( int i = 0; i < list.Count; ++i ) {
            if( list[i].activeSelf )
                cnt++;
        }

        return cnt;
    }

	public void RefreshLeader( Int64 before, Int64 after ) {
		UIReuseGrid targetGrid = null;

		switch( _nowMainTab ) {
			case MainTab.Big: { targetGrid = _reuseGrid; break; }
			case MainTab.Small: { targetGrid = _reuseGridSmall; break; }
		}

		int cntTemp = 0;
		// Stops as soon as two matches are seen. If before equals after, the same cell is cleared
		// and then marked again, counting twice, so it ends up showing the leader mark. Cells not
		// in the current grid are not touched here; they take the leader state from DataManager on
		// their next Refresh.
		for( int i = 0; i < targetGrid.MaxCellList; ++i ) {
			EvriViaUnitList_CellReuse cell = targetGrid.CellListData[i] as EvriViaUnitList_CellReuse;

			if( cell.cellData == null ) {
				continue;
			}

			if( cell.cellData.unitSeq == before ) {
				cell.SetLeader( false );
				cntTemp++;
			}

			if( cell.cellData.unitSeq == after ) {
				cell.SetLeader( true );
				cntTemp++;
			}

			if( cntTemp >= 2 ) {
				break;
			}
		}
	}

	public void RefreshUnit( Int64 unitSeq ) {
		UIReuseGrid targetGrid = null;

		switch( _nowMainTab ) {
			case MainTab.Big: { targetGrid = _reuseGrid; break; }
			case MainTab.Small: { targetGrid = _reuseGridSmall; break; }
		}

		// Only the first cell bound to the unit is refreshed.
		for( int i = 0; i < targetGrid.MaxCellList; ++i ) {
			EvriViaUnitList_CellReuse cell = targetGrid.CellListData[i] as EvriViaUnitList_CellReuse;

			if( cell.cellData == null ) {
				continue;
			}

			if( cell.cellData.unitSeq == unitSeq ) {
				cell.Refresh();
				break;
			}
		}
	}

	public void RefreshUnitInven() {
		// Shows owned units over the limit of the user's current inventory id, for example
		// "23/50".
		_labelUnitCnt.text = string.Format( "{0}/{1}", DataManager.instance.UdUnitInfo.Count, DataManager.instance.GdUnitInvenInfo[DataManager.instance.UdUserInfo.unitInvenId].maxCount );
	}

	private void Init() {
        // 상단
		RefreshUnitInven();

        // 탭
        for( int i = 0; i < _goTabObjParent.Length; ++i ) {
            // Tab object i is active only when i, cast to MainTab, is the current tab.
            NGUITools.SetActive( _goTabObjParent[i], (MainTab)i == _nowMainTab );
        }

        switch( _nowMainTab ) {
            case MainTab.Big: { InitBig(); break; }
            case MainTab.Small: { InitSmall(); break; }
            default: { break; }
        }

        // Each grid's horizontal scroll bar is shown only while its tab is current.
        if( _reuseGrid.m_ReuseScrollView.horizontalScrollBar != null ) {
            _reuseGrid.m_ReuseScrollView.horizontalScrollBar.gameObject.SetActive( _nowMainTab == MainTab.Big );
        }

        if( _reuseGridSmall.m_ReuseScrollView.horizontalScrollBar != null ) {
            _reuseGridSmall.m_ReuseScrollView.horizontalScrollBar.gameObject.SetActive( _nowMainTab == MainTab.Small );
        }

        Reposition();
    }

    private void InitBig() {
        InitObj( _reuseGrid );
    }

    private void InitSmall() {
        InitObj( _reuseGridSmall );
    }

    private void InitObj(UIReuseGrid grid) {
        // The grid is emptied and refilled from the full owned-unit table on every call.
        grid.ClearItem( false );

        List<stInfo> listTemp = new List<stInfo>();

        foreach( KeyValuePair<Int64, UdUnit> kvpTemp in DataManager.instance.UdUnitInfo ) {
            stInfo infoTemp = new stInfo();

            infoTemp.cellData = new UnitCellData();
            infoTemp.cellData.unitSeq = kvpTemp.Key;

            infoTemp.cellData.Index = (int)kvpTemp.Key;

            var unitSeqTemp = kvpTemp.Key;
            // The key is copied to a local so that each cell's action opens its own unit.
            infoTemp.cellData.action = () => { OnClickUnitPortrait( unitSeqTemp ); };

            infoTemp.name = _sortbutton.GetObjName( kvpTemp.Value, kvpTemp.Value.gdUnit, true );

            listTemp.Add( infoTemp );
        }

        // The string from GetObjName is the only sort key and is compared with string.CompareTo,
        // so the order follows whatever that string encodes for the current sort.
        listTemp.Sort( (stInfo a, stInfo b) => { return a.name.CompareTo( b.name ); } );

        for( int i = 0; i < listTemp.Count; i++ ) {
            grid.AddItem( listTemp[i].cellData, false );
        }

        listTemp.Clear();
    }

    private void OnClickTab(GameObject go) {
        MainTab nextTab = MainTab.End;

        SoundManager.PlaySFX("Snd_UI_Button_Click");

        // The tab is chosen by the clicked button's object name. An unknown name logs and changes
        // nothing, and clicking the current tab skips the rebuild.
        switch( go.name ) {
            case "Obj_Button_01": { nextTab = MainTab.Big; break; }
            case "Obj_Button_02": { nextTab = MainTab.Small; break; }
            default: {
                    Debug.LogError( "Error!" );
                    return;
                }
        }

        if( nextTab == _nowMainTab ) {
            return;
        }

        _nowMainTab = nextTab;

        Init();
    }

    /// <summary>
    /// Rebuilds the current grid with fresh sort names but leaves the tab objects and the unit
    /// count as they are.
    /// </summary>
    private void OnClickSort() {
        switch( _nowMainTab ) {
            case MainTab.Big: { InitBig(); break; }
            case MainTab.Small: { InitSmall(); break; }
            default: {
                    Debug.LogError( _nowMainTab );
                    break;
                }
        }

        Reposition();
    }

    public void OnClickUnitPortrait(Int64 unitSeq) {
        SoundManager.PlaySFX("Snd_UI_Button_Click");

        // The cast requires the HeroInfo window to be an EvriViaUnitInfo. Set then receives the
        // sequence captured when the cell was built.
        EvriViaUnitInfo ui = (EvriViaUnitInfo)EvriViaUIManager.Inst.Show( EvriViaUIManager.Kind.HeroInfo, false );

        ui.Set( unitSeq );
    }

    public void OnUnitSlot() {
        var ui = EvriViaUIManager.Inst.Show( EvriViaUIManager.Kind.Popup_UnitInven, false );
        ui.InitData();
    }

    /// <summary>
    /// Pairs a cell's data with its sort key, so the list can be sorted before the cells are added
    /// to the grid.
    /// </summary>
    private struct stInfo {
        public UnitCellData cellData;
        public string name;
    }
}
