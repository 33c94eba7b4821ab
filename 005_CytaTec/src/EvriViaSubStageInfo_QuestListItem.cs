/*
 * Holds inspector references and state for a quest list entry: frame and outline widgets, lock,
 * gauge, grade and completion objects, reward labels, grade stars, sub-quest UI and an item grid.
 * It also keeps a 0.12 s animation time, heights of 388 and 90, a tween, and a static icon prefab
 * with a pooled slot list; the class declares no methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaSubStageInfo_QuestListItem : MonoBehaviour
{
	private const float ANIM_TIME = 0.12f;
	
	public UIWidget frame;
	public UIWidget outline;
	
	public GameObject objLock;
	public GameObject objGauge;
	public GameObject objQuestInfo;
	public GameObject objGrade;
	public GameObject objComplete;
	
	public UILabel questNameLabel;
	public UILabel dropInfoLabel;
	public UILabel rewardExpLabel;
	public UILabel rewardGoldLabel;
	public UILabel enterBtnLabel;
	
	public GameObject objNew;
	public UIWidget[] gradeStars;
	public GameObject[] questSubUIs;
	
	public UIGrid itemListGrid;
	
    public int questId
    {
		get;
        set;
	}
	
	public bool selected
	{
		get;
		private set;
	}
	
	public UITable table
	{
		get; set;
	}
	
	public EvriViaSubStageInfo_Quest subStageInfoQuest
	{
		get; set;
	}

	private AbstractGoTween _tween;
	
	private int _originalHeight = 388;
	private int _shrinkedHeight = 90;
	
	static InventoryItemSlot _slotPrefab = null;
	List<InventoryItemSlot>	_slots = new List<InventoryItemSlot>();
}
