/*
 * Lets the player pick which owned unit represents them to friends. Refresh (which calls Init)
 * builds one pooled slot per owned unit in the grid and marks the current representative as
 * leader. Select previews the chosen slot in newUnitSlot, and Change confirms, sends the new unit
 * to the server and, on success, updates the cached user info, redraws currentUnitSlot and moves
 * the leader mark. _leaderCell and _selectedCell carry state between these calls, so Change only
 * goes ahead after a Select has shown newUnitSlot.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvriViaFriendsChangeUnit : MonoBehaviour 
{
	public UIScrollView list;
	public UIGrid grid;
	public EvriViaHeroSlot cell;
	public UIScrollBar scrollBar;

	public EvriViaHeroSlot currentUnitSlot;
	public EvriViaHeroSlot newUnitSlot;

	/// <summary>
	/// _slotList holds the slots currently shown and _slotBuffer holds hidden slots waiting for
	/// reuse by _CreateCell; both stay null until Init runs.
	/// </summary>
	private List<EvriViaHeroSlot> _slotList;
	private List<EvriViaHeroSlot> _slotBuffer;
	private bool _init = false;

	/// <summary>
	/// Creates the two lists only on the first call; later calls from Refresh or Show keep the
	/// existing slots and buffer.
	/// </summary>
	public void Init()
	{
		if(!this._init)
		{
			this._slotList = new List<EvriViaHeroSlot>();
			this._slotBuffer = new List<EvriViaHeroSlot>();
			this._init = true;
		}
	}

	/// <summary>
	/// _leaderCell is the slot of the current representative unit, set by _SetLeader; _selectedCell
	/// is the slot last switched on in Select and is cleared after a successful change.
	/// </summary>
	private EvriViaHeroSlot _leaderCell;
	private EvriViaHeroSlot _selectedCell;
	
	public void Change()
	{
		SoundManager.PlaySFX("Click");

		// newUnitSlot is active only while a slot toggle is on (see Select), so this gate requires
		// a selection before anything is sent.
		if((this.newUnitSlot != null) && this.newUnitSlot.gameObject.activeSelf)
		{
			EvriViaUIManager.Inst.ShowPopup(message: LocalizationManager.GT_Etc("friend_warning_change_unit"), okHandler: (EvriViaUIPopup.Result obj) =>
				{
					long newUserDelegateUnit = this.newUnitSlot.unitSeq;
					// Picking the unit that is already the representative skips the request and
					// shows an error popup instead.
					if(newUserDelegateUnit != DataManager.instance.UdUserInfo.userDelegateUnit)
					{
						NetworkManager.ModifyUserDelegateUnit(DataManager.instance.UdUserInfo.sNo, newUserDelegateUnit, (NetworkManager.APIRequest req, NetworkManager.APIResponse res) =>
							{
								NetworkManager.ModifyUserDelegateUnitResult c = res.GetData<NetworkManager.ModifyUserDelegateUnitResult>();
								// A result code of "0" means success; any other code is passed to
								// NetworkManager.APIError.
								if(c.Code.Equals("0"))
								{
									DataManager.instance.UdUserInfo.userDelegateUnit = newUserDelegateUnit;
									
									// redraw
									this.currentUnitSlot.gameObject.SetActive(true);
									this.currentUnitSlot.Set(newUserDelegateUnit);
									
									// hide changed
									this.newUnitSlot.gameObject.SetActive(false);
				
									// changed success
									EvriViaUIManager.Inst.ShowPopup(message: LocalizationManager.GT_Etc("friend_change_unit_success"));
									EvriViaUserInfoUI userInfoUI = EvriViaUIManager.Inst.GetUI<EvriViaUserInfoUI>(EvriViaUIManager.Kind.Common_UserInfo);
									if(userInfoUI != null)
									{
										userInfoUI.Refresh();
									}
									
									// Moves the leader mark from the old slot to the selected one
									// so the list matches the new representative.
									this._ChangedLeader();
								}
								else
								{
									NetworkManager.APIError(c.Code);
								}
							});
					}
					else
					{
						EvriViaUIManager.Inst.ShowPopup(message: LocalizationManager.GT_Etc("friend_change_unit_error"));
					}
				});
		}
		else
		{
			EvriViaUIManager.Inst.ShowPopup(message: LocalizationManager.GT_Etc("friend_change_unit_error2"));
		}
	}
	
	public void Show(bool show = true)
	{
		this.gameObject.SetActive(show);
		
		if(show)
		{
			this.Init();
			
			// current
			this.currentUnitSlot.gameObject.SetActive(true);
			this.currentUnitSlot.Set(DataManager.instance.UdUserInfo.userDelegateUnit);

			// target
			this.newUnitSlot.gameObject.SetActive(false);
		}
		
		// Runs for hide as well as show, so the grid is laid out either way.
		this.Reposition();
	}
	
	private void Reposition()
	{
		if(this.grid != null)
		{
			// Assigning the handler replaces any earlier one, so repeated calls don't stack
			// ResetPosition callbacks.
			this.grid.onReposition = () =>
				{
	            	// multiply scroll view : reset drag scroll view position.
	            	if(this.list != null) 
					{
	                    this.list.ResetPosition();
	                }
				};
			
			this.grid.Reposition();
			// repositionNow asks the grid to lay out again on its next update, on top of the
			// immediate Reposition above.
			this.grid.repositionNow = true;		
        }
	}

	public void Select(UIToggle toggle)
	{
		if(toggle.value)
		{
			// The toggle must sit on the same GameObject as an EvriViaHeroSlot; that slot's
			// unitSeq fills the preview slot.
			this._selectedCell = toggle.gameObject.GetComponent<EvriViaHeroSlot>();

			// show new unit
			this.newUnitSlot.gameObject.SetActive(true);
			this.newUnitSlot.Set(this._selectedCell.unitSeq);
		}
		else
		{
			// hide new unit
			this.newUnitSlot.gameObject.SetActive(false);
		}
	}

	public void Refresh()
	{
		this.Init();

		if(this.cell != null) this.cell.gameObject.SetActive(false);
		
		Dictionary<long, UdUnit> unitDict = DataManager.instance.UdUnitInfo;
		// Old slots are hidden and moved to the buffer rather than destroyed, so _CreateCell can
		// reuse them; the list is then replaced with an empty one.
		if(this._slotList != null)
		{
			for(int i = 0; i < this._slotList.Count; i ++)
			{
				this._slotList[i].gameObject.SetActive(false);
				this._slotBuffer.Add(this._slotList[i]);
			}
			
			this._slotList = new List<EvriViaHeroSlot>();
		}
		
		// Builds one slot per owned unit in dictionary order; the grid is laid out once after all
		// slots exist.
		foreach(KeyValuePair<long, UdUnit> pair in DataManager.instance.UdUnitInfo) 
		{						
			UdUnit ud = pair.Value;
			GdUnit gd = DataManager.instance.GdUnitInfo[ud.unitId];
			
			EvriViaHeroSlot cell = this._CreateCell(ud);
		}	
		
		this.Reposition();
	}
	
	
	private void _ChangedLeader()
	{
		// Order matters: the old leader is cleared first and then the new one is set, because
		// _SetLeader with true overwrites _leaderCell.
		EvriViaHeroSlot prevCell = this._leaderCell;
		EvriViaHeroSlot newCell = this._selectedCell;
		
		this._SetLeader(prevCell, false);
		this._SetLeader(newCell, true);
	
		this._selectedCell = null;
		
		this.Reposition();
	}

	private EvriViaHeroSlot _CreateCell(UdUnit unit)
	{
		EvriViaHeroSlot slot = null;

		// Reuses the last buffered slot if there is one, otherwise clones the hidden cell template
		// under the grid.
		if(this._slotBuffer.Count > 0)
		{
			int lastIndex = this._slotBuffer.Count - 1;
			slot = this._slotBuffer[lastIndex];
			this._slotBuffer.Remove(slot);
		}
		else
		{
			slot = NGUITools.AddChild(this.grid.gameObject, this.cell.gameObject).GetComponent<EvriViaHeroSlot>();
		}
			
		if(!slot.gameObject.activeSelf)
		slot.gameObject.SetActive(true);
		
		// Compares the unit sequence number with the cached representative, so only that unit's
		// slot gets the leader mark.
		bool isLeader = unit.unitSeq.Equals(DataManager.instance.UdUserInfo.userDelegateUnit);
		
		this._slotList.Add(slot);
		slot.Set(unit.unitSeq);
		this._SetLeader(slot, isLeader);

		return slot;
	}
	
	private void _SetLeader(EvriViaHeroSlot slot, bool leader)
	{
		if(leader)
		{
			// The leader slot's toggle is switched off so it does not stay selected as a preview.
			if(slot.toggle != null)
				slot.toggle.Set(false);
				
			this._leaderCell = slot;
		}
		slot.SetFocus(leader, leader);
		
		UdUnit unit = slot.unit;
		// The name encodes leader flag, inverted level, inverted grade, zero-padded unitId and
		// unitSeq; a leader at level 30, grade 5, unitId 1203, unitSeq 77 becomes
		// "0_69_4_001203_77", and non-leaders start with "1", so an ordinal name comparison puts
		// the leader first.
		slot.gameObject.name = string.Format("{0}_{1}_{2}_{3:000000}_{4}", leader ? 0 : 1, 99 - unit.unitLevel, 9 - unit.unitGrade, unit.unitId, unit.unitSeq);
	}
}
