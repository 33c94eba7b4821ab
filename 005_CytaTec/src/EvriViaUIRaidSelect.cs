/*
 * Chooses a raid dungeon from a row of buttons, or skips straight to the info panel when no event
 * raid is running. Show rebuilds the map from each button's GameObject to the dungeon data with
 * key i + 1. It also sets _eventRaid if any dungeon of raid type 2 has an event window around
 * info.date. ShowInfo looks up the clicked button and, if that dungeon is allowed and its id is
 * below 3, sets the stage and shows the Info panel; otherwise it shows a one-button popup.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 신규 레이드 던전 선택
/// </summary>
public class EvriViaUIRaidSelect : EvriViaUI
{
	public EvriViaUIRaid info;

	public UIButton[] buttons;
	private Dictionary<GameObject, GdRaidDungeon> _buttons;

	private bool _eventRaid = false;
	public bool showSelectList { get { return _eventRaid; } }

	public override void Show ()
	{
		base.Show ();
		
		if(_buttons != null)
		{
			_buttons.Clear();
			_buttons = null;
		}

		DataManager.GdDataCollection<GdRaidDungeon> db = DataManager.instance.GdRaidDungeonInfo;
		_buttons = new Dictionary<GameObject, GdRaidDungeon>();

		GdRaidDungeon data = new GdRaidDungeon();
		for(int i = 0; i < buttons.Length; ++i)
		{
			// Button i maps to dungeon key i + 1, so buttons[0] maps to dungeon 1.
			GdRaidDungeon value = db[i + 1];
			_buttons.Add(buttons[i].gameObject, value);
			
			if(info.raidId == value.id)
			{
				data = value;
			}

			// 이벤트 레이드가 있는지 체크
			if(info != null && value.raidType == 2)
			{
				// The |= keeps the flag true once it is set, and nothing in Show clears it, so a
				// found event raid stays flagged for later shows.
				_eventRaid |= value.eventStart < info.date && value.eventEnd > info.date;
			}
		}

		if(!_eventRaid)
		{
			Global.SetModeStageID(GameMode.Raid, info.raidId, info.raidDungeonId);
			info.ShowSubPanel(EvriViaUIRaid.State.Info);
		}
	}

	public void ShowInfo(GameObject go)
	{
		if(info != null)
		{
			GdRaidDungeon raid = new GdRaidDungeon();
			if(_buttons.TryGetValue(go, out raid))
			{
				if(info.CheckAllowedDungeon(info.raidId, raid.id) && raid.id < 3)
				{
					// raidDungeonData[1] is the difficulty-1 entry, the same key EnterNormal uses.
					Global.SetModeStageID(GameMode.Raid, raid.id, info.raidDungeonData[1].id);
					EvriViaUIRaidInfo newInfo = (EvriViaUIRaidInfo)info.ShowSubPanel(EvriViaUIRaid.State.Info);
				}
				else
				{
					EvriViaUIPopup.Info popup = EvriViaUIPopup.Info.OneButtonDefault;
					popup.message = LocalizationManager.GT_Etc("237", false);
					
					EvriViaUIManager.Inst.ShowPopup(popup);
					return;
				}
			}
		}
	}
}
