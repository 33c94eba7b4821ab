/*
 * Stores progress on one event dungeon. GetClearSubQuestId returns its three sub-quest ids in a
 * new array, in field order.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

//이벤트 던전
public struct UdEventDungeon
{
	public enum Contents
	{
		arena,
		boss,
		dailydungeon,
		dimension,
		eventdungeon,
		raid,
	}

	public string sNo;
	public int scheduleId;
	public int dungeonId;
	public int dataType;
	public int clearType;
	public int clearCount;
	public int subQuestId01;
	public int subQuestId02;
	public int subQuestId03;
	public DateTime createDate;

	public int[] GetClearSubQuestId()
	{
		return new int[]{ subQuestId01, subQuestId02, subQuestId03 };
	}

}
