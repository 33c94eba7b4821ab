/*
 * Shows a confirmation popup listing the units about to be sold and the total gold. Set stores the
 * sequence numbers, recycles the slot objects and lays them out in the grid. Slots move between
 * _list (shown) and _listTemp (hidden, ready for reuse), so reopening the popup does not create
 * new objects when enough are pooled. OnBtnSell hands the stored sequences from the last Set to
 * the HeroSell screen's SellUnit and closes.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaUnitSell_Confirm : MonoBehaviour 
{
    public UILabel _labelGold;

    private long[] _unitSeq;

    public UIGrid _gridParent;
    private GameObject _unitSlotResource = null;
    private List<EvriViaHeroSlot> _list = new List<EvriViaHeroSlot>();
    private List<EvriViaHeroSlot> _listTemp = new List<EvriViaHeroSlot>();

    /// <summary>
    /// Gold is formatted with N0, so 12345 shows as "12,345" with the current culture's separator.
    /// Slots are named with three digits ("000", "001", …), so alphabetic grid sorting keeps array
    /// order: for example "010" sorts after "009".
    /// </summary>
    public void Set(long[] unitSeq, long gold)
    {
        _unitSeq = unitSeq;

        DeleteUnitSlot();
        gameObject.SetActive(true);

        // The slot prefab is loaded lazily, on the first Set only.
        if (_unitSlotResource == null)
        {
            _unitSlotResource = Resources.Load("UI/Icon/Obj_HeroSlot_S") as GameObject;
        }

        _labelGold.text = gold.ToString("N0");

        EvriViaHeroSlot slot = null;

        for (int i = 0; i < unitSeq.Length; i++)
        {
            slot = CreateUnitSlot();
            slot.Set(unitSeq[i], false, true);
            slot.gameObject.name = string.Format("{0:000}" , i);
            slot.transform.localScale = Vector3.one * 0.8f;
        }

        _gridParent.sorting = UIGrid.Sorting.Alphabetic;
        _gridParent.Reposition();
        _gridParent.repositionNow = true;
    }

    /// <summary>
    /// Reuses the most recently pooled slot if there is one, otherwise instantiates the prefab
    /// under the grid. Either way the slot is activated and recorded in _list.
    /// </summary>
    private EvriViaHeroSlot CreateUnitSlot()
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
            GameObject go = NGUITools.AddChild(_gridParent.gameObject, _unitSlotResource);
            script = go.GetComponent<EvriViaHeroSlot>();
        }

        if (script.gameObject.activeSelf == false)
        {
            script.gameObject.SetActive(true);
        }
        _list.Add(script);
        return script;
    }

    /// <summary>
    /// Hides every shown slot and moves it to the pool instead of destroying it.
    /// </summary>
    public void DeleteUnitSlot()
    {
        for (int i = 0; i < _list.Count; i++)
        {
            _list[i].gameObject.SetActive(false);
            _listTemp.Add(_list[i]);
        }
        _list.Clear();
    }

    public void OnBtnClose()
    {
        gameObject.SetActive(false);

        SoundManager.PlaySFX("WindowClose");
    }

    /// <summary>
    /// Depends on the HeroSell UI being registered with the UI manager, and on Set having stored
    /// _unitSeq.
    /// </summary>
    public void OnBtnSell()
    {
        EvriViaUnitSell parent = EvriViaUIManager.Inst.GetUI<EvriViaUnitSell>(EvriViaUIManager.Kind.HeroSell);

        parent.SellUnit(_unitSeq);

        OnBtnClose();
    }
}
