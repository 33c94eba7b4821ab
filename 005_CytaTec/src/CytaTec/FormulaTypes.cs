/*
 * Declares the data shapes for combat formulas: a per-hit damage record, a descriptor identifying
 * a unit's stat source, and enums for attack type, element, gender, job, NPC kind, resist kind,
 * skill-point type and table source.
 */
using System;

namespace CytaTec
{
    public enum AttackType : byte
    {
        Physical = 1,
        Magical = 2,
        TrueDamage = 3,
    }

    /// <summary>
    /// A default DamageInfo has type 0, which matches no AttackType member because Physical starts
    /// at 1, and element None.
    /// </summary>
    public struct DamageInfo
    {
        public AttackType type;

        public ElementType element;

        public double aggro;

        public double damage;

        public bool isCritical;

        public bool isThorns;

        public bool ignoresMPCharge;

        public bool miss;

        public bool dodge;

        public bool isSkillDamage;

        public double trueDamage;

        public double synastry;
    }

    /// <summary>
    /// Values skip 3, since Earth is 4, so code looping or indexing by element value cannot assume
    /// a contiguous range.
    /// </summary>
    public enum ElementType : byte
    {
        None = 0,
        Fire = 1,
        Water = 2,
        Earth = 4,
        Light = 5,
        Dark = 6,
    }

    public enum GenderType : byte
    {
        None = 0,
        Male = 1,
        Female = 2,
    }

    public enum JobType : byte
    {
        None = 0,
        Warrior = 1,
        Paladin = 2,
        Berserker = 3,
        Rogue = 4,
        Mage = 5,
        Priest = 6,
        Archer = 7,
    }

    public enum NPCResistType : byte
    {
        None = 0,
        PhysicalResist = 1,
        MagicalResist = 2,
        CCResist = 3,
    }

    /// <summary>
    /// Named, Boss and Raid sit at 80, 90 and 91, apart from the ordinary kinds 1 to 4.
    /// </summary>
    public enum NPCType : byte
    {
        None = 0,
        Monster = 1,
        Object = 2,
        Summon = 3,
        Gimmick = 4,
        Named = 80,
        Boss = 90,
        Raid = 91,
    }

    public enum SPType : byte
    {
        None = 0,
        Fury = 1,
        Energy = 2,
        Mana = 3,
    }

    public struct StatInfoDescriptor
    {
        public int id;

        public long seq;

        public JobType job;

        public AttackType attack;

        public ElementType element;

        public ElementType weaponElement;

        public ElementType armorElement;

        public SPType spType;

        public GenderType gender;

        public TableType tableType;
    }

    /// <summary>
    /// Members count up implicitly from Level = 0 to FearResist = 54, and Count is fixed at 55; a
    /// stat inserted before Count without raising it would take the value 55 and collide with
    /// Count.
    /// </summary>
    public enum StatType
    {
        Level = 0,
        Grade,
        Element,
        Strength,
        Dexterity,
        Intelligence,
        Constitution,
        HP,
        HPRegen,
        CDR,
        AttackPower,
        SpellPower,
        AttackSpeed,
        HitRating,
        ArmorPenetration,
        SpellPenetration,
        CriticalDamage,
        CriticalRate,
        CriticalResist,
        Armor,
        Resist,
        Dodge,
        CorrectionMin,
        CorrectionMax,
        APCoefficient,
        Scale,
        MovementSpeed,
        AttackRange,
        Shield,
        DamageReductionRate,
        SpellReductionRate,
        ThornsRate,
        ThornsConstant,
        SynastyDamageUpRate,
        SynastyDamageDownRate,
        ElementFireDamageIncrementRate,
        ElementWaterDamageIncrementRate,
        ElementEarthDamageIncrementRate,
        ElementLightDamageIncrementRate,
        ElementDarkDamageIncrementRate,
        ElementFireArmorIncrementRate,
        ElementWaterArmorIncrementRate,
        ElementEarthArmorIncrementRate,
        ElementLightArmorIncrementRate,
        ElementDarkArmorIncrementRate,
        KnockbackResist,
        TornadoResist,
        StunnedResist,
        SnaredResist,
        CharmedResist,
        PolymorphResist,
        FrozenResist,
        SilencedResist,
        SleepResist,
        FearResist,
        Count = 55,
    }

    public enum TableType : byte
    {
        None = 0,
        Unit = 1,
        Npc = 2,
    }
}
