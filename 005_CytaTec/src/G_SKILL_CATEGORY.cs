/// <summary>
/// Skill slot of a unit, 1-based: gdSkill/udSkill are indexed by value minus one
/// (GdUnit.GetSkillId: skill01Id..skill04Id), so ACTIVE_SKILL1 is skill01.
/// </summary>
public enum G_SKILL_CATEGORY
{
    ACTIVE_SKILL1 = 1,
    PASSIVE_SKILL = 2,
    ACTIVE_SKILL2 = 3,
    PASSIVE_SKILL2 = 4,
}
