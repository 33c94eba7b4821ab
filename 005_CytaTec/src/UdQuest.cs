/*
 * Holds a quest's progress counters plus a helper that filters the user's stages.
 */
using System.Collections.Generic;
using UnityEngine;
using GameDB;

public struct UdQuest
{
	public int zoneId;
	public int stageId;
	public int questId;
	public int battleCount;
	public int clearCount;
	public int clearType;

	/// <summary>
	/// Collects the user's stages in zoneID whose table difficulty matches difficultyType, keyed as
	/// in UdStageInfo.
	/// </summary>
	public static Dictionary<int, UdStage> GetZoneStage(byte difficultyType , int zoneID)
	{

		var zone = new Dictionary<int, UdStage>();
	foreach(var stage in DataManager.instance.UdStageInfo)
		{
			if( stage.Value.zoneId == zoneID )
			{
                if (DataManager.instance.GdStageInfo[stage.Value.stageId].difficultyType == (byte)difficultyType)
                {
                    zone.Add(stage.Key, stage.Value);
                }

			}
		}

		return zone;
	}
}
