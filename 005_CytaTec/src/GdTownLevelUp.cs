/*
 * Town structure level-up row holding gold, up to five item costs, skip pricing and limits.
 * GetItems and GetItemCount flatten the five id slots and the five count slots into arrays,
 * dropping slots whose value is zero.
 */
using System.Collections.Generic;

public struct GdTownLevelUp : GdBase
{
    public int id { get; set; }

    public int nextStructureId;
    public string structureObjName;
    public int structureLevelUpTime;
    public int costGold;
    public int costItem01Id;
    public int costItem01Count;
    public int costItem02Id;
    public int costItem02Count;
    public int costItem03Id;
    public int costItem03Count;
    public int costItem04Id;
    public int costItem04Count;
    public int costItem05Id;
    public int costItem05Count;
	public int secPerSkip;
	public int skipCostDia;
    public int levelUpProgress;
    public int levelUpReady;
    public int levelUpLimitRank; // 유저 랭크에 제한됨.(건물 구매할때 최대치)
    public int levelUpLimitTown; // 타운에 제한됨.(건물 업그레이드 최대치)
    public int parentStructureId; // 부모건물의 StructureId.(건물 구매할때 최대치증가용)

    /// <summary>
    /// Example: ids 5,0,7,0,0 give [5,7], and counts 2,0,3,0,0 give [2,3]. Each array filters its
    /// own zeros. Index i pairs an id with its count only when every slot's id and count are either
    /// both zero or both nonzero.
    /// </summary>
    public int[] GetItems()
    {
        List<int> itemList = new List<int>();
        if(costItem01Id != 0) itemList.Add(costItem01Id);
        if(costItem02Id != 0) itemList.Add(costItem02Id);
        if(costItem03Id != 0) itemList.Add(costItem03Id);
        if(costItem04Id != 0) itemList.Add(costItem04Id);
        if(costItem05Id != 0) itemList.Add(costItem05Id);
        return itemList.ToArray();
    }

    public int[] GetItemCount()
    {
        List<int> itemList = new List<int>();
        if(costItem01Count != 0) itemList.Add(costItem01Count);
        if(costItem02Count != 0) itemList.Add(costItem02Count);
        if(costItem03Count != 0) itemList.Add(costItem03Count);
        if(costItem04Count != 0) itemList.Add(costItem04Count);
        if(costItem05Count != 0) itemList.Add(costItem05Count);
        return itemList.ToArray();
    }
}
