/// <summary>
/// Crafting recipe row: output equip, design item, five material slots and gold cost.
/// </summary>
public struct GdEquipProduction : GdBase
{
    public int id { get; set; }
    public int equipId;
    public int designid;
	public string itemName
	{
		get
		{
			// The display name comes from the design item's localized name, not from the
			// equipment.
			return LocalizationManager.GT_Item(designid, 0);
        }
	}
    public int material01Id;
    public int material01Count;
    public int material02Id;
    public int material02Count;
    public int material03Id;
    public int material03Count;
    public int material04Id;
    public int material04Count;
    public int material05Id;
    public int material05Count;
    public int costGold;

	/// <summary>
	/// Parallel to GetMaterialCount: index i in both arrays describes the same material slot.
	/// </summary>
	public int[] GetMaterialIdx()
	{
		int[] ret = 
		{ 
			material01Id,
			material02Id,
			material03Id,
			material04Id,
			material05Id
		};
		return ret;
	}

	public int[] GetMaterialCount()
	{
		int[] ret = 
		{ 
			material01Count,
			material02Count,
			material03Count,
			material04Count,
			material05Count
		};
		return ret;
	}
}
