/*
 * Reduces a store row's several cost columns to one cost type, amount and icon name. The
 * constructor picks the first positive cost. GetSpriteName maps the type to a sprite name, and for
 * item costs it uses the item's icon from DataManager.instance.GdItemInfo.
 */
using System;

public struct StoreCost
{
    public StoreCostType costType;
    public int costItemId;
    public int cost;
    public string spriteName;

	public StoreCost( GdStoreBase data)
	{
        // Every field is set first because a struct constructor must assign all fields before it
        // finishes.
        costType = StoreCostType.None;
        costItemId = 0;
        cost = 0;
        spriteName = null;
		// Columns are tried in a fixed order: gold, diamond, charged diamond, friendship points,
		// item. For example, goldCost 0 and diaCost 50 gives Diamond 50 even if itemCost is also
		// set, and no positive cost means Free.
		if( data.goldCost > 0)
		{
            costType = StoreCostType.Gold;
			cost = data.goldCost;
		}
		else if( data.diaCost > 0)
		{
            costType = StoreCostType.Diamond;
			cost = data.diaCost;
		}
        else if (data.chargedDiaCost > 0)
        {
            costType = StoreCostType.ChargedDiamond;
            cost = data.chargedDiaCost;
        }
		else if( data.fsPointCost > 0)
		{
            costType = StoreCostType.FriendShipPoint;
			cost = data.fsPointCost;
		}
		else if( data.itemCost > 0)
		{
			costType = StoreCostType.Item;
			costItemId = data.itemCostId;
			cost = data.itemCost;
		}
		else
		{
			costType = StoreCostType.Free;
		}

        this.spriteName = GetSpriteName(costType, costItemId);
	}

    public static string GetSpriteName(StoreCostType type, int costItemId = 0)
    {
        switch (type)
        {
            case StoreCostType.Gold:
                return "Icon_shop_gold";
            case StoreCostType.Diamond:
            case StoreCostType.ChargedDiamond:
                return "Icon_shop_diamond";
            // Free rows reuse the diamond icon.
            case StoreCostType.Free:
                return "Icon_shop_diamond";
            case StoreCostType.FriendShipPoint:
                return "Icon_friend_point";
            case StoreCostType.Item:
                GdItem costItem = DataManager.instance.GdItemInfo[costItemId];
                if (string.IsNullOrEmpty(costItem.iconName) == false)
                {
                    // Appends _n unless the icon name already contains it anywhere, so icon_a
                    // becomes icon_a_n; an empty icon name returns null.
                    if (costItem.iconName.Contains("_n") == false)
                    {
                        return costItem.iconName + "_n";
                    }
                    return costItem.iconName;
                }
                return null;
            case StoreCostType.None:
            default:
                return null;
        }
    }
}
