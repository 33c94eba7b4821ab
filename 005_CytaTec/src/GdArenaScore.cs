/*
 * Holds score-band rows for arena tiers and answers tier queries by scanning
 * DataManager.instance.GdArenaScoreInfo.list. GetTier reduces the table to one row per tierType01,
 * and GetTIerId maps a raw score onto a row id.
 */
using UnityEngine;
using System.Collections.Generic;

public struct GdArenaScore : GdBase
{
	public int id{ get; set; }
	public int scoreMin;
	public int scoreMax;
	public int standardPoint;
	public int rankGap;
	public int rankGapPoint;
	public int pointMin;
	public int pointMax;
	public string tierImage;
	public int tierType01;
	public int tierType02;

	
	/// <summary>
	/// Localized name keyed by id padded to two digits, so id 3 reads arena_tier_03.
	/// </summary>
	public string tierName
	{
		get
		{
			string key = string.Format("arena_tier_{0:00}", id);
			return LocalizationManager.GT_Etc(key, false);
		}
	}

	public static List<GdArenaScore> GetTier()
	{
		List<GdArenaScore> ret = new List<GdArenaScore>();
		Dictionary<int, GdArenaScore> scoreList = new Dictionary<int, GdArenaScore>();
		GdArenaScore item = new GdArenaScore();
		for( int i = 0; i < DataManager.instance.GdArenaScoreInfo.list.Length; ++i)
		{
			item = DataManager.instance.GdArenaScoreInfo.list[i];
			if( scoreList.ContainsKey( item.tierType01) == false)
			{
				scoreList.Add( item.tierType01, item);
			}
			else if( scoreList[ item.tierType01].scoreMin > item.scoreMin)
			{
				scoreList[ item.tierType01] = item;
			}
		}

		foreach( KeyValuePair<int, GdArenaScore> pair in scoreList)
		{
			ret.Add( pair.Value);
		}
		ret.Sort(delegate( GdArenaScore a, GdArenaScore b) { return a.tierType01.CompareTo( b.tierType01);});

		return ret;		
	}

	public static int GetTIerId( int score)
	{
		int ret = 0;
		foreach( GdArenaScore data in DataManager.instance.GdArenaScoreInfo.list)
		{
			if( data.scoreMin <= score)
			{
				// scoreMax 0 means no upper bound. Every row is checked and the last match wins,
				// with 0 when nothing matches; e.g. score 1500 against bands 0–999 and 1000–1999
				// gives the second band's id.
				if( data.scoreMax == 0 || data.scoreMax >= score)
				{
					ret = data.id;
				}
			}
		}

		return ret;
	}
}
