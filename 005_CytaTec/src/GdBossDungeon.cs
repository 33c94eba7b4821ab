/*
 * Holds a boss dungeon schedule row with up to three dungeon slots and their time windows. It
 * picks a difficulty for the current user from DataManager's boss play record and user rank.
 */
using UnityEngine;

public struct GdBossDungeon : GdBase
{
	public int id{ get; set; }
	public int limitedPlayCount;
	public int startType;
	public int dungeonId01;
	public int dungeonId02;
	public int dungeonId03;
	public int nextId;
	public int playTime;
	public string startTime01;
	public string endTime01;
	public string startTime02;
	public string endTime02;
	public string startTime03;
	public string endTime03;
	public int easyRankMin;
	public int easyRankMax;
	public int normalRankMin;
	public int normalRankMax;
	public int hardRankMin;
	public int hardRankMax;

	public int[] GetDungeonList()
	{
		return new int[] { dungeonId01, dungeonId02, dungeonId03 };
	}

	/// <summary>
	/// idx is 1-based (1 to 3); any other value logs an error and returns an empty string.
	/// </summary>
	public string GetDungeonStartTime(int idx)
	{
		switch( idx)
		{
		case 1: return startTime01;
		case 2: return startTime02;
		case 3: return startTime03;
		}
		
		Debug.LogError( "Error!");
		return string.Empty;
	}
	
	/// <summary>
	/// Same 1-based indexing as GetDungeonStartTime.
	/// </summary>
	public string GetDungeonEndTime(int idx)
	{
		switch( idx)
		{
		case 1: return endTime01;
		case 2: return endTime02;
		case 3: return endTime03;
		}
		
		Debug.LogError( "Error!");
		return string.Empty;
	}

	public int GetDifficulty()
	{
		int retVal = 0;
		int userRank = DataManager.instance.UdUserInfo.userRank;
		
		UdBoss bossInfo = DataManager.instance.UdBoss;
		// A recorded play at some difficulty overrides rank: easy is checked first, then normal,
		// then hard.
		if( bossInfo.totalPlayEasyBoss != 0)
		{
			return 0;
		}
		else if( bossInfo.totalPlayNormalBoss != 0)
		{
			return 1;
		}
		else if( bossInfo.totalPlayHardBoss != 0)
		{
			return 2;
		}
		else
		{
			// With no plays recorded, the first rank band containing userRank wins; a rank outside
			// all three bands yields 0.
			if( easyRankMin <= userRank && userRank <= easyRankMax)
				retVal = 0;
			else if( normalRankMin <= userRank && userRank <= normalRankMax)
				retVal = 1;
			else if( hardRankMin <= userRank && userRank <= hardRankMax)
				retVal = 2;
		}
		
		return retVal;
	}
}
