/// <summary>
/// GdUnit.classType of the spell-casting classes (CytaTec.JobType.Mage and Priest).
/// </summary>
public enum EvolutionElement : byte
{
    Mage = 5,
    Summoner = 6,
}
