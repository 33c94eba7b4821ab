/*
 * Holds daily dungeon stage rows and their localized names, and links each row to its schedule and
 * play-count tables through groupNo. GetPlayCount chains GetSchedule, the daily play-count table
 * and the user's per-type record to report today's used and allowed plays. Names are looked up
 * through LocalizationManager, with the stored string as fallback.
 */
using System.Collections.Generic;


public struct GdDailyDungeon : GdBase, GdQuestBase
{
    public int id { get; set; }
    private string _name;
    /// <summary>
    /// Localized via the daily_{groupNo} key; if that lookup is empty, the stored name or an empty
    /// string is used, so this never returns null.
    /// </summary>
    public string name
    {
        get
        {
            var ret = LocalizationManager.GT_Stage(GetKey(), 0);
            if( string.IsNullOrEmpty(ret))
                ret = _name ?? string.Empty;
            return ret;
        }
        set { _name = value; }
    }
    public int groupNo;
    public string battleStage1 { get; set; }
    public string battleStage2 { get; set; }
    public string battleStage3 { get; set; }
    public int dayType;
    public int difficultyType;
    public int npcGroup1 { get; set; }
    public int npcGroup2 { get; set; }
    public int npcGroup3 { get; set; }
    public int npcLevel;
    public int needStamina { get; set; }
    public int retryDia;
    public int itemDropSet { get; set; }
    public int monsterGroup1 { get; set; }
    public int monsterGroup2 { get; set; }
    public int monsterGroup3 { get; set; }

    public string questName { get { return name; } set { } }
    public int round { get { return 3; } set { } }
    public int rewardGold { get; set; }
    public int randomDropSet { get; set; }
    public int rewardRankExp { get; set; }
    public int rewardUnitExp { get; set; }

    private string _key;
    /// <summary>
    /// The key is built once and cached in _key; changing groupNo afterwards keeps the first key.
    /// </summary>
    public string GetKey()
    {
        if( string.IsNullOrEmpty(_key))
        {
            _key = string.Format("daily_{0}", this.groupNo);
        }
        return _key;
    }

    private string _questNameKey;
    public string questNameKey { get { return name; } set { _questNameKey = value; } }

    private string _difficultyName;
    public string difficultyName
    {
        get
        {
            // Looks up difficulty_{difficultyType}, e.g. difficultyType 2 reads difficulty_2, and
            // falls back to the stored name or an empty string.
            var ret = LocalizationManager.GT_Stage(string.Format("difficulty_{0}", this.difficultyType), 0);
            if( string.IsNullOrEmpty(ret))
                ret = _difficultyName ?? string.Empty;
            return ret;
        }
        set { _difficultyName = value; }
    }

	/// <summary>
	/// Returns every row, in table order, whose groupNo equals groupId; an unknown group gives an
	/// empty array.
	/// </summary>
	public static GdDailyDungeon[] GetData( int groupId)
	{
		List<GdDailyDungeon> list = new List<GdDailyDungeon>();
		GdDailyDungeon dungeonInfo = new GdDailyDungeon();
		for( int i = 0; i < DataManager.instance.GdDailyDungeonInfo.Count; ++i)
		{
			dungeonInfo = DataManager.instance.GdDailyDungeonInfo.list[i];
			if( dungeonInfo.groupNo == groupId)
			{
				list.Add( dungeonInfo);
			}
		}

		return list.ToArray();
	}

	public GdDailyDungeonSchedule GetSchedule()
	{
		GdDailyDungeonSchedule ret = new GdDailyDungeonSchedule();
		// A default row (id 0) gets an empty schedule without scanning.
		if( id != 0)
		{
			for( int i = 0; i < DataManager.instance.GdDailyDungeonScheduleInfo.Count; ++i)
			{
				GdDailyDungeonSchedule info = DataManager.instance.GdDailyDungeonScheduleInfo.list[i];
				// Schedules point back to a dungeon group through dungeonInfo; the first match is
				// used.
				if( info.dungeonInfo == groupNo)
				{
					ret = info;
					break;
				}
			}
		}
		return ret;
	}

	public void GetPlayCount(out int playCount, out int maxCount)
	{
		// Both outputs stay 0 when id is 0 or the dungeon isn't open today.
		playCount = maxCount = 0;
		if( id != 0)
		{
			GdDailyDungeonSchedule scheduleData = GetSchedule();
			// playDay 7 marks a schedule as open every day; otherwise it must equal the current
			// day of week.
			if( scheduleData.playDay == 7
			|| scheduleData.playDay == EvriViaUserPointManager.dayOfWeek)
			{
				for( int i = 0; i < DataManager.instance.GdDailyDungeonPlayCount.Count; ++i)
				{
					GdDailyDungeonPlayCount playCountData = DataManager.instance.GdDailyDungeonPlayCount.list[i];
					// maxCount comes from the first play-count row for this schedule's
					// dungeonType, or stays 0.
					if( playCountData.dungeonType == scheduleData.dungeonType)
					{
						maxCount = playCountData.playCount;
						break;
					}			
				}

				UdDailyDungeonSchedule udData = null;
				if( DataManager.instance.UdDailyDungeonScheduleList.TryGetValue( (SPDungeonType)scheduleData.dungeonType, out udData))
				{
					playCount = udData.playCount;
					string dateTime = EvriViaUserPointManager.dateTime.ToString("yyyyMMdd");
					// A record from an earlier day counts as zero plays; dates compare as yyyyMMdd
					// strings.
					if( udData.playDate != dateTime)
						playCount = 0;
					// Clamped, so a stored count of 5 against a max of 3 reports 3.
					if( playCount > maxCount)
						playCount = maxCount;
				}
			}
		}
	}

	public int GetLastMonsterGroup()
	{
		// round is fixed at 3, so this currently yields monsterGroup3.
		switch( round)
		{
		case 1: return monsterGroup1;
		case 2: return monsterGroup2;
		case 3: return monsterGroup3;
		}

        return 0;
	}

	public int GetLastNpcGroup()
	{
		// round is fixed at 3, so this currently yields npcGroup3.
		switch( round)
		{
		case 1: return npcGroup1;
		case 2: return npcGroup2;
		case 3: return npcGroup3;
		}

        return 0;
	}
}
