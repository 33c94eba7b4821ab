/*
 * Holds one special-dungeon schedule row and reads the shared schedule table held by
 * DataManager.instance. Instance properties turn the stored day and time strings into DateTime or
 * TimeSpan values, treating null or "00:00:00" as unset, and resolve the linked stage through
 * dungeonInfo. Static helpers scan the whole table to find three things: the lowest limitedRank
 * outside dungeonType 3, the rows of dungeonType 3, and a step count along the nextId chain.
 */
using System;
using UnityEngine;

public struct GdSpecialDungeonSchedule : GdBase
{
    public int id { get; set; }

    public int limitedRank;
    public int unitId;
    public int startType;
    public int dungeonType;
    public int dataType;
    public int dungeonInfo;
    public int dayType;
    public int period;
    public int clearType;
    public int nextId;
    public int ticketId;
    public int ticketCount;
    public int groupId;
    public int completeReward;
    public string startDay;
    public string endDay;
    public string startTime;
    public string endTime;

    /// <summary>
    /// dungeonInfo is used here as the stage id, so the stage row is found by that value and not by
    /// this row's id.
    /// </summary>
    public GdStage gdStage
    {
        get
        {
            return DataManager.instance.GdStageInfo[dungeonInfo];
        }
    }

    public DateTime startDayDate
    {
        get
        {
            // Null or "00:00:00" returns default(DateTime), i.e. DateTime.MinValue, so callers can
            // test for unset; any other text must parse, or DateTime.Parse throws FormatException.
            if (startDay == null || startDay.Equals("00:00:00"))
            {
                return default(DateTime);
            }
            return DateTime.Parse(startDay);
        }
    }

    public DateTime endDayDate
    {
        get
        {
            if (endDay == null || endDay.Equals("00:00:00"))
            {
                return default(DateTime);
            }
            return DateTime.Parse(endDay);
        }
    }

    public DateTime startTimeDate
    {
        get
        {
            // A time-only string such as "09:30:00" parses to today's date at 09:30, so the result
            // moves with the current clock date.
            if (startTime == null || startTime.Equals("00:00:00"))
            {
                return default(DateTime);
            }
            return DateTime.Parse(startTime);
        }
    }

    public DateTime endTimeDate
    {
        get
        {
            if (endTime == null || endTime.Equals("00:00:00"))
            {
                return default(DateTime);
            }
            return DateTime.Parse(endTime);
        }
    }

    public TimeSpan startTimespan
    {
        get
        {
            // Same unset rule, but the result is an offset within the day: "09:30:00" gives 9 h 30
            // m, and unset gives TimeSpan.Zero.
            if (startTime == null || startTime.Equals("00:00:00"))
            {
                return default(TimeSpan);
            }
            return TimeSpan.Parse(startTime);
        }
    }

    public TimeSpan endTimespan
    {
        get
        {
            if (endTime == null || endTime.Equals("00:00:00"))
            {
                return default(TimeSpan);
            }
            return TimeSpan.Parse(endTime);
        }
    }

    // 최저 입장 가능 레벨
    public static int GetMinLv()
    {
        // Starts at int.MaxValue, which comes back unchanged when the table is empty or every row
        // has dungeonType 3.
        int result = int.MaxValue;
        GdSpecialDungeonSchedule key = new GdSpecialDungeonSchedule();
        for (int i = 0; i < DataManager.instance.GdSpecialDungeonScheduleInfo.Count; i++)
        {
            key = DataManager.instance.GdSpecialDungeonScheduleInfo.list[i];
            if (key.dungeonType != 3)
            {
                if(result > key.limitedRank)
                {
                    result = key.limitedRank;
                }
            }
        }

        return result;
    }

    public static GdSpecialDungeonSchedule[] GetDungeonSchedule(int dungeontype)
    {
        System.Collections.Generic.List<GdSpecialDungeonSchedule> list = new System.Collections.Generic.List<GdSpecialDungeonSchedule>();
        for (int i = 0; i < DataManager.instance.GdSpecialDungeonScheduleInfo.Count; i++)
        {
            GdSpecialDungeonSchedule dungeonGd = DataManager.instance.GdSpecialDungeonScheduleInfo.list[i];
            // Only rows with dungeonType 3 are kept, in table order.
            if (dungeonGd.dungeonType != 3)
            {
                continue;
            }
            list.Add(dungeonGd);
        }
        return list.ToArray();
    }

    //continuous strage의 몇구간인지 반환, 현재 구간이 도달했으면 0
    public static int GetOpenDay(int id, int endGroupid)
    {
        GdSpecialDungeonSchedule Info = DataManager.instance.GdSpecialDungeonScheduleInfo[id];
        int nStep = 0;
        // The start row's endTime is parsed without the unset guard the properties use, so it must
        // hold parseable text; an end time already before EvriViaUserPointManager.dateTime adds
        // one to the count.
        if (DateTime.Parse(Info.endTime) < EvriViaUserPointManager.dateTime)
        {
            nStep = 1;
        }
        while (true)
        {
            // Example: start id 10 has nextId 11, and row 11 has dungeonInfo equal to endGroupid.
            // Row 10 misses, so id becomes 11 and nStep 1. Row 11 matches, giving 1, or 2 if row
            // 10's endTime has passed. The first pass re-reads the start row.
            Info = DataManager.instance.GdSpecialDungeonScheduleInfo[id];
            if (Info.dungeonInfo == endGroupid)
            {
                break;
            }

            id = Info.nextId;
            nStep++;

            // Stops after 100 steps, so a chain that never reaches endGroupid, or cycles, cannot
            // loop forever.
            if (nStep >= 100)
            {
                break;
            }
        }
        return nStep;
    }
}
