using System;
using UnityEngine;
using Newtonsoft.Json;
using GameDB;

//일일 전사 던전 스케쥴
public class UdDailyDungeonSchedule
{
	/// <summary>
	/// Row shape of the server table. The trailing comments give each column's database type and
	/// nullability.
	/// </summary>
	public string sNo;//	bigint(20) unsigned	NO
	public int dungeonType;//	int(11)	NO
	/// <summary>
	/// Stored as varchar(8), so it is handled as text, not as a DateTime.
	/// </summary>
	public string playDate;//	varchar(8)	NO
	public int playCount;//	int(11)	NO
	public string uuid;//	varchar(32)	NO	PRI
	public DateTime startDate;//	datetime	NO
	public int dungeonId;//	int(11)	NO

	public UdDailyDungeonSchedule()
	{

	}
}
