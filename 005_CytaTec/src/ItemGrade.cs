/// <summary>
/// UdEquip.grade: 4 is epic and 5 legendary (EvriViaObjectMaker's weapon effects).
/// </summary>
public enum ItemGrade
{
    EPIC = 4,
}
