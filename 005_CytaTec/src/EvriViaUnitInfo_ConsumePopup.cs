/*
 * Lets the player spend experience items on one unit. Set collects owned items of the
 * experience-up type with a count above zero, closes with a message if there are none, and
 * otherwise builds the unit slot and pooled item slots. Taps and holds on an item raise a
 * simulated level and experience in _expInfo and tally choices in _dicUserItem, without contacting
 * the server. Hide turns the tally into one confirmed request, stores the returned items and unit,
 * and refreshes the screens that show units. Update advances the gauge from _expInfo every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class EvriViaUnitInfo_ConsumePopup : EvriViaUI
{
    public GameObject _parentUnitGrid;
    public GameObject _parentItemGrid;

    public GameObject _goItemResource; //Prefab
    private GameObject _goItemIconResource;

    /// <summary>
    /// Loads the icon prefab on first use and caches it, loading again only if the cache is null.
    /// </summary>
    private GameObject GoItemIconResource
    {
        get
        {
            if (_goItemIconResource == null)
            {
                _goItemIconResource = (GameObject)(Resources.Load("UI/Icon/Obj_AllIcon"));
            }
            return _goItemIconResource;
        }
    }

    // 부모에 붙는 유닛 슬롯
    private EvriViaHeroSlot _unitSlot;

    /// <summary>
    /// Item slots now in use. _listTemp holds the deactivated slots that CreateItemSlotObj reuses
    /// before creating new ones.
    /// </summary>
    private List<GameObject> _list = new List<GameObject>();

    private List<GameObject> _listTemp = new List<GameObject>();

    //경험치 포션 기본 값
    int pi_potion_value = 2500;

    // 경험치 계산 정보
    private stExpInfo _expInfo;

    // 버튼 누르는 지 판단
    private bool _isPress;

    //버튼 간격
    private float _fDelay = 1.0f;

    //사용할 아이템 갯수 딕셔너리
    private Dictionary<int, int> _dicUserItem = new Dictionary<int, int>();

    //버튼 누른 상태 유지 코루틴
    private float _routineDelay = 0.5f;
    /// <summary>
    /// Handle of the running hold routine. Release stops it, and each repeat replaces it.
    /// </summary>
    Coroutine _routinePress = null;

    private long _unitSeq;

    public override void Show()
    {
        base.Show();

        // Places the popup at local (0, 0, -1500).
        transform.localPosition = Vector3.back * 1500;
    }

    // 뒤로가기
    public override void Back()
    {
        base.Back();

        Hide();
    }

    public override void Hide()
    {
        // Closing always passes through the use step. It closes at once if nothing was chosen, and
        // otherwise only after the confirmation is answered.
        UseUnitMultiPotionItem();
    }

    // 정보 초기화
    public void Set(long unitSeq)
    {
        Show();

        // Clearing the tally first means the early Hide for the no-items case finds it empty and
        // closes without a confirmation.
        _dicUserItem.Clear();

        // 버튼 상태 초기화
        _isPress = false;
        _fDelay = 1.0f;

        #region 임시로 리스트에 사용 가능 아이템 넣음

        List<UdItem> containerItem = new List<UdItem>();
        GdItem gditem = new GdItem();

        foreach (KeyValuePair<long, UdItem> data in DataManager.instance.UdItemInfo)
        {
            gditem = data.Value.gdItem;

            // 비전투 아이템인지 확인
            if (gditem.itemType != (int)NKCDefine.NKM_ITEMUSETYPE.NIUT_EXPUP)
            {
                continue;
            }

            // 아이템 갯수가 0 개 이하면 추가 하지 않음
            if (data.Value.itemCount <= 0)
            {
                continue;
            }

            containerItem.Add(data.Value);
        }

        // 사용할 수 있는 아이템이 없음
        if (containerItem.Count == 0)
        {
            Hide();
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("unit_temper_no_item"));
            return;
        }
        
        #endregion

        _unitSeq = unitSeq;

        _dicUserItem.Clear();

        // Dropping the snapshot makes the next tap rebuild it from the unit's stored level and
        // experience.
        _expInfo = null;

        // Returns every item slot to the pool rather than destroying it.
        DeleteUnitSlot();

        SetUnitSlot(unitSeq);

        CreateItemSlot(containerItem);
    }

    private void SetUnitSlot(long unitSeq)
    {
        // The large hero slot is created once under _parentUnitGrid and then only re-set for each
        // unit.
        if (_unitSlot == null)
        {
            GameObject go = (GameObject)Resources.Load("UI/Icon/Obj_HeroSlot_L");
            go = NGUITools.AddChild(_parentUnitGrid, go);
            _unitSlot = go.GetComponent<EvriViaHeroSlot>();
        }
        _unitSlot.isGauge = true;
        _unitSlot.Set(unitSeq, false, true);
    }

    private GameObject CreateItemSlotObj()
    {
        GameObject go = null;

        // Reuses the most recently pooled slot. Otherwise it builds a new slot from the prefab
        // with the icon prefab as its child.
        if (_listTemp.Count != 0)
        {
            int count = _listTemp.Count - 1;
            go = _listTemp[count];
            _listTemp.Remove(go);
        }
        else
        {
            GameObject slotGo = NGUITools.AddChild(_parentItemGrid, _goItemResource);

            GameObject iconGo = null;
            iconGo = NGUITools.AddChild(slotGo, GoItemIconResource);
            go = slotGo;
        }

        if (go.activeSelf != true)
        {
            go.SetActive(true);
        }

        _list.Add(go);

        return go;
    }

    private void DeleteUnitSlot()
    {
        for (int i = 0; i < _list.Count; i++)
        {
            _list[i].gameObject.SetActive(false);
            _listTemp.Add(_list[i]);
        }

        _list.Clear();
    }

    private void CreateItemSlot(List<UdItem> list)
    {
        // 정렬
        list.Sort((a, b) =>
        {
            GdItem gd = a.gdItem;
            return gd.itemGrade.CompareTo(b.gdItem.itemGrade);
        }
        );

        GameObject go = null;
        UILabel itemName = null;

        for (int i = 0; i < list.Count; i++)
        {
            go = CreateItemSlotObj();
            go.name = go.name = list[i].itemId.ToString();
            InventoryItemSlot itemSlot = go.GetComponentInChildren<InventoryItemSlot>();
            itemSlot.SetItem(list[i], false);

            UdItem udItem = list[i];
            // itemSlot and udItem are declared inside the loop, so each handler keeps its own slot
            // and item.
            itemSlot.onClick = () => { OnClickItemSlot(itemSlot, udItem); };

            // Holding starts repeated use after _routineDelay, which is 0.5 seconds.
            itemSlot.onPress = () =>
            {
                _routinePress = StartCoroutine(RoutinePress(_routineDelay, itemSlot, udItem));
            };

            itemSlot.onRelease = () =>
            {
                if (_routinePress != null)
                {
                    StopCoroutine(_routinePress);
                    _routinePress = null;
                }
            };

            // UI Label
            itemName = go.GetComponentInChildren<UILabel>();
            itemName.text = list[i].gdItem.name;
        }

        UIGrid grid = _parentItemGrid.GetComponent<UIGrid>();
        grid.sorting = UIGrid.Sorting.Alphabetic;
        grid.repositionNow = true;
        grid.Reposition();
    }

    IEnumerator RoutinePress(float delay, InventoryItemSlot itemSlot, UdItem udItem)
    {
        // After the wait it applies one item and, if that worked, starts a new copy with a 0.15
        // second wait. Holding for one second therefore uses items at 0.5, 0.65, 0.8 and 0.95
        // seconds. It stops when OnClickItemSlot returns false.
        yield return new WaitForSeconds(delay);

        if (!OnClickItemSlot(itemSlot, udItem))
        {
            if (_routinePress != null) 
            {
                StopCoroutine(_routinePress);
            }
           
            yield break;
        }

        _routinePress = StartCoroutine(RoutinePress(0.15F, itemSlot, udItem));

        yield break;
    }

    private void SetNowExpInfo(UdUnit udUnit)
    {
        // The snapshot is built once per Set, so later taps build on the simulated values rather
        // than the stored unit.
        if (_expInfo != null)
        {
            return;
        }

        // With unitId 0 no snapshot is made, and SetDestExp then returns false.
        if (udUnit.unitId == 0)
        {
            return;
        }

        // 레벨, 경험치 초기화
        stExpInfo expInfo = new stExpInfo();
        expInfo.nowLevel = udUnit.unitLevel;
        expInfo.nowExp = udUnit.unitExp;

        // 예정 값에 넣음
        expInfo.destLevel = udUnit.unitLevel;
        expInfo.destExp = udUnit.unitExp;

        expInfo.itemcnt = 0;

        // 다음 레벨업에 필요한 경험치 갯수 구함
        // ex) 다음 레벨로 올라가기 위해 500경험치가 필요할 경우 500을 가지고있음
        expInfo.nowDataExp = DataManager.instance.GdUnitLevelExpInfo[udUnit.unitLevel];

        expInfo.gaugeSpeed = pi_potion_value;

        // The gauge widgets come from _unitSlot, so SetUnitSlot must have run first.
        expInfo.labelPercent = _unitSlot.gaugeLabel;
        expInfo.spriteGauge = _unitSlot.gaugeSprite;

        expInfo.labelLevel = _unitSlot.levelLabel;

        _expInfo = expInfo;
    }

    // 레벨 경험치 정보를 수정함 (쌓은 포션 갯수도 수정)
    private bool SetDestExp(int itemIdx)
    {
        // Adds one item's experience to the simulated totals and returns false when no snapshot
        // exists or the unit cannot level further.
        if (_expInfo == null)
        {
            return false;
        }

        // 경험치 증가 갯수 초기화
        _expInfo.gaugeSpeed = pi_potion_value;

        stExpInfo info = _expInfo;

        // 현재 경험치
        long nowAllExp = DataManager.instance.GdUnitLevelExpInfo[info.destLevel].needExpSum;

        // 강화도 상승이 필요한 동료 or 최대 레벨에 도달 했을 경우 실행 하지 않음
        if (nowAllExp <= info.destExp && info.destLevel >= DataManager.instance.UdUserInfo.userRank)
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("inven_expitem_error"));
            return false;
        }

        // 강화도 상승이 필요한 동료 or 최대 레벨에 도달 했을 경우 실행 하지 않음
        if (nowAllExp <= info.destExp && info.destLevel >= Global.MAX_UNIT_LEVEL)
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("inven_expitem_error"));
            return false;
        }

        // 경험치 증가 갯수
        GdItem gditem = DataManager.instance.GdItemInfo[itemIdx];
        // personalValue01 is the experience one item grants.
        int count = gditem.personalValue01;

        // currentExpUp
        info.destExp += count;
        // Carries overflow through level-ups. For example, at level 3 with a threshold of 1000 and
        // 900 experience, an item of 2500 makes 3400. That reaches level 4, and if level 4 adds
        // 1500 the threshold becomes 2500, so 3400 reaches level 5. Going past the maximum level
        // clamps level and experience to the last threshold.
        while (true)
        {
            // 경험치가 다 채워질 경우
            if (nowAllExp <= info.destExp)
            {
                info.destLevel++;

                if (info.destLevel > Global.MAX_UNIT_LEVEL)
                {
                    _isPress = false;
                    info.destLevel = Global.MAX_UNIT_LEVEL;
                    info.destExp = nowAllExp;
                    break;
                }
                nowAllExp += DataManager.instance.GdUnitLevelExpInfo[info.destLevel].needExp;
            }
            else { break; }
        }

        // 이전 게이지 연출을 즉시 종료함
        if (info.tween != null && info.tween.isValid()) { Go.removeTween(info.tween); }

        // 쌓은 포션 갯수 표시
        info.itemcnt++;

        _expInfo = info;

        // 누르고 있을 경우
        if (_isPress)
        {
            Invoke("SetItemConsume", _fDelay);
            _fDelay = 0.05f;
        }

        return true;
    }

    // 닫기 버튼 클릭
    public void OnClose()
    {
        Hide();
    }

    // 아이템 슬롯 클릭
    private bool OnClickItemSlot(InventoryItemSlot itemSlot, UdItem udItem)
    {
        // Amount is the count the slot shows. It is lowered locally through SetUseCount, and the
        // real count changes only after the server replies.
        int amount = itemSlot.Amount;

        if (amount <= 0)
        {
            return false;
        }

        UdUnit udUnit = new UdUnit();
        udUnit = DataManager.instance.UdUnitInfo[_unitSlot.unitSeq];
        SetNowExpInfo(udUnit);

        // 버튼 누름
        if (SetDestExp(udItem.itemId))
        {
            // Tallies uses per item id, and the tally becomes the request at close.
            if (!_dicUserItem.ContainsKey(udItem.itemId))
            {
                _dicUserItem.Add(udItem.itemId, 0);
            }
            int count = _dicUserItem[udItem.itemId];
            ++count;
            _dicUserItem[udItem.itemId] = count;

            --amount;

            itemSlot.SetUseCount(amount);
        }
        else
        {
            return false;
        }

        return true;
    }

    void Update()
    {
        // The gauge animation runs only after the first tap has built the snapshot.
        if (_expInfo == null)
        {
            return;
        }

        _expInfo.AddExp();
    }

    private void UseUnitMultiPotionItem()
    {
        // With nothing chosen the popup closes straight away without a request.
        if (_dicUserItem.Count == 0)
        {
            base.Hide();
            return;
        }

        string itemId = string.Empty;
        string itemCount = string.Empty;

        // 메시지 문자열
        StringBuilder strBuilder = new StringBuilder();

        // Ids and counts are appended in the same loop, so positions match. For example, {101: 3,
        // 102: 1} gives "101,102," and "3,1," before the trailing commas are removed.
        foreach (KeyValuePair<int, int> pair in _dicUserItem)
        {
            itemId += pair.Key + ",";
            itemCount += pair.Value + ",";
            strBuilder = strBuilder.Append(string.Format("{0}  {1}\n", DataManager.instance.GdItemInfo[pair.Key].name, string.Format(LocalizationManager.GT_Etc("1062"), pair.Value)));
        }

        // 메시지 획득
        string mesage = strBuilder.ToString();
        // Drops the final newline, then appends the confirmation question.
        mesage = mesage.Remove(mesage.Length - 1) + string.Format("\n{0}", LocalizationManager.GT_Etc("unit_use_item_confirm"));

        // 끝에 콤마 지움
        itemId = itemId.Remove(itemId.Length - 1);
        itemCount = itemCount.Remove(itemCount.Length - 1);

        // 팝업 생성
        EvriViaUIManager.Inst.ShowPopup(mesage, LocalizationManager.GT_Etc("use"), (EvriViaUIPopup.Result onhandler) =>
        {
            NetworkManager.UseUnitMultiPotionItem(DataManager.instance.UdUserInfo.sNo, _unitSeq, itemId, itemCount, (NetworkManager.APIRequest req, NetworkManager.APIResponse res) =>
           {
               NetworkManager.UseUnitMultiPotionItemResult result = res.GetData<NetworkManager.UseUnitMultiPotionItemResult>();
               // Code "0" is treated as success.
               if (result.Code.Equals("0"))
               {
                   for (int i = 0; i < result.UdItem.Length; i++)
                   {
                       // Replaces each changed item entry with the server's copy.
                       DataManager.instance.UdItemInfo[(long)result.UdItem[i].itemId] = result.UdItem[i];
                   }

                   // 동료 정보 받음 
                   UdUnit unitData = result.UdUnit;
                   unitData.check = true;

                   DataManager.instance.UdUnitInfo[_unitSeq] = unitData;

                   // 정보창
                   EvriViaUnitInfo unitInfo = EvriViaUIManager.Inst.GetUI<EvriViaUnitInfo>(EvriViaUIManager.Kind.HeroInfo);
                   // Without the info screen it returns early, so the refreshes, clearing and
                   // closing below do not run.
                   if (unitInfo == null)
                   {
                       Debug.LogError("Error!");
                       return;
                   }

                   // Calls with a single unit, so the second argument takes its default of 0.
                   unitInfo.RefreshUnit(unitData.unitSeq);

                   // 목록 새로고침
                   EvriViaUI ms = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroManagementList);
                   if (ms != null)
                   {
                       ms.InitData();
                   }

                   // 파티편성 ( 동료선택 ) 새로고침
                   EvriViaPartyManagementUI partyEdit = EvriViaUIManager.Inst.GetUI<EvriViaPartyManagementUI>(EvriViaUIManager.Kind.Arena_PartyEdit);
                   if (partyEdit != null)
                   {
                       partyEdit.partyManageView.Refresh(false);
                       partyEdit.heroListView.Refresh();
                   }

                   _dicUserItem.Clear();

                   base.Hide();
               }
               else
               {
                   // On failure it discards the choices and closes before reporting the error
                   // code.
                   _dicUserItem.Clear();
                   base.Hide();
                   NetworkManager.APIError(result.Code, string.Empty, null, null);
               }
               
           });
        }, LocalizationManager.GT_Etc("cancel"),
        (EvriViaUIPopup.Result cancelhandler) =>
        {
            base.Hide();
        });
    }
}
