using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Unit enhance screen - the chosen unit and its enchant gauge. The gauge starts at the unit's
/// stored unitEnchantGauge and each material adds the GdUnitEnchant gain of its grade, read in
/// the column of the chosen unit's grade. 100 or more is full.
/// </summary>
public class EvriViaUnitEnhanced_UnitInfo : MonoBehaviour
{
	public const int GAUGE_MAX = 100;

	public EvriViaHeroSlot _unitSlot;
	public GameObject _goEmpty;
	public UILabel _labelName;
	public UILabel _labelEnchant;
	public UILabel _labelGauge;
	public UISprite _spriteGauge;		// stored gauge
	public UISprite _spriteGaugeAdd;	// stored gauge plus the materials

	long _unitSeq;
	int _unitGrade;
	int _baseGauge;

	/// <summary>
	/// Material seq -> material grade, kept from AddUnit so a material can be taken out again
	/// after the server has spent it.
	/// </summary>
	Dictionary<long, int> _dicMaterialGrade = new Dictionary<long, int>();

	public int NowGaugeValue
	{
		get
		{
			int gauge = _baseGauge;
			foreach (int materialGrade in _dicMaterialGrade.Values)
			{
				gauge += GetGauge(_unitGrade, materialGrade);
			}
			return gauge;
		}
	}

	/// <summary>
	/// Gauge one material of materialGrade gives to a unit of unitGrade (grades 1-6).
	/// </summary>
	public static int GetGauge(int unitGrade, int materialGrade)
	{
		GdUnitEnchant gd = GdUnitEnchant.GetGdUnitEnchant(materialGrade);
		switch (unitGrade)
		{
			case 1: return gd.grade1Gauge;
			case 2: return gd.grade2Gauge;
			case 3: return gd.grade3Gauge;
			case 4: return gd.grade4Gauge;
			case 5: return gd.grade5Gauge;
			case 6: return gd.grade6Gauge;
		}
		return 0;
	}

	public void Init()
	{
		_unitSeq = 0;
		_unitGrade = 0;
		_baseGauge = 0;
		_dicMaterialGrade.Clear();

		Refresh();
	}

	/// <summary>
	/// Shows a unit; the materials already added stay and are counted for the new unit's grade.
	/// </summary>
	public void Set(long unitSeq, int grade)
	{
		_unitSeq = unitSeq;
		_unitGrade = grade;
		_baseGauge = DataManager.instance.UdUnitInfo[unitSeq].unitEnchantGauge;

		Refresh();
	}

	public void AddUnit(long unitSeq)
	{
		_dicMaterialGrade[unitSeq] = DataManager.instance.UdUnitInfo[unitSeq].unitGrade;

		Refresh();
	}

	public void DeleteUnit(long unitSeq)
	{
		_dicMaterialGrade.Remove(unitSeq);

		Refresh();
	}

	void Refresh()
	{
		bool isUnit = _unitSeq != 0;

		_goEmpty.SetActive(!isUnit);
		_unitSlot.gameObject.SetActive(isUnit);

		if (isUnit)
		{
			UdUnit udUnit = DataManager.instance.UdUnitInfo[_unitSeq];
			_unitSlot.Set(_unitSeq, false, true);
			_labelName.text = udUnit.GetUnitName();
			_labelEnchant.text = udUnit.unitEnchant != 0 ? string.Format("+{0}", udUnit.unitEnchant) : string.Empty;
		}
		else
		{
			_labelName.text = string.Empty;
			_labelEnchant.text = string.Empty;
		}

		int gauge = NowGaugeValue;
		_labelGauge.text = string.Format("{0}%", Mathf.Min(gauge, GAUGE_MAX));
		_spriteGauge.fillAmount = Mathf.Clamp01((float)_baseGauge / GAUGE_MAX);
		_spriteGaugeAdd.fillAmount = Mathf.Clamp01((float)gauge / GAUGE_MAX);
	}
}
