/*
 * Holds a saved dimension corridor run with five party slots, each with its own hp, mp and alive
 * flag string, plus the dimension id and unit list id used to look up static data. GetAliveParty
 * counts the alive slots, sizes an array to match and fills it in slot order through GetUnitInfo.
 * GetUnitInfo takes level and grade from the dimension entry and the unit id from the unit list
 * entry.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using GameDB;

//차원 회랑
public struct UdDimension
{
	public string createDate;
	public int dimensionId;
	public int unitId;

	public int unit1Hp;
	public int unit1Mp;
	public int unit2Hp;
	public int unit2Mp;
	public int unit3Hp;
	public int unit3Mp;
	public int unit4Hp;
	public int unit4Mp;
	public int unit5Hp;
	public int unit5Mp;

	public string unit1IsAlive;
	public string unit2IsAlive;
	public string unit3IsAlive;
	public string unit4IsAlive;
	public string unit5IsAlive;


	public string uuid;
	public DateTime startDate;

	/// <summary>
	/// Only the exact string "Y" counts as alive, and null counts as dead. Example: with slots 1, 3
	/// and 5 alive, the result has three entries with index 0, 2 and 4.
	/// </summary>
	public UnitInfo[] GetAliveParty()
	{
		bool unit1 = ( unit1IsAlive ?? string.Empty ).Equals("Y");
		bool unit2 = ( unit2IsAlive ?? string.Empty ).Equals("Y");
		bool unit3 = ( unit3IsAlive ?? string.Empty ).Equals("Y");
		bool unit4 = ( unit4IsAlive ?? string.Empty ).Equals("Y");
		bool unit5 = ( unit5IsAlive ?? string.Empty ).Equals("Y");

		int count = 0;
		int index = 0;

		if( unit1 ) count++;
		if( unit2 ) count++;
		if( unit3 ) count++;
		if( unit4 ) count++;
		if( unit5 ) count++;

		UnitInfo[] info = new UnitInfo[count];
		
		if( unit1 ) info[index++ ] = GetUnitInfo(0);
		if( unit2 ) info[index++ ] = GetUnitInfo(1);
		if( unit3 ) info[index++ ] = GetUnitInfo(2);
		if( unit4 ) info[index++ ] = GetUnitInfo(3);
		if( unit5 ) info[index++ ] = GetUnitInfo(4);

		return info;
	}

	/// <summary>
	/// idx is zero-based. An idx outside 0 to 4 still gets level and grade, but id, hp and mp stay
	/// at 0 and isAlive stays false.
	/// </summary>
	public UnitInfo GetUnitInfo(int idx)
	{
		UnitInfo info = new UnitInfo();

		GdDimension info1 = DataManager.instance.GdDimensionInfo[dimensionId];
		GdDimensionUnitList info2 = DataManager.instance.GdDimensionUnitListInfo[unitId];

		info.index = idx;
		info.level = info1.unitLevel;
		info.grade = info1.unitGrade;

		if( idx == 0 )
		{
			info.id			= info2.unitId1;
			info.hp			= unit1Hp;
			info.mp			= unit1Mp;
			info.isAlive	= ( unit1IsAlive ?? string.Empty ).Equals("Y");
		}
		else
		if( idx == 1 )
		{
			info.id			= info2.unitId2;
			info.hp			= unit2Hp;	
			info.mp			= unit2Mp;
			info.isAlive	= ( unit2IsAlive ?? string.Empty ).Equals("Y");
		}
		else
		if( idx == 2 )
		{
			info.id			= info2.unitId3;
			info.hp			= unit3Hp;	
			info.mp			= unit3Mp;
			info.isAlive	= ( unit3IsAlive ?? string.Empty ).Equals("Y");
		}
		else
		if( idx == 3 )
		{
			info.id			= info2.unitId4;
			info.hp			= unit4Hp;
			info.mp			= unit4Mp;
			info.isAlive	= ( unit4IsAlive ?? string.Empty ).Equals("Y");
		}
		else
		if( idx == 4 )
		{
			info.id			= info2.unitId5;
			info.hp			= unit5Hp;
			info.mp			= unit5Mp;
			info.isAlive	= ( unit5IsAlive ?? string.Empty ).Equals("Y");
		}	

		return info;
	}

	public struct UnitInfo
	{
		public int index;
		public int id;
		public bool isAlive;
		public int hp;
		public int mp;
		public int level;
		public int grade;

		/// <summary>
		/// Reads the NPC table entry for this id and derives its stats at this unit's level.
		/// </summary>
		public CytaTec.StatInfo GetStatInfo()
		{
			return DataManager.instance.GdNpcInfo[this.id].GetStatInfo(this.level);
		}
	}
	
}
