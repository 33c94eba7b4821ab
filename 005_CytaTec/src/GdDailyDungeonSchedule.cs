/// <summary>
/// Schedule row linking a dungeon group (dungeonInfo) to its type, play day, ticket cost and
/// images.
/// </summary>
public struct GdDailyDungeonSchedule : GdBase
{
	public int id { get; set; }
	public string name;
	public int displayOrder;
	public int groupId;
	public int dungeonType;
	public int dungeonInfo;
	public int playDay;
    public int ticketId;
    public int ticketCount;
    public string image1;
    public string image2;
}
