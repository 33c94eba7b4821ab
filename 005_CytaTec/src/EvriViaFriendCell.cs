/*
 * Fills one friend row from either a UdFriend or an intrusion member entry, showing name, rank,
 * unit, friendship points and an invite button, and names its GameObject with a composite sort key
 * built by Rename. The toggle handler mirrors the selection into Global.selectedBattleFriend,
 * which the battle friend list reads to reselect a cell after rebuilding. The invite, cancel,
 * accept, reject and delete buttons call NetworkManager. Their replies update the matching
 * DataManager list and, when the cell was given an EvriViaFriendsList, rebuild that list. Show,
 * Hide and Back act only when isPopup is set.
 */
using UnityEngine;
using System;
using System.Globalization;

public class EvriViaFriendCell : EvriViaUI {
	public UILabel labelName;
	public UILabel labelRank;
	public UILabel labelEnchant;
	public UILabel labelTime;
	public UILabel labelFriendPoint;
	public UILabel labelFriendType;
	public UISprite spriteFriendType;
	public EvriViaHeroSlot heroSlot;
	public UIToggle toggleSelect;
	public UILabel labelSelect;
	public UILabel labelRelease;
	public UILabel labelContribution;
	public GameObject objFinder;
	public UIButton buttonInvite;

	public bool isPopup;
	/// <summary>
	/// The owning list to rebuild after a server reply. It is null for cells built without one, as
	/// in the battle list or from intrusion data, and then replies only update DataManager.
	/// </summary>
	private EvriViaFriendsList _friendList;
	private long _loginTime;
	private UdFriend _data;
	/// <summary>
	/// The last toggle value seen. An off event clears the global choice only if this cell had been
	/// the selected one.
	/// </summary>
	private bool _selected;

    public string sNo { get; private set; }

    public enum SortType
    {
        Element = 0,
        Class = 1,
        Grade = 2,
        Level = 3,
        Rank = 4,
        LastPlayTime = 5,
        AttackPower = 6
    }

    public override void Show()
	{
		if (isPopup)
			base.Show();
	}

	public override void Hide()
	{
		if (isPopup)
			base.Hide();
	}

	public override void Back()
	{
		if (isPopup)
		{
			base.Back();
			Hide();
		}
	}

	/// <summary>
	/// type picks the key that Rename builds at the end. friendList is optional and, when given, is
	/// rebuilt by the network replies.
	/// </summary>
	public void SetData(UdFriend data, EvriViaFriendCell.SortType type = SortType.Rank, EvriViaFriendsList friendList = null)
	{
		_friendList = friendList;
		_data = data;
        sNo = _data.friendSNo;
		// Inverted like the other keys so the latest play gives the smallest string and sorts
		// first; the width stays 19 digits for any real date.
		_loginTime = DateTime.MaxValue.Ticks - data.lastLoginDate.Ticks;

		if (labelName != null)
			labelName.text = data.nickname;

		if (labelRank != null)
		{
			// A zero rank or enchant hides the label instead of blanking it; the text is still set
			// either way.
			labelRank.cachedGameObject.SetActive(data.userRank > 0);
			labelRank.text = "Rank " + data.userRank.ToString();
		}

		if (labelEnchant != null)
		{
			labelEnchant.cachedGameObject.SetActive(data.unitEnchant > 0);
			labelEnchant.text = "+" + data.unitEnchant.ToString();
		}

		if (labelTime != null)
			labelTime.text = _LastLoginDate(data.lastLoginDate);

		// A friend whose unit id is above zero shows that unit; otherwise the whole friend record
		// is handed to the slot.
		if (heroSlot != null)
		{
			if (_data.unit.unitId > 0)
				heroSlot.SetFriendUnit(_data.unit, true);
			else
				heroSlot.SetFriendUnit(_data, true);
		}

		if (labelFriendPoint != null)
		{
			// Type 2 shows Global.friendPoint and every other type shows Global.guestPoint. The
			// label's parent row is hidden for type 1, or when isFriendship is non-zero.
			labelFriendPoint.text = string.Format("{0} +{1}", LocalizationManager.GT_Etc("friend_ship_point", false), (int)data.friendType == 2 ? Global.friendPoint : Global.guestPoint);

			if ((int)data.friendType == 1 || data.isFriendship != 0)
				labelFriendPoint.transform.parent.gameObject.SetActive(false);
			else
				labelFriendPoint.transform.parent.gameObject.SetActive(true);
		}

		// Types 1 and 2 map to the keys friend_experience and friend; any other value falls back
		// to friend_guest.
		if (labelFriendType != null)
			labelFriendType.text = LocalizationManager.GT_Etc(data.friendType == 1 ? "friend_experience" : data.friendType == 2 ? "friend" : "friend_guest", false);
        
		// The type is padded to two digits, so type 2 gives Img_friend_tag02.
		if (spriteFriendType != null)
			spriteFriendType.spriteName = string.Format("Img_friend_tag{0:00}", (int)data.friendType);

		if (buttonInvite != null)
			buttonInvite.gameObject.SetActive(_CanInvite(data.friendSNo, (int)data.friendType));

		Rename(type);
	}

    /// <summary>
    /// Copies the member's serial, name, unit and type into a fresh UdFriend, so the hero slot and
    /// the button handlers can read _data as for a normal friend. _loginTime is not set here.
    /// </summary>
    public void SetData(UdIntrusionMemberDomain data)
    {
        UdIntrusion udIntrusion = DataManager.instance.UdIntrusionInfo;

        _friendList = null;
        _data = new UdFriend();
        _data.friendSNo = data.sNo;
        _data.nickname = data.nickname;
        _data.unitId = data.unitId;
        _data.unitGrade = data.unitGrade;
        _data.unitLevel = data.unitLevel;
        _data.friendType = data.friendType;
        sNo = _data.friendSNo;

        if (labelName != null)
            labelName.text = data.nickname;

        if (labelRank != null)
        {
            labelRank.cachedGameObject.SetActive(data.userRank > 0);
            labelRank.text = "Rank " + data.userRank.ToString();
        }

        if (heroSlot != null)
        {
            if (_data.unit.unitId > 0)
                heroSlot.SetFriendUnit(_data.unit, true);
            else
                heroSlot.SetFriendUnit(_data, true);
        }

        if (labelContribution != null)
        {
            // Contribution is the member's score as a percentage of the intrusion's total HP,
            // truncated: a score of 2500 against a totalHp of 10000 gives 25.
            float f = ((float)data.score / (float)udIntrusion.totalHp) * 100.0f;
            labelContribution.text = string.Format(LocalizationManager.GT_Etc("intrusion_contribution", false), data.score.ToString("N0"), (int)f);
        }

        // The finder marker appears only on the member whose serial equals the intrusion's sNo.
        if (objFinder != null)
            objFinder.SetActive(udIntrusion.sNo.Equals(data.sNo));

        if (buttonInvite != null)
            buttonInvite.gameObject.SetActive(_CanInvite(data.sNo, data.friendType));
    }

    /// <summary>
    /// Invite is offered unless the type is 2 or the serial is already in the friend list.
    /// </summary>
    private bool _CanInvite(string sNo, int type)
    {
        if (type.Equals(2))
            return false;
        if (DataManager.instance.CheckContainsFriendList(sNo))
            return false;
        return true;
    }

	/// <summary>
	/// Picks the largest non-zero unit of the time since last login. For example, 1 day 5 hours
	/// shows 1 with the day text, and 45 minutes shows 45 with the minute text. A login time later
	/// than EvriViaUserPointManager.dateTime falls through to the seconds branch.
	/// </summary>
	private string _LastLoginDate(DateTime time)
	{
		TimeSpan ts = EvriViaUserPointManager.dateTime - time;
		string format = LocalizationManager.GT_Etc("friend_last_play", false);
		string str = string.Empty;

		if (ts.Days > 0)
			str = string.Format(format, ts.Days, LocalizationManager.GT_Etc("day", false));
		else if (ts.Hours > 0)
			str = string.Format(format, ts.Hours, LocalizationManager.GT_Etc("hour", false));
		else if (ts.Minutes > 0)
			str = string.Format(format, ts.Minutes, LocalizationManager.GT_Etc("minute", false));
		else
			str = string.Format(format, ts.Seconds, LocalizationManager.GT_Etc("second", false));

		return str;
	}

	/// <summary>
	/// Builds the GameObject name from five underscore-separated parts, with the chosen key first
	/// and the serial last as a tie-breaker. Rank, grade and level are inverted so that higher
	/// values give smaller strings. For example, rank 5, grade 3 and level 40 under Rank sort give
	/// 94_06_59_&lt;ticks&gt;_&lt;sNo&gt;. An unranked friend gets rank 00. Element, Class and
	/// AttackPower match no branch, so the name becomes the unformatted template.
	/// </summary>
	public void Rename(EvriViaFriendCell.SortType type)
	{
		string format = "{0}_{1}_{2}_{3}_{4}";
		int rank = 99 - _data.userRank;
		int grade = 9 - _data.unitGrade;
		int level = 99 - _data.unitLevel;

		if (_data.userRank == 0)
			rank = 0;

		if (type == EvriViaFriendCell.SortType.Grade)
			format = string.Format(format, grade.ToString("0"), rank.ToString("00"), level.ToString("00"), _loginTime, _data.friendSNo);
		else if (type == EvriViaFriendCell.SortType.Level)
			format = string.Format(format, level.ToString("0"), rank.ToString("00"), grade.ToString("00"), _loginTime, _data.friendSNo);
		else if (type == EvriViaFriendCell.SortType.Rank)
			format = string.Format(format, rank.ToString("00"), grade.ToString("00"), level.ToString("0"), _loginTime, _data.friendSNo);
		else if (type == EvriViaFriendCell.SortType.LastPlayTime)
			format = string.Format(format, _loginTime, rank.ToString("00"), grade.ToString("00"), level.ToString("0"), _data.friendSNo);

		gameObject.name = format;
	}

	public void ChangeToggleValue(UIToggle toggle)
	{
		if (toggle != null)
		{
			bool value = toggle.value;

			if (labelSelect != null)
				labelSelect.gameObject.SetActive(!value);

			if (labelRelease != null)
				labelRelease.gameObject.SetActive(value);

			// Turning the toggle on stores this row's data as the battle friend. Turning it off
			// clears the global only if it still holds this serial and this cell was selected, so
			// an off event that arrives after another cell took the selection keeps the newer
			// choice.
			if (value)
			{
				Global.selectedBattleFriend = _data;
			}
			else if (!string.IsNullOrEmpty(Global.selectedBattleFriend.friendSNo))
			{
				if (Global.selectedBattleFriend.friendSNo.Equals(sNo) && _selected)
				{
					Global.selectedBattleFriend = new UdFriend();
				}
			}

			_selected = value;
		}
	}

	public void Select(bool select)
	{
		if (toggleSelect != null)
			toggleSelect.Set(select, true);
	}

	public void OnInviteButton()
	{
		NetworkManager.InviteFriend(DataManager.instance.UdUserInfo.sNo, _data.friendSNo, _InviteFriendResponse);
	}

	public void OnCancelButton()
	{
		// The cancel request is sent from the popup callback without looking at its result
		// argument.
		EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("friend_waiting_question", false), null,
			(result) => NetworkManager.CancelInviteFriend(DataManager.instance.UdUserInfo.sNo, _data.friendSNo, _CancelInviteFriendResponse));
	}

	public void OnAcceptButton()
	{
		NetworkManager.AcceptFriend(DataManager.instance.UdUserInfo.sNo, _data.friendSNo, _AcceptFriendResponse);
	}

	public void OnRejectButton()
	{
		EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("friend_invite_question", false), null,
			(result) => NetworkManager.RejectFriend(DataManager.instance.UdUserInfo.sNo, _data.friendSNo, _RejectFriendResponse));
	}

	public void OnDeleteButton()
	{
		EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("friend_delete_question", false), null, (result) => 
		{
			bool isOver = false;
			// Deleting is allowed while fewer than 10 deletions are counted. It is also allowed
			// when friendDeleteDate, parsed as yyyyMMdd, lies before today's date with the time
			// stripped, so a stored date from an earlier day lifts the limit. Otherwise the
			// error_code_1200 text is shown.
			if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.friendDeleteDate))
			{
				var now = EvriViaUserPointManager.dateTime;
				var nowDate = new DateTime(now.Year, now.Month, now.Day);
				var deleteDate = DateTime.ParseExact(DataManager.instance.UdUserInfo.friendDeleteDate, "yyyyMMdd", CultureInfo.InvariantCulture);
				if (deleteDate < nowDate)
				{
					isOver = true;
				}
			}
			if (DataManager.instance.UdUserInfo.friendDeleteCount < 10 || isOver)
			{
				NetworkManager.DeleteFriend(DataManager.instance.UdUserInfo.sNo, _data.friendSNo, _DeleteFriendResponse);
			}
			else {
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1200", false), null);
			}
		});
	}

	#region APIFunction

	/// <summary>
	/// On success, dismissing the popup hides the cell, and the waiting list is refreshed from the
	/// reply. Hide also runs at the end for every outcome.
	/// </summary>
	private void _InviteFriendResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		var data = res.GetData<NetworkManager.InviteFriendResult>();

		if (data.Code.Equals("0"))
		{
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("friend_invite_success", false), null, (success) => Hide());

			if (_friendList != null)
				_friendList.SetData(data.UdFriendDomain);

			DataManager.instance.SetUdFriendWaitingList(data.UdFriendDomain);
		}
		else
		{
			NetworkManager.APIError(data.Code);
		}
        
        Hide();
	}

	private void _CancelInviteFriendResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		var data = res.GetData<NetworkManager.CancelInviteFriendResult>();

		if (data.Code.Equals("0"))
		{
			DataManager.instance.SetUdFriendWaitingList(data.UdFriendDomain);

			if (_friendList != null)
				_friendList.SetData(DataManager.instance.UdFriendWaitingList);
		}
		else if (data.Code.Equals("1178") || data.Code.Equals("1236"))
		{
			// Codes 1178 and 1236 both remove this friend from the local waiting list and rebuild
			// the owning list; only 1236 shows an error here.
			if (data.Code.Equals("1236"))
				NetworkManager.APIError(data.Code);

			string fNo = _data.friendSNo;

			if (DataManager.instance.UdFriendWaitingList.ContainsKey(fNo))
				DataManager.instance.UdFriendWaitingList.Remove(fNo);

			if (_friendList != null)
				_friendList.SetData(DataManager.instance.UdFriendWaitingList);
		}
		else
		{
			NetworkManager.APIError(data.Code);
		}
	}

	private void _AcceptFriendResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		var data = res.GetData<NetworkManager.AcceptFriendResult>();

		if (data.Code.Equals("0"))
		{
			DataManager.instance.SetUdFriendRequestList(data.UdFriendDomain);

			if (_friendList != null)
				_friendList.SetData(DataManager.instance.UdFriendRequestList);
			
			// When the friends management screen exists, it reloads its default list after the
			// accept.
			EvriViaFriendsManagement ui = EvriViaUIManager.Inst.GetUI<EvriViaFriendsManagement>(EvriViaUIManager.Kind.FriendsManagement);
			if (ui != null)
				ui.friendList.Refresh(EvriViaFriendsList.ListType.Default);

			// MISSION_CLEARED
			EvriViaUIMissionCleared.CheckNewMission(data.MissionClearList);
		}
		else if (data.Code.Equals("1178") || data.Code.Equals("1236"))
		{
			if (data.Code.Equals("1236"))
				NetworkManager.APIError(data.Code);
			NetworkManager.APIError(data.Code);

			string fNo = _data.friendSNo;

			if (DataManager.instance.UdFriendRequestList.ContainsKey(fNo))
				DataManager.instance.UdFriendRequestList.Remove(fNo);

			if (_friendList != null)
				_friendList.SetData(DataManager.instance.UdFriendRequestList);
		}
		else
		{
			NetworkManager.APIError(data.Code);
		}
	}

	private void _RejectFriendResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		var data = res.GetData<NetworkManager.RejectFriendResult>();

		if (data.Code.Equals("0"))
		{
			DataManager.instance.SetUdFriendRequestList(data.UdFriendDomain);

			if (_friendList != null)
				_friendList.SetData(DataManager.instance.UdFriendRequestList);
		}
		else if (data.Code.Equals("1178") || data.Code.Equals("1236"))
		{
			// As in the cancel reply, 1178 and 1236 drop this entry from the local request list;
			// only 1236 shows an error.
			if (data.Code.Equals("1236"))
				NetworkManager.APIError(data.Code);

			string fNo = _data.friendSNo;

			if (DataManager.instance.UdFriendRequestList.ContainsKey(fNo))
				DataManager.instance.UdFriendRequestList.Remove(fNo);

			if (_friendList != null)
				_friendList.SetData(DataManager.instance.UdFriendRequestList);
		}
		else
		{
			NetworkManager.APIError(data.Code);
		}
	}

	private void _DeleteFriendResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		var data = res.GetData<NetworkManager.DeleteFriendResult>();

		if (data.Code.Equals("0"))
		{
			DataManager.instance.SetUdFriendInfo(data.UdFriend, data.UdFriendUnit, data.UdFriendEquip);

			if (_friendList != null)
				_friendList.SetData(DataManager.instance.UdFriendInfo);

			// Raises the local count for the deletion just made, so the next limit check in
			// OnDeleteButton includes it.
			DataManager.instance.UdUserInfo.friendDeleteCount++;
			EvriViaFriendsManagement ui = EvriViaUIManager.Inst.GetUI<EvriViaFriendsManagement>(EvriViaUIManager.Kind.FriendsManagement);
			if (ui != null)
				ui.friendList.Refresh(EvriViaFriendsList.ListType.Default);
		}
		else
		{
			// On failure, the error popup's callback hides the cell.
			NetworkManager.APIError(data.Code, null, () => Hide());
		}
	}

	#endregion
}
