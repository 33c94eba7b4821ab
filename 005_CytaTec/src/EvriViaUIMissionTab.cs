/*
 * Shows the progress and reward of one period mission in a tab and lets the player claim it. Set
 * stores the data and shows the reward icon and count, a percentage and a gauge. It shows the
 * receive button only for a cleared, unclaimed mission. Receive always sends a period reward
 * request. Its response updates DataManager, refreshes the top bars and the parent mission UI,
 * marks the data as claimed, hides the button and shows a success popup.
 */
using UnityEngine;

public class EvriViaUIMissionTab : MonoBehaviour {
	public EvriViaUIMission uiMission;

	public UILabel labelReward;
	public UILabel labelRate;

	public UI2DSprite 	spriteRewardIcon;
	public GameObject	missionGauge;
	public UIButton		buttonReceive;

	private EvriViaUIMission.MissionData _data;

	public EvriViaUIMission.MissionData data { get { return _data; } }

	public void Set( EvriViaUIMission.MissionData data )
	{
		_data = data;

		int target = data.targetCount;
		// Unlike the row cell, the count is not capped here and only the rate is clamped, so 12 of
		// 10 still shows 100%.
		int count = data.currentCount;
		float rate = (float)count / (float)target;

		rate = Mathf.Clamp( rate, 0f, 1f );
		
		string key = string.Format( "mission_{0}_{1:000}", "period", data.type );

		if( spriteRewardIcon != null )
		{
			string iconName = string.Empty;
			// Uses the same icon mapping as the row cell: _n is added to item and equipment names
			// that lack it, and unlisted types load an empty name.
			switch(data.rewardType)
			{
			case 0 : 
				break;
			case 1:
				GdItem itemInfo = DataManager.instance.GdItemInfo[data.rewardId];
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
			// For example, 3 of 4 gives a rate of 0.75 and the text 75%.
			labelRate.text = string.Format( "{0}%", rate * 100f );
		}
		
		if( buttonReceive != null )
		{
			buttonReceive.gameObject.SetActive( data.isCleared && !data.getReward );
		}
		
		if (target > 0 && missionGauge != null)
		{
			missionGauge.transform.localScale = new Vector3( rate, 1, 1 );
		}
	}

	public void Receive()
	{
		// Claims only a cleared mission whose reward is unclaimed. Unlike the row cell, it plays
		// no click sound.
		if( _data.isCleared )
		{
			if( !_data.getReward )
			{
				NetworkManager.RewardMissionPeriod( DataManager.instance.UdUserInfo.sNo, _data.id, _data.tabType, _data.type, _RewardMissionPeriodResponse );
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
	
	void _RewardMissionPeriodResponse( NetworkManager.APIRequest req, NetworkManager.APIResponse res )
	{
		var rData = res.GetData<NetworkManager.RewardMissionPeriodResult>();
		
		// A code of 0 means success, and any other code goes to NetworkManager.APIError.
		if(rData.Code.Equals("0"))
		{
			var sendMail = rData.SendMail;
			
			// Stores the new user record and merges the unit, item and equipment data before the
			// top bars refresh.
			DataManager.instance.UdUserInfo = rData.UdUser;
			DataManager.instance.UpdateUdUnitInfo(rData.UdUnit);
			DataManager.instance.UpdateUdItemInfo(rData.UdItem);
			DataManager.instance.UpdateUdEquipInfo(rData.UdEquip);
			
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

				// 미션창 업데이트
				uiMission.CheckNew();
			}
			
			// Unlike the row cell, the tab stays visible and is not renamed; only the flag and the
			// button change.
			_data.getReward = true;

			if( buttonReceive != null )
				buttonReceive.gameObject.SetActive(false);

			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;
			info.message = LocalizationManager.GT_Etc("mail_reward_achievement_success");
			if( spriteRewardIcon != null && spriteRewardIcon.cachedTransform.parent != null )
			{
				info.thumbnail = spriteRewardIcon.cachedTransform.gameObject;
				// The popup grows 54 units taller to fit the icon thumbnail.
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
