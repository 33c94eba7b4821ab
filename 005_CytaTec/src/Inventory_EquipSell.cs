/*
 * Lets the player pick unequipped equipment and sell it in bulk. InitData builds a pooled,
 * name-sorted grid of every equipment entry with unitSeq 0 and resets the gold total and the
 * per-grade counters. Taps and the per-grade buttons go through OnClickIcon, which keeps
 * _listSell, _sellGold and _sellCnt in step. Selling passes through one or two confirmation popups
 * before SenderMsg posts the ids. On success the sold entries are removed from DataManager, the
 * pool and the Inventory panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Inventory_EquipSell : EvriViaUI {
    public GameObject _goResource;
    public GameObject _goParent;
    public UILabel _labelGold;
    public UIScrollView _scrollView;
    public UILabel[] _labelSellCnt;
    public UILabel _labelInvenCount;

    /// <summary>
    /// Guards InitAddEvent so button handlers are registered only on the first InitData.
    /// </summary>
    bool _isInit = false;
    int _sellGold;

    List<InventoryItemSlot> _listIcon = new List<InventoryItemSlot> ();
    List<InventoryItemSlot> _listTemp = new List<InventoryItemSlot> ();

    /// <summary>
    /// Selected-item count per equipment grade, indexed by grade minus 1, so grades 1 to 6 fit.
    /// </summary>
    int[] _sellCnt = new int[6];

    /// <summary>
    /// Ids of the selected equipment, in selection order; SenderMsg sends them in this order.
    /// </summary>
    List<long> _listSell = new List<long> ();

    /// <summary>
    /// Fills each grade counter's parent label with the localized grade text, then labels button
    /// i+1 with the same grade text followed by the choice text.
    /// </summary>
    void Start()
    {
    	for(int i = 0; i < _labelSellCnt.Length; ++i)
    	{
    		_labelSellCnt[i].parent.GetComponent<UILabel>().text = string.Format( LocalizationManager.GT_Etc("temper_equip_sell_upgrade"), (i+1) );
    	}

        for( int i = 0; i < gameObject.transform.FindChild("Obj_SellItemList/Obj_ButtonGroup").childCount; ++i )
        {
            Transform trans = gameObject.transform.FindChild("Obj_SellItemList/Obj_ButtonGroup").FindChild(string.Format("Obj_Button_{0}/Label_Btn", i+1));
            trans.GetComponent<UILabel>().text = string.Format("{0}{1}", string.Format( LocalizationManager.GT_Etc("temper_equip_sell_upgrade"), (i+1) ), LocalizationManager.GT_Etc("temper_equip_sell_choice"));
        }
    }

    /// <summary>
    /// Resets the gold total, wires buttons once, rebuilds the icon grid from current data, then
    /// refreshes the inventory count and the per-grade counters.
    /// </summary>
    public override void InitData()
    {
        base.InitData ();

        _sellGold = 0;
        _labelGold.text = "0";

        if (_goResource == null) {
            _goResource = Resources.Load ("UI/Icon/Obj_AllIcon") as GameObject;
        }

        InitAddEvent ();
        InitCreateEquipIcon ();
        OutputInvenCount ();
        ClearSellCnt ();
    }

    /// <summary>
    /// Returning every icon to the pool also clears the selection, so the next opening starts with
    /// nothing selected.
    /// </summary>
    public override void Hide () 
    {
        base.Hide ();
		SoundManager.PlaySFX("WindowClose");
		ClearIcon ();
	}

    void OutputInvenCount ()
    {
        // Shown as "count/limit", from the equipment count and the inventory limit.
        _labelInvenCount.text = string.Format ("{0}/{1}", 
                                                GlobalFunc.GetInstance().GetEquipCount (), 
                                                UdTownStructure.GetInvenCount());
    }

    /// <summary>
    /// Only the indexes that both the label array and _sellCnt have are reset.
    /// </summary>
    void ClearSellCnt ()
    {
        for(int i = 0; i < Math.Min(_labelSellCnt.Length, _sellCnt.Length); ++i)
        {
            _sellCnt[i] = 0;
            _labelSellCnt[i].text = string.Format ("x{0}", _sellCnt[i].ToString("N0"));
        }
    }

    /// <summary>
    /// Unchecks and hides every shown icon and moves it to the pool, then clears the sell list.
    /// _sellGold and _sellCnt are left for InitData to reset.
    /// </summary>
    void ClearIcon () 
    {
        for(int i = 0; i < _listIcon.Count; ++i)
        {
            if (_listIcon[i].isChecked) {
                _listIcon[i].isChecked = false;
            }
            _listIcon[i].gameObject.SetActive(false);
            _listTemp.Add(_listIcon[i]);
        }
        _listIcon.Clear();
        _listSell.Clear ();
    }

    /// <summary>
    /// Takes the last pooled icon if any, otherwise instantiates the prefab under _goParent, and
    /// tracks the slot in _listIcon.
    /// </summary>
    InventoryItemSlot CreateEquipIcon() 
    {
        GameObject go = null;
        int idx = 0;
        if (_listTemp.Count != 0) {
            idx = _listTemp.Count - 1;
            go = _listTemp [idx].gameObject;
            _listTemp.RemoveAt (idx);
        } else {
            go = NGUITools.AddChild (_goParent, _goResource);
        }
        InventoryItemSlot slot = go.GetComponent<InventoryItemSlot>();
        _listIcon.Add(slot);

        return slot;
    }

    /// <summary>
    /// Binds the bulk-sell button and the grade 1–4 select buttons; any path not found is skipped.
    /// </summary>
    void InitAddEvent () 
    {
        if (_isInit) {
            return;
        }
        _isInit = true;
        Transform trans = null;

        trans = gameObject.transform.FindChild ("Obj_LeftSide/Obj_SellItemInfo/Obj_ButtonBulkSales");
        if (trans != null ) {
            UIEventListener.Get (trans.gameObject).onClick = OnClickSell;
        }

        trans = gameObject.transform.FindChild ("Obj_SellItemList/Obj_ButtonGroup/Obj_Button_1");
        if (trans != null ) {
            UIEventListener.Get (trans.gameObject).onClick = _OnClickSellNormal;
        }

        trans = gameObject.transform.FindChild ("Obj_SellItemList/Obj_ButtonGroup/Obj_Button_2");
        if (trans != null ) {
            UIEventListener.Get (trans.gameObject).onClick = _OnClickSellHigh;
        }

        trans = gameObject.transform.FindChild ("Obj_SellItemList/Obj_ButtonGroup/Obj_Button_3");
        if (trans != null ) {
            UIEventListener.Get (trans.gameObject).onClick = _OnClickSellRare;
        }

        trans = gameObject.transform.FindChild ("Obj_SellItemList/Obj_ButtonGroup/Obj_Button_4");
        if (trans != null ) {
            UIEventListener.Get (trans.gameObject).onClick = _OnClickSellHeroic;
        }
    }

    /// <summary>
    /// Only equipment with unitSeq 0 is listed; entries with any other unitSeq are skipped.
    /// </summary>
    void InitCreateEquipIcon () 
    {
        foreach(KeyValuePair<long, UdEquip> pair in DataManager.instance.UdEquipInfo)
        {
            if (pair.Value.unitSeq != 0) {
                continue;
            }
            InventoryItemSlot slot;
            slot = CreateEquipIcon();
            slot.gameObject.SetActive(true);
            GdEquip gdEquip = pair.Value.CallItemEquipData;
            slot.gameObject.name = GetObjName(pair.Value);
            slot.SetItem (pair.Value, false, true, false);
            // Each tap flips the slot's current check state; the closure keeps the slot it was
            // created for.
            slot.onClick = delegate() {
                OnClickIcon (slot, slot.userItemId, !slot.isChecked);
            };
        }
        Reposition();
    }

    /// <summary>
    /// Builds a name for alphabetic sorting. Subtracting from int.MaxValue makes larger values sort
    /// first while the results keep the same digit count: grade 4 gives 2147483643 and grade 2
    /// gives 2147483645, so the grade 4 icon comes first. The leading 0 or 2 puts entries with
    /// check false ahead of those with check true.
    /// </summary>
    string GetObjName(UdEquip item) 
    {
        string name = string.Format ("Item_Equip{0}_{1}_{2}_{3}",
                                     item.check ? 2 : 0,
                                     int.MaxValue - item.CallItemEquipData.equipGrade,
                                     item.equipType,
                                     int.MaxValue - item.itemValue);
        return name;
    }

    /// <summary>
    /// Sorts and lays out at once, and resets the scroll view whenever the grid reports a
    /// reposition.
    /// </summary>
    void Reposition () 
    {
        UIGrid grid = _goParent.GetComponent<UIGrid> ();
        grid.sorting = UIGrid.Sorting.Alphabetic;
        grid.repositionNow = true;
        grid.Reposition ();
        grid.onReposition = delegate () {
            _scrollView.ResetPosition ();
        };
    }

    /// <summary>
    /// Hides the center panel if it exists and steps the Inventory UI back.
    /// </summary>
    void OnClickClose (GameObject go) 
    {
        EvriViaPanelCenter panelHeroCenter = (EvriViaPanelCenter)EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center);
        
        if (panelHeroCenter != null) {
            panelHeroCenter.AllHide ();
            panelHeroCenter.Hide ();
        }
        
        EvriViaUI ui = null;
        ui = EvriViaUIManager.Inst.GetUI (EvriViaUIManager.Kind.Inventory);
        ui.Back ();
    }

    /// <summary>
    /// Selects or deselects one item. Selecting adds its grade's sell cost to the gold total, its
    /// id to _listSell and one to its grade counter. Deselecting reverses these and hides the
    /// center panel. The gold label and every grade counter are then redrawn.
    /// </summary>
    void OnClickIcon (InventoryItemSlot slot, long key, bool isChecked, bool isInfoPanel = true) 
    {
        slot.isChecked = isChecked;
        UdEquip udEquip = DataManager.instance.UdEquipInfo [key];

        int sellPrice = DataManager.instance.GdEquipGradeInfo[udEquip.CallItemEquipData.equipGrade].sellCost;
        if (slot.isChecked == true) {
            // An item already in the sell list is left unchanged, so selecting it again, for
            // example from a grade button, does not count it twice.
            for (int i = 0; i < _listSell.Count; ++i) {
                if (_listSell [i] == key) {
                    return;
                }
            }
            _sellGold += sellPrice;
            _listSell.Add (key);
            if (isInfoPanel) {
                slot.isChecked = true;
            }
            // equipGrade 1 maps to index 0; the grade must lie between 1 and 6 to fit the array.
            _sellCnt[udEquip.CallItemEquipData.equipGrade-1]++;
        } else {
            EvriViaPanelCenter panelHeroCenter = (EvriViaPanelCenter)EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center);

            if (panelHeroCenter != null) {
                panelHeroCenter.AllHide ();
            }
            _sellGold -= sellPrice;
            for (int i = 0; i < _listSell.Count; ++i) {
                if (_listSell [i] == key) {
                    _listSell.RemoveAt (i);
                }
            }
            _sellCnt[udEquip.CallItemEquipData.equipGrade-1]--;
        }
        _labelGold.text = _sellGold.ToString("N0");
        for(int i = 0; i < _labelSellCnt.Length; ++i)
        {
            _labelSellCnt[i].text = string.Format ("x{0}", _sellCnt[i].ToString("N0"));
        }
    }
    void OnClickSell (GameObject go)
    {
		SoundManager.PlaySFX("Snd_UI_Button_Click");

        if (_listSell.Count == 0) {
            EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("inven_sell_all_fail"), null, null);
            return;
        }
        EvriViaUIManager.Inst.ShowPopup(string.Format (LocalizationManager.GT_Etc ("inven_sell_all"), _listSell.Count), 
            LocalizationManager.GT_Etc ("yes"), OkHandeler, 
            LocalizationManager.GT_Etc ("no"), null);
    }

    /// <summary>
    /// Toggles every icon of one grade: if any of them is unselected, all are selected, otherwise
    /// all are deselected. For example, with two grade 2 icons and one unchecked, both end up
    /// selected.
    /// </summary>
    void _SellItemSelected (int grade)
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");
        
        UdEquip udEquip;
        bool _isChec = false;
        for (int i = 0; i < _listIcon.Count; ++i) 
        {
            udEquip = DataManager.instance.UdEquipInfo[_listIcon[i].userItemId];
            if( udEquip.CallItemEquipData.equipGrade != grade )
                continue;
            
            if( _listIcon[i]._isChecked == false ) {
                _isChec = true;
                break;
            }
        }
        
        for (int i = 0; i < _listIcon.Count; ++i) 
        {
            udEquip = DataManager.instance.UdEquipInfo[_listIcon[i].userItemId];
            if( udEquip.CallItemEquipData.equipGrade == grade ){
                OnClickIcon (_listIcon[i], _listIcon[i].userItemId, _isChec, false);
            }
        }
    }

    void _OnClickSellNormal (GameObject go)
    {
        _SellItemSelected(1);
    }

    void _OnClickSellHigh (GameObject go)
    {
        _SellItemSelected(2);
    }

    void _OnClickSellRare (GameObject go)
    {
        _SellItemSelected(3);
    }

    void _OnClickSellHeroic (GameObject go)
    {
        _SellItemSelected(4);
    }

    void _OnClickSellLegendary (GameObject go)
    {
        _SellItemSelected(5);
    }

    /// <summary>
    /// When any selected item has grade 4 or higher, a second confirmation is shown and sending
    /// waits for it. Otherwise the request is sent at once.
    /// </summary>
    void OkHandeler (EvriViaUIPopup.Result resultpopup)
    {
        for( int i = 0; i < _listSell.Count; ++ i )
        {
            if( DataManager.instance.UdEquipInfo[_listSell[i]].grade >= 4 )
            {
                EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("inven_sell_epic_notice"),
                                               LocalizationManager.GT_Etc("yes"),
                                               SenderMsg,
                                               LocalizationManager.GT_Etc("no"), null);
                return;
            }
        }

        SenderMsg (resultpopup);
    }

    /// <summary>
    /// Joins the ids as repeated equipSeq parameters appended to the user number. For example, [11,
    /// 22, 33] gives "&amp;equipSeq=11&amp;equipSeq=22&amp;equipSeq=33", and a single id gives
    /// "&amp;equipSeq=11".
    /// </summary>
    void SenderMsg (EvriViaUIPopup.Result resultpopup)
    {
        string query = (_listSell.Count == 1 ? string.Format ("&equipSeq={0}",
                                               _listSell [0]) : string.Format ("&equipSeq={0}&",
                                               _listSell [0]));

        for (int i = 1; i < _listSell.Count; i++) {
            if (i == _listSell.Count - 1) {
                query += string.Format ("equipSeq={0}",
                                        _listSell [i]);
            } else {
                query += string.Format ("equipSeq={0}&",
                                        _listSell [i]);
            }
        }

        NetworkManager.SellCheckedEquip (DataManager.instance.UdUserInfo.sNo + query, (req, res) => {
            NetworkManager.SellCheckedEquipResult recvData = res.GetData<NetworkManager.SellCheckedEquipResult> ();
            // On code "0" the gold is updated and the sold items are removed everywhere before
            // _listSell is cleared, because every step below reads that list.
            if (recvData.Code.Equals ("0")) {
				SoundManager.PlaySFX("Snd_SE_Get_Gold");

                // 골드 갱신
                DataManager.instance.UdUserInfo.userGold = recvData.userGold;
                EvriViaUI commonTop = EvriViaUIManager.Inst.GetUI (EvriViaUIManager.Kind.Common_CommonTop);
                (commonTop as EvriViaCommonTopUI).RefreshGold (true);

                for (int i = 0; i < _listSell.Count; ++i) {
                    DataManager.instance.UdEquipInfo.Remove (_listSell [i]);
                }

                // Sold icons go back to the pool; the Inventory panel then drops the same ids from
                // its own list.
                ClearSellListIcon (_listSell);

                Inventory inven = null;
                commonTop = EvriViaUIManager.Inst.GetUI (EvriViaUIManager.Kind.Inventory);
                inven = (Inventory)commonTop;
                inven.ClearSellListIcon (_listSell, false);
                _listSell.Clear ();

                _labelGold.text = "0";
                _sellGold = 0;

                EvriViaPanelCenter panelHeroCenter = (EvriViaPanelCenter)EvriViaUIManager.Inst.GetUI (EvriViaUIManager.Kind.Panel_Center);

                if (panelHeroCenter != null) {
                    panelHeroCenter.AllHide ();
                }

                Reposition ();

                // Resets the grade counters and recounts the inventory after the sold entries have
                // left DataManager.
                EvriViaUIMissionCleared.CheckNewMission(recvData.MissionClearList, false);

                ClearSellCnt();
                OutputInvenCount();
            }else {
                NetworkManager.APIError (recvData.Code, string.Empty, null, null);
            }
        }); 
    }

    /// <summary>
    /// For each sold id, the matching icon is unchecked, hidden and pooled. The inner loop stops
    /// right after RemoveAt, so the removal does not disturb its index.
    /// </summary>
    void ClearSellListIcon (List<long> list) 
    {
        for (int i = 0; i < list.Count; ++i) {
            for (int j = 0; j < _listIcon.Count; ++j) {
                if (list [i] == _listIcon [j].userItemId) {
                    _listIcon [j].isChecked = false;
                    _listIcon [j].gameObject.SetActive (false);
                    _listTemp.Add (_listIcon [j]);
                    _listIcon.RemoveAt (j);
                    break;
                }
            }
        }
        Reposition ();
    }
}
