/*
 * Fills the detail panel for one quest: a caller sets Questid and then calls Refresh. Refresh
 * stops the panel's running tweens and tweens the exp and gold labels. It shows sub-mission rows
 * with check marks and tinted icons. It then lists drop-set items, plus an optional random box, in
 * pooled icon slots, hides leftover slots and plays a short scale pop on the panels. Enter hands
 * the quest id back to the SubStageInfo UI, which switches to its stage info panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EvriViaSubStageInfo_QuestInfo : MonoBehaviour
{
	public UILabel _labelExp;
	public UILabel _labelGold;
    public UILabel _labelQuestName;
	public Transform[] _quest;
	public UIGrid itemListGrid = null;
	public GameObject questPanel = null;
	public GameObject itemPanel = null;
	
	int _questid;
	/// <summary>
	/// Static, so the icon prefab is loaded once and shared by every instance.
	/// </summary>
	static InventoryItemSlot _slotPrefab = null;
	List<InventoryItemSlot>	_slots = new List<InventoryItemSlot>();
	
	GoTween _tweenItem;
	GoTween _tweenQuest;
	GoTween _tweenGold;
	GoTween _tweenExp;
	/// <summary>
	/// One check-mark tween per sub-mission row, allocated on the first Refresh to match _quest.
	/// </summary>
	GoTween[] _stars;
	
	public int Questid
	{
		get {
			return _questid;
		} set {
			_questid = value;
		}
	}
	
    public void Refresh()
	{
		// 스타 체크
		if (_stars == null) {
			_stars = new GoTween[_quest.Length];
		}
		
		// Stops the item, quest, gold and exp tweens; star tweens are removed per row, only when
		// that row is completed again.
		_RemoveTween();
		
        var quest = DataManager.instance.GdQuestInfo[_questid];
		
        GdQuestSub[] subs = DataManager.instance.GetGdQuestSubs(quest.id);
		
        // The labels are set to "0" before 0.3-second tweens on their text start with the quest's
        // exp and gold values.
        _labelExp.text = "0";
        _labelGold.text = "0";
        _tweenExp = Go.to(_labelExp, 0.3f, new GoTweenConfig().setIsFrom().stringIntProp("text", quest.questUnitExp));
        _tweenGold = Go.to(_labelGold, 0.3f, new GoTweenConfig().setIsFrom().stringIntProp("text", quest.questGold));

		_labelQuestName.text = quest.questNameKey;
		
        // 부가 미션
        for (int i = 0; i <  Mathf.Min(subs.Length, _quest.Length); i++) {
			var udQuestSub = DataManager.instance.GetUdQuestSub(quest.id, subs[i].id);
			// A sub-mission counts as completed when the user record has a nonzero questSubId.
			bool completed = udQuestSub.questSubId != 0;
			
			// 체크
			var tfSpriteCheck = _quest[i].transform.Find("Sprite_Check");
			if (tfSpriteCheck != null) {
				NGUITools.SetActive(tfSpriteCheck.gameObject, completed);
				if (completed) {
					Go.removeTween(_stars[i]);

					// The check grows from zero to full size, delayed 0.1 s per row: row 0 starts
					// at 0.1 s and row 2 at 0.3 s.
					tfSpriteCheck.transform.localScale = Vector3.zero;
					_stars[i] = Go.to (tfSpriteCheck.transform, 0.1f, new GoTweenConfig().setDelay(0.1f * (i + 1)).scale(1.0f));
				}
			}

			// 라벨
			var tfLabelText = _quest[i].transform.Find("Label_Text");
			if (tfLabelText != null) {
				tfLabelText.GetComponent<UILabel>().text = subs[i].subQuestName;
			}
			
			// 아이콘
			var tfLocoSprite = _quest[i].transform.FindChild("Obj_Item/Sprite_Loco");
			if (tfLocoSprite != null) {
				tfLocoSprite.GetComponent<UIWidget>().color = completed ? Color.gray : Color.white;
			}
        }

		// 아이템 읽기
        int dropItemSetId = quest.itemDropSet;
		
		// Counts the slots used so far, shared by the drop-set loop and the random box; it also
		// marks where the leftover slots begin.
		int i2 = 0;
		
		// 드랍셋
		if (_slotPrefab == null) {
			_slotPrefab = EvriViaResourceManager.Load<InventoryItemSlot>("UI/Icon/Obj_AllIcon");
			if (_slotPrefab == null) {
				// If the prefab cannot load, Refresh ends here: quest text and rows are set, but
				// the item slots and panel pops are skipped.
				return;
			}
		}
		
		GdDropSet[] dropSets = DataManager.instance.GetGdDropSets(dropItemSetId);
		
        for (int i = 0, count = dropSets.Length; i < count; i++) {
            string itemName = string.Empty;
			string itemDesc = string.Empty;
			string itemComment = string.Empty;
            
			GdDropSet dropInfo = dropSets[i];
			InventoryItemSlot slot = null;
			
            if (_slots.Count > i2) {
                slot = _slots[i2];
			} else {
				slot = NGUITools.AddChild(itemListGrid.gameObject, _slotPrefab.gameObject).GetComponent<InventoryItemSlot>();
				slot.SetSize(70);
				_slots.Add(slot);
			}
			
			bool valid = true;
			
			// Drop types 1 and 6 are looked up in the item table and 2 in the equipment table; any
			// other type hides the slot. A lookup id of 0 means the table has no entry.
			if (dropInfo.dropType == 1 || dropInfo.dropType == 6) {
                var info = DataManager.instance.GdItemInfo[dropInfo.dropId];
				valid = info.id != 0;
				
				// An item of type 6 is hidden when the user already owns the scroll with that id.
				if (info.itemType == 6) {
                    UdScroll myScroll = DataManager.instance.GetUdScroll(info.id);
					if (myScroll.scrollId == info.id) {
						valid = false;
					}
				}
				
				if (valid) {
					slot.SetItem(info, -1);
					
					itemName = info.name;
					itemDesc = info.description;
					itemComment = EvriViaConfiguration.isTestBuild ? "id : " + info.id : string.Empty;
				}
			} else if (dropInfo.dropType == 2) {
				var info = DataManager.instance.GdEquipInfo[dropInfo.dropId];
				valid = info.id != 0;
				
				if (valid) {
					slot.SetItem(info, 0, false);
					
					itemName = info.equipName;
					itemComment = EvriViaConfiguration.isTestBuild ? "id : " + info.id : string.Empty;
				}
			} else {
				valid = false;
			}
			
			// With the grid sorting alphabetically, the zero-padded index keeps slots in drop-set
			// order, e.g. item(#002,5001).
			slot.name = string.Format("item(#{0:000},{1})", i, dropInfo.dropId);
			// Invalid entries still use up their index but stay hidden, and the grid skips them
			// because hideInactive is set.
			slot.gameObject.SetActive(valid);
			
			if (valid) {
				EvriViaSubStageInfo subStageInfo = EvriViaUIManager.Inst.GetUI<EvriViaSubStageInfo>(EvriViaUIManager.Kind.SubStageInfo);
				
				// itemName, itemDesc, itemComment and slot are declared inside the loop, so each
				// handler captures its own entry's values.
				slot.onPress = () => subStageInfo.ShowDescPopup(itemName, itemDesc, itemComment, slot.transform);
				slot.onRelease = () => subStageInfo.HideDescPopup();
			}
			
            i2++;
		}
		
        // A random box slot is appended after the drop items whenever the quest names a random
        // drop set.
        if (quest.randomDropSet != 0) {
			InventoryItemSlot slot = null;
			
			string itemName = LocalizationManager.GT_Etc("randombox");
			string itemDesc = LocalizationManager.GT_Etc("randombox_desc");
			
			if (i2 < _slots.Count) {
				slot = _slots[i2];
			} else {
				slot = NGUITools.AddChild(itemListGrid.gameObject, _slotPrefab.gameObject).GetComponent<InventoryItemSlot>();
				slot.SetSize(70);
				_slots.Add(slot);
			}
			
            slot.gameObject.SetActive(true);
            slot.name = string.Format("item(#{0:000},{1})", i2, quest.randomDropSet);
			slot.SetRandomBox(quest.randomDropSet);
			
			EvriViaSubStageInfo subStageInfo = EvriViaUIManager.Inst.GetUI<EvriViaSubStageInfo>(EvriViaUIManager.Kind.SubStageInfo);
			
			slot.onPress = () => subStageInfo.ShowDescPopup(itemName, itemDesc, string.Empty, slot.transform);
			slot.onRelease = () => subStageInfo.HideDescPopup();
			
			i2++;
		}
		
		for (int i = i2; i < _slots.Count; i++)
        {
			_slots[i].gameObject.SetActive(false);
		}
		
		itemListGrid.sorting = UIGrid.Sorting.Alphabetic;
		itemListGrid.hideInactive = true;
		itemListGrid.repositionNow = true;
		
		// After layout, the nearest parent scroll view stops dragging when the items fit and snaps
		// back to its start.
		itemListGrid.onReposition = () => {
			UIScrollView sv = NGUITools.FindInParents<UIScrollView>(itemListGrid.gameObject);
			if (sv != null) {
				sv.disableDragIfFits = true;
				sv.ResetPosition();
			}
		};
		
		var tweenConfig = new GoTweenConfig().scale(1.0f);
		
		if (itemPanel != null) {
            // The panels start at 105% scale and shrink to full size over 0.1 s.
            itemPanel.transform.localScale = Vector3.one * 1.05f;
            _tweenItem = Go.to(itemPanel.transform, 0.1f, tweenConfig.onComplete((obj) => {
				_RemoveTween(_tweenItem);
			}));
		}
		
		if (questPanel != null) {
            questPanel.transform.localScale = Vector3.one * 1.05f;
            _tweenQuest = Go.to(questPanel.transform, 0.1f, tweenConfig.onComplete((obj) => {
				_RemoveTween(_tweenQuest);
			}));
		}
	}
	
	/// <summary>
	/// With no argument, all four panel tweens are removed and their fields cleared. With an
	/// argument, only that tween is removed; setting the parameter to null leaves _tweenItem or
	/// _tweenQuest holding their reference.
	/// </summary>
	void _RemoveTween(GoTween tween = null)
	{
		if (tween == null) {
			if (_tweenItem != null) {
				Go.removeTween(_tweenItem);
				_tweenItem = null;
			}
			
			if (_tweenQuest != null) {
				Go.removeTween(_tweenQuest);
				_tweenQuest = null;
			}
			
	        if (_tweenGold != null) {
	            Go.removeTween(_tweenGold);
	            _tweenGold = null;
	        }
	
	        if (_tweenExp != null) {
	            Go.removeTween(_tweenExp);
	            _tweenExp = null;
	        }
		} else {
			Go.removeTween(tween);
			tween = null;
		}
	}
	
	public void Enter()
	{
		SoundManager.PlaySFX("Click");
		
		// Auto-repeat is switched off before the stage info panel opens.
		Global.autoQuestRepeat = false;
		_OpenStageInfo();
	}
	
	void _OpenStageInfo()
	{
		var ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SubStageInfo) as EvriViaSubStageInfo;
		// Writes the quest id where the quest list's Show reads it back as SubStageIdx.
		ui.SubStageIdx = _questid.ToString();
		ui.ShowSubPanel(EvriViaSubStageInfo.STATE.STAGEINFO, true);
	}
}
