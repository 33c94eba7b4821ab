/*
 * Shows town stat totals for one class in fifteen fixed labels. OnChangeValue takes the class
 * index from the toggle's name and asks UdTownStructure.GetStatus to fill the array. SetStat then
 * copies selected entries into the labels.
 */
using UnityEngine;

public class EvriViaTownInfo_Stat : EvriViaUI
{
	public UILabel[]		_labelStat;

	public override void InitData ()
	{
		base.InitData ();
	}

	private void SetStat(double[] stat)
	{
		// Labels draw from fixed, non-sequential slots of the array, so it needs at least 22
		// entries; e.g. 1234.56 shows as 1,234.6, and labels 9 to 14 add a percent sign.
		_labelStat[0].text = string.Format("{0:#,##0.#}", stat[3]);
		_labelStat[1].text = string.Format("{0:#,##0.#}", stat[4]);
		_labelStat[2].text = string.Format("{0:#,##0.#}", stat[5]);
		_labelStat[3].text = string.Format("{0:#,##0.#}", stat[6]);
		_labelStat[4].text = string.Format("{0:#,##0.#}", stat[10]);
		_labelStat[5].text = string.Format("{0:#,##0.#}", stat[11]);
		_labelStat[6].text = string.Format("{0:#,##0.#}", stat[19]);
		_labelStat[7].text = string.Format("{0:#,##0.#}", stat[20]);
		_labelStat[8].text = string.Format("{0:#,##0.#}", stat[7]);
		_labelStat[9].text = string.Format("{0:#,##0.#}%", stat[14]);
		_labelStat[10].text = string.Format("{0:#,##0.#}%", stat[15]);
		_labelStat[11].text = string.Format("{0:#,##0.#}%", stat[13]);
		_labelStat[12].text = string.Format("{0:#,##0.#}%", stat[21]);
		_labelStat[13].text = string.Format("{0:#,##0.#}%", stat[17]);
		_labelStat[14].text = string.Format("{0:#,##0.#}%", stat[16]);
	}

	public void OnChangeValue(UIToggle toggle)
	{
		// Only the last character is used, e.g. a name ending in 3 gives index 3; a non-digit
		// ending makes Convert.ToInt32 throw.
		string temp = toggle.name[toggle.name.Length - 1].ToString();
		int index = System.Convert.ToInt32(temp);
		double[] status = null;

		UdTownStructure.GetStatus(index, ref status);
		SetStat(status);
	}
}
