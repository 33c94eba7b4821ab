/// <summary>
/// Main screen states: None plus one value per sub-stage or content screen.
/// </summary>
public enum MainUIState
{
    None = 0,
    SubStageQuest = 1,
    SubStageDaily = 2,
    SubStageJewel = 3,
    SubStageRaid = 4,
    SubStageDimension = 5,
    SubStageWorldMap = 6,
    Intrude = 7,
    Suppress = 8,
    EventDungeon = 9,
    Arena = 10,
}
