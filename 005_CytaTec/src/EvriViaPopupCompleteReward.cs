/*
 * Lists completion rewards in a scrolling grid. Set clears the old slots and writes the message,
 * then passes the story rewards and then the other rewards to Refresh, which makes an item-style
 * slot or a unit slot for each entry by its reward type. Slots are pooled in two lists indexed by
 * the idx and unitSlotIdx counters, which keep counting across both Refresh calls. Hide runs
 * okHandler, so OK and back both trigger it.
 */
using UnityEngine;


using System.Collections.Generic;

public class EvriViaPopupCompleteReward : EvriViaUI
{
	public UIGrid grid;
	public UIScrollView scrollView;
	public EvriViaUIRankUpPopup_Slot slotPrefab;
	public UILabel msgLabel;
	private GameObject goEnemySlotResource;

	private List< EvriViaUIRankUpPopup_Slot > _slots = new List< EvriViaUIRankUpPopup_Slot >();
	private List< EvriViaUnitSlot > _list = new List< EvriViaUnitSlot >();


	public override ShowEffect showEff { get { return EvriViaUI.ShowEffect.FadeScale; } }
	public System.Action okHandler { get; set; }


	//==============================================================================
	private void DeleteAll()
	{
		// Destroys every pooled slot of both kinds and empties both lists, so _NewSlot and
		// CreateUnitSlot start again from new clones.
		for ( int i = 0; i < _slots.Count; ++i ) {
			Destroy( _slots[ i ].gameObject );
		}
		_slots.Clear();

		for ( int i = 0; i < _list.Count; ++i ) {
			Destroy( _list[ i ].gameObject );
		}
		_list.Clear();
	}

	#region Events
	public override void Back()
	{
		OK();
	}

	public void OK()
	{
		Hide();
	}

	#endregion

	public override void Hide()
	{
		base.Hide();

		if(okHandler != null){
			okHandler();
		}
	}
	/// <summary>
	/// Running slot counters for the current Set; they index the pools, and their sum decides
	/// scrolling after layout.
	/// </summary>
	int idx;
	int unitSlotIdx;
	public void Set(NetworkManager.completeReward[] storyItems, NetworkManager.completeReward[] rewardItems, string msg)
	{
		// With neither array given there is nothing to show, so the popup closes at once, which
		// also runs okHandler.
		if(storyItems == null && rewardItems == null){
			Hide();
			return;
		}

		DeleteAll();

		msgLabel.text = string.Format("{0}{1}", msg, LocalizationManager.GT_Etc("eventdungeon_complete"));
		idx=0;
		unitSlotIdx = 0;
		Refresh(storyItems);
		Refresh(rewardItems);
	}

	public void Refresh(NetworkManager.completeReward[] rewardItems)
	{
		if(rewardItems == null) {
			return;
		}

		// The template slot is kept inactive so that only its clones appear.
		NGUITools.SetActive( slotPrefab.gameObject, false );

		EvriViaUIRankUpPopup_Slot slot;
		EvriViaUnitSlot unitSlot;
		GameObject addedObj = null;

		for(int i = 0; i < rewardItems.Length; ++i){

			// Types 3 and 4 pass type and count to SetEtc; 1 and 6 show an item id, 2 equipment, 5
			// a unit looked up in GdUnitInfo, and 9 a building; any other type gets no slot and no
			// rename.
			switch(rewardItems[i].rewardType)
			{
			case 3:
			case 4:
				slot = _NewSlot(idx++);
				slot.SetEtc(rewardItems[i].rewardType, rewardItems[i].rewardCount);
				addedObj = slot.gameObject;
				break;

			case 1:			// 소모템
			case 6:			// 스킬도감
				slot = _NewSlot(idx++);
				slot.SetItem(rewardItems[i].rewardId);
				addedObj = slot.gameObject;
				break;

			case 2:			// 장비
				slot = _NewSlot(idx++);
				slot.SetEquip(rewardItems[i].rewardId);
				addedObj = slot.gameObject;
				break;

			case 5:			// 유닛
				{
					unitSlot = CreateUnitSlot(unitSlotIdx++);
					unitSlot.Set(DataManager.instance.GdUnitInfo [rewardItems [i].rewardId]);
					unitSlot.SetSize(74);
					addedObj = unitSlot.gameObject;
				}
				break;

			case 9:				// 건물
				slot = _NewSlot(idx++);
				slot.SetBuilding(rewardItems[i].rewardId, 0);
				addedObj = slot.gameObject;
				break;
			default:
				continue;
			}
			addedObj.name = i.ToString();
		}
		grid.Reposition();
		grid.repositionNow = true;

		// After layout, five or more slots in total left-align the content and enable scrolling,
		// while fewer are centred with scrolling off; e.g. 3 item slots plus 2 unit slots make 5,
		// so the list scrolls.
		grid.onReposition = () => {
			if (idx+unitSlotIdx >= 5)
				scrollView.contentPivot = UIWidget.Pivot.Left;
			else
				scrollView.contentPivot = UIWidget.Pivot.Center;

			scrollView.ResetPosition();
			scrollView.enabled = (idx+unitSlotIdx >= 5);
		};
	}
	private EvriViaUIRankUpPopup_Slot _NewSlot( int idx )
	{
		EvriViaUIRankUpPopup_Slot slot = null;

		// A pooled slot at this index is reused when one exists; otherwise the template is cloned
		// under the grid and pooled. Either way the slot is activated.
		if ( _slots.Count > idx ) {
			slot = _slots[idx];
		}
		else {
			slot = NGUITools.AddChild( grid.gameObject, slotPrefab.gameObject ).GetComponent< EvriViaUIRankUpPopup_Slot >();
			_slots.Add( slot );
		}

		NGUITools.SetActive( slot.gameObject, true );

		return slot;
	}

	private EvriViaUnitSlot CreateUnitSlot(int idx)
	{
		EvriViaUnitSlot slot = null;

		if ( _list.Count > idx ) {
			slot = _list[idx];
		}
		else {
			// The unit slot resource is loaded on first need and then cached.
			if (goEnemySlotResource == null)
				goEnemySlotResource = EvriViaResourceManager.Load<GameObject> ("UI/Battle/Obj_EnemySlot");
			// Unit slots are cloned from goEnemySlotResource.
			slot = NGUITools.AddChild( grid.gameObject, goEnemySlotResource ).GetComponent< EvriViaUnitSlot >();
			_list.Add( slot );
		}
		NGUITools.SetActive( slot.gameObject, true );

		return slot;
	}

}
