/*
 * Holds equipment grade rows with up to five force-level experience thresholds. It also holds
 * equipment group rows, each carrying an equip id, a group, equipProb and store data.
 */
using System.Collections.Generic;
using System.Linq;

public struct GdEquipGrade : GdBase
{
    public int id { get; set; }
    public byte equipGradeType;
    public int valueRate;
    public int normalAttrCount;
    public int specailAttrCount;
    public string uniqueProp;
    public int maxForceLv;
    public int forceValueRate;
    public int exp00;
    public int exp01;
    public int exp02;
    public int exp03;
    public int exp04;
	public int forceCostPer1Exp;
    public int materialExp;
	public int sellCost;
	public int unmountDiaCost;

	public int[] GetAllExp()
	{
		List<int> lst = new List<int>();
		// Zero entries are skipped, so exp00 10, exp01 0, exp02 30 gives [10, 30]; array positions
		// need not match force levels.
		if( exp00 != 0) lst.Add( exp00);
		if( exp01 != 0) lst.Add( exp01);
		if( exp02 != 0) lst.Add( exp02);
		if( exp03 != 0) lst.Add( exp03);
		if( exp04 != 0) lst.Add( exp04);
		
		return lst.ToArray();
	}

	public int GetNeedExp( int force)
	{
		// force 0 reads exp00 and force 4 reads exp04; any force outside 0 to 4 returns 0.
		switch( force + 1)
		{
		case 1: return exp00;
		case 2: return exp01;
		case 3: return exp02;
		case 4: return exp03;
		case 5: return exp04;
		}

		return 0;
	}
}

public struct GdEquipGroup : GdBase
{
	public int id { get; set; }
    public int groupId;
    public int gradeType;
    public int equipId;
    public int equipProb;
    public int showType;

    public GdStoreEquipData gdStoreEquipData;
}
