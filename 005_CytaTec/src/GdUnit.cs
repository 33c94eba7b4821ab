/*
 * Unit definition row. The id, skill ids and most combat numbers are kept in CytaTec.SecureValue
 * fields: each property reads intValue or floatValue, and each write replaces the wrapper with a
 * new one. Several byte settings share one wrapped int, one byte per slot, so their setters read
 * the whole int, replace one byte and store it again. Names and descriptions come from
 * localization by id and index with stored fallbacks. Helper members expose skills, default
 * weapons, weapon visibility and the class equip row.
 */
using UnityEngine;

public struct GdUnit : GdBase
{
    /// <summary>
    /// Also the localization key for every text property, which reads whatever id is set at the
    /// moment of the read.
    /// </summary>
    public int id
    {
        get
        {
            return _id.intValue;
        }
        set
        {
            _id = new CytaTec.SecureValue(value);
        }
    }
    public string unitName
    {
        get
        {
            // Uses index 0 of the unit's localized strings; an empty lookup falls back to the set
            // value, then to the empty string.
            string unitName = LocalizationManager.GT_Unit(id, 0);
            if (string.IsNullOrEmpty(unitName)) unitName = _unitName ?? string.Empty;
            return unitName;
        }
        set
        {
            _unitName = value;
        }
    }
    string _unitName;
    public int unitMaxGrade;
    public int defaultMainWeaponId;
    public int defaultSubWeaponId;
    public string objName;
    public string iconName;
    public string sfxName;
    public string effectLancher;
    public string effecAttack;
    public string effectHeal;
    public string effectHealBurst;
    public string descriptionClass
    {
        get
        {
            // Uses index 1, with the same fallback to the set value as unitName.
            string descriptionClass = LocalizationManager.GT_Unit(id, 1);
            if (string.IsNullOrEmpty(descriptionClass)) descriptionClass = _descriptionClass ?? string.Empty;
            return descriptionClass;
        }
        set
        {
            _descriptionClass = value;
        }
    }
    string _descriptionClass;
    public string descriptionUnit
    {
        get
        {
            // Uses index 2; an empty lookup yields the empty string.
            string descriptionUnit = LocalizationManager.GT_Unit(id, 2);
            if (string.IsNullOrEmpty(descriptionUnit)) descriptionUnit = string.Empty;
            return descriptionUnit;
        }
        set
        {
            _descriptionUnit = value;
        }
    }
    string _descriptionUnit;
    public string dialogue
    {
        get
        {
            // Uses index 3, with the same fallback to the set value as unitName.
            string dialogue = LocalizationManager.GT_Unit(id, 3);
            if (string.IsNullOrEmpty(dialogue)) dialogue = _dialogue ?? string.Empty;
            return dialogue;
        }
        set
        {
            _dialogue = value;
        }
    }
    string _dialogue;


    public byte gender;
    public byte rareGrade;
    public int unitGrade;

    public string defaultMainWeapon;
    public string defaultSubWeapon;
    public int mainWeaponShowType;      // 0 불러오지 않음, 1 양손, 2오른손, 3왼손.
    public int subWeaponShowType;
    /// <summary>
    /// Writing this field directly skips the divide-by-100 that the animationSpeed setter applies.
    /// </summary>
    public float _animationSpeed;    // 에디터에서 base45 에서 float 로 바꼇을때 대응
    CytaTec.SecureValue _id;
    /// <summary>
    /// Packs classType in bits 0–7, elementType in bits 8–15 and gaugeType in bits 16–23.
    /// </summary>
    CytaTec.SecureValue _byteBuffer1;
    CytaTec.SecureValue _attackSpeed;
    CytaTec.SecureValue _moveSpeed;
    CytaTec.SecureValue _critDamage;
    CytaTec.SecureValue _dmgRevisionMin;
    CytaTec.SecureValue _dmgRevisionMax;

    CytaTec.SecureValue _unitStr;
    CytaTec.SecureValue _unitDex;
    CytaTec.SecureValue _unitInt;
    CytaTec.SecureValue _unitCon;

    CytaTec.SecureValue _strPerLv;
    CytaTec.SecureValue _dexPerLv;
    CytaTec.SecureValue _intPerLv;
    CytaTec.SecureValue _conPerLv;

    CytaTec.SecureValue _strPerGrade;
    CytaTec.SecureValue _dexPerGrade;
    CytaTec.SecureValue _intPerGrade;
    CytaTec.SecureValue _conPerGrade;

    CytaTec.SecureValue _skill01Id;
    CytaTec.SecureValue _skill02Id;
    CytaTec.SecureValue _skill03Id;
    CytaTec.SecureValue _skill04Id;

    CytaTec.SecureValue _objScale;
    CytaTec.SecureValue _objRadius;

    CytaTec.SecureValue _strPerLimit;
    CytaTec.SecureValue _dexPerLimit;
    CytaTec.SecureValue _intPerLimit;
    CytaTec.SecureValue _conPerLimit;

    /// <summary>
    /// Each word packs byte-sized resists, high byte first. _resistValue1 holds knockback, tornado,
    /// stunned and snared. _resistValue2 holds charmed, polymorph, frozen and silenced.
    /// _resistValue3 holds sleep and fear in its low two bytes.
    /// </summary>
    CytaTec.SecureValue _resistValue1;
    CytaTec.SecureValue _resistValue2;
    CytaTec.SecureValue _resistValue3;

    /// <summary>
    /// These setters keep only the low 24 bits. Example: 0x010203 holds gauge 1, element 2 and
    /// class 3. Setting elementType to 5 gives (0x010203 &amp; 0xFF00FF) | 0x0500 = 0x010503. Any
    /// bits above 23 are cleared by a write.
    /// </summary>
    public byte classType { get { return (byte)(_byteBuffer1.intValue & 0xff); } set { int intValue = _byteBuffer1.intValue; intValue = (intValue & 0xFFFF00) | value; _byteBuffer1 = new CytaTec.SecureValue(intValue); } }
    public byte elementType { get { return (byte)((_byteBuffer1.intValue >> 8) & 0xff); } set { int intValue = _byteBuffer1.intValue; intValue = (intValue & 0xFF00FF) | (value << 8); _byteBuffer1 = new CytaTec.SecureValue(intValue); } }                // GdElementType
    public byte gaugeType { get { return (byte)((_byteBuffer1.intValue >> 16) & 0xff); } set { int intValue = _byteBuffer1.intValue; intValue = (intValue & 0x00FFFF) | (value << 16); _byteBuffer1 = new CytaTec.SecureValue(intValue); } }
    public float attackSpeed { get { return _attackSpeed.floatValue; } set { _attackSpeed = new CytaTec.SecureValue(value); } }
    public float moveSpeed { get { return _moveSpeed.floatValue; } set { _moveSpeed = new CytaTec.SecureValue(value); } }
    public int critDamage { get { return _critDamage.intValue; } set { _critDamage = new CytaTec.SecureValue(value); } }
    public int dmgRevisionMin { get { return _dmgRevisionMin.intValue; } set { _dmgRevisionMin = new CytaTec.SecureValue(value); } }
    public int dmgRevisionMax { get { return _dmgRevisionMax.intValue; } set { _dmgRevisionMax = new CytaTec.SecureValue(value); } }

    public float unitStr { get { return _unitStr.floatValue; } set { _unitStr = new CytaTec.SecureValue(value); } }                     //기본 제공 힘
    public float unitDex { get { return _unitDex.floatValue; } set { _unitDex = new CytaTec.SecureValue(value); } }
    public float unitInt { get { return _unitInt.floatValue; } set { _unitInt = new CytaTec.SecureValue(value); } }
    public float unitCon { get { return _unitCon.floatValue; } set { _unitCon = new CytaTec.SecureValue(value); } }
    public float strPerLv { get { return _strPerLv.floatValue; } set { _strPerLv = new CytaTec.SecureValue(value); } }               //레벨 업당 오르는 힘
    public float dexPerLv { get { return _dexPerLv.floatValue; } set { _dexPerLv = new CytaTec.SecureValue(value); } }               //민첩
    public float intPerLv { get { return _intPerLv.floatValue; } set { _intPerLv = new CytaTec.SecureValue(value); } }               //영민함
    public float conPerLv { get { return _conPerLv.floatValue; } set { _conPerLv = new CytaTec.SecureValue(value); } }

    public float strPerLimit { get { return _strPerLimit.floatValue; } set { _strPerLimit = new CytaTec.SecureValue(value); } }
    public float dexPerLimit { get { return _dexPerLimit.floatValue; } set { _dexPerLimit = new CytaTec.SecureValue(value); } }
    public float intPerLimit { get { return _intPerLimit.floatValue; } set { _intPerLimit = new CytaTec.SecureValue(value); } }
    public float conPerLimit { get { return _conPerLimit.floatValue; } set { _conPerLimit = new CytaTec.SecureValue(value); } }


    public float strPerGrade { get { return _strPerGrade.floatValue; } set { _strPerGrade = new CytaTec.SecureValue(value); } }               //한단계 승급시
    public float dexPerGrade { get { return _dexPerGrade.floatValue; } set { _dexPerGrade = new CytaTec.SecureValue(value); } }
    public float intPerGrade { get { return _intPerGrade.floatValue; } set { _intPerGrade = new CytaTec.SecureValue(value); } }
    public float conPerGrade { get { return _conPerGrade.floatValue; } set { _conPerGrade = new CytaTec.SecureValue(value); } }
    public int skill01Id { get { return _skill01Id.intValue; } set { _skill01Id = new CytaTec.SecureValue(value); } }
    public int skill02Id { get { return _skill02Id.intValue; } set { _skill02Id = new CytaTec.SecureValue(value); } }
    public int skill03Id { get { return _skill03Id.intValue; } set { _skill03Id = new CytaTec.SecureValue(value); } }
    public int skill04Id { get { return _skill04Id.intValue; } set { _skill04Id = new CytaTec.SecureValue(value); } }

    /// <summary>
    /// The math runs in uint so a top-slot byte above 127 survives. knockbackResist 200 stores
    /// 0xC8000000, a negative int. The getter's &gt;&gt; 24 sign-extends this to 0xFFFFFFC8, and
    /// &amp; 0xff restores 200. The uint-to-int casts keep the bit pattern in the default unchecked
    /// context.
    /// </summary>
    public byte knockbackResist { get { return (byte)((_resistValue1.intValue >> 24) & 0xff); } set { uint intValue = (uint)_resistValue1.intValue; intValue = (intValue & 0x00FFFFFF) | ((uint)value << 24); _resistValue1 = new CytaTec.SecureValue((int)intValue); } }
    public byte tornadoResist { get { return (byte)((_resistValue1.intValue >> 16) & 0xff); } set { uint intValue = (uint)_resistValue1.intValue; intValue = (intValue & 0xFF00FFFF) | ((uint)value << 16); _resistValue1 = new CytaTec.SecureValue((int)intValue); } }
    public byte stunnedResist { get { return (byte)((_resistValue1.intValue >> 8) & 0xff); } set { uint intValue = (uint)_resistValue1.intValue; intValue = (intValue & 0xFFFF00FF) | ((uint)value << 8); _resistValue1 = new CytaTec.SecureValue((int)intValue); } }
    public byte snaredResist { get { return (byte)((_resistValue1.intValue) & 0xff); } set { uint intValue = (uint)_resistValue1.intValue; intValue = (intValue & 0xFFFFFF00) | ((uint)value); _resistValue1 = new CytaTec.SecureValue((int)intValue); } }

    public byte charmedResist { get { return (byte)((_resistValue2.intValue >> 24) & 0xff); } set { uint intValue = (uint)_resistValue2.intValue; intValue = (intValue & 0x00FFFFFF) | ((uint)value << 24); _resistValue2 = new CytaTec.SecureValue((int)intValue); } }
    public byte polymorphResist { get { return (byte)((_resistValue2.intValue >> 16) & 0xff); } set { uint intValue = (uint)_resistValue2.intValue; intValue = (intValue & 0xFF00FFFF) | ((uint)value << 16); _resistValue2 = new CytaTec.SecureValue((int)intValue); } }
    public byte frozenResist { get { return (byte)((_resistValue2.intValue >> 8) & 0xff); } set { uint intValue = (uint)_resistValue2.intValue; intValue = (intValue & 0xFFFF00FF) | ((uint)value << 8); _resistValue2 = new CytaTec.SecureValue((int)intValue); } }
    public byte silencedResist { get { return (byte)((_resistValue2.intValue) & 0xff); } set { uint intValue = (uint)_resistValue2.intValue; intValue = (intValue & 0xFFFFFF00) | value; _resistValue2 = new CytaTec.SecureValue((int)intValue); } }

    /// <summary>
    /// Only the low two bytes are used; the masks leave the upper 16 bits as they were.
    /// </summary>
    public byte sleepResist { get { return (byte)((_resistValue3.intValue >> 8) & 0xff); } set { uint intValue = (uint)_resistValue3.intValue; intValue = (intValue & 0xFFFF00FF) | ((uint)value << 8); _resistValue3 = new CytaTec.SecureValue((int)intValue); } }
    public byte fearResist { get { return (byte)((_resistValue3.intValue) & 0xff); } set { uint intValue = (uint)_resistValue3.intValue; intValue = (intValue & 0xFFFFFF00) | value; _resistValue3 = new CytaTec.SecureValue((int)intValue); } }

    public float objScale { get { return _objScale.floatValue; } set { _objScale = new CytaTec.SecureValue(value); } }              //캐릭터 오브젝트 스케일
    public float objRadius { get { return _objRadius.floatValue; } set { _objRadius = new CytaTec.SecureValue(value); } }

    public int[] GetSkillId()
    {
        // Returns a new array of all four slots in order, including slots whose id is 0.
        int[] skill = new int[4] { skill01Id, skill02Id, skill03Id, skill04Id };
        return skill;
    }

    public int GetLeaderSkillId()
    {
        // The first skill slot doubles as the leader skill.
        return skill01Id;
    }

    /// <summary>
    /// classType, the low byte of _byteBuffer1, is the key into GdClassEquipInfo.
    /// </summary>
    public GdClassEquip gdClassEquip { get { return DataManager.instance.GdClassEquipInfo[classType]; } }

    public int[] GetDefaultWepon()
    {
        // Holds the main weapon id first and the sub weapon id second.
        int[] weapon = new int[2] { defaultMainWeaponId, defaultSubWeaponId };
        return weapon;
    }

    // 에디터에서 eanbled 처럼 체크 박스로 처리
    public bool isShowMainWeapon // 0 false, 1 true
    {
        get
        {
            // Any mainWeaponShowType above 0 counts as shown, so the hand choice does not affect
            // this flag; 0 or a negative value hides the weapon.
            if (mainWeaponShowType > 0) return true;
            else return false;
        }
    }

    public bool isShowSubWeapon// 0 false, 1 true
    {
        get
        {
            // Reads subWeaponShowType, independent of the main weapon setting.
            if (subWeaponShowType > 0) return true;
            else return false;
        }
    }

    public float animationSpeed
    {
        get
        {
            return _animationSpeed;
        }
        set
        {
            // The setter stores value / 100, and the getter returns the stored value, so setting
            // 150 reads back 1.5. Copying animationSpeed between units through this property
            // divides again, giving 0.015.
            _animationSpeed = value / 100.0f;
        }
    }
}
