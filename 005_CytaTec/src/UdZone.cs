// 유저 존
public struct UdZone
{
    public int zoneId { get; set; }

    public int clearCount { get; set; }
    public int clearType { get; set; }

    public GdZone gdZone
    {
        get
        {
            // Throws if zoneId has no row in GdZoneInfo.
            return DataManager.instance.GdZoneInfo[this.zoneId];
        }
    }
    
    /// <summary>
    /// 유저가 진행중인 마지막 존
    /// </summary>
    /// <param name="difficultyType"></param>
    /// <returns></returns>
    public static int GetLastZone(byte difficultyType = 0)
    {
        return DataManager.instance.GetLastZone(difficultyType);
    }
}
