/*
 * Shows the player's intrusion state on a button, drawn from DataManager and the server. Start
 * asks the server for the intrusion list and deactivates the button; the response stores the first
 * entry, or a default, and calls Set, which reactivates the button and fills in the progress,
 * labels, icon and countdown from either the active intrusion or a pending invite. Update counts
 * down, and once time runs out on an uncleared boss it asks for the list again. OnEnter either
 * loads an uncleared boss into the sub-stage screen in Intrusion mode or opens the invite popup.
 * GetReward claims the reward for a cleared intrusion and shows the reward popup.
 */
using System.Collections.Generic;
using UnityEngine;
using BravelyChronicle;

public class EvriViaUIIntrusionButton : MonoBehaviour
{
	public UISprite progress;
	public UILabel labelPercent;
	public UILabel labelRemainTime;
	public UILabel labelLevel;
	public UILabel labelEnter;
	public GameObject blackObject;
	public UI2DSprite spriteIcon;
	public UISprite selectFrame;
	public UIButton buttonReward;
	public EvriViaUIIntrusionReward rewardPopup;

	/// <summary>
	/// _timer gates the countdown in Update. _targetTime is a timestamp on the same scale as
	/// EvriViaUserPointManager.currentDate, and _remainTime is the difference between the two.
	/// </summary>
	bool _timer = false;
	double _targetTime;
	int _remainTime;

	EvriViaUIIntrusionEnter _enterPopup;
	/// <summary>
	/// _bossAppear is true when the stored intrusion has a boss or when an invite is pending;
	/// _clear is true when isClear is "Y".
	/// </summary>
	bool _bossAppear;
	bool _clear;

	public void Start()
	{
		// Start is also called from the invite popup's callback. The button stays inactive until
		// the response reaches Set.
		NetworkManager.ListIntrusion(DataManager.instance.UdUserInfo.sNo, _ListIntrusionResponse);

		if (selectFrame != null)
			selectFrame.gameObject.SetActive(false);
		if (spriteIcon != null)
			spriteIcon.gameObject.SetActive(false);
		if (buttonReward != null)
			buttonReward.gameObject.SetActive(false);
		if (rewardPopup != null)
			rewardPopup.gameObject.SetActive(false);

		gameObject.SetActive(false);
		_timer = false;
	}

	void Update()
	{
		if (_timer)
		{
			// For a target of 1000 and a currentDate of 940 this gives 60; after the target time
			// passes the value turns negative.
			_remainTime = (int)(_targetTime - EvriViaUserPointManager.currentDate);
			if(labelRemainTime != null)
				labelRemainTime.text = GlobalFunc.GetInstance().getHourTime(_remainTime);
			
			// Only an uncleared boss triggers a refresh. _timer is turned off first so the request
			// goes out once, not on every frame; for a cleared intrusion the label simply keeps
			// updating.
			if (_bossAppear && !_clear && _remainTime <= 0)
			{
				_timer = false;
				NetworkManager.ListIntrusion(DataManager.instance.UdUserInfo.sNo, _ListIntrusionResponse);
			}
		}
	}

	public void OnEnter()
	{
		UdIntrusion intrusionInfo = DataManager.instance.UdIntrusionInfo;
		InviteIntrusion inviteIntrusion = DataManager.instance.inviteIntrusionInfo;

		// An active, uncleared boss takes priority over a pending invite.
		if (intrusionInfo.bossId > 0 && intrusionInfo.isClear.Equals("N"))
		{
			NetworkManager.ContentIntrusion(DataManager.instance.UdUserInfo.sNo, intrusionInfo.uuid, _ContentIntrusionResponse);
		}
		else if (inviteIntrusion != null)
		{
			_enterPopup = EvriViaUIManager.Inst.Show<EvriViaUIIntrusionEnter>(EvriViaUIManager.Kind.Obj_PopUpEnterConfirm);
			if (_enterPopup != null)
			{
				// When the popup reports success, Start fetches the list again. Otherwise Set
				// redraws from the current data, in which the popup has already cleared the
				// invite.
				_enterPopup.Set(
					success => {
						if (success)
							Start();
						else
							Set();
					});
			}
		}
	}

	public void GetReward()
	{
		UdIntrusion intrusionInfo = DataManager.instance.UdIntrusionInfo;

		// A reward is only requested for an intrusion that has a boss and has been cleared.
		if (intrusionInfo.bossId > 0 && intrusionInfo.isClear.Equals("Y"))
		{
			NetworkManager.RewardIntrusion(DataManager.instance.UdUserInfo.sNo, intrusionInfo.uuid, _RewardIntrusionResponse);
		}
	}

	public void Set()
	{
		gameObject.SetActive(true);

		//유저의 굴욕포인트, 현재 도전중인 레벨
		UdUser user = DataManager.instance.UdUserInfo;
		UdIntrusion intrusion = DataManager.instance.UdIntrusionInfo;
		// This point ratio is what the bar shows when there is no boss; when a boss is present the
		// bar is forced to 1.
		float progress = GetIntrusionPointProgress(user.intrusionPoint, user.intrusionId);
		_bossAppear = (intrusion.bossId > 0);
		// Unlike the checks in OnEnter and GetReward, this line guards against a null isClear.
		_clear = (intrusion.isClear != null && intrusion.isClear.Equals("Y"));
		// Only the boss branch below turns the countdown back on.
		_timer = false;

		if (_bossAppear)
		{
			progress = 1f;

			if (_clear)
				_targetTime = EvriViaUserPointManager.GetTimestamp(intrusion.rewardDate);
			else
				_targetTime = EvriViaUserPointManager.GetTimestamp(intrusion.endDate);

			if (labelLevel != null)
			{
				labelLevel.text = string.Format(LocalizationManager.GT_Etc("intrusion_level"), intrusion.intrusionId);
				labelLevel.gameObject.SetActive(!_clear);
			}
			if (labelEnter != null)
			{
				labelEnter.text = LocalizationManager.GT_Etc("special_open");
				labelEnter.gameObject.SetActive(!_clear);
			}
			if (labelRemainTime != null)
			{
				labelRemainTime.text = GlobalFunc.GetInstance().getHourTime((int)(_targetTime - EvriViaUserPointManager.currentDate));
				labelRemainTime.gameObject.SetActive(true);
				// When cleared, the level and enter labels are hidden, so the time label moves up
				// to y = -30 instead of -75.
				labelRemainTime.transform.localPosition = new Vector3(0, _clear?-30:-75);
			}
			if (spriteIcon != null)
			{
				// The indexer expects bossId to be present in GdNpcInfo.
				GdNpc npc = DataManager.instance.GdNpcInfo[intrusion.bossId];
				spriteIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(npc.iconName);
			}
			_timer = true;
		}
		else
		{
			if (labelLevel != null)
				labelLevel.text = string.Empty;
			if (labelEnter != null)
				labelEnter.text = string.Empty;
			if (labelRemainTime != null)
			{
				labelRemainTime.text = string.Empty;
				labelRemainTime.gameObject.SetActive(false);
			}

			// A pending invite shows the boss icon and frame by setting _bossAppear, but starts no
			// countdown, and the bar keeps the point ratio.
			if (DataManager.instance.inviteIntrusionInfo != null)
			{
				var inviteIntrusion = DataManager.instance.inviteIntrusionInfo;

				_bossAppear = true;
				if (spriteIcon != null)
				{
					GdNpc npc = DataManager.instance.GdNpcInfo[inviteIntrusion.bossId];
					spriteIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(npc.iconName);
				}
				if (labelEnter != null)
					labelEnter.text = LocalizationManager.GT_Etc("intrusion_invited");
			}
		}

		//플래그 및 아이콘 설정
		if (spriteIcon != null)
			spriteIcon.gameObject.SetActive(_bossAppear);
		if (selectFrame != null)
			selectFrame.gameObject.SetActive(_bossAppear);
		if (buttonReward != null)
			buttonReward.gameObject.SetActive(_clear);
		if (blackObject != null)
			blackObject.SetActive(_clear);

		// this.progress is the sprite field; the bare progress is the local ratio.
		if(this.progress != null)
			this.progress.fillAmount = progress;
		if(labelPercent != null)
		{
			// A ratio of 0.456 shows "45%" because the cast truncates; a ratio of 1 or more,
			// including the forced value when a boss is present, shows "MAX".
			if (progress < 1f)
				labelPercent.text = string.Format("{0}%", (int)(progress * 100));
			else
				labelPercent.text = "MAX";
		}
	}

	/// <summary>
	/// Divides the user's points by the intrusionPoint threshold of the table row for id, so 150 of
	/// 300 gives 0.5. It returns 0 when that row's id is not positive, and the result can exceed 1.
	/// </summary>
	public static float GetIntrusionPointProgress(int point, int id)
	{
		float progress = 0f;
		GdIntrusion intrusion = DataManager.instance.GdIntrusionInfo[id];

		if (intrusion.id > 0)
			progress = (float)point / intrusion.intrusionPoint;

		return progress;
	}

	#region Response Handler
	void _ListIntrusionResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ListIntrusionResult resultData = res.GetData<NetworkManager.ListIntrusionResult>();
		if (resultData.Code.Equals("0"))
		{
			// Only the first intrusion in the response is kept; an empty array resets the stored
			// value to its default.
			if (resultData.UdIntrusion.Length > 0)
				DataManager.instance.UdIntrusionInfo = resultData.UdIntrusion[0];
			else
				DataManager.instance.UdIntrusionInfo = default(UdIntrusion);

			Set();
		}
		else
		{
			NetworkManager.APIError(resultData.Code, string.Empty);
		}
	}

	void _ContentIntrusionResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ContentIntrusionResult resultData = res.GetData<NetworkManager.ContentIntrusionResult>();
		if (resultData.Code.Equals("0"))
		{
			DataManager.instance.UdIntrusionInfo = resultData.UdIntrusion;

			// The member table is replaced on every content response; Add throws if two members
			// share an sNo.
			if(DataManager.instance.UdIntrusionMemberDomainList != null)
				DataManager.instance.UdIntrusionMemberDomainList.Clear();
			DataManager.instance.UdIntrusionMemberDomainList = new Dictionary<string, UdIntrusionMemberDomain>();
			if (resultData.UdIntrusionMemberDomain != null)
			{
				foreach (var member in resultData.UdIntrusionMemberDomain)
				{
					DataManager.instance.UdIntrusionMemberDomainList.Add(member.sNo, member);
				}
			}

			// The game mode and stage are set only when the sub-stage screen opens, and before
			// ShowSubPanel, so that panel sees Intrusion mode.
			EvriViaSubStageInfo subStageInfo = (EvriViaSubStageInfo)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SubStageInfo);
			if (subStageInfo != null)
			{
				Global.SetGameMode(GameMode.Intrusion);
				Global.SetCurrentModeStageID(resultData.UdIntrusion.dungeonId, 1);
				subStageInfo.ShowSubPanel(EvriViaSubStageInfo.STATE.SPECIAL_STAGE, true);
			}
		}
		else
		{
			NetworkManager.APIError(resultData.Code, string.Empty);
		}
	}

	void _RewardIntrusionResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.RewardIntrusionResult resultData = res.GetData<NetworkManager.RewardIntrusionResult>();
		if (resultData.Code.Equals("0"))
		{
			// All success handling sits inside this check, so without a reward popup the stored
			// intrusion is left unchanged.
			if (rewardPopup != null)
			{
				rewardPopup.Show();
				int count = resultData.rewardMailCount;
				// The popup must receive the intrusion before the next line resets it to default;
				// Set then redraws the button as having no intrusion.
				rewardPopup.Set(DataManager.instance.UdIntrusionInfo, resultData.UdIntrusionMember, count);
				DataManager.instance.UdIntrusionInfo = default(UdIntrusion);
				Set();

				EvriViaUIMissionCleared.CheckNewMission(resultData.MissionClearList, false);
			}

		}
		else
		{
			NetworkManager.APIError(resultData.Code, string.Empty);
		}
	}
	#endregion
}
