/*
 * Plain value struct holding one dungeon entry's ids, time window, ticket and type.
 */
using UnityEngine;
using System;

public struct DungeonList 
{
	public int id;
	public int groupNo;
	public DateTime startDate;
	public DateTime endDate;
	public string ticket;
	public int dataType;
}
