/// <summary>
/// Sparse groups (101–122, 301–321, 401–404), so these values cannot serve as array indices.
/// </summary>
public enum Status
{
    /// <summary>
    /// No stat: what an unset stat-type column reads.
    /// </summary>
    none = 0,
    criticalRate = 101,
    criticalDmg = 102,
    hitRate = 103,
    atk = 111,
    armorPenetration = 112,
    spell = 121,
    spellPenetration = 122,
    hp = 301,
    dodge = 302,
    armor = 311,
    resist = 321,
    str = 401,
    dex = 402,
    integer = 403,
    con = 404,
}
