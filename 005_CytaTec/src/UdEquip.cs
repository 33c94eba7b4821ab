/*
 * Describes one owned piece of equipment and adds its stats to a StatBuffer. Most numeric fields
 * sit in SecureValue wrappers: each setter builds a new SecureValue and each getter reads its int
 * or long value back, so every write replaces the whole wrapper. AppendStats scales the base item
 * value by force, routes it to one stat chosen by valueType and applies the table attack speed. It
 * then calls AppendAttributeStats, which sends each nonzero attribute slot through _AppendStats.
 * Display names are worked out lazily and cached in fields that JSON skips.
 */
using GameDB;

using UnityEngine;
using UnityEngine.Serialization;

using Newtonsoft.Json;

using CytaTec;

//강화장비
public struct UdEquip
{
	/// <summary>
	/// The raw name arrives through the equipName setter, and this field itself is left out of
	/// JSON.
	/// </summary>
	[JsonIgnore]
	private string _equipName;
	
	public bool check;

	public string friendSNo;

	private SecureValue _equipSeq;
	
	public long equipSeq
	{
		get { return _equipSeq.longValue; }

		set { _equipSeq = new SecureValue(value); }
	}

	private SecureValue _unitSeq;

	public long unitSeq
	{
		get { return _unitSeq.longValue; }

		set { _unitSeq = new SecureValue(value); }
	}

	private SecureValue _equipId;

	public int equipId
	{
		get { return _equipId.intValue; }

		set { _equipId = new SecureValue(value); }
	}

	private SecureValue _equipLevel;

	public int equipLevel
	{
		get { return _equipLevel.intValue; }

		set { _equipLevel = new SecureValue(value); }
	}

	private SecureValue _equipForce;

	public int equipForce
	{
		get { return _equipForce.intValue; }

		set { _equipForce = new SecureValue(value); }
	}

	private SecureValue _exp;

	public int exp
	{
		get { return _exp.intValue; }

		set { _exp = new SecureValue(value); }
	}

	public string equipName
	{
		get { return GetName(); }
		
		set { _equipName = value; }
	}

	private SecureValue _grade;

	public int grade
	{
		get { return _grade.intValue; }

		set { _grade = new SecureValue(value); }
	}

	private SecureValue _limitedLevel;

	public int limitedLevel
	{
		get { return _limitedLevel.intValue; }

		set { _limitedLevel = new SecureValue(value); }
	}

	private SecureValue _equipType;

	/// <summary>
	/// Stored as an int inside the wrapper and narrowed back to short on read.
	/// </summary>
	public short equipType
	{
		get { return (short)_equipType.intValue; }

		set { _equipType = new SecureValue((int)value); }
	}

	#region ByteBuffer1
	/// <summary>
	/// Packs two bytes into one int: bits 8 to 15 hold valueType and bits 0 to 7 hold dummyType.
	/// </summary>
	private SecureValue _byteBuffer1;
	#endregion

	public byte valueType
	{
		get { return (byte)((_byteBuffer1.intValue >> 8) & 0xff); }

		set
		{
			int _value = _byteBuffer1.intValue;
			// Keeps the low byte (dummyType) and places the new value in the second byte. Example:
			// a buffer of 0x0005 set to 3 becomes 0x0305.
			_value = (_value & 0xff) | (value << 8);

			_byteBuffer1 = new SecureValue(_value);
		}
	}

	public byte dummyType
	{
		get { return (byte)(_byteBuffer1.intValue & 0xff); }

		set
		{
			int _value = _byteBuffer1.intValue;
			// Keeps the second byte (valueType), replaces the low byte and drops any bits above
			// 15. Example: 0x0305 set to 7 becomes 0x0307.
			_value = (_value & 0xff00) | value;

			_byteBuffer1 = new SecureValue(_value);
		}
	}

	private SecureValue _itemValue;

	public int itemValue
	{
		get { return _itemValue.intValue; }

		set { _itemValue = new SecureValue(value); }
	}

	private SecureValue _itemValueForce;

	public int itemValueForce
	{
		get { return _itemValueForce.intValue; }

		set { _itemValueForce = new SecureValue(value); }
	}

	private SecureValue _attr01Id;

	public int attr01Id
	{
		get { return _attr01Id.intValue; }

		set { _attr01Id = new SecureValue(value); }
	}

	private SecureValue _attr01Value;

	public int attr01Value
	{
		get { return _attr01Value.intValue; }

		set { _attr01Value = new SecureValue(value); }
	}

	private SecureValue _attr02Id;

	public int attr02Id
	{
		get { return _attr02Id.intValue; }

		set { _attr02Id = new SecureValue(value); }
	}

	private SecureValue _attr02Value;

	public int attr02Value
	{
		get { return _attr02Value.intValue; }

		set { _attr02Value = new SecureValue(value); }
	}

	private SecureValue _attr03Id;

	public int attr03Id
	{
		get { return _attr03Id.intValue; }

		set { _attr03Id = new SecureValue(value); }
	}

	private SecureValue _attr03Value;

	public int attr03Value
	{
		get { return _attr03Value.intValue; }

		set { _attr03Value = new SecureValue(value); }
	}

	private SecureValue _attr04Id;

	public int attr04Id
	{
		get { return _attr04Id.intValue; }

		set { _attr04Id = new SecureValue(value); }
	}

	private SecureValue _attr04Value;

	public int attr04Value
	{
		get { return _attr04Value.intValue; }

		set { _attr04Value = new SecureValue(value); }
	}

	private SecureValue _special01Id;

	public int special01Id
	{
		get { return _special01Id.intValue; }

		set { _special01Id = new SecureValue(value); }
	}

	private SecureValue _special02Id;

	public int special02Id
	{
		get { return _special02Id.intValue; }

		set { _special02Id = new SecureValue(value); }
	}
	
	[JsonIgnore]
	private string _newName;

	[JsonIgnore]
	private string _objName;

	public void AppendStats(StatBuffer buffer)
	{
		if (buffer == null)
		{
			return;
		}

		double num = (double)itemValue;

		// Force raises the base value by forceValueRate in units of 0.0001 per force level.
		// Example: itemValue 1000, rate 500 and force 3 give 1000 × (1 + 500 × 0.0001 × 3) = 1150.
		if (equipForce > 0)
		{
			GdEquipGrade gdEquipGrade = DataManager.instance.GdEquipGradeInfo[grade];
			num *= 1.0 + (double)gdEquipGrade.forceValueRate * 0.0001 * (double)equipForce;
		}
		// valueType 1 to 4 picks attack, spell, armor or resist. Any other value adds no base
		// stat, but attack speed and attributes are still applied.
		switch (valueType)
		{
			case 1:
				buffer[StatType.AttackPower] += num;
				break;
			case 2:
				buffer[StatType.SpellPower] += num;
				break;
			case 3:
				buffer[StatType.Armor] += num;
				break;
			case 4:
				buffer[StatType.Resist] += num;
				break;
		}
		GdEquip callItemEquipData = CallItemEquipData;
		
		// The table attack speed replaces the buffer entry instead of adding to it, and this
		// happens only when it is above 0.1.
		if (callItemEquipData.attackSpeed > 0.1f)
		{
			buffer[StatType.AttackSpeed] = (double)callItemEquipData.attackSpeed;
		}
		AppendAttributeStats(buffer);
	}

	/// <summary>
	/// A slot with id 0 is empty and skipped. For any other slot, the attribute table gives the
	/// stat type and this item gives the rolled value.
	/// </summary>
	public void AppendAttributeStats(StatBuffer buffer)
	{
		if (buffer == null)
		{
			return;
		}
		if (attr01Id != 0)
		{
			GdEquipAttr gdEquipAttrInfo = DataManager.instance.GdEquipAttrInfo[attr01Id];
			_AppendStats(buffer, gdEquipAttrInfo.attrType, attr01Value);
		}
		if (attr02Id != 0)
		{
			GdEquipAttr gdEquipAttrInfo2 = DataManager.instance.GdEquipAttrInfo[attr02Id];
			_AppendStats(buffer, gdEquipAttrInfo2.attrType, attr02Value);
		}
		if (attr03Id != 0)
		{
			GdEquipAttr gdEquipAttrInfo3 = DataManager.instance.GdEquipAttrInfo[attr03Id];
			_AppendStats(buffer, gdEquipAttrInfo3.attrType, attr03Value);
		}
		if (attr04Id != 0)
		{
			GdEquipAttr gdEquipAttrInfo4 = DataManager.instance.GdEquipAttrInfo[attr04Id];
			_AppendStats(buffer, gdEquipAttrInfo4.attrType, attr04Value);
		}
	}

	/// <summary>
	/// Looked up in the equipment table on every access, so AppendStats and GetObjName each do
	/// their own lookup.
	/// </summary>
	public GdEquip CallItemEquipData
	{
		get { return DataManager.instance.GdEquipInfo[equipId]; }
	}

	private void _AppendStats(StatBuffer buffer, int attrType, int attrValue)
	{
		// Rate-like stats (critical rate and damage, hit, both penetrations, dodge) are stored in
		// units of 0.0001, so 250 adds 0.025. Flat stats add the value unchanged. Unlisted types
		// add nothing.
		switch ((Status)attrType)
		{
			case Status.criticalRate:
				buffer[StatType.CriticalRate] += attrValue * 0.0001;
				break;
			case Status.criticalDmg:
				buffer[StatType.CriticalDamage] += attrValue * 0.0001;
				break;
			case Status.hitRate:
				buffer[StatType.HitRating] += attrValue * 0.0001;
				break;
			case Status.atk:
				// With no owning unit (unitSeq 0) attack is always added. Otherwise it counts only
				// when the unit's class attack type is 1. The spell case below follows the same
				// rule with type 2.
				if( unitSeq == 0 )
				{
					buffer[StatType.AttackPower] += attrValue;
				}
				else
				{
					UdUnit unit = DataManager.instance.UdUnitInfo[unitSeq];
					var attackType = DataManager.instance.GdClassEquipInfo[unit.gdUnit.classType].attackType;
					if( attackType == (byte)1 )
					{
						buffer[StatType.AttackPower] += attrValue;
					}
				}
				break;
			case Status.armorPenetration:
				buffer[StatType.ArmorPenetration] += attrValue * 0.0001;
				break;
			case Status.spell:
				if( unitSeq == 0 )
				{
					buffer[StatType.SpellPower] += attrValue;
				}
				else
				{
					UdUnit unit = DataManager.instance.UdUnitInfo[unitSeq];
					var attackType = DataManager.instance.GdClassEquipInfo[unit.gdUnit.classType].attackType;
					if( attackType == (byte)2 )
					{
						buffer[StatType.SpellPower] += attrValue;
					}
				}
				break;
			case Status.spellPenetration:
				buffer[StatType.SpellPenetration] += attrValue * 0.0001;
				break;
			case Status.hp:
				buffer[StatType.HP] += attrValue;
				break;
			case Status.dodge:
				buffer[StatType.Dodge] += attrValue * 0.0001;
				break;
			case Status.armor:
				buffer[StatType.Armor] += attrValue;
				break;
			case Status.resist:
				buffer[StatType.Resist] += attrValue;
				break;
			case Status.str:
				buffer[StatType.Strength] += attrValue;
				break;
			case Status.dex:
				buffer[StatType.Dexterity] += attrValue;
				break;
			case Status.integer:
				buffer[StatType.Intelligence] += attrValue;
				break;
			case Status.con:
				buffer[StatType.Constitution] += attrValue;
				break;
		}
	}

	public string GetPowername()
	{
		// Uses the same valueType mapping as AppendStats and returns an empty string for any other
		// value.
		switch (valueType)
		{
			case 1:
				return LocalizationManager.GT_Etc("st_atk");
			case 2:
				return LocalizationManager.GT_Etc("st_magic");
			case 3:
				return LocalizationManager.GT_Etc("st_armor");
			case 4:
				return LocalizationManager.GT_Etc("st_resist");
		}

		return string.Empty;
	}

	public string GetName()
	{
		// The result is worked out once and cached. A name without an underscore is used
		// unchanged; if it is null, the cache stays null and is checked again on the next call.
		if (_newName == null)
		{
			if (_equipName != null && _equipName.Contains("_"))
			{
				_newName = GetName(_equipName);
			}
			else
			{
				_newName = _equipName;
			}
		}

		return _newName;
	}

	/// <summary>
	/// Splits on spaces, drops a leading word that starts with "gp_", localizes each remaining word
	/// and joins them with single spaces. A null name, or one without an underscore, gives an empty
	/// string.
	/// </summary>
	public static string GetName(string equipName)
	{
		string text = string.Empty;

		if (equipName != null && equipName.Contains("_"))
		{
			text = string.Empty;
			string[] array = equipName.Split(new char[]
				{
					' '
				});
			int num = 0;
			
			if (array[0].StartsWith("gp_"))
			{
				num = 1;
			}
			for (int i = num; i < array.Length; i++)
			{
				if (i > num)
				{
					text += " ";
				}
				text += LocalizationManager.GT_Equip(array[i]);
			}
		}

		return text;
	}

	public string GetObjName()
	{
		// Caches the table's objName on the first call; a null objName is fetched again on every
		// call.
		if (_objName == null)
		{
			_objName = CallItemEquipData.objName;
		}

		return _objName;
	}
}
