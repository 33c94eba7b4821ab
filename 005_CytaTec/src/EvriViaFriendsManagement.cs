/*
 * Hosts the friends screen with three tabbed panels: friend list, add friend and change unit. Show
 * resets to no tab, fills the friendship point label and starts RequestFriendList, whose static
 * handlers fetch friends, received requests and sent invites in that order and store each in
 * DataManager. The friend list tab opens when that chain ends, whether it succeeded or not.
 * ChangeTab keeps the panels and tab toggles in step with _currentTab.
 */
using System;
using UnityEngine;

public class EvriViaFriendsManagement : EvriViaUI 
{
	public UIToggle[] tabs;
	public EvriViaFriendsList friendList;
	public EvriViaFriendsAddFriend addFriend;
	public EvriViaFriendsChangeUnit changeUnit;
	
	public UILabel friendshipPointLabel;
	
	private GoTween _tweenFriendShipPoint;
	
	public enum Tab
	{
		FriendList,
		AddFriend,
		ChangeUnit,
		None,
	}
	private Tab _currentTab = Tab.None;
	
	/// <summary>
	/// Holds the callback of the latest RequestFriendList; it is static like the handlers, so a
	/// newer request replaces the callback of a pending one.
	/// </summary>
	private static System.Action<bool> _complete = null;
	
	public override void Show()
	{
		base.Show();
		this.ChangeTab(Tab.None);
		this.RefreshFriendShipPoint(false);		
		
		// The callback ignores the success flag and opens the friend list tab either way, which
		// shows whatever DataManager holds.
		RequestFriendList( (bool complete) => 
			{
				this.ChangeTab(Tab.FriendList);
			});
	
		if(this.changeUnit != null)
		{
			this.changeUnit.Refresh();
		}

// Logs the remaining deletions as 10 minus friendDeleteCount, e.g. 3 used gives 7.
Debug.Log("삭제 가능 횟수 " + (10 - DataManager.instance.UdUserInfo.friendDeleteCount) + "회 남음");
	}
	
	public override void Hide()
	{
		base.Hide();
	}
	
	public override void Back()
	{
		base.Back();
		this.Hide();
	}
	
	public void ShowFriendList()
	{
		this.ChangeTab(Tab.FriendList);
	}
	
	public void ShowAddFriend()
	{
		this.ChangeTab(Tab.AddFriend);
	}
	
	public void ShowChangeUnit()
	{
		this.ChangeTab(Tab.ChangeUnit);
	}
	
	public void ChangeTab(Tab tab)
	{

		// Panels are shown or hidden only when the tab actually changes; the toggle below is set
		// on every call.
		if(this._currentTab != tab)
		{
			this._currentTab = tab;
	
			if(this.friendList != null) this.friendList.Show(tab == Tab.FriendList);
			if(this.addFriend != null) this.addFriend.Show(tab == Tab.AddFriend);
			if(this.changeUnit != null) this.changeUnit.Show(tab == Tab.ChangeUnit);
									
			switch(tab)
			{
			case Tab.FriendList :
				break;
				
			case Tab.AddFriend :
				break;
				
			case Tab.ChangeUnit :
				break;
			}
		}
			
		// None hides all three panels directly but still checks the first tab toggle.
		if(tab == Tab.None)
		{
			if(this.friendList != null) this.friendList.gameObject.SetActive(false);
			if(this.addFriend != null) this.addFriend.gameObject.SetActive(false);
			if(this.changeUnit != null) this.changeUnit.gameObject.SetActive(false);
				
			this.tabs[0].Set(true);
		}
		else 
		{
			// Tab values index tabs, so tabs must hold the toggles in the order FriendList,
			// AddFriend, ChangeUnit.
			this.tabs[ (int)tab ].Set(true);
		}
		
	}
	
	public void RefreshFriendShipPoint(bool tween = true)
	{
		if(this.friendshipPointLabel == null)
		{
			return;
		}
		
		int friendShipPoint = 0;
		// Without a user serial number the label shows 0.
		if(!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
		{
			friendShipPoint = DataManager.instance.UdUserInfo.friendshipPoint;
		}
		
		// A running tween is removed first so two tweens never write to the label at once.
		if(this._tweenFriendShipPoint != null)
		{
			Go.removeTween(this._tweenFriendShipPoint);
			this._tweenFriendShipPoint = null;
		}
			
		if(tween)
		{
			// GoKit from-tween of 0.5 seconds on the label's text through the stringIntProp
			// property.
			this._tweenFriendShipPoint = Go.to(this.friendshipPointLabel, 0.5f, new GoTweenConfig()
					.setIsFrom()
					.stringIntProp("text", friendShipPoint)
				);
		}
		else
		{
			// N0 adds group separators and no decimals, e.g. 12345 shows as "12,345" in a culture
			// that groups with commas.
			this.friendshipPointLabel.text = friendShipPoint.ToString("N0");
		}
	}
	
	
#region server connect ---------------------------------------------------------------------------------------
	
	public static void RequestFriendList(System.Action<bool> complete)
	{
		_complete = complete;
		NetworkManager.ListFriend(DataManager.instance.UdUserInfo.sNo, _ListFriendResponse);
	}
	
	private static void _ListFriendResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ListFriendResult c = res.GetData<NetworkManager.ListFriendResult>();
		
		if(c.Code.Equals("0"))
		{
			DataManager.instance.SetUdFriendInfo(c.UdFriend, c.UdFriendUnit, c.UdFriendEquip);
			// On success the chain continues with received invites; the delete count and date are
			// stored alongside the friends.
			NetworkManager.ListFriendInviteReceive(DataManager.instance.UdUserInfo.sNo, _ListFriendInviteReceiveResponse);
			
			DataManager.instance.UdUserInfo.friendDeleteCount = c.friendDeleteCount;
			DataManager.instance.UdUserInfo.friendDeleteDate = c.friendDeleteDate;
			return;
		}
		else
		{
			// A failure reports the code and ends the chain with false; the later steps are not
			// requested.
			NetworkManager.APIError(c.Code);
			
			if(_complete != null)
				_complete(false);
		}
	}
	
	private static void _ListFriendInviteReceiveResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ListFriendInviteReceiveResult c = res.GetData<NetworkManager.ListFriendInviteReceiveResult>();
		
		if(c.Code.Equals("0"))
		{
			DataManager.instance.SetUdFriendRequestList(c.UdFriendDomain);
			NetworkManager.ListFriendInviteSend(DataManager.instance.UdUserInfo.sNo, _ListFriendInviteSendResponse);
		}
		else
		{
			NetworkManager.APIError(c.Code);
			
			if(_complete != null)
				_complete(false);
		}
	}
	
	private static void _ListFriendInviteSendResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ListFriendInviteSendResult c = res.GetData<NetworkManager.ListFriendInviteSendResult>();
		
		if(c.Code.Equals("0"))
		{
			// Last step of the chain: the waiting list is stored and the callback gets true.
			DataManager.instance.SetUdFriendWaitingList(c.UdFriendDomain);
			if(_complete != null)
				_complete(true);
		}
		else
		{
			NetworkManager.APIError(c.Code);
			
			if(_complete != null)
				_complete(false);
		}
	}
#endregion
}
