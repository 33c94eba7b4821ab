/*
 * Keeps the list of units chosen for sale and the running sale price. AddUnit warns first when the
 * unit's equipment adds to the price, and AddUnitList then registers the unit in the parent's Dic,
 * shows a slot and adds its price. DeleteUnit reverses the slot and price changes. A unit's price
 * is its grade sell cost plus the sell cost of its four equipment slots. Clicking a slot here does
 * not remove it directly; it asks the parent to unselect the unit on the main panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaUnitSell_SelectList : EvriViaUI
{
    public UIGrid _grid;
    public UILabel _sellPrice;

    /// <summary>
    /// Slot prefab, loaded once in InitData; AddUnit must not run before InitData.
    /// </summary>
    private EvriViaHeroSlot _unitSlotResource;
    /// <summary>
    /// Counter for naming slots. InitData resets it, each add increments it, and deletes never
    /// lower it, so names keep rising and alphabetic sorting preserves the order units were added
    /// (3 becomes "00003").
    /// </summary>
    private int _nowIdx;
    /// <summary>
    /// Running total, raised by AddUnitList, lowered by DeleteUnit and reset to 0 by InitData.
    /// </summary>
    private int _nowPrice;
    private List<EvriViaHeroSlot> _list = new List<EvriViaHeroSlot>();
    private List<EvriViaHeroSlot> _listTemp = new List<EvriViaHeroSlot>();

    public int NowPrice
    {
        get
        {
            return _nowPrice;
        }

        private set
        {
            _nowPrice = value;
        }
    }

    #region Private

    /// <summary>
    /// Unlike the confirm popup's version, this does not add the slot to _list; AddUnitList does
    /// that after configuring it.
    /// </summary>
    private EvriViaHeroSlot CreateUnitSlot(GameObject goParent)
    {
        EvriViaHeroSlot script = null;

        if (_listTemp.Count != 0)
        {
            int index = _listTemp.Count - 1;
            script = _listTemp[index];
            _listTemp.Remove(script);
        }
        else
        {
            GameObject go = NGUITools.AddChild(goParent, _unitSlotResource.gameObject);
            script = go.GetComponent<EvriViaHeroSlot>();
        }

        if (script.gameObject.activeSelf == false)
        {
            script.gameObject.SetActive(true);
        }
        return script;
    }

    public void DeleteUnitSlot()
    {
        for (int i = 0; i < _list.Count; i++)
        {
            _list[i].gameObject.SetActive(false);
            _listTemp.Add(_list[i]);
        }
        _list.Clear();
    }

    /// <summary>
    /// Hides and pools every shown slot whose unitSeq matches.
    /// </summary>
    private void DeleteUnitSlot(long unitSeq)
    {
        for (int i = 0; i < _list.Count; i++)
        {
            if (_list[i].unitSeq == unitSeq)
            {
                _list[i].gameObject.SetActive(false);
                _listTemp.Add(_list[i]);
                _list.Remove(_list[i]);
            }
        }
    }

    private void Reposition()
    {
        _grid.sorting = UIGrid.Sorting.Alphabetic;
        _grid.Reposition();
        _grid.repositionNow = true;
    }
    #endregion Private

    /// <summary>
    /// Clears shown slots and resets the counter, price and label to zero. It then loads the slot
    /// prefab if it is not loaded yet.
    /// </summary>
    public override void InitData()
    {
        base.InitData();
  
        DeleteUnitSlot();
        _nowIdx = 0;
        _nowPrice = 0;
        _sellPrice.text = "0";

        if (_unitSlotResource == null)
        {
            GameObject go = Resources.Load("UI/Icon/Obj_HeroSlot_S") as GameObject;
            _unitSlotResource = go.GetComponent<EvriViaHeroSlot>();
        }

        DeleteUnitSlot();
    }

    /// <summary>
    /// Returned in the order units were added.
    /// </summary>
    public long[] GetSellUnitList()
    {
        List<long> sellList = new List<long>();

        for (int i = 0; i < _list.Count; i++)
        {
            sellList.Add(_list[i].unitSeq);
        }

        return sellList.ToArray();
    }

    /// <summary>
    /// When the equipment price is not zero, a Yes/No warning appears. Yes adds the unit; No
    /// unselects it on the main panel without adding it, so nothing enters the parent's Dic.
    /// </summary>
    public void AddUnit(long unitSeq)
    {
        UdUnit unit = DataManager.instance.UdUnitInfo[unitSeq];
        int equipPrice = GetEquipPrice(unit);

        if (equipPrice != 0)
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("unit_sell_warning_msg", false), LocalizationManager.GT_Etc("Yes"), delegate (EvriViaUIPopup.Result okResult)
            {
                AddUnitList(unitSeq);

            }, LocalizationManager.GT_Etc("No"), delegate (EvriViaUIPopup.Result cancelResult)
            {
                EvriViaUnitSell unitSell = EvriViaUIManager.Inst.GetUI<EvriViaUnitSell>(EvriViaUIManager.Kind.HeroSell);

                if (unitSell != null)
                {
                    unitSell.OnCliciUnitListSlot(unitSeq, false);
                }
            });
        }
        else
        {
            AddUnitList(unitSeq);
        }
        
    }

    /// <summary>
    /// Dic.Add throws on a duplicate key. The caller must ensure the unit is not already selected;
    /// the parent's OnClickUnitSlot checks ContainsKey before getting here.
    /// </summary>
    private void AddUnitList(long unitSeq)
    {
        EvriViaUnitSell unitSell = EvriViaUIManager.Inst.GetUI<EvriViaUnitSell>(EvriViaUIManager.Kind.HeroSell);

        if (unitSell != null)
        {
            unitSell.Dic.Add(unitSeq, unitSeq);
        }

        EvriViaHeroSlot unitslot = null;
        long tmp = unitSeq;

        unitslot = CreateUnitSlot(_grid.gameObject);
        unitslot.gameObject.name = string.Format("{0:00000}", _nowIdx);
        unitslot.transform.localScale = Vector3.one * 0.8f;

        UIEventListener.Get(unitslot.gameObject).onClick = delegate (GameObject go)
        {
            OnClickUnitSlot(tmp);
        };

        unitslot.Set(unitSeq, false, true);
        _list.Add(unitslot);

        Reposition();

        UdUnit unit = DataManager.instance.UdUnitInfo[unitSeq];
        // For example, a grade cost of 500 plus equipment costs totalling 120 adds 620. DeleteUnit
        // subtracts the same formula, so it matches only while the unit's grade and equipment are
        // unchanged.
        _nowPrice += GdUnitSell.GetSellCost(unit.unitGrade) + GetEquipPrice(unit);
        _sellPrice.text = _nowPrice.ToString("N0");
        _nowIdx++;
    }

    public void DeleteUnit(long unitSeq)
    {
        DeleteUnitSlot(unitSeq);
        Reposition();

        UdUnit unit = DataManager.instance.UdUnitInfo[unitSeq];
        _nowPrice -= GdUnitSell.GetSellCost(unit.unitGrade) + GetEquipPrice(unit);
        _sellPrice.text = _nowPrice.ToString("N0");
    }

    /// <summary>
    /// Casts the values 1 to 4 to UdEquipDummyType to visit four equipment slots and sums each
    /// equip's grade sellCost. It dereferences each lookup without checks, so every slot must
    /// return an equip whose grade exists in GdEquipGradeInfo.
    /// </summary>
    private int GetEquipPrice(UdUnit udUnit)
    {
        int equipPrice = 0;

        for (int i = 1; i <= 4; i++)
        {
            UdEquip udEquip = DataManager.instance.GetUdEquipOfUnit(udUnit.unitSeq, (UdEquipDummyType)((byte)i));

            equipPrice += DataManager.instance.GdEquipGradeInfo[udEquip.grade].sellCost;
        }

        return equipPrice;
    }

    /// <summary>
    /// Deselection goes through the parent with isCallFunction left at true, and the click sound
    /// plays afterwards.
    /// </summary>
    private void OnClickUnitSlot(long unitSeq)
    {
        EvriViaUnitSell unitSell = EvriViaUIManager.Inst.GetUI<EvriViaUnitSell>(EvriViaUIManager.Kind.HeroSell);

        unitSell.OnCliciUnitListSlot(unitSeq);

        SoundManager.PlaySFX("Snd_UI_Button_Click");
    }
}
