/// <summary>
/// Town market row that also serves as a store entry through GdStoreBase. Name and info text are
/// localized under "town_market_{id}" at indexes 0 and 1, falling back to set values. diaCost,
/// goldCost, itemCostId and itemCost read and write costDia, costGold, costItemId and costItem,
/// while chargedDiaCost and fsPointCost are separate auto-properties. storeCost builds a StoreCost
/// from this row the first time its cost type reads None and reuses it afterwards.
/// </summary>
public struct GdTownMarket : GdBase, GdStoreBase
{
    public int id { get; set; }

    public string structureName 
    {
        get
        {
            string structureName = LocalizationManager.GT_Store(GetKey(), 0);
            if (string.IsNullOrEmpty(structureName)) structureName = _structureName ?? string.Empty;
            return structureName;
        }
        set
        {
            _structureName = value;
        }
    }
    string _structureName;
	public string structureObjName;
    public byte structureType;
    public byte displayOrder;
    public byte hSize;
    public byte vSize;
    public int costGold;
    public int costDia;
	public string icon;
	public int costItemId;
	public int costItem;

    public string infoText
    {
        get
        {
            string text = LocalizationManager.GT_Store(GetKey(), 1);
            if(string.IsNullOrEmpty(text)) text = _infoText ?? string.Empty;
            return text;
        }
        set
        {
            _infoText = value;
        }
    }
    string _infoText;
	
	string _key;
    public string GetKey()
    {
        if (string.IsNullOrEmpty(_key))
        {
            _key = string.Format("town_market_{0}", id);
        }
        return _key;
    }
	
	
	// implements GdStoreBase
	public int diaCost
	{
		get { return costDia; }
		set { costDia = value; }
	}
	
	public int chargedDiaCost { get; set; }
	
	public int goldCost
	{
		get { return costGold; }
		set { costGold = value; }
	}
	
	public int fsPointCost { get; set; }
	
	public int itemCostId
	{
		get { return costItemId; }
		set { costItemId = value; }
	}
	
	public int itemCost
	{
		get { return costItem; }
		set { costItem = value; }
	}
	
    StoreCost _storeCost;
    public StoreCost storeCost
    {
        get
        {
            // Once built, later cost edits do not change the cached StoreCost; if the built value
            // still has costType None, it is rebuilt on every read.
            if (_storeCost.costType == StoreCostType.None)
            {
                _storeCost = new StoreCost(this);
            }
            return _storeCost;
        }
    }
}
