/*
 * Fills one cell of a week tab from an attendance entry.
 */
using UnityEngine;

public class EvriViaAttentionTab : MonoBehaviour
{
	public EvriViaAttentionCell[]	cells;
	
	public void Set(int index, GdAttention data, int currentDate)
	{
		string	itemName	= LocalizationManager.GT_Item(string.Format("attention_{0}", data.itemType), 0)
							+ (data.count > 1? "x" + data.count.ToString() : string.Empty);

		itemName	= itemName.Replace("|", string.Empty);
			
		// Ids before currentDate are marked past and the matching id as today; with day 5, ids 1
		// to 4 are past.
		cells[index].Set(data.id, itemName, data.itemType, (data.id < currentDate), data.id == currentDate);
	}
}
