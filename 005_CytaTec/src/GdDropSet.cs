/// <summary>
/// Drop table row; GetDropSets fetches all rows for a drop set id from DataManager.
/// </summary>
public struct GdDropSet : GdBase
{
	public int id { get; set; }
    public int dropSetId;
    public int dropType;
    public int dropId;
    public int setType;

	public static GdDropSet[] GetDropSets( int dropSetId)
	{
		return DataManager.instance.GetGdDropSets( dropSetId);
	}
}
