/// <summary>
/// Stage waypoint slots; END, 6, equals the number of waypoints before it.
/// </summary>
public enum STAGE_WAYPOINT
{
    WAYPOINT_START = 0,
    WAYPOINT_ONE = 1,
    WAYPOINT_TWO = 2,
    WAYPOINT_END = 3,
    WAYPOINT_ZERO = 4,
    WAYPOINT_APPEAR = 5,
    END = 6,
}
