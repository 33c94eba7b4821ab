/*
 * Renders one mission row from an EvriViaUIMission.MissionData and lets the player claim its
 * reward. Set fills the title, description, reward icon and count, progress text and gauge, and
 * picks whether the cleared mark or the receive button shows. It also stores the data and index
 * that Receive and the response handlers rely on. Receive sends a general or period reward
 * request, depending on the stored period flag. The matching response updates DataManager,
 * refreshes the top bars and the parent mission UI, marks the data as claimed and shows a success
 * popup.
 */
using UnityEngine;

public class EvriViaUIMissionCell : MonoBehaviour {
	public EvriViaUIMission	uiMission;

	public UILabel		labelTitle;
	public UILabel		labelContext;
	public UILabel		labelReward;
	public UILabel		labelRate;

	public UISprite		spriteIcon;
	public UI2DSprite 	spriteRewardIcon;
	
	public GameObject	missionClear;
	public GameObject	missionProgress;
	public GameObject	missionGauge;
	public UIButton		buttonReceive;

	private EvriViaUIMission.MissionData _data;
	private int _index = 0;

	private bool _isPeriod = false;

	/// <summary>
	/// Format for the GameObject name. The first slot is 0 only while the mission is cleared but
	/// its reward is unclaimed, and 1 otherwise.
	/// </summary>
	private string _name = "mission_cell_{0}_{1}_{2:00}";

	public void Set( EvriViaUIMission.MissionData data, int index )
	{
		_data = data;
		_index = index;

		_isPeriod = _data.isPeriod;

		// For example, a cleared, unclaimed mission at index 5 is named mission_cell_0_1_05, and
		// after claiming it becomes mission_cell_1_1_05.
		gameObject.name = string.Format( _name, _data.isCleared && !_data.getReward ? 0 : 1, 1, index ); // st, tab, index

		int target = data.targetCount;
		// Progress is capped at the target and floored at zero, so 12 of 10 shows as 10/10 with a
		// full gauge.
		int count = Mathf.Clamp( data.currentCount, 0, target );
		float rate = (float)count / (float)target;

		rate = Mathf.Clamp( rate, 0f, 1f );

		// The type is zero-padded to three digits, so a general mission of type 7 reads the key
		// mission_general_007.
		string key = string.Format( "mission_{0}_{1:000}", _isPeriod ? "period" : "general", data.type );

		if( labelTitle != null )
		{
			string s = LocalizationManager.GT_Mission( key, 0 );
			// General types 151 to 159 fill the title template with the zone name from missionKey
			// and a difficulty word from missionKey2. Any other missionKey2 leaves the difficulty
			// empty.
			if(!_isPeriod && data.type >= 151 && data.type <= 159)
			{
				string key_zone = string.Format("zone_{0}",data.missionKey);
				string zonename = LocalizationManager.GT_Stage (key_zone);
				string level = string.Empty;
				switch(data.missionKey2)
				{
				case 1 : level = LocalizationManager.GT_Etc("stage_level_easy"); break;
				case 2 : level = LocalizationManager.GT_Etc("stage_level_normal"); break;
				case 3 : level = LocalizationManager.GT_Etc("stage_level_hell"); break;
				case 4 : level = LocalizationManager.GT_Etc("stage_level_shard"); break;
				}
				labelTitle.text = string.Format(LocalizationManager.GT_Mission(key,0), zonename,string.Empty,level );
			}
			else
			{
				labelTitle.text = LocalizationManager.GT_Mission( key, 0 );
			}
		}
		if( labelContext != null )
		{
			if(!_isPeriod && data.type >= 151 && data.type <= 159)
			{
				string key_zone = string.Format("zone_{0}",data.missionKey);
				string zonename = LocalizationManager.GT_Stage (key_zone);
				string level = string.Empty;
				switch(data.missionKey2)
				{
				case 1 : level = LocalizationManager.GT_Etc("stage_level_easy"); break;
				case 2 : level = LocalizationManager.GT_Etc("stage_level_normal"); break;
				case 3 : level = LocalizationManager.GT_Etc("stage_level_hell"); break;
				case 4 : level = LocalizationManager.GT_Etc("stage_level_shard"); break;
				}
				labelContext.text = string.Format( LocalizationManager.GT_Mission( key, 1 ), zonename,string.Empty,level );
			}
			else
			{
				// Other missions fill the description template with the target count first and
				// missionKey second.
				labelContext.text = string.Format( LocalizationManager.GT_Mission( key, 1 ), target, data.missionKey );
			}
		}

		if( spriteRewardIcon != null )
		{
			string iconName = string.Empty;
			// Types 1 and 2 look up the reward's table entry by rewardId. Types 0 and 5, and any
			// unlisted value, pass an empty icon name to the loader.
			switch(data.rewardType)
			{
			case 0 : 
				break;
			case 1:
				GdItem itemInfo = DataManager.instance.GdItemInfo[data.rewardId];
				// Appends _n unless the name already contains it anywhere, so a name without it
				// gains the suffix and one with it is kept as is.
				if(!itemInfo.iconName.Contains("_n")){iconName = itemInfo.iconName + "_n";}else{iconName = itemInfo.iconName;}
				break;
			case 2:
				GdEquip equipInfo = DataManager.instance.GdEquipInfo[data.rewardId];
				if(!equipInfo.objName.Contains("_n")){iconName = equipInfo.objName + "_n";}else{iconName = equipInfo.objName;}
				break;
			case 3:
				iconName = "Ui_Icon_Gem";
				break;
			case 4:
				iconName = "Ui_Icon_Gold";
				break;
			case 5:
				iconName = string.Empty;
				break;
			case 6:
				iconName = "Ui_IB5_Blueprint_n";
				break;
			case 7:
				iconName = "Ui_Icon_Stamina";
				break;
			case 8:
				iconName = "Ui_Icon_FriendPoint";
				break;
			}
			spriteRewardIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem( iconName );
		}
		if( labelReward != null )
		{
			labelReward.text = "x" + data.rewardCount.ToString();		
		}
		if( labelRate != null )
		{
			labelRate.text = string.Format( "{0}/{1}", count, target );
		}

		if( spriteIcon != null )
		{
			spriteIcon.spriteName = spriteIcon.spriteName;
		}

		if( missionClear != null )
		{
			// The cleared mark and the receive button never show together. The mark needs a
			// claimed reward, the button needs an unclaimed one, and neither shows before the
			// mission is cleared.
			missionClear.SetActive( data.isCleared && data.getReward );
		}

		if( buttonReceive != null )
		{
			buttonReceive.gameObject.SetActive( data.isCleared && !data.getReward );
		}

		// With a zero target the gauge keeps whatever scale it had before.
		if (target > 0 && missionGauge != null)
		{
			missionGauge.transform.localScale = new Vector3( rate, 1, 1 );
		}
	}

	public void Receive()
	{
		// Only a cleared, unclaimed mission sends a request. The click sound plays for any cleared
		// mission, and taps on uncleared ones do nothing.
		if( _data.isCleared )
		{
			SoundManager.PlaySFX( "Click" );

			if( !_data.getReward )
			{
				// Period rewards also send the tab type and mission type, while general rewards
				// send only the id.
				if(_isPeriod)
				{
					NetworkManager.RewardMissionPeriod( DataManager.instance.UdUserInfo.sNo, _data.id, _data.tabType, _data.type, _RewardMissionPeriodResponse );
				}
				else
				{
					NetworkManager.RewardMissionGeneral( DataManager.instance.UdUserInfo.sNo, _data.id, _RewardMissionGeneralResponse );
				}
			}
			else
			{
				// 보상 이미 받음
			}
		}
		else
		{
			
		}
	}

	void _RewardMissionGeneralResponse( NetworkManager.APIRequest req, NetworkManager.APIResponse res )
	{
		var rData = res.GetData<NetworkManager.RewardMissionGeneralResult>();
		
		// A code of 0 means success. Any other code goes to NetworkManager.APIError and no local
		// state changes.
		if(rData.Code.Equals("0"))
		{
			var sendMail = rData.SendMail;
			
			// Replaces the user record and merges the returned unit, item and equipment data
			// before the top bars refresh, so they show the new totals.
			DataManager.instance.UdUserInfo = rData.UdUser;
			DataManager.instance.UpdateUdUnitInfo(rData.UdUnit);
			DataManager.instance.UpdateUdItemInfo(rData.UdItem);
			DataManager.instance.UpdateUdEquipInfo(rData.UdEquip);
			
			EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
			if(ui != null){((EvriViaCommonTopUI)ui).Refresh(true);}
			
			ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.CommonTopAdventure);
			if(ui != null){((EvriViaCommonTopUI)ui).Refresh(true);}
			
			if(uiMission != null)
			{
				if(uiMission.commonTop != null)
				{
					uiMission.commonTop.Refresh(false);
				}
				
				uiMission.CheckNew();
			}
			
			// A claimed general mission hides the whole row. The period handler instead keeps the
			// row and shows the cleared mark.
			gameObject.SetActive(false);
			
			// Set before renaming so that the name's first slot becomes 1.
			_data.getReward = true;

			gameObject.name = string.Format( _name, _data.isCleared && !_data.getReward ? 0 : 1, 1, _index );
			
			// 탭별로 데이터 처리.
			uiMission.GetReward((EvriViaUIMission.GeneralTab)_data.tabType);
			
			if( buttonReceive != null )
				buttonReceive.gameObject.SetActive( false );

			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;
			info.message = LocalizationManager.GT_Etc("mail_reward_achievement_success");
			// The popup uses the parent of the reward icon as its thumbnail and grows 54 units
			// taller to fit it.
			if( spriteRewardIcon != null && spriteRewardIcon.cachedTransform.parent != null )
			{
				info.thumbnail = spriteRewardIcon.cachedTransform.parent.gameObject;
				info.thumbnailHeight += 54;
			}
			
			EvriViaUIManager.Inst.ShowPopup( info );
		}
		else
		{
		#region 예외처리
			NetworkManager.APIError(rData.Code, string.Empty, null, null);
			
			return;
		#endregion
		}
	}

	void _RewardMissionPeriodResponse( NetworkManager.APIRequest req, NetworkManager.APIResponse res )
	{
		var rData = res.GetData<NetworkManager.RewardMissionPeriodResult>();
		
		if(rData.Code.Equals("0"))
		{
			var sendMail = rData.SendMail;
			
			DataManager.instance.UdUserInfo = rData.UdUser;
			DataManager.instance.UpdateUdUnitInfo(rData.UdUnit);
			DataManager.instance.UpdateUdItemInfo(rData.UdItem);
			DataManager.instance.UpdateUdEquipInfo(rData.UdEquip);
			
			// Follows the same flow as the general handler, but uses the typed GetUI overload and
			// leaves the row visible.
			EvriViaCommonTopUI ui = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
			if(ui != null){ui.Refresh(true);}
			
			ui = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
			if(ui != null){ui.Refresh(true);}
			
			if(uiMission != null)
			{
				if(uiMission.commonTop != null)
				{
					uiMission.commonTop.Refresh(false);
				}
				
				uiMission.CheckNew();
			}
			
			if( missionClear != null )
				missionClear.SetActive( true );
			
			_data.getReward = true;

			gameObject.name = string.Format( _name, _data.isCleared && !_data.getReward ? 0 : 1, 1, _index );
			
			// 탭별로 데이터 처리.
			uiMission.GetReward((EvriViaUIMission.PeriodTab)_data.tabType);

			if( buttonReceive != null )
				buttonReceive.gameObject.SetActive(false);

			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;
			info.message = LocalizationManager.GT_Etc("mail_reward_achievement_success");
			if( spriteRewardIcon != null && spriteRewardIcon.cachedTransform.parent != null )
			{
				info.thumbnail = spriteRewardIcon.cachedTransform.parent.gameObject;
				info.thumbnailHeight += 54;
			}
			EvriViaUIManager.Inst.ShowPopup( info );
		}
		else
		{
			#region 예외처리
			NetworkManager.APIError(rData.Code, string.Empty, null, null);
			
			return;
			#endregion
		}
	}
}
