/// <summary>
/// Values 1–6 match the CytaTec.JobType numbering, and that enum adds Archer as 7.
/// </summary>
public enum PH_JOB
{
    NONE = 0,
    WARRIOR = 1,
    PALADIN = 2,
    BERSERKER = 3,
    THIEF = 4,
    WIZARD = 5,
    PRIESTS = 6,
}
