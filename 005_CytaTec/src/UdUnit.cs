/*
 * Holds one player-owned unit as a value type and derives its display data and battle stats from
 * game tables in DataManager. Its numeric stats are stored through SecureValue wrappers. Lookups
 * for the name, object name and effects prefer the evolution row when evolutionId is non-zero and
 * fall back to the base unit row when that yields an empty string. Stat methods build a descriptor
 * from the unit and class-equipment rows, then a StatBuffer from base stats, table modifiers,
 * equipment and town bonuses. StatCalculator or StatInfo turn that buffer into totals. Town
 * bonuses pass through a static StatBuffer that every UdUnit shares.
 */
using UnityEngine;
using CytaTec;
using System.Collections.Generic;

// 유저 유닛
public struct UdUnit
{
    /// <summary>
    /// Every stat property below follows one pattern: the setter wraps the int in a new SecureValue
    /// and the getter reads intValue back. Because UdUnit is a struct, setting a property on a copy
    /// taken from a collection does not change the stored unit.
    /// </summary>
    private SecureValue _id;
    public int unitId
    {
        get { return _id.intValue; }
        set { _id = new SecureValue(value); }
    }

    private SecureValue _evolutionId;
    public int evolutionId
    {
        get { return _evolutionId.intValue; }
        set { _evolutionId = new SecureValue(value); }
    }

    private SecureValue _unitGrade;
    public int unitGrade
    {
        get { return _unitGrade.intValue; }
        set { _unitGrade = new SecureValue(value); }
    }

    private SecureValue _unitLevel;
    public int unitLevel
    {
        get { return _unitLevel.intValue; }
        set { _unitLevel = new SecureValue(value); }
    }

    private SecureValue _unitExp;
    public int unitExp
    {
        get { return _unitExp.intValue; }
        set { _unitExp = new SecureValue(value); }
    }

    private SecureValue _unitStr;
    public int unitStr
    {
        get { return _unitStr.intValue; }
        set { _unitStr = new SecureValue(value); }
    }

    private SecureValue _unitDex;
    public int unitDex
    {
        get { return _unitDex.intValue; }
        set { _unitDex = new SecureValue(value); }
    }

    private SecureValue _unitInt;
    public int unitInt
    {
        get { return _unitInt.intValue; }
        set { _unitInt = new SecureValue(value); }
    }

    private SecureValue _unitCon;
    public int unitCon
    {
        get { return _unitCon.intValue; }
        set { _unitCon = new SecureValue(value); }
    }

    private SecureValue _skill01Lv;
    public int skill01Lv
    {
        get { return _skill01Lv.intValue; }
        set { _skill01Lv = new SecureValue(value); }
    }

    private SecureValue _skill02Lv;
    public int skill02Lv
    {
        get { return _skill02Lv.intValue; }
        set { _skill02Lv = new SecureValue(value); }
    }

    private SecureValue _skill03Lv;
    public int skill03Lv
    {
        get { return _skill03Lv.intValue; }
        set { _skill03Lv = new SecureValue(value); }
    }

    private SecureValue _skill04Lv;
    public int skill04Lv
    {
        get { return _skill04Lv.intValue; }
        set { _skill04Lv = new SecureValue(value); }
    }

    // 진화 재료 터치 횟수
    private SecureValue _unitEnchant;
    public int unitEnchant
    {
        get { return _unitEnchant.intValue; }
        set { _unitEnchant = new SecureValue(value); }
    }
    // 진화 재료 게이지 
    private SecureValue _unitEnchantGuage;
    public int unitEnchantGauge
    {
        get { return _unitEnchantGuage.intValue; }
        set { _unitEnchantGuage = new SecureValue(value); }
    }

    /// <summary>
    /// Default level for DefaultValue and the threshold that both IsMaxLevel overloads check.
    /// </summary>
    public const int MAX_LEVEL = 60;


    /// <summary>
    /// Instance sequence that keys equipment lookups and is copied into the stat descriptor,
    /// whereas unitId keys the table rows.
    /// </summary>
    public long unitSeq { get; set; }

    public string unitName { private get; set; }
    public byte elementType;    // 기본 유닛의 속성값. 진화유닛의 경우 해당 진화에 따라서 조회되는 elementType읜 값이 다르다.
    public bool check;          // 벌크 선택에 사용될 체크박스
    public string createDate;   // 등록일
    public string friendSNo;    // 친구 sno

    /// <summary>
    /// Passes the table's own grade, so the grade-difference term in the full overload becomes
    /// zero.
    /// </summary>
    static public UdUnit DefaultValue(GdUnit gdUnit, int level = MAX_LEVEL)
    {
        return DefaultValue(gdUnit, gdUnit.unitGrade, level);
    }

    /// <summary>
    /// Builds a unit from table data alone, with no equipment or town state. Each core stat is the
    /// table base plus a grade-limit term, a per-level term and an enchant term, rounded by
    /// GlobalFunc.RoundToInt.
    /// </summary>
    static public UdUnit DefaultValue(GdUnit gdUnit, int grade, int level = MAX_LEVEL, int upgrade = 0)
    {
        UdUnit data = new UdUnit();
        data.unitId = gdUnit.id;
        data.unitLevel = level;
        data.unitGrade = grade;

        // The enchant cost row is picked by the requested grade, not the table grade, and supplies
        // the per-upgrade additions.
        GdUnitEnchantCost gdUnitEnchantCost = DataManager.instance.GdUnitEnchantCostInfo[grade];

        // 최초 인게임 플레이에서 던전을 할 경우 카드의 기본 스텟 정보를 사용하기 위함.
        data.unitStr = GlobalFunc.RoundToInt(gdUnit.unitStr +
            (grade - gdUnit.unitGrade) *
            gdUnit.strPerLimit +
            (data.unitLevel - 1) * (gdUnit.strPerLv + (grade - 1) * gdUnit.strPerGrade) +
            upgrade * gdUnitEnchantCost.addStr);
        // Same formula as strength. With base 10, table grade 3, grade 4, perLimit 2, level 5,
        // perLv 1, perGrade 0.5 and upgrade 0, the sum is 10 + 1*2 + 4*(1 + 3*0.5) = 22.
        data.unitDex = GlobalFunc.RoundToInt(gdUnit.unitDex +
            (grade - gdUnit.unitGrade) *
            gdUnit.dexPerLimit +
            (data.unitLevel - 1) * (gdUnit.dexPerLv + (grade - 1) * gdUnit.dexPerGrade) +
            upgrade * gdUnitEnchantCost.addDex);
        data.unitInt = GlobalFunc.RoundToInt(gdUnit.unitInt +
            (grade - gdUnit.unitGrade) *
            gdUnit.intPerLimit +
            (data.unitLevel - 1) * (gdUnit.intPerLv + (grade - 1) * gdUnit.intPerGrade) +
            upgrade * gdUnitEnchantCost.addInt);
        data.unitCon = GlobalFunc.RoundToInt(gdUnit.unitCon +
            (grade - gdUnit.unitGrade) *
            gdUnit.conPerLimit +
            (data.unitLevel - 1) * (gdUnit.conPerLv + (grade - 1) * gdUnit.conPerGrade) +
            upgrade * gdUnitEnchantCost.addCon);

        // The active skill levels follow the skill-cost entry that MaxGdUnitSkillCost returns for
        // the unit level.
        GdUnitSkillCost gdUnitSkillCost = GdUnitSkillCost.MaxGdUnitSkillCost(data.unitLevel);

        data.skill01Lv = gdUnitSkillCost.skillLv;
        data.skill02Lv = 1; // 패시브 스킬은 항상 1단계이다.
        data.skill03Lv = gdUnitSkillCost.skillLv;
        data.skill04Lv = gdUnitSkillCost.skillLv;

        return data;
    }

    /// <summary>
    /// The test is &gt;=, so a level above 60, such as 61, also counts as max.
    /// </summary>
    public bool IsMaxLevel()
    {
        return unitLevel >= MAX_LEVEL;
    }

    /// <summary>
    /// Same test for a bare level that is not attached to a unit.
    /// </summary>
    static public bool IsMaxLevel(int level)
    {
        return level >= MAX_LEVEL;
    }

    // 리더 스킬 id 구하기
    public int GetLeaderSkillId()
    {
        // Reads the base unit row even for evolved units.
        return gdUnit.GetLeaderSkillId();
    }

    // 스킬 id 구하기
    public int[] GetSkillId()
    {
        int[] arrSkillId = null;
        // Evolved units take all four skill ids from the evolution row and other units from the
        // base row. The returned array is new on each call and ordered by slot 1 to 4.
        if (evolutionId != 0)
        {
            var gdUnit = gdUnitEvolution;
            arrSkillId = new int[] { gdUnit.skill01Id, gdUnit.skill02Id, gdUnit.skill03Id, gdUnit.skill04Id };
        }
        else
        {
            var gdUnit = this.gdUnit;
            arrSkillId = new int[] { gdUnit.skill01Id, gdUnit.skill02Id, gdUnit.skill03Id, gdUnit.skill04Id };
        }

        return arrSkillId;
    }

    // 스킬 레벨 구하기
    public int[] GetSkillLv()
    {
        // Uses the same slot order as GetSkillId, so index i of both arrays describes one skill.
        int[] arrSkillLv = new int[] { skill01Lv, skill02Lv, skill03Lv, skill04Lv };
        return arrSkillLv;
    }

    // 전투력 구하기
    public int GetCombatForce()
    {
        // Uses the base unit and its class-equipment row and includes both equipment and town
        // bonuses. StatCalculator then totals the buffer into a fresh outbuffer before the combat
        // force is read from it.
        GdUnit gdUnit = DataManager.instance.GdUnitInfo[this.unitId];
        GdClassEquip gdUnitEquip = DataManager.instance.GdClassEquipInfo[(int)gdUnit.classType];
        StatInfoDescriptor desc = _GetStatInfoDescriptor(ref gdUnit, ref gdUnitEquip);
        StatBuffer buffer = _GetStatBuffer(ref gdUnit, ref gdUnitEquip, ref desc, true, true);
        StatBuffer outbuffer = new StatBuffer();
        StatCalculator.CalculateTotalStatus(desc, buffer, null, outbuffer);

        return StatCalculator.GetCombatForce(desc, outbuffer);
    }

    // 유닛의 정보
    public GdUnit gdUnit
    {
        get
        {
            // Looked up from DataManager on every access; the struct caches nothing.
            return DataManager.instance.GdUnitInfo[this.unitId];
        }
    }

    // 진화 유닛의 정보. elementType을 참조해야 한다.
    public GdUnitEvolution gdUnitEvolution
    {
        get
        {
            // The shown callers read this only after checking that evolutionId is non-zero.
            return DataManager.instance.GdUnitEvolutionInfo[this.evolutionId];
        }
    }

    // 진화 여부에 따라 유닛의 이름 리턴
    public string GetUnitName()
    {
        // Returns the evolution name when evolved, otherwise or when that name is null or empty
        // the base name. It never returns null: a missing base name becomes an empty string.
        string name = string.Empty;

        // 진화 유닛의 경우
        if (evolutionId != 0)
        {
            name = DataManager.instance.GdUnitEvolutionInfo[evolutionId].evolutionName;
        }

        // 일반 유닛이거나 진화 유닛의 이름이 없는 경우
        if (string.IsNullOrEmpty(name))
        {
            name = DataManager.instance.GdUnitInfo[this.unitId].unitName;
        }

        return (name == null) ? string.Empty : name;
    }

    // 진화 여부에 따라 유닛의 오브젝트 이름 리턴
    public string GetObjName()
    {
        // Same evolution-then-base fallback as GetUnitName, applied to the object name.
        string objName = string.Empty;

        // 진화 유닛의 경우
        if (this.evolutionId != 0)
        {
            objName = DataManager.instance.GdUnitEvolutionInfo[this.evolutionId].objName;
        }

        // 일반 유닛이거나 진화 유닛의 이름이 없는 경우
        if (string.IsNullOrEmpty(objName))
        {
            objName = DataManager.instance.GdUnitInfo[this.unitId].objName;
        }

        return (objName == null) ? string.Empty : objName;
    }

    public string GetIconName()
    {
        string iconName = string.Empty;

        if (string.IsNullOrEmpty(iconName))
        {
            iconName = DataManager.instance.GdUnitInfo[this.unitId].iconName;
        }

        return (iconName == null) ? string.Empty : iconName;
    }

    // 진화 유닛의 이펙트 런쳐 리턴
    public string GetEffectLauncher()
    {
        // Same fallback order: an evolved unit whose launcher entry is empty uses the base unit's
        // launcher.
        string effectLauncher = string.Empty;

        if (this.evolutionId != 0)
        {
            effectLauncher = DataManager.instance.GdUnitEvolutionInfo[this.evolutionId].effectLancher;
        }

        if (string.IsNullOrEmpty(effectLauncher))
        {
            effectLauncher = DataManager.instance.GdUnitInfo[this.unitId].effectLancher;
        }

        return (effectLauncher == null) ? string.Empty : effectLauncher;
    }

    // 진화 유닛의 경우 이펙트 어택, 만약 진화하지 않은 상태이면 진화 유닛명을 리턴한다.
    public string GetEffectAttack()
    {
        // Same evolution-then-base fallback, with null turned into an empty string.
        string effectAttack = string.Empty;

        if (this.evolutionId != 0)
        {
            effectAttack = DataManager.instance.GdUnitEvolutionInfo[this.evolutionId].effecAttack;
        }

        if (string.IsNullOrEmpty(effectAttack))
        {
            effectAttack = DataManager.instance.GdUnitInfo[this.unitId].effecAttack;
        }

        return (effectAttack == null) ? string.Empty : effectAttack;
    }

    // 속성 리턴
    public byte GetElementType()
    {
        // Unlike the name lookups there is no fallback: an evolved unit returns the evolution
        // row's elementType even when it is 0. The public elementType field is not consulted.
        byte elementType = 0;

        // 진화 유닛의 경우
        if (evolutionId != 0)
        {
            elementType = DataManager.instance.GdUnitEvolutionInfo[this.evolutionId].elementType;
        }
        else
        {
            elementType = DataManager.instance.GdUnitInfo[this.unitId].elementType;
        }

        return elementType;
    }

    // 유저 유닛의 클래스 리턴, 고유값이므로 진화 유닛의 경우도 기본 유닛 테이블로 조회해도 됨.
    public byte GetClassType()
    {
        return DataManager.instance.GdUnitInfo[this.unitId].classType;
    }

    //#################################################
    //	능력치 조회
    //#################################################
    public CytaTec.StatInfoDescriptor GetStatInfoDescriptor()
    {
        // Indexes the class-equipment table by the unit's classType, as the other stat entry
        // points do after an int cast.
        GdUnit gdUnit = DataManager.instance.GdUnitInfo[this.unitId];
        GdClassEquip gdUnitEquip = DataManager.instance.GdClassEquipInfo[gdUnit.classType];

        return _GetStatInfoDescriptor(ref gdUnit, ref gdUnitEquip);
    }

    private CytaTec.StatInfoDescriptor _GetStatInfoDescriptor(ref GdUnit unit, ref GdClassEquip classEquip)
    {
        // Collects job, attack type, element, gauge type and gender from the tables. The same
        // descriptor feeds both StatInfo and StatCalculator.
        CytaTec.StatInfoDescriptor desc = new CytaTec.StatInfoDescriptor();
        desc.id = this.unitId;
        desc.seq = this.unitSeq;
        desc.job = (CytaTec.JobType)unit.classType;

        // An attackType of 0 in the class row maps to Physical; any other value is cast straight
        // to AttackType.
        if (classEquip.attackType == 0)
        {
            desc.attack = CytaTec.AttackType.Physical;
        }
        else
        {
            desc.attack = (CytaTec.AttackType)classEquip.attackType;
        }

        // 클래스테이블에 공격방식이 잘못되어있어서 하드코딩을 추가헀음.
        if (desc.job == CytaTec.JobType.Archer)
        {
            desc.attack = CytaTec.AttackType.Physical;
        }

        // The element follows the same evolution rule as GetElementType.
        if (this.evolutionId != 0)
        {
            var gdUnit = DataManager.instance.GdUnitEvolutionInfo[this.evolutionId];
            desc.element = (CytaTec.ElementType)gdUnit.elementType;
        }
        else
        {
            desc.element = (CytaTec.ElementType)unit.elementType;
        }

        desc.spType = (CytaTec.SPType)unit.gaugeType;
        desc.gender = (CytaTec.GenderType)unit.gender;
        desc.tableType = CytaTec.TableType.Unit;

        // Armor and weapon elements both start equal to the unit element.
        desc.armorElement = desc.weaponElement = desc.element;

        return desc;
    }

    /// <summary>
    /// StatInfo는 캐시되므로 장비가 바뀌었을 땐 다시 호출해줘야함(마을 호출 시: equip false, town true)
    /// </summary>
    /// <returns></returns>
    public CytaTec.StatInfo GetStatInfo(bool equip = true, bool town = true)
    {
        // 검증패치 : 클라측 정보 변조하기 때문에 UdUnit에 저장된 unitId를 그대로 가져다 쓰면 안된다.
        // unitId의 경우 GdUnit의 id값을 그대로 가져다 쓸 수 없다. (SecureValue)
        GdUnit gdUnit = this.gdUnit;

        // 검증패치로 인해 id를 정상적으로 가져오지 못하는 경우.
        if (gdUnit.id == 0)
        {
            gdUnit = DataManager.instance.GdUnitInfo[this.unitId];
        }

        GdClassEquip gdUnitEquip = DataManager.instance.GdClassEquipInfo[(int)gdUnit.classType];
        CytaTec.StatInfoDescriptor desc = _GetStatInfoDescriptor(ref gdUnit, ref gdUnitEquip);
        // Builds the buffer with the caller's equip and town flags, then wraps it with the
        // descriptor in a new StatInfo.
        CytaTec.StatInfo info = _GetStatInfo(ref gdUnit, ref gdUnitEquip, ref desc, equip, town);

        return info;
    }

    private CytaTec.StatBuffer _GetStatBuffer(ref GdUnit unit, ref GdClassEquip classEquip,
        ref CytaTec.StatInfoDescriptor desc, bool equip, bool town)
    {
        // Starts from the unit's stored core stats, level and grade, adds fixed modifiers from the
        // unit and class rows, then adds optional equipment and town bonuses.
        int str = this.unitStr;
        int dex = this.unitDex;
        int intt = this.unitInt;
        int con = this.unitCon;

        CytaTec.StatBuffer buffer = new CytaTec.StatBuffer();
        buffer[CytaTec.StatType.Strength] = str;
        buffer[CytaTec.StatType.Dexterity] = dex;
        buffer[CytaTec.StatType.Intelligence] = intt;
        buffer[CytaTec.StatType.Constitution] = con;

        buffer[CytaTec.StatType.Level] = this.unitLevel;
        buffer[CytaTec.StatType.Grade] = this.unitGrade;

        // 유닛의 보정값에 대해서 수정
        buffer[CytaTec.StatType.CorrectionMin] = unit.dmgRevisionMin * 0.0001;
        // Like CorrectionMin above, these table values are scaled by 0.0001: 10000 becomes 1.0 and
        // 1500 becomes 0.15.
        buffer[CytaTec.StatType.CorrectionMax] = unit.dmgRevisionMax * 0.0001;
        buffer[CytaTec.StatType.CriticalDamage] = unit.critDamage * 0.0001;

        // 유닛의 공격속도와 이동속도는 GdUnit의 값을 따른다.
        buffer[CytaTec.StatType.AttackSpeed] = unit.attackSpeed;
        buffer[CytaTec.StatType.MovementSpeed] = unit.moveSpeed;

        // GdUnitEquip의 attackRange가 음수 일 수 있으므로 그대로 적용한다.
        buffer[CytaTec.StatType.AttackRange] = classEquip.attackRange;

        buffer[CytaTec.StatType.Scale] = unit.objScale;
        // Resistances are scaled by 0.01, so a table value of 25 becomes 0.25.
        buffer[CytaTec.StatType.KnockbackResist] = unit.knockbackResist * 0.01;
        buffer[CytaTec.StatType.TornadoResist] = unit.tornadoResist * 0.01;
        buffer[CytaTec.StatType.StunnedResist] = unit.stunnedResist * 0.01;
        buffer[CytaTec.StatType.SnaredResist] = unit.snaredResist * 0.01;
        buffer[CytaTec.StatType.CharmedResist] = unit.charmedResist * 0.01;
        buffer[CytaTec.StatType.PolymorphResist] = unit.polymorphResist * 0.01;
        buffer[CytaTec.StatType.FrozenResist] = unit.frozenResist * 0.01;
        buffer[CytaTec.StatType.SilencedResist] = unit.silencedResist * 0.01;
        buffer[CytaTec.StatType.SleepResist] = unit.sleepResist * 0.01;
        buffer[CytaTec.StatType.FearResist] = unit.fearResist * 0.01;

        // 장비템
        if (equip)
        {
            // Friend units carry their own equipment list. equips stays null when friendSNo is
            // empty or UdFriendInfo does not contain it.
            List<UdEquip> equips = null;
            // 장비 슬롯들 Read
            if (!string.IsNullOrEmpty(this.friendSNo) && DataManager.instance.UdFriendInfo.ContainsKey(friendSNo))
            {
                UdFriend udFriend = DataManager.instance.UdFriendInfo[friendSNo];
                equips = udFriend.equips;
            }

            // An empty friend list also falls back to this unit's own slots, which are looked up
            // by unitSeq.
            if (equips == null || equips.Count == 0)
            {
                // MainWeapon through Protective2 inclusive. An equipSeq of 0 marks an empty
                // slot.
                for (int i = (int)UdEquipDummyType.MainWeapon; i < (int)UdEquipDummyType.Protective2 + 1; ++i)
                {
                    UdEquip udEquip = DataManager.instance.GetUdEquipOfUnit(this.unitSeq, (UdEquipDummyType)i);
                    if (udEquip.equipSeq != 0)
                    {
                        udEquip.AppendStats(buffer);
                    }
                }
            }
            else
            {
                // Friend equipment skips entries whose equipSeq is 0, the same empty-slot rule
                // used for the unit's own slots.
                for (int i = 0; i < equips.Count; ++i)
                {
                    UdEquip udEquip = equips[i];
                    if (udEquip.equipSeq != 0)
                    {
                        equips[i].AppendStats(buffer);
                    }
                }
            }
        }

        // 시설 버프
        if (town)
        {
            // GetStatus fills coefficients by ref. They are converted into the shared static
            // buffer, which is passed as the output, so no copy is made.
            double[] coefficients = null;
            UdTownStructure.GetStatus(this.GetClassType(), ref coefficients);
            _GetTownBuffStatBuffer(ref _townBuffStatBuffer2, coefficients);

            // Every stat index gets the town bonus added.
            for (int i = 0; i < (int)CytaTec.StatType.Count; ++i)
            {
                // Town values are added on top of the totals that already include equipment, one
                // index at a time up to StatType.Count.
                buffer[(CytaTec.StatType)i] += _townBuffStatBuffer2[(CytaTec.StatType)i];
            }
        }

        return buffer;
    }

    private CytaTec.StatInfo _GetStatInfo(ref GdUnit unit, ref GdClassEquip classEquip,
        ref CytaTec.StatInfoDescriptor desc, bool equip, bool town)
    {
        CytaTec.StatBuffer buffer = _GetStatBuffer(ref unit, ref classEquip, ref desc, equip, town);
        CytaTec.StatInfo info = new StatInfo(desc, buffer);

        return info;
    }

    /// <summary>
    /// Static buffers shared by every UdUnit. Each _GetTownBuffStatBuffer call overwrites
    /// _townBuffStatBuffer2, so its contents hold only until the next call.
    /// </summary>
    private static StatBuffer _townBuffStatBuffer1 = new StatBuffer();
    private static StatBuffer _townBuffStatBuffer2 = new StatBuffer();

    /// <summary>
    /// Produces the town bonuses alone, totalled in place by StatCalculator. A null buffer is
    /// replaced with a new one that the caller receives through ref.
    /// </summary>
    public void GetTownStatBuffer(ref CytaTec.StatBuffer buffer)
    {
        if (buffer == null)
        {
            buffer = new CytaTec.StatBuffer();
        }

        GdUnit gdUnit = this.gdUnit;
        GdClassEquip gdUnitEquip = DataManager.instance.GdClassEquipInfo[(int)gdUnit.classType];
        CytaTec.StatInfoDescriptor desc = _GetStatInfoDescriptor(ref gdUnit, ref gdUnitEquip);
        CytaTec.StatBuffer baseBuffer = _GetStatBuffer(ref gdUnit, ref gdUnitEquip, ref desc, true, false);

        double[] coefficients = null;
        UdTownStructure.GetStatus(this.GetClassType(), ref coefficients);
        // Here buffer is not the static buffer, so the town values are copied into it.
        _GetTownBuffStatBuffer(ref buffer, coefficients);

        // The same buffer serves as both input and output of the total calculation.
        StatCalculator.CalculateTotalStatus(desc, buffer, null, buffer);
    }

    /// <summary>
    /// Coefficient rates are percentages and are scaled by 0.01. Flat stats are copied unchanged.
    /// coefficients must cover every StatType index used here.
    /// </summary>
    private void _GetTownBuffStatBuffer(ref CytaTec.StatBuffer outputs, double[] coefficients)
    {
        // Clearing first leaves every stat not set below at zero, so only these fifteen entries
        // carry town values.
        _townBuffStatBuffer2.Clear();
        _townBuffStatBuffer2[CytaTec.StatType.Strength] = coefficients[(int)CytaTec.StatType.Strength];
        _townBuffStatBuffer2[CytaTec.StatType.Dexterity] = coefficients[(int)CytaTec.StatType.Dexterity];
        _townBuffStatBuffer2[CytaTec.StatType.Intelligence] = coefficients[(int)CytaTec.StatType.Intelligence];
        _townBuffStatBuffer2[CytaTec.StatType.Constitution] = coefficients[(int)CytaTec.StatType.Constitution];
        _townBuffStatBuffer2[CytaTec.StatType.HP] = coefficients[(int)CytaTec.StatType.HP];
        _townBuffStatBuffer2[CytaTec.StatType.Armor] = coefficients[(int)CytaTec.StatType.Armor];
        _townBuffStatBuffer2[CytaTec.StatType.Resist] = coefficients[(int)CytaTec.StatType.Resist];
        _townBuffStatBuffer2[CytaTec.StatType.AttackPower] = coefficients[(int)CytaTec.StatType.AttackPower];
        _townBuffStatBuffer2[CytaTec.StatType.SpellPower] = coefficients[(int)CytaTec.StatType.SpellPower];
        // A critical-rate coefficient of 5 becomes 0.05 here.
        _townBuffStatBuffer2[CytaTec.StatType.CriticalRate] =
            coefficients[(int)CytaTec.StatType.CriticalRate] * 0.01;
        _townBuffStatBuffer2[CytaTec.StatType.CriticalDamage] =
            coefficients[(int)CytaTec.StatType.CriticalDamage] * 0.01;
        _townBuffStatBuffer2[CytaTec.StatType.HitRating] =
            coefficients[(int)CytaTec.StatType.HitRating] * 0.01;
        _townBuffStatBuffer2[CytaTec.StatType.ArmorPenetration] =
            coefficients[(int)CytaTec.StatType.ArmorPenetration] * 0.01;
        _townBuffStatBuffer2[CytaTec.StatType.SpellPenetration] =
            coefficients[(int)CytaTec.StatType.SpellPenetration] * 0.01;
        _townBuffStatBuffer2[CytaTec.StatType.Dodge] =
            coefficients[(int)CytaTec.StatType.Dodge] * 0.01;

        if (outputs != null)
        {
            // _townBuffStatBuffer2 == outputs인 경우 같은 주소의 StatBuffer에 대해 Clear & CopyFrom을 실행 중임.
            // StatBuffer에 Link 정보는 없으니 정상 작동은 하겠지만 의미 없는 연산을 수행할 필요는 없으므로 방어 코드 추가
            if (outputs != _townBuffStatBuffer2)
            {
                outputs.CopyFrom(_townBuffStatBuffer2);
            }
        }
        else
        {
            // With a null output, the caller's reference now points at the shared static buffer,
            // which later calls overwrite.
            outputs = _townBuffStatBuffer2;
        }
    }

    /// <summary>
    /// 장비 여부 확인
    /// </summary>
    /// <returns></returns>
    public bool IsEquip()
    {
        // Checks only this unit's own slots by unitSeq, never a friend's list, and returns true at
        // the first occupied slot.
        for (int i = (int)UdEquipDummyType.MainWeapon; i < (int)UdEquipDummyType.Protective2 + 1; ++i)
        {
            UdEquip udEquip = DataManager.instance.GetUdEquipOfUnit(this.unitSeq, (UdEquipDummyType)i);
            if (udEquip.equipSeq != 0)
            {
                return true;
            }
        }

        return false;
    }
}
