/*
 * Extends GdBase with integer cost fields, one of them naming a cost item's id.
 */
using UnityEngine;

public interface GdStoreBase : GdBase
{
	int diaCost { get; set; }			
	int chargedDiaCost { get; set; }
	int goldCost { get; set; } 		
	int fsPointCost { get; set; } 		
	int itemCostId { get; set; }				
	int itemCost { get; set; }			
}
