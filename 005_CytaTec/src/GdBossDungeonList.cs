/*
 * Holds boss dungeon stage rows and resolves them from DataManager.instance.GdBossDungeonListInfo
 * by dungeon id, optionally with a difficulty. Fixed getters for round and for the second and
 * third stages let a single-stage boss fight satisfy GdQuestBase.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public struct GdBossDungeonList : GdBase, GdQuestBase
{
	public int id{ get; set; }
	public int dungeonId;
	public string name;
	public int monsterGroup;
	public string battleStage1{ get; set; }
	public int needStamina{ get; set; }
	public int difficultyType;
	public int bossLevel;
	public int rewardRankExp{ get; set; }
	public int rewardUnitExp{ get; set; }
	public int rewardGold{ get; set; }
	public int itemDropSet{ get; set; }
	public int retryDia;

	public int debuffCycle{ get; set; }
	public int debuffMaxCount{ get; set; }
	public int debuffAttRate{ get; set; }
	public int debuffDefRate{ get; set; }
	/// <summary>
	/// Boss fights have one round; assigned values are discarded.
	/// </summary>
	public int round{ get { return 1; } set { } }
	public string questNameKey { get; set; }
	/// <summary>
	/// Every stage slot reuses battleStage1, and setters are ignored.
	/// </summary>
	public string battleStage2{ get { return battleStage1; } set { } }
	public string battleStage3{ get { return battleStage1; } set { } }
	public int randomDropSet { get; set; }

	/// <summary>
	/// Collects the first table row for each requested id. Duplicate ids in the input collapse to
	/// one entry, and ids with no row are absent from the result.
	/// </summary>
	public static GdBossDungeonList[] GetBossDungeonList( int[] dungeonId)
	{
		Dictionary<int, GdBossDungeonList> dic = new Dictionary<int, GdBossDungeonList>();
		List<GdBossDungeonList> ret = new List<GdBossDungeonList>();
		for(int i = 0; i < DataManager.instance.GdBossDungeonListInfo.list.Length; ++i)
		{
			for( int j = 0; j < dungeonId.Length; ++j)
			{
				if( DataManager.instance.GdBossDungeonListInfo.list[i].dungeonId == dungeonId[j]
				&&  dic.ContainsKey( dungeonId[j]) == false)
				{
					dic.Add( dungeonId[j], DataManager.instance.GdBossDungeonListInfo.list[i]);
				}
			}
		}

		foreach( KeyValuePair<int, GdBossDungeonList> pair in dic)
		{
			ret.Add( pair.Value);
		}

		return ret.ToArray();
	}

	public static GdBossDungeonList GetBossDungeonList(int dungeonId)
	{
		for(int i = 0; i < DataManager.instance.GdBossDungeonListInfo.list.Length; ++i)
		{
			if( DataManager.instance.GdBossDungeonListInfo.list[i].dungeonId == dungeonId)
			{
				return DataManager.instance.GdBossDungeonListInfo.list[i];
			}
		}
		
		// No match returns a default row with id 0.
		return new GdBossDungeonList();
	}

	/// <summary>
	/// Scans for the row with this dungeonId and difficultyType and stops at the first hit.
	/// </summary>
	public static GdBossDungeonList GetBossDungeonList(int dungeonId, int difficulty)
	{
		GdBossDungeonList ret = new GdBossDungeonList();
		for(int i = 0; i < DataManager.instance.GdBossDungeonListInfo.list.Length; ++i)
		{
			ret = DataManager.instance.GdBossDungeonListInfo.list[i];
			if( ret.dungeonId == dungeonId)
			{
				if( ret.difficultyType == difficulty)
					break;
			}
		}
		
		return ret;
	}
}
