/*
 * Lets the player spend one exp item on units and sends the total to the server when the panel
 * closes. InitData reloads the pooled unit slots, one per owned unit, and names each slot with a
 * sort key so the grid can order them. It also shows the item's icon, count and name.
 * SetItemConsume registers a unit in _dicExpInfo and adds one item's exp to its target level and
 * exp, lowering the remaining count. Update animates every registered gauge toward its target.
 * Hide joins the per-unit item counts into comma lists for the request, and the response updates
 * DataManager and the inventory UI.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaConsume : EvriViaUI 
{
	/// <summary>
	/// Template for new slots; Init loads it from Resources when the inspector leaves it empty.
	/// </summary>
	public EvriViaHeroSlot _goHeroSlotResource;
	public Sortbutton _sortbutton;

	public UIGrid _gridHeroSlot;
	public UIScrollView _scrollViewHeroslot;

	/// <summary>
	/// Parent of the Sprite_Icon, Label_Many and Label_ItemName children, which are found by name.
	/// </summary>
	public Transform _parentIcon;

	#region 각 클래스의 프로퍼티
	/// <summary>
	/// Key into both GdItemInfo and UdItemInfo; it must be set before InitData, because InitSetIcon
	/// indexes both dictionaries with it.
	/// </summary>
	private int _nowItemId;
	public int NowItemId
	{
		get
		{
			return _nowItemId;
		}
		set
		{
			_nowItemId = value;
		}
	}
	#endregion

	#region unitslot 리스트 변수
	List<EvriViaHeroSlot> _list = new List<EvriViaHeroSlot>(); // 장비, 영웅(무기, 방어구), 슬롯리스트
	List<EvriViaHeroSlot> _listTemp = new List<EvriViaHeroSlot>(); // 장비, 영웅(무기, 방어구), 임시 슬롯리스트(재사용)
	#endregion

    #region unitslot 생성/제거 메서드
    /// <summary>
    /// Reuses the most recently pooled slot before instantiating a new one. A reused slot keeps its
    /// old parent, so goParent matters only when a new child is created. Each returned slot is
    /// active and listed in _list.
    /// </summary>
    private EvriViaHeroSlot CreateUnitSlot(GameObject goParent)
    {
        EvriViaHeroSlot goTemp = null;

        // 임시 슬롯 리스트에서 비활성화 된 슬롯을 먼저 찾는다.
        if (_listTemp.Count != 0)
        {
            int idx = _listTemp.Count - 1;
            goTemp = _listTemp[idx];

            _listTemp.Remove(goTemp);
        }
        else
        {
            GameObject go = NGUITools.AddChild(goParent, _goHeroSlotResource.gameObject);
            goTemp = go.GetComponent<EvriViaHeroSlot>();
        }

        // Pooled slots were deactivated by DeleteUnitSlot, so they need to be switched back on
        // here.
        if (goTemp.gameObject.activeSelf == false)
        {
            goTemp.gameObject.SetActive(true);
        }

        _list.Add(goTemp);

        return goTemp;
    }

    /// <summary>
    /// Hides every shown slot and moves it into the pool instead of destroying it, then empties
    /// _list.
    /// </summary>
    private void DeleteUnitSlot()
    {
        for (int i = 0; i < _list.Count; i++)
        {
            _list[i].gameObject.SetActive(false);
            _listTemp.Add(_list[i]);
        }
        _list.Clear();
    }
    #endregion


    public override void InitData()
    {
        base.InitData();

        Init();
    }

    public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();

        // Potions are only applied locally until the panel closes; this is the single point where
        // the accumulated use is sent.
        RequestItemConsume();
    }

    /// <summary>
    /// Alphabetic sorting orders slots by GameObject name, which holds the key built by
    /// Sortbutton.GetObjName. The scroll view is reset once the layout is done.
    /// </summary>
    void Reposition()
    {
        _gridHeroSlot.sorting = UIGrid.Sorting.Alphabetic;
        _gridHeroSlot.onReposition = delegate
        {
            _scrollViewHeroslot.ResetPosition();
        };
        _gridHeroSlot.Reposition();
        _gridHeroSlot.repositionNow = true;
    }

    /// <summary>
    /// Order matters: the template must exist before slots are made. DeleteUnitSlot runs before
    /// CreateUnitSlot so a repeated InitData reuses slots instead of piling up new ones.
    /// InitSetIcon sets _nowItemAmount and _potionValue, which SetDestExp reads later.
    /// </summary>
    void Init()
    {
        if (_goHeroSlotResource == null)
        {
            GameObject asd = Resources.Load("UI/Icon/Obj_HeroSlot_L") as GameObject;
            _goHeroSlotResource = asd.GetComponent<EvriViaHeroSlot>();
        }

        InitFindExpPotion();
        InitAddEvent();



        DeleteUnitSlot();
        CreateUnitSlot();

		InitSetIcon();
		
        Reposition();
    }

    /// <summary>
    /// Both item dictionaries must contain _nowItemId; the indexer throws otherwise.
    /// </summary>
    void InitSetIcon()
	{
		Transform trans = null;
		UI2DSprite icon = null;
		UILabel label = null;

		GdItem gdItem = DataManager.instance.GdItemInfo[_nowItemId];
		UdItem udItem = DataManager.instance.UdItemInfo[_nowItemId];

		trans = _parentIcon.FindChild("Sprite_Icon");
		icon = trans.GetComponent<UI2DSprite>();
		icon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(gdItem.iconName);

		trans = _parentIcon.FindChild("Label_Many");
		label = trans.GetComponent<UILabel>();
		// N0 adds group separators, e.g. 1234 shows as "1,234" in an English culture.
		label.text = udItem.itemCount.ToString("N0");

		trans = _parentIcon.FindChild("Label_ItemName");
		label = trans.GetComponent<UILabel>();
		label.text = gdItem.name;

		// _nowItemAmount is a local budget that SetDestExp lowers by one per potion. _potionValue
		// replaces the default 50 with the exp one item grants.
		_nowItemAmount = udItem.itemCount;
		_potionValue = gdItem.personalValue01;
	}

	void InitFindExpPotion()
	{
	}

    /// <summary>
    /// The sort button renames and re-sorts slots; the child Obj_CloseBtn calls Back.
    /// </summary>
    void InitAddEvent()
    {
        _sortbutton.onClick = OnClickSortButton;

        Transform childTemp = null;
        childTemp = gameObject.transform.FindChild("Obj_CloseBtn");
        UIEventListener.Get(childTemp.gameObject).onClick = delegate(GameObject go)
        {
            Back();
        };
    }

    /// <summary>
    /// Makes one slot per entry in UdUnitInfo. The slot name is the sort key, and a unit counts as
    /// valid when its unitId is not 0.
    /// </summary>
    void CreateUnitSlot()
    {
        EvriViaHeroSlot slotTemp = null;

        foreach (KeyValuePair<long, UdUnit> udUnit in DataManager.instance.UdUnitInfo)
        {
            UdUnit udTemp = udUnit.Value;

            slotTemp = CreateUnitSlot(_gridHeroSlot.gameObject);
            slotTemp.name = _sortbutton.GetObjName(udTemp, udTemp.gdUnit, udTemp.unitId != 0);

            EvriViaHeroSlot sscript = slotTemp.GetComponent<EvriViaHeroSlot>();
            sscript.focus = false;
            sscript.isGauge = true;
            sscript.Set(udUnit.Key, false, true);
            UIEventListener.Get(sscript.gameObject).onClick = OnClickUnitslot;
        }
    }

    private int _nowItemAmount;

    List<UdItem> _listExpPotion = new List<UdItem>();
    /// <summary>
    /// Per-unit gauge and target state keyed by unit index; the item counts sent by
    /// RequestItemConsume are also read from here.
    /// </summary>
    Dictionary<int, stExpInfo> _dicExpInfo = new Dictionary<int, stExpInfo>();
    /// <summary>
    /// Exp added per item; it stays 50 until InitSetIcon reads the item's value.
    /// </summary>
    private int _potionValue = 50;

    /// <summary>
    /// Each frame advances every registered gauge by one AddExp step, whether or not that gauge has
    /// already reached its target.
    /// </summary>
    void Update()
    {
        foreach(KeyValuePair<int, stExpInfo> keyValue in _dicExpInfo)
        {
            if(!keyValue.Value.AddExp())
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Registers the unit if needed, then applies one potion of the current item to it.
    /// </summary>
    void SetItemConsume(GameObject goUnit, int unitId)
    {
        SetNowExpInfo(goUnit, unitId);
        SetDestExp(unitId, _nowItemId);
    }

    /// <summary>
    /// Creates an entry only on the first use for a unit and skips units whose unitId is 0. Current
    /// and target start equal, so the gauge is at rest until SetDestExp raises the target.
    /// </summary>
    void SetNowExpInfo(GameObject goUnit, int heroIdx)
    {
        if(_dicExpInfo.ContainsKey(heroIdx))
        {
            return;
        }

        UdUnit udUnit = DataManager.instance.GetUdUnit(heroIdx);
        if(udUnit.unitId == 0)
        {
            return;
        }

        Transform childTemp = null;
        
        stExpInfo infoTemp = new stExpInfo();

        infoTemp.nowLevel = udUnit.unitLevel;
        infoTemp.nowExp = udUnit.unitExp;
        infoTemp.destLevel = udUnit.unitLevel;
        infoTemp.destExp = udUnit.unitExp;
        infoTemp.itemcnt = 0;
        infoTemp.nowDataExp = DataManager.instance.GdUnitLevelExpInfo[udUnit.unitLevel];
        // Gauge speed in exp per second: a potion value of 50 gives 500, so one potion's exp
        // animates in about 0.1 s.
        infoTemp.gaugeSpeed = _potionValue * 10f;

        EvriViaHeroSlot heroSlotTemp = goUnit.GetComponent<EvriViaHeroSlot>();
        infoTemp.spriteGauge = heroSlotTemp.gaugeSprite;
        infoTemp.labelLevel = heroSlotTemp.levelLabel;
        infoTemp.labelPercent = heroSlotTemp.gaugeLabel;

        _dicExpInfo.Add(heroIdx, infoTemp);
    }

    void SetDestExp(int heroIdx, int itemIdx)
    {
        if(!_dicExpInfo.ContainsKey(heroIdx))
        {
            Debug.LogError("KeyValue Error!");
            return;
        }

        // With no items left, the call changes nothing.
        if (_nowItemAmount <= 0)
        {
            return;
        }

        stExpInfo infoTemp = _dicExpInfo[heroIdx];
        bool isOver = true;
        // expBack is the cumulative exp needed to finish destLevel; reaching it means the level is
        // full.
        long expBack = DataManager.instance.GdUnitLevelExpInfo[infoTemp.destLevel].needExpSum;
        // A unit that is full at the user's rank, or at the max level, cannot take more exp, so a
        // popup is shown and nothing is spent.
        if(expBack <= infoTemp.destExp &&
            infoTemp.destLevel >= DataManager.instance.UdUserInfo.userRank)
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("inven_expitem_error"));
            return;
        }

        if (expBack <= infoTemp.destExp &&
            infoTemp.destLevel >= Global.MAX_UNIT_LEVEL)
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("inven_expitem_error"));
            return;
        }

        infoTemp.destExp += _potionValue;

        // Example: destLevel 3, needExpSum 300 and destExp 280, plus 50 gives 330. Since 300 <=
        // 330, destLevel becomes 4 and expBack grows by level 4's needExp (say 200) to 500, which
        // ends the loop.
        while(expBack <= infoTemp.destExp)
        {
            infoTemp.destLevel++;
            expBack += DataManager.instance.GdUnitLevelExpInfo[infoTemp.destLevel].needExp;

            // Passing the user rank or 60 sets the target level to the lower of the two with exp at
            // that level's threshold and stops.
            if(infoTemp.destLevel > DataManager.instance.UdUserInfo.userRank ||
				infoTemp.destLevel > Global.MAX_UNIT_LEVEL)
            {
                isOver = false;
                infoTemp.destLevel = DataManager.instance.UdUserInfo.userRank > Global.MAX_UNIT_LEVEL ? Global.MAX_UNIT_LEVEL : DataManager.instance.UdUserInfo.userRank;
                infoTemp.destExp = DataManager.instance.GdUnitLevelExpInfo[infoTemp.destLevel].needExpSum;
                break;
            }
        }

        if(infoTemp.tween != null && infoTemp.tween.isValid())
        {
            Go.removeTween(infoTemp.tween);
        }

        // Counts the items assigned to this unit; RequestItemConsume sends this value.
        infoTemp.itemcnt++;

        // Stores the updated values back under this unit's key.
        _dicExpInfo[heroIdx] = infoTemp;

        _nowItemAmount--;
        UILabel amountTextTemp = _parentIcon.transform.FindChild("Label_Many").GetComponent<UILabel>();
        // The remaining count is shown here with an "x" prefix, unlike the plain number from
        // InitSetIcon.
        amountTextTemp.text = string.Format("x{0}", _nowItemAmount.ToString("N0"));

        // isOver stays true only when no cap was hit; only then is another consume step scheduled.
        if (isOver)
        {
            Invoke("SetItemConsume", 0.05f);
        }
    }

	#region 이벤트 핸들러
	/// <summary>
	/// Rebuilds every shown slot's name with the current sort option and direction, then re-sorts
	/// the grid by those names.
	/// </summary>
	void OnClickSortButton()
	{
		bool isOk = false;
		UdUnit udUnit;
		GdUnit gdUnit;

		EvriViaHeroSlot slot = null;
		for (int i = 0; i < _list.Count; i++)
		{
			slot = _list[i].GetComponent<EvriViaHeroSlot>();
			DataManager.instance.UdUnitInfo.TryGetValue(slot.unitSeq, out udUnit);
			gdUnit = DataManager.instance.GdUnitInfo[udUnit.unitId];
			isOk = udUnit.unitId == 0 ? false : true;
			_list[i].name = _sortbutton.GetObjName(udUnit, gdUnit, isOk);
		}

        Reposition();
	}

    void OnClickUnitslot(GameObject go)
    {
    }
	#endregion

    /// <summary>
    /// Builds parallel comma lists. For example, unit 12 with 3 items and unit 7 with 1 give "12,7"
    /// and "3,1", in dictionary enumeration order. Entries with no items or key 0 are skipped.
    /// </summary>
    void RequestItemConsume()
    {
        string unitId = string.Empty;
        string itemCount = string.Empty;
        foreach(KeyValuePair<int, stExpInfo> keyValue in _dicExpInfo)
        {
            if(keyValue.Value.itemcnt == 0 || keyValue.Key == 0)
            {
                continue;
            }

            unitId += string.Format("{0},", keyValue.Key);
            itemCount += string.Format("{0},", keyValue.Value.itemcnt);
        }

        // Nothing to send means no request.
        if (unitId == string.Empty || itemCount == string.Empty)
            return;

        // Drops the trailing comma left by the loop.
        unitId = unitId.Remove(unitId.Length - 1);
        itemCount = itemCount.Remove(itemCount.Length - 1);


        UseUnitPotionItem(_nowItemId, unitId, itemCount);
    }

    #region 인벤토리 클래스 복사
	/// <summary>
	/// Code "0" means success. The returned item record and units replace the cached ones, with
	/// each unit's check set to true, which GetObjName uses in the sort key. The inventory
	/// refreshes if open, and missions are checked. Any other code goes to APIError.
	/// </summary>
	void UseUnitPotionItem(int itemId, string unitId, string itemCount)
	{
		NetworkManager.UseUnitPotionItem(DataManager.instance.UdUserInfo.sNo, itemId, unitId, itemCount, (req, res) =>
		{
			NetworkManager.UseUnitPotionItemResult obj = res.GetData<NetworkManager.UseUnitPotionItemResult>();

			if (obj.Code.Equals("0"))
			{
				DataManager.instance.UdItemInfo[obj.UdItem.itemId] = obj.UdItem;

				for (int i = 0; i < obj.UdUnit.Length; i++)
				{
					UdUnit temp = obj.UdUnit[i];
					temp.check = true;
					DataManager.instance.UdUnitInfo[obj.UdUnit[i].unitSeq] = temp;
				}

                EvriViaUI score = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Inventory);
                if (score != null)
                {
                    (score as Inventory).RefreshSelectItem(itemId);
                }

				EvriViaUIMissionCleared.CheckNewMission(obj.MissionClearList);
			}
			else
			{
				NetworkManager.APIError(obj.Code);
			}
		});
	}
    #endregion
}
