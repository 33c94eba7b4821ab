/*
 * Drives the add-friend panel, which has two toggled tabs for the request list and the waiting
 * list, plus a recommended list. index remembers the last tab turned on. Show sets both toggles
 * from index before calling that tab's handler, which shows one list and hides the other. The
 * recommended list follows the panel's own visibility, and each Show call writes the user's short
 * serial to the ID label.
 */
using UnityEngine;

public class EvriViaFriendsAddFriend : MonoBehaviour {
	public EvriViaFriendsList requestFriends;
	public EvriViaFriendsList waitingFriends;
	public EvriViaFriendsList recommendFriends;
	public UIToggle[] toggles;
	public UILabel labelMyID;

	public int index;

	public void Show(bool show)
	{
		gameObject.SetActive(show);

		if (toggles != null && toggles.Length > 0)
		{
			toggles[0].Set(index == 0 ? true : false, true);
			toggles[1].Set(index == 1 ? true : false, true);

			if (show)
			{
				if (index == 0)
					OnRequestTab(toggles[0]);
				else
					OnWaitingTab(toggles[1]);
			}
		}

		if (recommendFriends != null)
			recommendFriends.Show(show, EvriViaFriendsList.ListType.Default);

		if (labelMyID != null)
			labelMyID.text = DataManager.instance.UdUserInfo.GetShortSNo();
	}

	public void OnRequestTab(UIToggle toggle)
	{
		if (toggle != null)
		{
			if (toggle.value)
				index = 0;

			if (requestFriends != null)
				requestFriends.Show(toggle.value, EvriViaFriendsList.ListType.Default);
			if (waitingFriends != null)
				waitingFriends.Show(!toggle.value, EvriViaFriendsList.ListType.Default);
		}
	}

	public void OnWaitingTab(UIToggle toggle)
	{
		if (toggle != null)
		{
			if (toggle.value)
				index = 1;

			if (requestFriends != null)
				requestFriends.Show(!toggle.value, EvriViaFriendsList.ListType.Default);
			if (waitingFriends != null)
				waitingFriends.Show(toggle.value, EvriViaFriendsList.ListType.Default);
		}
	}
}
