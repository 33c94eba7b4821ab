/*
 * Shows eight stats for the before and after units of the details view, plus the signed change
 * between them. Init reloads a side's StatInfo only when detailsView's sequence for that side has
 * changed since the last call, then calls Refresh. Refresh copies the eight values into
 * fixed-index arrays, formats each with the matching entry of _statFormats, and colours the
 * differences. The after column and its differences are shown only when the after sequence is not
 * zero.
 */
using System;
using UnityEngine;

/// <summary>
/// 카드 융합창에서 능력치를 보여줄 때 쓰는 스크립트
/// </summary>
public class EvriViaPartyManagementUIDetailsStatsInfo : MonoBehaviour
{
	public EvriViaPartyManagementUIDetails detailsView;

	public UILabel[] fromStatsLabels = null;
	public UILabel[] toStatsLabels = null;
	public UILabel[] upStatsLabels = null;
	public UISprite[] upArrowSprites = null;
	public UISprite[] downArrowSprites = null;
	public GameObject objSwitchAfterInfo = null;

	/// <summary>
	/// These hold the sequences last loaded, so repeated Init calls with unchanged sequences skip
	/// GetUdUnit and GetStatInfo.
	/// </summary>
	long _fromId = 0, _toId = 0;
	CytaTec.StatInfo _fromStat = null, _toStat = null;
	/// <summary>
	/// Index order is HP, attack, armor, resist, hit rating, dodge, critical rate, critical damage.
	/// The value, difference and format arrays all share this order.
	/// </summary>
	double[] _fromStatValues = new double[8];
	double[] _toStatValues = new double[8];
	double[] _subStatValues = new double[8];
	/// <summary>
	/// The first four stats are whole numbers (N0); the last four are percentages (P).
	/// </summary>
	string[] _statFormats = new string[] { "N0", "N0", "N0", "N0", "P", "P", "P", "P" };

	public void Init()
	{
		if (_fromId != detailsView.fromSeq)
		{
			_fromId = detailsView.fromSeq;
			if (_fromId != 0)
			{
				UdUnit fromUnit = DataManager.instance.GetUdUnit(_fromId);
				_fromStat = fromUnit.GetStatInfo(true, true);
			}
			else
			{
				_fromStat = null;
			}
		}

		if (_toId != detailsView.toSeq)
		{
			_toId = detailsView.toSeq;
			if (_toId != 0)
			{
				UdUnit toUnit = DataManager.instance.GetUdUnit(_toId);
				_toStat = toUnit.GetStatInfo(true, true);
			}
			else
			{
				_toStat = null;
			}
		}


		Refresh();
	}

	public void Refresh()
	{
		if (_fromId != 0)
		{
			_fromStatValues[0] = _fromStat[CytaTec.StatType.HP];
			// Slot 1 shows whichever power is larger; for example, AttackPower 300 and SpellPower
			// 450 show 450.
			_fromStatValues[1] = Math.Max(_fromStat[CytaTec.StatType.AttackPower], _fromStat[CytaTec.StatType.SpellPower]);
			_fromStatValues[2] = _fromStat[CytaTec.StatType.Armor];
			_fromStatValues[3] = _fromStat[CytaTec.StatType.Resist];
			_fromStatValues[4] = _fromStat[CytaTec.StatType.HitRating];
			_fromStatValues[5] = _fromStat[CytaTec.StatType.Dodge];
			_fromStatValues[6] = _fromStat[CytaTec.StatType.CriticalRate];
			_fromStatValues[7] = _fromStat[CytaTec.StatType.CriticalDamage];
			for (int i = 0; i < 8; ++i)
			{
				fromStatsLabels[i].text = _fromStatValues[i].ToString(_statFormats[i]);
			}
		}

		if (_toId != 0)
		{
			objSwitchAfterInfo.gameObject.SetActive(true);
			_toStatValues[0] = _toStat[CytaTec.StatType.HP];
			_toStatValues[1] = Math.Max(_toStat[CytaTec.StatType.AttackPower], _toStat[CytaTec.StatType.SpellPower]);
			_toStatValues[2] = _toStat[CytaTec.StatType.Armor];
			_toStatValues[3] = _toStat[CytaTec.StatType.Resist];
			_toStatValues[4] = _toStat[CytaTec.StatType.HitRating];
			_toStatValues[5] = _toStat[CytaTec.StatType.Dodge];
			_toStatValues[6] = _toStat[CytaTec.StatType.CriticalRate];
			_toStatValues[7] = _toStat[CytaTec.StatType.CriticalDamage];

			for (int i = 0; i < 8; ++i)
			{
				toStatsLabels[i].text = _toStatValues[i].ToString(_statFormats[i]);
			}

			for (int i = 0; i < 8; ++i)
			{
				// The difference is after minus before. For example, HP 1200 before and 1350 after
				// gives 150, shown green with the up arrow.
				_subStatValues[i] = _toStatValues[i] - _fromStatValues[i];

				string str = _subStatValues[i].ToString(_statFormats[i]);
				// A difference is hidden both when it is exactly zero and when it rounds to "0" or
				// "0.00 %" once formatted, so a change too small to appear in the label shows no
				// text or arrow.
				if (_subStatValues[i] != 0 && str != "0" && str != "0.00 %")
				{
					upStatsLabels[i].text = str;
					// Gains are green and losses are yellow, and the up and down arrows follow the
					// same sign.
					upStatsLabels[i].color = (_subStatValues[i] > 0) ? Color.green : Color.yellow;
					upArrowSprites[i].cachedGameObject.SetActive(_subStatValues[i] > 0);
					downArrowSprites[i].cachedGameObject.SetActive(_subStatValues[i] < 0);
				}
				else
				{
					upStatsLabels[i].text = string.Empty;
					upArrowSprites[i].cachedGameObject.SetActive(false);
					downArrowSprites[i].cachedGameObject.SetActive(false);
				}
			}
		}
		else
		{
			objSwitchAfterInfo.gameObject.SetActive(false);
		}
	}
}
