/*
 * Shows one of the friend lists (friends, received requests or sent invites) as a grid of cells
 * cloned from a template. Show picks the list type and fills it from cached DataManager data,
 * while Refresh asks the server and the response handlers store the result in DataManager before
 * rebuilding through SetData. SetData destroys every previous cell, builds new ones keyed by sNo,
 * lays out the grid and updates the count label against a cap that depends on the list type.
 * Invite and CopyToClipboard work on the short serial number entered in or shown by a label.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvriViaFriendsList : MonoBehaviour
{
	public EvriViaFriendCell cell;
	public UIScrollView scrollView;
	public UIGrid grid;
	public UILabel labelFriendCount;

	/// <summary>
	/// sortType is handed to each cell when it is created and is changed by Sorting.
	/// </summary>
	public EvriViaFriendCell.SortType sortType = EvriViaFriendCell.SortType.Rank;
	public EvriViaFriendsList.ListType listType = EvriViaFriendsList.ListType.Friend_List;

	/// <summary>
	/// Maps each cell's sNo to its cell, so two entries with the same sNo make Dictionary.Add throw
	/// during SetData.
	/// </summary>
	private Dictionary<string, EvriViaFriendCell> _cells = new Dictionary<string, EvriViaFriendCell>();

	/// <summary>
	/// Default acts as "keep the current type" for Show rather than as a list of its own.
	/// </summary>
	public enum ListType
	{
		Default = 0,
		Friend_List,
		Request_List,
		Waiting_List,
		Recommend_List,
	}

	private void _Reposition()
	{
		if(this.grid != null)
		{
			// Replaces any earlier handler so the scroll view is reset once per layout;
			// repositionNow then requests another layout on the grid's next update.
			this.grid.onReposition = () =>
				{
					if(this.scrollView != null) this.scrollView.ResetPosition();
				};
			this.grid.Reposition();
			this.grid.repositionNow = true;
		}
	}

	/// <summary>
	/// Rebuilds the list from a dictionary of friends; the array overload below follows the same
	/// steps.
	/// </summary>
	public void SetData(Dictionary<string, UdFriend> data)
	{

		if(this.grid == null)
		{
			return;
		}

		// With no template assigned, the first EvriViaFriendCell found under the grid becomes the
		// template.
		if(this.cell == null)
		{
			this.cell = this.grid.transform.GetComponentInChildren<EvriViaFriendCell>();
		}

		// Old cells are destroyed, not pooled; each is hidden first and then destroyed.
		if(this._cells != null)
		{
			foreach(KeyValuePair<string, EvriViaFriendCell> pair in this._cells) 
			{
				pair.Value.gameObject.SetActive(false);
				NGUITools.Destroy(pair.Value.gameObject);
			}
		}

		// Without a template no cells are built, but the grid is still laid out and the count
		// label still shows the size of data.
		if(this.cell != null)
		{
			// The template itself stays hidden; only its clones are shown.
			this.cell.gameObject.SetActive(false);
			
			this._cells = new Dictionary<string, EvriViaFriendCell>();
			foreach(KeyValuePair<string, UdFriend> pair in data) 
			{
				EvriViaFriendCell cell = NGUITools.AddChild(this.grid.gameObject, this.cell.gameObject).GetComponent<EvriViaFriendCell>();
				cell.SetData(pair.Value, this.sortType, this);
				cell.gameObject.SetActive(true);
				
				this._cells.Add(cell.sNo, cell);
			}
		}
		
		this._Reposition();
		
		if(this.labelFriendCount != null)
		{
			// For example 12 entries in the friend list show "12/50"; the other list types use a
			// cap of 30.
			this.labelFriendCount.text = string.Format("{0}/{1}", data.Count, this._GetFriendMaxCount());
		}
	}
	
	public void SetData(UdFriend[] data)
	{
		
		if(this.grid == null)
		{
			return;
		}
		
		if(this.cell == null)
		{
			this.cell = this.grid.transform.GetComponentInChildren<EvriViaFriendCell>();
		}
		
		if(this._cells != null)
		{
			foreach(KeyValuePair<string, EvriViaFriendCell> pair in this._cells) 
			{
				pair.Value.gameObject.SetActive(false);
				NGUITools.Destroy(pair.Value.gameObject);
			}
		}
		
		if(this.cell != null)
		{
			this.cell.gameObject.SetActive(false);
			
			this._cells = new Dictionary<string, EvriViaFriendCell>();
			foreach(UdFriend ud in data) 
			{
				EvriViaFriendCell cell = NGUITools.AddChild(this.grid.gameObject, this.cell.gameObject).GetComponent<EvriViaFriendCell>();
				cell.SetData(ud, this.sortType, this);
				cell.gameObject.SetActive(true);
				
				this._cells.Add(cell.sNo, cell);
			}
		}
		
		this._Reposition();
		
		if(this.labelFriendCount != null)
		{
			this.labelFriendCount.text = string.Format("{0}/{1}", data.Length, this._GetFriendMaxCount());
		}
	}
	
	/// <summary>
	/// Only renames the existing cells for the new type; they are not rebuilt.
	/// </summary>
	public void Sorting(EvriViaFriendCell.SortType type)
	{
		this.sortType = type;
		foreach(KeyValuePair<string, EvriViaFriendCell> pair in this._cells)
		{
			pair.Value.Rename(type);	
		}		
	}
	
	
	public void Show(bool show, EvriViaFriendsList.ListType type = ListType.Default)
	{
		this.gameObject.SetActive(show);
		
		if(show)
		{
			// Default keeps the previously stored list type, so Show(true) redisplays the last
			// list.
			if(type != EvriViaFriendsList.ListType.Default)
				this.listType = type;
			
			// Recommend_List and Default have no case here, so for them no data is loaded.
			switch(this.listType)
			{
			case EvriViaFriendsList.ListType.Friend_List :
				this.SetData(DataManager.instance.UdFriendInfo);
				break;
			case EvriViaFriendsList.ListType.Request_List :
				this.SetData(DataManager.instance.UdFriendRequestList);
				break;
			case EvriViaFriendsList.ListType.Waiting_List :
				this.SetData(DataManager.instance.UdFriendWaitingList);
				break;
			}
		}
		
		// Hides the template again whatever the show flag is.
		if(this.cell != null) this.cell.gameObject.SetActive(false);
	}
	
	public void Refresh(EvriViaFriendsList.ListType type = ListType.Default)
	{
		// The request is chosen from the stored listType; each response handler stores the result
		// and rebuilds the cells.
		switch(this.listType)
		{
		case EvriViaFriendsList.ListType.Friend_List : 
			NetworkManager.ListFriend(DataManager.instance.UdUserInfo.sNo, _ListFriendResponse);
			break;
		case EvriViaFriendsList.ListType.Request_List :
			NetworkManager.ListFriendInviteReceive(DataManager.instance.UdUserInfo.sNo, _ListFriendInviteReceiveResponse);
			break;
		case EvriViaFriendsList.ListType.Waiting_List :
			NetworkManager.ListFriendInviteSend(DataManager.instance.UdUserInfo.sNo, _ListFriendInviteSendResponse);
			break;
		}
	}
	
	
	public void Invite(UILabel label)
	{
		// remove whitespace & re-line
		if(label != null)
		{
			string validSNo = label.text;
			if(!string.IsNullOrEmpty(validSNo))
			{
				// Removes spaces and newlines typed or wrapped into the label before validation.
				validSNo = validSNo.Replace(" ", string.Empty);
				validSNo = validSNo.Replace("\n", string.Empty);
				
				// validation sno
				if(!System.Text.RegularExpressions.Regex.IsMatch(validSNo, "[^a-zA-Z0-9]"))
				{	
					// Inviting one's own short serial number is refused locally with an error
					// popup.
					if(validSNo.Equals(DataManager.instance.UdUserInfo.GetShortSNo()))
					{
						EvriViaUIManager.Inst.ShowPopup(message: LocalizationManager.GT_Etc("error_code_1182"));
					}
					else
					{
						NetworkManager.InviteShortSNo(DataManager.instance.UdUserInfo.sNo, validSNo, _InviteShortSNoResponse);
					}
				}
				else
				{
					EvriViaUIManager.Inst.ShowPopup(message: LocalizationManager.GT_Etc("friend_error_sno"));	
				}
			}
		}
	}
	
	public void CopyToClipboard(UILabel label)
	{
		// Focusing the TextEditor selects its whole text, so Copy puts the full label text on the
		// system clipboard.
		TextEditor textEditor = new TextEditor();
		if(label != null)
		{			
			textEditor.text = label.text;
			textEditor.OnFocus();
			textEditor.Copy();
			textEditor.OnLostFocus();
		}
	}
		

	private void _ListFriendResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ListFriendResult c = res.GetData<NetworkManager.ListFriendResult>();
		if(c.Code.Equals("0"))
		{
			// Stores the friends together with their units and equipment, then rebuilds from the
			// stored dictionary.
			DataManager.instance.SetUdFriendInfo(c.UdFriend, c.UdFriendUnit, c.UdFriendEquip);
			this.SetData(DataManager.instance.UdFriendInfo);
		}
		else
		{
			NetworkManager.APIError(c.Code);
		}
	}
	
	private void _ListFriendInviteReceiveResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ListFriendInviteReceiveResult c = res.GetData<NetworkManager.ListFriendInviteReceiveResult>();
		if(c.Code.Equals("0"))
		{
			Debug.Log("Loaded Invite Receive List (requests list)");
			DataManager.instance.SetUdFriendRequestList(c.UdFriendDomain);
			this.SetData(c.UdFriendDomain);
		}
		else
		{
			NetworkManager.APIError(c.Code);
		}
	}
	
	private void _ListFriendInviteSendResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ListFriendInviteSendResult c = res.GetData<NetworkManager.ListFriendInviteSendResult>();
		if(c.Code.Equals("0"))
		{
			Debug.Log("Loaded Invite Receive List (waiting list)");
			DataManager.instance.SetUdFriendWaitingList(c.UdFriendDomain);
			this.SetData(c.UdFriendDomain);
		}
		else
		{
			NetworkManager.APIError(c.Code);
		}
	}
	
	private void _InviteShortSNoResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.InviteShortSNoResult c = res.GetData<NetworkManager.InviteShortSNoResult>();
		if(c.Code.Equals("0"))
		{
			DataManager.instance.SetUdFriendWaitingList(c.UdFriendDomain);
			// After a successful invite the stored waiting list is replaced and the waiting list
			// under the management screen's add-friend panel is rebuilt, whichever list instance
			// sent the invite.
			EvriViaUIManager.Inst.GetUI<EvriViaFriendsManagement>(EvriViaUIManager.Kind.FriendsManagement).addFriend.waitingFriends.SetData(c.UdFriendDomain);
			EvriViaUIManager.Inst.ShowPopup(message: LocalizationManager.GT_Etc("friend_invite_success"));
		}
		else
		{
			NetworkManager.APIError(c.Code);
		}
	}
	
	/// <summary>
	/// Friend lists cap at 50; request, waiting and any other list type cap at 30.
	/// </summary>
	private int _GetFriendMaxCount()
	{
		switch(this.listType)
		{
		case ListType.Friend_List :
		return 50;
		default :
		return 30;
		}
	}
}
