/*
 * Lists what a new player rank unlocks. Set stores the rank and calls Refresh. Refresh compares
 * stamina maximums and town-structure limit rows at this rank against the rows below it, then
 * fills pooled EvriViaUIRankUpPopup_Slot entries through _NewSlot. Closing by Back, OK or Hide
 * always ends in Hide, which calls okHandler.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class EvriViaUIRankUpPopup : EvriViaUI			// class begins
{
	public UIGrid grid;
	public UIScrollView scrollView;
	public int rank { get; private set; }
	
	private List<EvriViaUIRankUpPopup_Slot> _slots = new List<EvriViaUIRankUpPopup_Slot>();
	public EvriViaUIRankUpPopup_Slot slotPrefab;
	public UILabel msgLabel;


	#region OverrideVirtualMethod
	public override ShowEffect showEff
	{
		get { return ShowEffect.FadeScale; }
	}

	/// <summary>
	/// Called on every Hide, including the Back and OK paths.
	/// </summary>
	public	System.Action okHandler { get; set; }

	public override void Back()
	{
		OK();
	}
	#endregion OverrideVirtualMethod
	

	#region MyMethod

	public void OK()
	{
		Hide();
	}
	public override void Hide()
	{
		base.Hide();

		if (null != okHandler)
			okHandler();
	}

	public void Set(int newRank)
	{
		rank = newRank;
		Refresh ();
	}
	public void Refresh()
	{
		// The prefab and all pooled slots are deactivated first, so a rank with fewer rewards
		// shows no leftover slots. For a rank of 0 or below, the popup stays empty.
		NGUITools.SetActive(slotPrefab.gameObject, false);
		for (int i = 0; i < _slots.Count; ++i)
			NGUITools.SetActive(_slots[i].gameObject, false);

		if (rank <= 0)
			return;

		int slotCount = 0;
		EvriViaUIRankUpPopup_Slot slot = null;

		
		//Stamina
		int prevStamina = DataManager.instance.GdStaminaMaxInfo[rank-1].staminaMax;
		int nowStamina = DataManager.instance.GdStaminaMaxInfo[rank].staminaMax;
		if(nowStamina-prevStamina > 0)
		{
			slot = _NewSlot (slotCount++);
			slot.SetStamina(nowStamina);
			slot.label.text = string.Format (LocalizationManager.GT_Etc ("rankuppopup_stamina_up", false), nowStamina-prevStamina);
		}
		
		slot = _NewSlot (slotCount++);
		slot.SetStamina();
		slot.label.text = LocalizationManager.GT_Etc ("rankuppopup_stamina_full", false);
		
		
		//Building
		Dictionary<int,GdTownStructureLimit> buildMaxDataUnderRank = new Dictionary<int, GdTownStructureLimit>();
		Dictionary<int,GdTownStructureLimit> buildMaxDataRank = new Dictionary<int, GdTownStructureLimit>();
		var templistBuild = DataManager.instance.GdTownStructureLimitInfo;
		// For each structure, among the rows unlocked at or below rank, buildMaxDataRank keeps the
		// row with the highest playerLimitRank and buildMaxDataUnderRank keeps the one below it.
		// For example, rows at ranks 1, 3 and 5 with counts 2, 4 and 6, and rank 3, keep rank 3 as
		// the top row and rank 1 as the lower row; the rank 5 row is skipped.
		for (int i=0, max=templistBuild.Count; i<max; i++)
		{
			if (templistBuild.list[i].playerLimitRank > rank)
				continue;
			
			int key = templistBuild.list[i].structureId;
			//key 값으로 검색되지 않으면 무조건 더하
			if (buildMaxDataRank.ContainsKey (key) == false)
			{
				buildMaxDataRank [key] = templistBuild.list [i];
			}
			//key 값으로 검색되면 현재 rank와 빠르게 검색된 rank 값을 체크하여 저장할 값을 판단
			else
			{
				
				if (buildMaxDataRank [key].playerLimitRank < templistBuild.list [i].playerLimitRank)
				{
					
					buildMaxDataUnderRank [key] = buildMaxDataRank [key];
					buildMaxDataRank [key] = templistBuild.list [i];
				}
				else
				{
					//이미 큰 값이 있으면 패스
					if (buildMaxDataUnderRank.ContainsKey (key) && buildMaxDataUnderRank [key].playerLimitRank >= templistBuild.list [i].playerLimitRank)
					{
						continue;
					}
					
					buildMaxDataUnderRank [key] = templistBuild.list [i];
				}
			}
		}
		
		foreach (var recordWholeGD in buildMaxDataRank)
		{
			// Only structures whose top row unlocks exactly at this rank get a slot and are marked
			// new. The shown increase is the top count minus the lower-row count, or the full
			// count if there is no lower row, so the example above shows +2.
			if (recordWholeGD.Value.playerLimitRank != rank)
				continue;
			
			//건물 새로 생김
			if (!Global.dicTownMarketNewObj.ContainsKey (recordWholeGD.Value.structureId)) {
				Global.dicTownMarketNewObj [recordWholeGD.Value.structureId] = recordWholeGD.Value.structureId;
			}
			
			
			var structId = recordWholeGD.Key;
			var maxCountUnderRank = buildMaxDataUnderRank.ContainsKey (structId) ? buildMaxDataUnderRank [structId].maxBuyCount : 0;
			var maxCountRank = recordWholeGD.Value.maxBuyCount;
			var upgradeCount = maxCountRank-maxCountUnderRank;
			
			slot = _NewSlot (slotCount++);
			slot.SetBuilding (structId, upgradeCount);
			slot.label.text = string.Format ("{0}\n+{1}", DataManager.instance.GdTownStructureInfo[structId].structureLevelUpName, upgradeCount);
		}
		
		msgLabel.text = string.Format (LocalizationManager.GT_Etc ("rankuppopup_msg", false), rank);
		
		grid.Reposition();
		// Five or more slots align left and enable scrolling; fewer slots are centered and cannot
		// scroll.
		if (slotCount >= 5) scrollView.contentPivot = UIWidget.Pivot.Left;
		else scrollView.contentPivot = UIWidget.Pivot.Center;
		scrollView.ResetPosition();
		scrollView.enabled = (slotCount >= 5);
	}

	/// <summary>
	/// Reuses the pooled slot at idx, or creates one from the prefab under the grid, then activates
	/// it. Refresh passes idx in order from slotCount, so the pool grows by one slot at a time.
	/// </summary>
	EvriViaUIRankUpPopup_Slot _NewSlot(int idx)
	{
		EvriViaUIRankUpPopup_Slot slot = null;
		if (_slots.Count > idx)
		{
			slot = _slots[idx];
		}
		else
		{
			slot = NGUITools.AddChild(grid.gameObject, slotPrefab.gameObject).GetComponent<EvriViaUIRankUpPopup_Slot>();
			_slots.Add(slot);
		}
		NGUITools.SetActive(slot.gameObject, true);
		return slot;
	}
	#endregion MyMethod
}			// class ends
