/// <summary>
/// Per-dungeon-type row holding the rank limit, cycle and reset hour, looked up by type.
/// </summary>
public struct GdDungeonLimitedRank : GdBase
{
    /// <summary>
    /// Values count up by one from 0, so Boss is 3; GetData compares that number against the row's
    /// dungeonType.
    /// </summary>
    public enum DungeonType
    {
        None = 0,
        Special,
        Dimension,
        Boss,
        Event,
        Raid,
        Intrusion,
        Arena,
    }

    public int id { get; set; }
	public short dungeonType;
	public short limitedRank;
	public short dungeonCycle;
	public short resetHour;

    public static GdDungeonLimitedRank GetData( DungeonType dungeonType)
    {
        return GetData((int)dungeonType);
    }

    /// <summary>
    /// Returns the first row whose dungeonType matches.
    /// </summary>
    public static GdDungeonLimitedRank GetData( int dungeonType)
    {
        GdDungeonLimitedRank ret = new GdDungeonLimitedRank();
        for( int i = 0; i < DataManager.instance.GdDungeonLimitedRankInfo.Count; ++i)
        {
            ret = DataManager.instance.GdDungeonLimitedRankInfo.list[i];
            if( ret.dungeonType == dungeonType)
            {
                return ret;
            }
        }

        return ret;
    }
}
