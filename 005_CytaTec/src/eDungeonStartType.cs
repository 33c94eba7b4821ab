/// <summary>
/// How a special dungeon opens (GdSpecialDungeonSchedule.startType). TIME: it opens and closes
/// at the schedule's startTime/endTime.
/// </summary>
public enum eDungeonStartType
{
    TIME = 1,
}
