/*
 * Shows the player's units from DataManager.instance.UdUnitInfo as pooled hero slots in a
 * name-sorted grid, in either single-select or multi-check mode. InitData sizes the panel by
 * FrameType, applies depth and the guide button, and wires the sort button, which is created on
 * first access. Init then puts the old slots in the pool, builds one slot per unit that passes
 * JumpUnitSeq and IsCreate, and shows the matching frame and top-left objects before sorting.
 * _unitSeq remembers the last selected unit, so a rebuild can select it again. onClickUnitSlot
 * gets the unit sequence on each select or check click, and from OnSelect and OnUnSelect unless
 * they are told not to call it.
 */
using UnityEngine;
using System.Collections.Generic;



public class EvriViaPanelUnitList : EvriViaUI
{
	/// <summary>
	/// IsCreate chooses which units to list according to this value.
	/// </summary>
	public enum CREATE_TYPE
	{
		Normal = 0,
		PartyExcept = 2,
		UnitEnchant = 4,
		}

	/// <summary>
	/// Indexes both _goFrame and _rcPanelSortingSize; End is only the count.
	/// </summary>
	public enum FRAME_TYPE
	{
		S,
		L,
		End,
	}

	/// <summary>
	/// Indexes _goLeftTopOption; Empty (-1) matches no index, so every option is hidden.
	/// </summary>
	public enum LEFTTOP_TYPE
	{
		Empty = -1,
		UnitCnt = 0,
		SellUnitList = 1,
		End,
	}

	public delegate void OnClickUnitSlot(long unitSeq);

	public EvriViaPanelUnitList.OnClickUnitSlot onClickUnitSlot;
	public EvriViaPanelUnitList.OnClickGuide onClickGuide;
	/// <summary>
	/// InitFrame leaves active only the element whose index equals FrameType.
	/// </summary>
	public GameObject[] _goFrame;
	public GameObject[] _goLeftTopOption;
	
	private Sortbutton sortbuttonTemp;
	public Sortbutton _sortbutton
	{
		get
		{
			// On first access the prefab is loaded and attached at x 135 when the guide button is
			// on, else x 175, with y 216 in both cases. IsGuideButton must therefore be set before
			// InitData first reads this property.
			if (sortbuttonTemp == null)
			{
				GameObject sortButton = Resources.Load("UI/Common/Obj_AlignButton") as GameObject;
				sortButton = NGUITools.AddChild(gameObject, sortButton);
				if (_isGuideButton)
				{
					sortButton.transform.localPosition = new Vector3(135f, 216f, 0f);
				}
				else
				{
					sortButton.transform.localPosition = new Vector3(175f, 216f, 0f);
				}
				sortbuttonTemp = sortButton.GetComponent<Sortbutton>();
			}
			return sortbuttonTemp;
		}
		set
		{
			sortbuttonTemp = value;
		}
	}
	public UIGrid _gridHeroSlot;
	public UIScrollView _scrollViewHeroslot;
	public UIPanel _panelUnitList;
	public UILabel _labelUnitCnt;
	public GameObject goGuideBtn;

	private FRAME_TYPE _frameType = 0;
	public FRAME_TYPE FrameType
	{
		get { return _frameType; }
		set { _frameType = value; }
	}
	private LEFTTOP_TYPE _leftTopType = LEFTTOP_TYPE.Empty;
	public LEFTTOP_TYPE LeftTopType
	{
		get { return _leftTopType; }
		set { _leftTopType = value; }
	}
	private CREATE_TYPE _createType = 0;
	public CREATE_TYPE CreateType
	{
		get { return _createType; }
		set { _createType = value; }
	}
	/// <summary>
	/// The unit with this key is left out of the list.
	/// </summary>
	private long _jumpUnitSeq = 0;
	public long JumpUnitSeq
	{
		get { return _jumpUnitSeq; }
		set { _jumpUnitSeq = value; }
	}
    /// <summary>
    /// One rect per FRAME_TYPE: S is 610x460 at y 0, and L is 610x530 moved to y -35.
    /// </summary>
    private Rect[] _rcPanelSortingSize = new Rect[((int)(FRAME_TYPE.End))] { new Rect(0f, 0f, 610f, 460f), new Rect(0f, -35f, 610f, 530f) };
    /// <summary>
    /// When false, Reposition never selects a slot by itself.
    /// </summary>
    private bool _isFirstSelect = true;
	public bool IsFirstSelect
	{
		get { return _isFirstSelect; }
		set { _isFirstSelect = value; }
	}
	/// <summary>
	/// Chooses between OnClickUnitslot (one focused slot) and OnClickCheckUnitslot (toggling
	/// checks) as the click handler.
	/// </summary>
	private bool _isSingleCheck = true;
	public bool IsSingleCheck
	{
		get { return _isSingleCheck; }
		set { _isSingleCheck = value; }
	}
	private bool _isGuideButton = true;
	public bool IsGuideButton
	{
		get { return _isGuideButton; }
		set { _isGuideButton = value; }
	}

	/// <summary>
	/// default = -1
	/// </summary>
	private int _listPanelDepth = -1;
	public int ListPanelDepth
	{
		get { return _listPanelDepth; }
		set { _listPanelDepth = value; }
	}
    /// <summary>
    /// Visible slots; _listTemp is the pool of hidden ones, used as a stack by CreateUnitSlot.
    /// </summary>
    private List<EvriViaHeroSlot> _list = new List<EvriViaHeroSlot>();
    private List<EvriViaHeroSlot> _listTemp = new List<EvriViaHeroSlot>();

	/// <summary>
	/// create and cache
	/// </summary>
	EvriViaHeroSlot CreateUnitSlot(GameObject goParent)
	{
		EvriViaHeroSlot slot = null;

		if (_listTemp.Count != 0)
		{
			int index = _listTemp.Count - 1;
			slot = _listTemp[index];
			_listTemp.Remove(slot);
		}
		else
		{
			GameObject go = NGUITools.AddChild(goParent, _goHeroSlotResource);
			slot = go.GetComponent<EvriViaHeroSlot>();
		}

		if (!slot.gameObject.activeSelf)
		{
			slot.gameObject.SetActive(true);
		}

		_list.Add(slot);
		
		return slot;
	}
	/// <summary>
	/// current 상태를 이전 상태로 바꾸기 위해 사용
	/// </summary>
	void DeleteUnitSlot()
	{
		for (int i = 0; i < _list.Count; ++i)
		{
			// Slots are deactivated and pooled, not destroyed.
			_list[i].gameObject.SetActive(false);
			_listTemp.Add(_list[i]);
		}
		
		_list.Clear();
	}
    //기존 OpenPanel과 그 밖의 몇가지
    public override void InitData()
    {
        base.InitData();

        if (_goHeroSlotResource == null)
        {
            _goHeroSlotResource = Resources.Load("UI/Icon/Obj_HeroSlot_L") as GameObject;
        }

        // For example, FrameType L gives SetRect(0, -35, 610, 530).
        Rect rcRepos = _rcPanelSortingSize[(int)_frameType];
        _panelUnitList.SetRect(rcRepos.x, rcRepos.y, rcRepos.width, rcRepos.height);

        if (_listPanelDepth != -1)
        {
            _panelUnitList.depth = _listPanelDepth;
        }

        if (goGuideBtn != null)
        {
            goGuideBtn.SetActive(_isGuideButton);
        }

        // This first read of _sortbutton is what creates the button.
        _sortbutton.onClick = OnClickSortButton;

        Init();
    }

	public void InitUnitSeq()
	{
		// With _unitSeq at 0, FindUnitSlot matches no slot unless one has unitSeq 0, so the next
		// rebuild falls back to the first child.
		_unitSeq = 0;
	}

	public EvriViaHeroSlot GetUnitSlot(long unitSeq)
	{
		// Searches only the visible slots and returns null if the unit is not shown.
		for (int i = 0; i < _list.Count; ++i)
		{
			if (_list[i].unitSeq == unitSeq)
			{
				return _list[i];
			}
		}

		return null;
	}

	/// <summary>
	/// 소팅 관련
	/// </summary>
	private void Reposition()
	{
		_gridHeroSlot.sorting = UIGrid.Sorting.Alphabetic;
		_gridHeroSlot.onReposition = delegate ()
		{
			if (_isFirstSelect)
			{
				// With no earlier selection the first slot is chosen. Otherwise the remembered
				// _unitSeq is looked up among the new slots, falling back to the first child when
				// that unit is gone.
				if (_gridHeroSlot.GetChild(0) != null && _selectedSlot == null)
				{
					OnClickUnitslot(_gridHeroSlot.GetChild(0).gameObject, false);
				}
				else if (_selectedSlot != null)
				{
					_selectedSlot = FindUnitSlot();
					if (_selectedSlot == null)
					{
						if (_gridHeroSlot.GetChild(0) != null)
						{
							OnClickUnitslot(_gridHeroSlot.GetChild(0).gameObject, false);
						}
					}
					else
					{
						OnClickUnitslot(_selectedSlot.gameObject, false);
					}
				}
			}
			_scrollViewHeroslot.ResetPosition();
		};
		_gridHeroSlot.Reposition();
		_gridHeroSlot.repositionNow = true;

		// Scrolling is enabled only for more than 3 slots, e.g. 3 units leaves it off. The count
		// comes from the last CreateUnitSlot run, so that must come first.
		_scrollViewHeroslot.enabled = (_nTempCnt > 3);
	}

	private EvriViaHeroSlot FindUnitSlot()
	{
		// Searches _list, so a stale _selectedSlot that went back to the pool is never returned.
		for (int i = 0; i < _list.Count; ++i)
		{
			if (_list[i].unitSeq == _unitSeq)
			{
				return _list[i];
			}
		}

		return null;
	}

	/// <summary>
	/// UIEventTrigger, OpenPanel
	/// </summary>
	private void Init()
	{
		// CreateUnitSlot must run before Reposition because it sets _nTempCnt, which Reposition
		// reads.
		DeleteUnitSlot();
		CreateUnitSlot();
		InitFrame();
		InitUnitList();
		Reposition();
	}

	private void InitUnitList()
	{
		for (int i = 0; i < _goLeftTopOption.Length; ++i)
		{
			_goLeftTopOption[i].SetActive(i == (int)_leftTopType);
		}

		switch (_leftTopType)
		{
			case LEFTTOP_TYPE.UnitCnt:
			{
				// Shows owned count over inventory capacity, e.g. "37/50". The count is all owned
				// units, not just the listed ones, and capacity comes from GdUnitInvenInfo keyed
				// by the user's unitInvenId.
				int unitMaxCount = DataManager.instance.GdUnitInvenInfo[DataManager.instance.UdUserInfo.unitInvenId].maxCount;
				_labelUnitCnt.text = string.Format("{0}/{1}", DataManager.instance.UdUnitInfo.Count, unitMaxCount);
				break;
			}
			case LEFTTOP_TYPE.SellUnitList:
			{
				break;
			}
		}
	}

	private void InitFrame()
	{
		for (int i = 0; i < _goFrame.Length; ++i)
		{
			_goFrame[i].SetActive(i == (int)_frameType);
		}
	}

	private GameObject _goHeroSlotResource;
	/// <summary>
	/// Number of slots made by the last CreateUnitSlot run.
	/// </summary>
	int _nTempCnt = 0;

	/// <summary>
	/// unit slot 바인딩
	/// </summary>
	void CreateUnitSlot()
	{
		EvriViaHeroSlot slot = null;
		bool isParty = false;

		_nTempCnt = 0;
		foreach (KeyValuePair<long, UdUnit> kv in DataManager.instance.UdUnitInfo)
		{
			// The jump unit is skipped before any filter runs.
			if (_jumpUnitSeq == kv.Key)
				continue;

			if (false == IsCreate(kv.Key))
				continue;

			UdUnit udUnit = kv.Value;
			isParty = EvriViaUserSettings.IsPartyMember(udUnit.unitSeq);

			slot = CreateUnitSlot(_gridHeroSlot.gameObject);
			// The name is the sort key and includes the party flag; a unitId of 0 passes false as
			// the activity flag.
			slot.gameObject.name = _sortbutton.GetObjName(udUnit, udUnit.gdUnit, udUnit.unitId == 0 ? false : true, isParty);

			EvriViaHeroSlot ctrl = slot.GetComponent<EvriViaHeroSlot>();
			ctrl.focus = false;
			ctrl.check = false;
			ctrl.Set(kv.Key, isParty, true);

			
			if (_isSingleCheck)
			{
				// Assigning with = replaces the handler from an earlier rebuild, so reused slots
				// do not stack handlers.
				UIEventListener.Get(ctrl.gameObject).onClick = delegate (GameObject goTemp)
				{
					OnClickUnitslot(goTemp, true);
				};
			}
			else
			{
				UIEventListener.Get(ctrl.gameObject).onClick = delegate (GameObject goTemp)
				{
					OnClickCheckUnitslot(goTemp, true);
				};
			}
			
			++_nTempCnt;
		}
	}

	private bool IsCreate(long unitSeq)
	{
		// PartyExcept drops party members and the leader's delegate unit, and UnitEnchant drops
		// units already at Global.MAX_UNIT_ENCHANT. An unknown type is logged and the unit is
		// kept.
		switch (_createType)
		{
			case CREATE_TYPE.Normal:
			{
				return true;
			}
			case CREATE_TYPE.PartyExcept:
			{
				return (!EvriViaUserSettings.IsPartyMember(unitSeq) && !DataManager.instance.UdUserInfo.IsLeaderDelegateUnit(unitSeq));
			}
			case CREATE_TYPE.UnitEnchant:
			{
				UdUnit udUnit = DataManager.instance.UdUnitInfo[unitSeq];
				return (udUnit.unitEnchant != Global.MAX_UNIT_ENCHANT);
			}
		}
		Debug.LogError(string.Format("Error!! {0}", _createType));
		return true;
	}

	/// <summary>
	/// 소팅 버튼 클릭
	/// </summary>
	private void OnClickSortButton()
	{
		// Renames every slot with the three-argument GetObjName, which passes no party flag, and
		// then sorts again.
		bool isActivity = false;
		UdUnit udUnit = default(UdUnit);
		GdUnit gdUnit = default(GdUnit);
		EvriViaHeroSlot go = null;
		
		for (int i = 0; i < _list.Count; ++i)
		{
			go = _list[i].GetComponent<EvriViaHeroSlot>();
			DataManager.instance.UdUnitInfo.TryGetValue(go.unitSeq, out udUnit);
			gdUnit = DataManager.instance.GdUnitInfo[udUnit.unitId];
			isActivity = (udUnit.unitId == 0 ? false : true);

			_list[i].name = _sortbutton.GetObjName(udUnit, gdUnit, isActivity);
		}
		
		Reposition();
	}

    /// <summary>
    /// 영웅 슬롯 클릭 
    /// </summary>
    private void OnClickUnitslot(GameObject go, bool isPlaySfx = true)
	{
		// Automatic selection from Reposition passes false to stay silent.
		if (isPlaySfx)
		{
			SoundManager.PlaySFX("Snd_UI_Button_Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		}

		EvriViaHeroSlot ctrl = go.GetComponent<EvriViaHeroSlot>();
		if (_selectedSlot != null && _selectedSlot != ctrl)
		{
			_selectedSlot.focus = false;
			_selectedSlot.Refresh();
		}
		_selectedSlot = ctrl;
		_selectedSlot.focus = true;
		_selectedSlot.Refresh();
		
		// Remembered so that the next rebuild can select the same unit again.
		_unitSeq = _selectedSlot.unitSeq;

		if (onClickUnitSlot != null)
		{
			onClickUnitSlot(_selectedSlot.unitSeq);
		}
	}

	/// <summary>
	/// 다중 체크
	/// </summary>
	private void OnClickCheckUnitslot(GameObject go, bool isPlaySfx = true)
	{
		// Flips only the check mark and leaves _selectedSlot and _unitSeq alone. The callback
		// fires on both check and uncheck, so the listener has to track the state itself.
		if (isPlaySfx)
		{
			SoundManager.PlaySFX("Snd_UI_Button_Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		}

		EvriViaHeroSlot ctrl = go.GetComponent<EvriViaHeroSlot>();
		ctrl.check = !ctrl.check;
		ctrl.Refresh();
		
		if (onClickUnitSlot != null)
		{
			onClickUnitSlot(ctrl.unitSeq);
		}
	}

	public void OnUnSelect(long unitSeq, bool isCallFunction = true)
	{
		// Clears the check on the first matching slot; when no slot matches, nothing happens.
		// Passing isCallFunction false changes only the visuals.
		for (int i = 0; i < _list.Count; ++i)
		{
			if (_list[i].unitSeq == unitSeq)
			{
				_list[i].check = false;
				_list[i].Refresh();

				if (onClickUnitSlot != null && isCallFunction)
				{
					onClickUnitSlot(_list[i].unitSeq);
				}
				break;
			}
		}
	}

	public void OnSelect(long unitSeq, bool isCallFunction = true)
	{
		// Sets focus, not check, and does not clear other slots' focus or update _selectedSlot.
		for (int i = 0; i < _list.Count; ++i)
		{
			if (_list[i].unitSeq == unitSeq)
			{
				_list[i].focus = true;
				_list[i].Refresh();
				
				if (onClickUnitSlot != null && isCallFunction)
				{
					onClickUnitSlot(_list[i].unitSeq);
				}
				break;
			}
		}
	}

    /// <summary>
    /// 가이드 버튼 클릭
    /// </summary>
    public delegate void OnClickGuide();
    public void OnClickGuideButton()
    {
        if (onClickGuide != null)
        {
            onClickGuide();
        }
    }

    private EvriViaHeroSlot _selectedSlot;
	private long _unitSeq = 0;
}
