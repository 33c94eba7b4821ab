/*
 * Pairs an owned item id with its count and reads the matching table entry on demand.
 */
using GameDB;

using Newtonsoft.Json;

//아이템
public struct UdItem
{
	public int	itemId;
	public int	itemCount;

	[JsonIgnore]
	public GdItem gdItem
	{
		get { return DataManager.instance.GdItemInfo[itemId]; }
	}

	/// <summary>
	/// 결재 가능 여부
	/// </summary>
	public static bool IsCost(int itemId, int count)
	{
		UdItem item;

		// An item the user does not own can't be paid for; otherwise the owned count must be at
		// least count.
		if( DataManager.instance.UdItemInfo.TryGetValue(itemId, out item) == false )
		{
			return false;
		}

		if( item.itemCount >= count )
		{
			return true;
		}

		return false;
	}
	/// <summary>
	/// Returns the first owned item, in enumeration order, whose table type is the daily dungeon
	/// ticket. If none is found, it returns a default UdItem with id and count 0.
	/// </summary>
	public static UdItem GetSpecialDungeonTicket()
	{
		GdItem gdItem = new GdItem();
		UdItem udItem = new UdItem();

		foreach( var item in DataManager.instance.UdItemInfo )
		{
			gdItem = DataManager.instance.GdItemInfo[item.Value.itemId];
			if( gdItem.itemType == (int)GameConstants.ItemType.dailyDungeonTicket ) // 9		DUNGEON_INVITATION : 전사 던전 초대장
			{
				udItem = item.Value;
				break;
			}
		}

		return udItem;
	}
}
