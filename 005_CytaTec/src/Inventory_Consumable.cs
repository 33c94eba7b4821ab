/*
 * Lets the player feed a consumable experience item to their heroes, one unit at a time, and then
 * submit every use to the server in one request. Init reads the item's per-use experience value,
 * fills the item panel and builds a pooled, sortable grid with one slot per owned unit. Tapping a
 * slot uses one item. Holding it repeats the use through Invoke until release, pointer movement or
 * running out. Per-unit target levels and experience, and the counts used, build up in _dicExpInfo
 * while Update animates the gauges, and closing the panel sends the totals through a confirmation
 * popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class Inventory_Consumable : EvriViaUI {
    public GameObject _goConsumeIcon;
    public GameObject _goHeroResource;
    public GameObject _goLevelUpAniResources;
    public Transform _parentGrid = null;

    private Sortbutton sortbuttonTemp;
    private int _consumeIdx;
    private Vector3 _vClickPos = Vector3.zero;
    private int pi_potion_value;
    private List<GameObject> _listGo = new List<GameObject> ();
    private List<GameObject> _listUnusedGo = new List<GameObject> ();
    private bool _isPress;
    private bool _isEat;
    private long _unitSeq;
    private int _itemAmount;
    private GameObject _goHeroIcon;
    private float _fDelay = 0.5f;
    private Dictionary<long, stExpInfo> _dicExpInfo = new Dictionary<long, stExpInfo> ();


    /// <summary>
    /// Created on first access: loads the alignment button prefab, adds it as a child of this panel
    /// at a fixed local position and caches its Sortbutton. Later reads return the cached
    /// component.
    /// </summary>
    public Sortbutton _sortbutton {
        get {
            if (sortbuttonTemp == null) {

                GameObject go = Resources.Load ("UI/Common/Obj_AlignButton") as GameObject;
                go = NGUITools.AddChild (gameObject, go);
                go.transform.localPosition = new Vector3 (323f, 257f, 0);
                sortbuttonTemp = go.GetComponent<Sortbutton> ();

            }
            return sortbuttonTemp;
        }
        set {
            sortbuttonTemp = value;
        }
    }

    public int ConsumeIdx {
        get {
            return _consumeIdx;
        }
        set {
            _consumeIdx = value;
        }
    }

    public override void Show()
    {
        base.Show ();

    }

    /// <summary>
    /// Pooled icons and pending experience entries are cleared before the grid is rebuilt, so
    /// per-unit use counts from an earlier opening are dropped rather than sent.
    /// </summary>
    public override void InitData()
    {
        base.InitData ();
        ClearHeroIcon ();

        _dicExpInfo.Clear ();

        _sortbutton.onClick = OnClickSortButton;

        if (_goHeroResource == null) {
            _goHeroResource = Resources.Load ("UI/Icon/Obj_HeroSlot_L") as GameObject;
        }

        Transform trans = null;
        trans = gameObject.transform.FindChild ("Obj_CloseBtn");
        // The close button does not simply hide the panel; it goes through RequestItemConsume,
        // which either hides at once (nothing used) or asks for confirmation first.
        UIEventListener.Get (trans.gameObject).onClick = (GameObject go) => {
            OnItemUseConfirm ();
        };

        Init ();
    }

    public override void Hide()
    {
        base.Hide ();
    }

    public override void Back()
    {
        base.Back ();
        Hide ();
    }

    void OnItemUseConfirm() 
    {
        RequestItemConsume ();
    }

    /// <summary>
    /// Deactivates every shown slot and moves it to the unused list for CreateHeroIcon to reuse, so
    /// reopening the panel does not instantiate new slots.
    /// </summary>
    void ClearHeroIcon() 
    {
        for(int i = 0; i < _listGo.Count; ++i)
        {
            _listGo[i].SetActive(false);
            _listUnusedGo.Add(_listGo[i]);
        }

        _listGo.Clear();
    }

    /// <summary>
    /// Reuses the most recently pooled slot (taken from the end of the list) before instantiating a
    /// new one under _parentGrid. Either way the slot is activated and tracked in _listGo.
    /// </summary>
    GameObject CreateHeroIcon()
    {
        GameObject go = null;
        if (_listUnusedGo.Count > 0) {
            go = _listUnusedGo[_listUnusedGo.Count - 1];
            _listUnusedGo.RemoveAt(_listUnusedGo.Count - 1);
        } else {
            go = NGUITools.AddChild (_parentGrid.gameObject, _goHeroResource);
        }
        go.SetActive(true);
        _listGo.Add(go);

        return go;
    }

    void Init() 
    {
        // personalValue01 of the item's game data is the experience added per item; SetNowExpInfo
        // also derives the gauge speed from it.
        GdItem gdItem = DataManager.instance.GdItemInfo [_consumeIdx];
        pi_potion_value = gdItem.personalValue01;

        InitIcon ();
        InitHero ();
    }

    void InitIcon ()
    {
        UdItem udItem = DataManager.instance.GetUdItem (_consumeIdx);
        GdItem gdItem = DataManager.instance.GdItemInfo[_consumeIdx];
        // _itemAmount is a local countdown. SetDestExp lowers it per use before anything reaches
        // the server, and SetItemConsume stops once it reaches zero.
        _itemAmount = udItem.itemCount;
        UILabel label = null;
        UI2DSprite texture = null;
        Transform trans = null;

        trans = _goConsumeIcon.transform.FindChild ("Label_Many");
        label = trans.GetComponent<UILabel> ();
        // "N0" adds group separators with no decimals, so 1234 items show as "x1,234" under a
        // culture that groups with commas.
        label.text = string.Format("x{0}", _itemAmount.ToString ("N0"));

        trans = _goConsumeIcon.transform.FindChild ("Label_ItemName");
        label = trans.GetComponent<UILabel> ();
        label.text = gdItem.name;
        label.color = SceneManager.EquipGradeLabelColor (gdItem.itemGrade.ToString());

        trans = _goConsumeIcon.transform.FindChild ("Sprite_Icon");
        texture = trans.GetComponent<UI2DSprite> ();
        texture.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(gdItem.iconName);
    }

    void InitHero () 
    {
        GameObject go = null;
        UdUnit udUnit = new UdUnit();
        // Adds one slot per owned unit. Each slot is named through the sort button so the
        // alphabetic grid sort in Reposition orders them by the button's current criterion.
        foreach(KeyValuePair<long, UdUnit> pair in DataManager.instance.UdUnitInfo)
        {
            go = CreateHeroIcon();
            udUnit = pair.Value;
            bool isAssisting = EvriViaUserSettings.IsPartyMember(pair.Key);
            go.name = _sortbutton.GetObjName(udUnit, udUnit.gdUnit, udUnit.unitId != 0, isAssisting);
            InitHeroIcon(pair.Value, go);
        }
        Reposition();
    }

    void Reposition()
    {
        // UIGrid sorts children by GameObject name, which is why icon names are set from the sort
        // button before each reposition.
        UIGrid grid = _parentGrid.GetComponent<UIGrid>();
        grid.sorting = UIGrid.Sorting.Alphabetic;
        grid.repositionNow = true;
    }

    /// <summary>
    /// Shows the unit in the slot with its gauge enabled. Unless isRefresh is true, it also wires
    /// press, release and click handlers for the slot.
    /// </summary>
    void InitHeroIcon (UdUnit udUnit, GameObject goIcon, bool isRefresh = false) 
    {
        if (!goIcon.activeSelf) {
            goIcon.SetActive (true);
        }
        GdUnit gdUnit = udUnit.gdUnit;
        GdUnitEvolution gdUnitEvolution = udUnit.gdUnitEvolution;

        EvriViaHeroSlot slot = goIcon.GetComponent<EvriViaHeroSlot> ();
        slot.isGauge = true;
        slot.Set (udUnit.unitSeq, false, true);

        if (isRefresh == false) {
            UIEventTrigger trigger = null;
            trigger = goIcon.GetComponent<UIEventTrigger> ();

            if (trigger == null) {
                trigger = goIcon.AddComponent<UIEventTrigger> ();
            }

            // NGUI resolves "OnPressIcon" by name. parameters[0] and [1] feed its GameObject and
            // long arguments, so they must stay in that order and type.
            EventDelegate change = new EventDelegate (this, "OnPressIcon");

            change.parameters [0] = new EventDelegate.Parameter (goIcon);
            change.parameters [1] = new EventDelegate.Parameter (udUnit.unitSeq);

            // EventDelegate.Set replaces the existing handlers, and the onClick assignment below
            // also overwrites, so a pooled slot that is initialised again gets no duplicate
            // handlers.
            EventDelegate.Set (trigger.onPress, change);

            change = new EventDelegate (this, "OnPressRelease");
            EventDelegate.Set (trigger.onRelease, change);

            UIEventListener.Get(goIcon).onClick = OnClickHeroIcon;
        }
    }

    /// <summary>
    /// While a press is waiting for its first use (_isPress and not yet _isEat), moving the pointer
    /// more than 3 pixels cancels the pending use, letting the player drag across the grid without
    /// feeding a unit.
    /// </summary>
    void Update () 
    {
        if (_isPress && !_isEat) {
            Vector3 vPos = Input.mousePosition;
            if (Vector3.Distance (vPos, _vClickPos) > 3.0f) {
                _isPress = false;
                _isEat = false;
                CancelInvoke ("SetItemConsume");
            }
        }
        // Steps every unit's gauge animation each frame toward the target level and experience
        // that SetDestExp has set.
        foreach (KeyValuePair<long, stExpInfo> pair in _dicExpInfo) {
            pair.Value.AddExp ();
        }

    }

    void OnClickClose (GameObject go) 
    {        
        EvriViaUI ui = null;
        ui = EvriViaUIManager.Inst.GetUI (EvriViaUIManager.Kind.Inventory);
        ui.Back ();
    }

    /// <summary>
    /// A plain tap uses one item. After a hold has already used items, _isEat is true, so the click
    /// that follows the release is ignored and does not add one more.
    /// </summary>
    void OnClickHeroIcon (GameObject go) 
    {        
        if (_isEat) {
            return;
        }
        SetItemConsume ();
    }

    /// <summary>
    /// Records which unit is pressed and schedules the first use 0.5 s later. Releasing before then
    /// cancels it and leaves the tap to OnClickHeroIcon.
    /// </summary>
    void OnPressIcon (GameObject goHeroIcon, long unitSeq) 
    {
        _unitSeq = unitSeq;
        _goHeroIcon = goHeroIcon;
        _isPress = true;
        _isEat = false;
        _fDelay = 0.05f;
        _vClickPos = Input.mousePosition;

        Invoke ("SetItemConsume", 0.5f);
    }

    /// <summary>
    /// Stops the hold: clearing _isPress prevents SetDestExp from scheduling another repeat, and
    /// any pending Invoke is cancelled.
    /// </summary>
    void OnPressRelease () 
    {
        _isPress = false;

        CancelInvoke ("SetItemConsume");
    }

    /// <summary>
    /// Renames every shown slot with the sort button's current naming and re-sorts the grid. The
    /// unit data is read fresh from DataManager by each slot's unitSeq.
    /// </summary>
    void OnClickSortButton()
    {
        bool isSummon = false;
        UdUnit udUnit;
        GdUnit gdUnit;
        EvriViaHeroSlot slot = null;

        for (int i = 0; i < _listGo.Count; ++ i)
        {
            slot = _listGo[i].GetComponent<EvriViaHeroSlot> ();

            DataManager.instance.UdUnitInfo.TryGetValue(slot.unitSeq, out udUnit);
            gdUnit = DataManager.instance.GdUnitInfo[udUnit.unitId];

            isSummon = (udUnit.unitId != 0);
            bool isAssisting = EvriViaUserSettings.IsPartyMember(udUnit.unitSeq);

            _listGo[i].name = _sortbutton.GetObjName(udUnit, udUnit.gdUnit, udUnit.unitId != 0, isAssisting);
        }

        Reposition();
    }

    /// <summary>
    /// Creates the unit's progress entry on its first use only, starting both current and target
    /// values at the unit's stored level and experience. Units with unitId 0 get no entry, so
    /// SetDestExp logs an error for them.
    /// </summary>
    void SetNowExpInfo (long unitSeq) 
    {
        if (_dicExpInfo.ContainsKey (unitSeq)) {
            return;
        }
        UdUnit udUnit = DataManager.instance.GetUdUnit(unitSeq);
        if (udUnit.unitId == 0) {
            return;
        }
        stExpInfo expInfo = new stExpInfo ();
        Transform trans = null;
        expInfo.nowLevel = udUnit.unitLevel;
        expInfo.nowExp = udUnit.unitExp;
        expInfo.destLevel = udUnit.unitLevel;
        expInfo.destExp = udUnit.unitExp;
        expInfo.itemcnt = 0;
        expInfo.nowDataExp = DataManager.instance.GdUnitLevelExpInfo[udUnit.unitLevel];
        // The gauge speed grows with the item's experience value, for example 50 per item gives
        // 500.
        expInfo.gaugeSpeed = pi_potion_value * 10;

        // Gauge and level widgets come from _goHeroIcon, the slot last pressed, which belongs to
        // the same unit as _unitSeq.
        EvriViaHeroSlot slot = _goHeroIcon.GetComponent<EvriViaHeroSlot> ();

        expInfo.labelPercent = slot.gaugeLabel;
        expInfo.spriteGauge = slot.gaugeSprite;
        expInfo.labelLevel = slot.levelLabel;
        _dicExpInfo.Add (unitSeq, expInfo);
    }

    /// <summary>
    /// Applies one item to the unit's target experience and raises the target level as each
    /// cumulative threshold is passed. It then lowers the shown item count and, during a hold,
    /// schedules the next use.
    /// </summary>
    void SetDestExp (long unitSeq, int itemIdx) 
    {
        if (!_dicExpInfo.ContainsKey (unitSeq)) {
            Debug.LogError ("KeyValue Error!");
            return;
        }
        stExpInfo expInfo = _dicExpInfo [unitSeq];
        // needExpSum is read as the cumulative experience at which destLevel is complete; each
        // further level adds its needExp to it.
        long totalExp = DataManager.instance.GdUnitLevelExpInfo[expInfo.destLevel].needExpSum;

        // When the target has already filled its level and that level is at the user's rank or the
        // unit level cap, a popup is shown and no item is used.
        if( totalExp <= expInfo.destExp && expInfo.destLevel >= DataManager.instance.UdUserInfo.userRank ){
            //경험치가 더 오를수 없을때 사용 시
            EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("inven_expitem_error"), null, null);
            return;
        }
        else if( totalExp <= expInfo.destExp && expInfo.destLevel >= Global.MAX_UNIT_LEVEL ){
            //경험치가 더 오를수 없을때 사용 시
            EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("inven_expitem_error"), null, null);
            return;
        }

        // Example: destLevel 5, totalExp 1000, destExp 950 and 100 per item give 1050, so
        // destLevel becomes 6 and totalExp grows by level 6's needExp (say 300) to 1300. Since
        // 1050 < 1300, the loop stops.
        expInfo.destExp += pi_potion_value;
        while (true) {
            if (totalExp <= expInfo.destExp) {
                expInfo.destLevel++;

                // Passing the maximum level clamps the target to the cap with its experience at
                // the threshold, and ends the hold.
                if( expInfo.destLevel > Global.MAX_UNIT_LEVEL ){
                    _isPress = false;
                    expInfo.destLevel = Global.MAX_UNIT_LEVEL;
                    expInfo.destExp = totalExp;
                    break;
                }
                totalExp += DataManager.instance.GdUnitLevelExpInfo[expInfo.destLevel].needExp;
            } else {
                break;
            }
        }
        if (expInfo.tween != null && expInfo.tween.isValid ()) {
            Go.removeTween (expInfo.tween);
        }
        // itemcnt is the per-unit count that RequestItemConsume later sends to the server.
        expInfo.itemcnt++;
        _dicExpInfo[unitSeq] = expInfo;
        _itemAmount--;

        UILabel label = _goConsumeIcon.transform.FindChild ("Label_Many").GetComponent<UILabel>();
        label.text = string.Format("x{0}", _itemAmount.ToString ("N0"));

        // Holding repeats the use every _fDelay seconds, which OnPressIcon sets to 0.05.
        if (_isPress) {
            Invoke ("SetItemConsume", _fDelay);
            _fDelay = 0.05f;
        }
    }

    /// <summary>
    /// With no items left, all press state is reset and any pending repeat is cancelled. Otherwise
    /// one item is applied to the pressed unit.
    /// </summary>
    void SetItemConsume () 
    {
        if (_itemAmount <= 0) {
            _isPress = false;
            _isEat = false;
            CancelInvoke ("SetItemConsume");
            return;
        }
        _isEat = true;
        SetNowExpInfo (_unitSeq);
        SetDestExp (_unitSeq, _consumeIdx);
    }

    /// <summary>
    /// Builds parallel comma lists of unit seqs and per-unit use counts and a grand total. For
    /// example, entries 101→3 and 205→1 give "101,205", "3,1" and total 4.
    /// </summary>
    void RequestItemConsume () 
    {
        string szUnitSeq = string.Empty;
        string szitemCnt = string.Empty;
        int total = 0;

        foreach (KeyValuePair <long, stExpInfo> pair in _dicExpInfo) {
            if (pair.Value.itemcnt == 0 || pair.Key == 0) {
                continue;
            }
            szUnitSeq += string.Format ("{0},", pair.Key);
            szitemCnt += string.Format ("{0},", pair.Value.itemcnt);
            total += pair.Value.itemcnt;
        }

        // When no unit received an item, the panel just hides and sends no request.
        if (szUnitSeq == string.Empty || szitemCnt == string.Empty) {
            Hide ();
            return;
        }

        // Drops the trailing comma left by the loop.
        szUnitSeq = szUnitSeq.Remove (szUnitSeq.Length - 1);
        szitemCnt = szitemCnt.Remove (szitemCnt.Length - 1);
        string msg = string.Format ("{0}  {1}\n", DataManager.instance.GdItemInfo [_consumeIdx].name, string.Format(LocalizationManager.GT_Etc ("1062"), total));
        // Accepting sends the request and hides. Cancelling hides without sending; the shown
        // gauges and count were local only.
        EvriViaUIManager.Inst.ShowPopup(string.Format ("{0}{1}", msg, LocalizationManager.GT_Etc ("unit_use_item_confirm")), LocalizationManager.GT_Etc ("use"), 
        (EvriViaUIPopup.Result okhandler) =>
        {
            UseUnitPotionItem(_consumeIdx, szUnitSeq, szitemCnt);
            Hide();
        }, LocalizationManager.GT_Etc ("cancel"), 
        (EvriViaUIPopup.Result cancelhandler) =>
        {
            Hide();
        });


    }

    /// <summary>
    /// Sends the use to the server. On code "0" it stores the returned item and units in
    /// DataManager, refreshes the inventory's selected item and checks missions. Any other code
    /// goes to the shared API error handler.
    /// </summary>
    void UseUnitPotionItem(int itemId, string unitSeq, string itemCount)
    {

        NetworkManager.UseUnitPotionItem(DataManager.instance.UdUserInfo.sNo, itemId, unitSeq, itemCount, (req, res) =>
        {
            NetworkManager.UseUnitPotionItemResult result = res.GetData<NetworkManager.UseUnitPotionItemResult>();
            if (result.Code.Equals("0"))
            {
                DataManager.instance.UdItemInfo[result.UdItem.itemId] = result.UdItem;

                for( int i = 0; i < result.UdUnit.Length; ++i )
                {
                    DataManager.instance.UdUnitInfo[result.UdUnit[i].unitSeq] = result.UdUnit[i];
                }

                EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Inventory);
                if (ui != null)
                {
                    ((Inventory)ui).RefreshSelectItem(_consumeIdx);
                }

                EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, true);
            }
            else
            {
                NetworkManager.APIError(result.Code, string.Empty, null, null);
            }
        });
    }
}
