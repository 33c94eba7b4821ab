using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Confirm popup of the unit enhance: the chosen unit, the materials and the total gold. Each
/// material costs the GdUnitEnchantCost of the chosen unit's grade at its current enchant level.
/// OK sends the enchant through the screen with that total; slots are pooled and reused.
/// </summary>
public class EvriViaUnitEnhanced_Confirm : MonoBehaviour
{
	public EvriViaHeroSlot _unitSlot;
	public UILabel _labelGold;
	public UIGrid _gridParent;

	long _totalGold;
	GameObject _unitSlotResource = null;
	List<EvriViaHeroSlot> _list = new List<EvriViaHeroSlot>();
	List<EvriViaHeroSlot> _listTemp = new List<EvriViaHeroSlot>();

	public static long GetTotalGold(long unitSeq, int materialCount)
	{
		UdUnit udUnit = DataManager.instance.UdUnitInfo[unitSeq];
		return (long)GdUnitEnchantCost.GetGdUnitenchantCost(udUnit.unitGrade, udUnit.unitEnchant) * materialCount;
	}

	public void Set(long unitSeq, long[] materialSeqs)
	{
		// Earlier slots go back to the pool before the new set is shown.
		DeleteUnitSlot();
		gameObject.SetActive(true);

		if (_unitSlotResource == null)
		{
			_unitSlotResource = Resources.Load("UI/Icon/Obj_HeroSlot_S") as GameObject;
		}

		_unitSlot.Set(unitSeq, false, true);

		_totalGold = GetTotalGold(unitSeq, materialSeqs.Length);
		_labelGold.text = _totalGold.ToString("N0");

		EvriViaHeroSlot slot = null;
		for (int i = 0; i < materialSeqs.Length; i++)
		{
			slot = CreateUnitSlot();
			slot.Set(materialSeqs[i], false, true);
			// Names like "000", "001" keep selection order under the grid's alphabetic sort.
			slot.gameObject.name = string.Format("{0:000}", i);
			slot.transform.localScale = Vector3.one * 0.8f;
		}

		_gridParent.sorting = UIGrid.Sorting.Alphabetic;
		_gridParent.Reposition();
		_gridParent.repositionNow = true;
	}

	EvriViaHeroSlot CreateUnitSlot()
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

	public void OnBtnOK()
	{
		SoundManager.PlaySFX("Snd_UI_Button_Click");

		// The popup sits inside the enhance screen, which keeps the chosen unit and materials.
		EvriViaUnitEnhanced parent = NGUITools.FindInParents<EvriViaUnitEnhanced>(gameObject);

		parent.EnchantUnit(_totalGold);

		gameObject.SetActive(false);
	}
}
