/*
 * Confirmation popup for an intrusion invite. Show fills in the boss name, level and icon from
 * DataManager.inviteIntrusionInfo. OnEnter sends the accept request. OnCancel and the accept
 * response both clear the invite, report the result to the callback given to Set, and hide the
 * popup. Hide calls Back after the base Hide.
 */
using UnityEngine;
using BravelyChronicle;

public class EvriViaUIIntrusionEnter : EvriViaUI
{
	public UILabel labelName;
	public UI2DSprite spriteBoss;

	System.Action<bool> _action;

	public override void Back()
	{
		base.Back();
	}

	public override void Hide()
	{
		base.Hide();

		Back();
	}

	public override void Show()
	{
		base.Show();

		// This reads bossId without a null check, so it relies on an invite being present, as
		// EvriViaUIIntrusionButton checks before opening this popup.
		if (DataManager.instance.inviteIntrusionInfo.bossId > 0)
		{
			GdNpc npc = DataManager.instance.GdNpcInfo[DataManager.instance.inviteIntrusionInfo.bossId];
			if (labelName != null)
			{
				labelName.text = npc.name + string.Format(LocalizationManager.GT_Etc("intrusion_level"), DataManager.instance.inviteIntrusionInfo.intrusionId);
			}
			if (spriteBoss != null)
			{
				spriteBoss.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(npc.iconName);
			}
		}
	}

	public void Set(System.Action<bool> action = null)
	{
		_action = action;
	}

	public void OnEnter()
	{
		if (DataManager.instance.inviteIntrusionInfo != null)
		{
			NetworkManager.AcceptIntrusion(DataManager.instance.UdUserInfo.sNo, DataManager.instance.inviteIntrusionInfo.uuid, _AcceptIntrusion);
		}
	}

	public void OnCancel()
	{
		DataManager.instance.inviteIntrusionInfo = null;

		if (_action != null)
			_action(false);
		Hide();
	}

	void _AcceptIntrusion(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		bool success = false;
		NetworkManager.AcceptIntrusionResult resultData = res.GetData<NetworkManager.AcceptIntrusionResult>();
		if (resultData.Code.Equals("0"))
		{
			success = true;
			EvriViaUIMissionCleared.CheckNewMission(resultData.MissionClearList, false);
		}
		else
		{
			// On error, APIError is given a callback that hides the popup, while the code below
			// still clears the invite, reports false and hides right away.
			NetworkManager.APIError(resultData.Code, null, () => { Hide(); });
		}

		// The invite is cleared on both success and failure, so the button's Set no longer shows
		// it.
		DataManager.instance.inviteIntrusionInfo = null;
		if (_action != null)
			_action(success);
		Hide();
	}
}
