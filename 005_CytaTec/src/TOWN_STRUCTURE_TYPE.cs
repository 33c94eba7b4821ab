/// <summary>
/// GdTownStructure.structureType. Types 1 to 4 are the build-shop tabs (EvriViaBuildShop.MAXTYPE),
/// 4 being decoration; event buildings are not sold there.
/// </summary>
public enum TOWN_STRUCTURE_TYPE
{
    DECO = 4,
    EVENT = 5,
}
