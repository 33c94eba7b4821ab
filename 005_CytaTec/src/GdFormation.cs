/*
 * Formation table row: default flag, checks, type, gold and diamond costs and key.
 */
using UnityEngine;

public struct GdFormation : GdBase
{
    public int id { get; set; }
	public int defaultSet;
	public int zoneCheck;
	public int unitCheck;
	public int formationType;
	public int goldCost;
	public int diaCost;
	public string formationKey;
}
