/*
 * Represents one mailbox entry whose rewards are packed into strings. Equality and hashing use
 * only uuid, and a mail with a null uuid never compares equal, even to itself. Item, scroll,
 * equipment, unit and town structure rewards are parsed from comma-separated "id:count" pairs,
 * while the fixed equipment is parsed from JSON. The + operator sums only the five currency
 * amounts into a new mail with no uuid.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

//우편함
public struct UdMail
{
	public string uuid;
	public int mailType;
	public string mailSendDid;
	public string mailSendNickname;
	public string mailTitle;
	public long mailGold;
	public long mailDiaBonus;
	public long mailDiaPay;
	public long mailStamina;
	public long mailFriendshipPoint;
	public string mailItem;
	public string mailEquipment;
	public string mailFixEquip;
	public string mailUnit;
	public string mailTownStructure;
	public string mailScroll;
	public string mailDisplayDate;
	public DateTime mailCreateDate;
	public DateTime mailExpireDate;

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}

		// Unboxing an object of another type throws instead of returning false.
		UdMail ItemMail = (UdMail)obj;

		return ItemMail.uuid != null && uuid != null && uuid.Equals(ItemMail.uuid);
	}

	public override int GetHashCode()
	{
		return uuid != null ? uuid.GetHashCode() : 0;
	}

	/// <summary>
	/// Merges item and scroll pairs into one array, items first.
	/// </summary>
	public UdMailItemInfo[] GetMailGdItemInfos()
	{
		List<UdMailItemInfo> _udas = new List<UdMailItemInfo>();

		_udas.AddRange(this._GetMailItemInfos(mailItem));
		_udas.AddRange(this._GetMailItemInfos(mailScroll));

		return _udas.ToArray();
	}

	public UdMailItemInfo[] GetMailGdEquipInfos()
	{
		return _GetMailItemInfos(mailEquipment);
	}

	public UdMailItemInfo[] GetMailGdUnitInfos()
	{
		return _GetMailItemInfos(mailUnit);
	}

	public UdMailItemInfo[] GetMailGdTownStructureInfos()
	{
		return _GetMailItemInfos(mailTownStructure);
	}

	/// <summary>
	/// Returns a default UdEquip when the string is null or empty, or when deserialization fails.
	/// Null values and unknown members in the JSON are ignored.
	/// </summary>
	public UdEquip GetMailFixedUdEquip()
	{
		UdEquip fixedEquip = new UdEquip();

		if (!string.IsNullOrEmpty(mailFixEquip))
		{
			try
			{
				var jsonSettings = new Newtonsoft.Json.JsonSerializerSettings();
				jsonSettings.NullValueHandling = NullValueHandling.Ignore;
				jsonSettings.MissingMemberHandling = MissingMemberHandling.Ignore;

				fixedEquip = Newtonsoft.Json.JsonConvert.DeserializeObject<UdEquip>(mailFixEquip, jsonSettings);
			}
			catch
			{
				//not fixed equip
			}
		}

		return fixedEquip;
	}

	/// <summary>
	/// Malformed pairs are skipped silently. Example: "5:2,,x:1,7:3" gives id 5 count 2 and id 7
	/// count 3, because the empty entry is removed and "x" fails to parse.
	/// </summary>
	private UdMailItemInfo[] _GetMailItemInfos(string str)
	{
		List<UdMailItemInfo> _udas = new List<UdMailItemInfo>();

		if (!string.IsNullOrEmpty(str))
		{
			string[] splits = str.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

			for (int i = 0, size = splits.Length; i < size; ++i)
			{
				string[] split = splits[i].Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
				UdMailItemInfo _it = new UdMailItemInfo();

				if (split.Length == 2 && split[0] != null && split[1] != null && int.TryParse(split[0], out _it.id) && int.TryParse(split[1], out _it.count))
				{
					_udas.Add(_it);
				}
			}
		}

		return _udas.ToArray();
	}

	public static bool operator ==(UdMail a, UdMail b)
	{
		return a.uuid != null && b.uuid != null && a.uuid.Equals(b.uuid);
	}

	public static bool operator !=(UdMail a, UdMail b)
	{
		return !(a == b);
	}

	/// <summary>
	/// Totals currencies across mails. The string and date fields stay at their defaults, so the
	/// result never equals either operand.
	/// </summary>
	public static UdMail operator +(UdMail a, UdMail b)
	{
		return new UdMail() {
			mailGold = a.mailGold + b.mailGold,
			mailDiaBonus = a.mailDiaBonus + b.mailDiaBonus,
			mailDiaPay = a.mailDiaPay + b.mailDiaPay,
			mailStamina = a.mailStamina + b.mailStamina,
			mailFriendshipPoint = a.mailFriendshipPoint + b.mailFriendshipPoint
		};
	}
}
