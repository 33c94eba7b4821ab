/// <summary>
/// Game modes numbered 0 to 8, with none placed last at 9.
/// </summary>
public enum GameMode
{
	Quest = 0,
	Daily = 1,
	Dimension = 2,
	Raid = 3,
	Suppress = 4,
	Tutorial = 5,
	Intrusion = 6,
	EventDungeon = 7,
	Arena = 8,
	none = 9,
}
