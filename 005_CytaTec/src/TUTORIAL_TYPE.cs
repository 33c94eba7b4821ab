/// <summary>
/// UdUser.statusTutorial steps.
/// </summary>
public enum TUTORIAL_TYPE
{
    /// <summary>The town step (12) whose scenario sends the player on to the quest map.</summary>
    MAXHP = 12,
}
