/// <summary>
/// Maps a daily dungeon type to its allowed play count.
/// </summary>
public struct GdDailyDungeonPlayCount : GdBase
{
	public int id { get; set; }
	public int dungeonType;
	public int playCount;
}
