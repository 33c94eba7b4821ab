/*
 * Per-rank build limits for one structure, stored under consecutive ids. GetStructureInfo gathers
 * those rows. GetLimit picks the row unlocked at a user rank, and GetLimitNext picks the row after
 * it.
 */
using UnityEngine;
using System.Collections.Generic;

public struct GdTownStructureLimit : GdBase
{
    public int id { get; set; }
    public int structureId;
    public string structureObjName;
    public int playerLimitRank;
    public int maxBuyCount;

    public static GdTownStructureLimit[] GetStructureInfo(int structureID)
    {
        List<GdTownStructureLimit> list = new List<GdTownStructureLimit>();
        GdTownStructureLimit structureInfo;
        // Collects rows from structureID upward until the indexer yields a row whose id is 0; a
        // zero id at the start gives an empty array.
        while (true)
        {
            structureInfo = DataManager.instance.GdTownStructureLimitInfo[structureID];
            if (structureInfo.id == 0) break;
            ++structureID;
            list.Add(structureInfo);
        }

        return list.ToArray();
    }

    /// <summary>
    /// userRank에 따른 structureID에 해당하는 마을 건설 제한 정보조회
    /// </summary>
    /// <param name="structureID"></param>
    /// <param name="userRank"></param>
    /// <returns></returns>
    public static GdTownStructureLimit GetLimit(int structureID, int userRank)
    {
        GdTownStructureLimit[] limit = GetStructureInfo(structureID);

        return GetLimit(structureID, userRank, limit);
    }

    /// <summary>
    /// userRank에 따른 structureID에 해당하는 마을 건설 제한 정보조회
    /// </summary>
    /// <param name="structureID"></param>
    /// <param name="userRank"></param>
    /// <returns></returns>
    public static GdTownStructureLimit GetLimit(int structureID, int userRank, GdTownStructureLimit[] limit)
    {
        // Starts from limit[0], so if no row's playerLimitRank is at or below userRank, the first
        // row is still returned; an empty array throws IndexOutOfRangeException. Example: ranks 1,
        // 10, 20 with userRank 15 return the rank-10 row. With equal ranks, the earlier row wins.
        GdTownStructureLimit result = limit[0];

        for (int i = 0; i < limit.Length; ++i)
        {
            if (limit[i].playerLimitRank <= userRank)
            {
                if (result.playerLimitRank < limit[i].playerLimitRank)
                {
                    result = limit[i];
                }
            }
        }

        return result;
    }

    public static GdTownStructureLimit GetLimitNext(int structureID, int userRank, GdTownStructureLimit[] limit)
    {
        GdTownStructureLimit result = limit[0];
        int nextStep = 0;
        for (int i = 0; i < limit.Length; ++i)
        {
            if (limit[i].playerLimitRank <= userRank)
            {
                if (result.playerLimitRank < limit[i].playerLimitRank)
                {
                    nextStep = i;
                    result = limit[i];
                }
            }
        }
        // Example: with ranks 1, 10, 20, userRank 15 picks index 1 and returns the rank-20 row.
        // userRank 25 picks index 2, the last, so default(GdTownStructureLimit) with id 0 comes
        // back. If no row qualifies, index 0 stays and limit[1] is returned.
        if (limit.Length <= nextStep + 1)
        {
            return default(GdTownStructureLimit);
        }
        else
	        return limit[nextStep+1];
    }

}
