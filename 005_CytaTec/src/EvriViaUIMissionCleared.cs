/*
 * Shows a mission-complete notice and keeps its state in static fields, so any caller can report
 * cleared missions before the window exists. CheckNewMission records the latest mission id and
 * type, adds to a pending count, marks its tab as new in the Global lists and asks the town button
 * to recheck. If the user mission lists are not loaded yet, it fetches the general and then the
 * period list and calls itself again. Show builds the message from this static state and then
 * clears it through Reset. ShowMission opens the mission UI on the recorded tab.
 */
using UnityEngine;

using System.Collections.Generic;

public class EvriViaUIMissionCleared : EvriViaUI
{
	public UILabel labelText;

	public override void Show()
	{
		base.Show();
		
		Vector3 loc = this.transform.localPosition;
		loc.z = -2000;
		this.transform.localPosition = loc ;
		
		// Hides again when nothing is pending or a scenario is playing, but still fills the label
		// and resets the counters below.
		if(_count <= 0)
		{
			Hide();
		}
		else if( EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isPlaying )
		{
			Hide();
		}
		else
		{
			SoundManager.PlaySFX("Snd_SE_Record_Com");
		}

		// For example, a general mission of type 12 gives the key mission_general_012.
		string key = string.Format( "mission_{0}_{1:000}", _isGeneral ? "general" : "period", _missionType );
		string s = string.Empty;
		if( _isGeneral && _missionType >= 151 && _missionType <= 159 ) 
		{
			// Zone missions read missionKey and missionKey2 from the general table entry for the
			// stored id.
			GdMissionGeneral mgInfo = DataManager.instance.GdMissionGeneralInfo[_missionId];
			string key_zone = string.Format("zone_{0}",mgInfo.missionKey);
			string zonename = LocalizationManager.GT_Stage (key_zone);
			string level = string.Empty;
			switch(mgInfo.missionKey2)
			{
			case 1 : level = LocalizationManager.GT_Etc("stage_level_easy"); break;
			case 2 : level = LocalizationManager.GT_Etc("stage_level_normal"); break;
			case 3 : level = LocalizationManager.GT_Etc("stage_level_hell"); break;
			case 4 : level = LocalizationManager.GT_Etc("stage_level_shard"); break;
			}
			s = string.Format(LocalizationManager.GT_Mission(key,0), zonename,string.Empty,level );
		}
		else 
		{
			s = LocalizationManager.GT_Mission( key, 0 );
		}
		
		
		if( labelText != null )
		{
			labelText.text = s + " " + LocalizationManager.GT_Etc( "mission_complete" );
		}
		
		// Reset leaves _isGeneral and _tabType alone, so ShowMission can still open the right tab
		// after the notice appears.
		Reset();
	}

	public override void Hide()
	{
		base.Hide();

		// The tab is cleared only here, so ShowMission must read it before it calls Hide.
		_tabType = 0;
	}
	
	public override void Back()
	{
		base.Back();
		
		SoundManager.PlaySFX("Click");

		Hide();
	}
	
	public void OnClose()
	{
		Back();
		
		// Shows the start UI only when no open-content screen was shown.
		if (!GlobalFunc.GetInstance().ShowOpenContent())
		{
			GlobalFunc.GetInstance().ShowStartUI();
		}
		
		Global.mainUIState = MainUIState.None;
	}

	public void ShowMission()
	{
		EvriViaUIMission ui = (EvriViaUIMission)EvriViaUIManager.Inst.Show( EvriViaUIManager.Kind.Mission );

		ui.ChangeState( _isGeneral ? EvriViaUIMission.State.General : EvriViaUIMission.State.Period, false );
		
		if(!_isGeneral){ui.ChangeTab((EvriViaUIMission.PeriodTab)_tabType);}
		else{ui.ChangeTab((EvriViaUIMission.GeneralTab)_tabType);}

		ui.Refresh();

		SoundManager.PlaySFX("Click");

		Hide();
	}

	static int		_missionId		= 0;

	static int		_missionType	= 0;
	static int		_count			= 0;
	static bool		_showImmediately= false;
	static bool		_isGeneral		= false;
	static int		_tabType		= 0;
	
	public Dictionary<int, int> missionClearList = new Dictionary<int, int>();

	public static void Reset()
	{
		_count			= 0;
		_missionId		= 0;
		_missionType	= 0;
		_showImmediately= false;
	}

	public static void CheckNewMission( int id, int type, int count, bool showImmediately = false )
	{
		_missionId		= id;
		_missionType	= type;
		_showImmediately = showImmediately;
		
		if( DataManager.instance.UdMissionPeriodInfo != null && 
		   DataManager.instance.UdMissionGeneralInfo != null )
		{
			// Counts accumulate across calls until Show resets them.
			_count			+= count;

			// The same id is looked up in both the general and the period table. A period entry
			// with a positive tab type wins, because it is checked second.
			GdMissionGeneral mgInfo = DataManager.instance.GdMissionGeneralInfo[id];
			if(mgInfo.tabType > 0)
			{
				_tabType = mgInfo.tabType;

				if(!Global.newGenerlaMission.Contains(mgInfo.tabType))
				{
					Global.newGenerlaMission.Add(mgInfo.tabType);
				}

				_isGeneral		= true;
			}

			GdMissionPeriod mpInfo = DataManager.instance.GdMissionPeriodInfo[id];
			if(mpInfo.tabType > 0)
			{
				_tabType = mpInfo.tabType;
			
				if(!Global.newPeriodMission.Contains(mpInfo.tabType))
				{
					Global.newPeriodMission.Add(mpInfo.tabType);
				}

				_isGeneral		= false;
			}

			EvriViaTownMainBtn ui = EvriViaUIManager.Inst.GetUI<EvriViaTownMainBtn>( EvriViaUIManager.Kind.TownMainBtn );
			if( ui != null )
			{
				ui.CheckNewMission();
			}
			
			if( showImmediately )
			{
				// 미션달성 알림 창 띄우기
				EvriViaUIManager.Inst.Show( EvriViaUIManager.Kind.Mission_MissionClear );
			}
		}
		else
		{
			// The count is added now and the retry after loading passes 0. A count of 3 is
			// therefore counted once, not twice.
			_count			+= count;
			NetworkManager.ListMissionGeneral( DataManager.instance.UdUserInfo.sNo, _ListMissionGeneralResponse );
		}
	}

	public static void CheckNewMission( NetworkManager.MissionClearList[] list, bool showImmediately = false )
	{
		_showImmediately = showImmediately;
		
		// Only the first entry names the mission, and the list length becomes the count, so three
		// cleared missions add 3.
		if( list != null && list.Length > 0 )
			CheckNewMission( list[0].missionId, list[0].missionType, list.Length, showImmediately );
	}

	static void _ListMissionGeneralResponse( NetworkManager.APIRequest req, NetworkManager.APIResponse res )
	{
		var rData = res.GetData<NetworkManager.ListMissionGeneralResult>();
		
		if(rData.Code.Equals("0"))
		{
			UdMissionGeneral[] udMissionGeneral = rData.UdMissionGeneral;
			DataManager.instance.UdMissionGeneralInfo = udMissionGeneral;
			
			// The period list is fetched only after the general list is stored. The retry runs
			// only when both requests succeed.
			NetworkManager.ListMissionPeriod( DataManager.instance.UdUserInfo.sNo, _ListMissionPeriodResponse );
		}
		else
		{
			NetworkManager.APIError(rData.Code, string.Empty, null, null);
			
			return;
		}
	}

	static void _ListMissionPeriodResponse( NetworkManager.APIRequest req, NetworkManager.APIResponse res )
	{
		var rData = res.GetData<NetworkManager.ListMissionPeriodResult>();
		
		if(rData.Code.Equals("0"))
		{
			UdMissionPeriod[] udMissionPeriod = rData.UdMissionPeriod;
			DataManager.instance.UdMissionPeriodInfo = udMissionPeriod;
			
			
			// Retries with the stored id, type and show flag. Both lists are now set, so the
			// loaded branch runs.
			CheckNewMission( _missionId, _missionType, 0, _showImmediately );
		}
		else
		{
			NetworkManager.APIError(rData.Code, string.Empty, null, null);
			
			return;
		}
	}
}
