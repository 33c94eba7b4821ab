/*
 * Shows the battle friend picker for the stage open on the sub-stage info screen. Show reads that
 * screen's stage id, loads the stage and its quests, shows the first quest and asks the server for
 * battle friends. The reply stores the point values and friend data, and SetData rebuilds the grid
 * by cloning an inactive template cell once per friend, keyed by friend serial.
 * Global.selectedBattleFriend carries the chosen friend across rebuilds, so it is reselected after
 * each one. Enter turns off auto repeat and opens the stage info panel on the stage's first quest.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EvriViaBattleFriendList : EvriViaUI {
	public EvriViaFriendCell cell;
	public UIScrollView scrollView;
	public UIScrollBar scrollBar;
	public UIGrid grid;

	/// <summary>
	/// Live cells keyed by friendSNo. SetData destroys every entry and then replaces the
	/// dictionary, so references taken from it do not survive a rebuild.
	/// </summary>
	private Dictionary<string, EvriViaFriendCell> _cells = new Dictionary<string, EvriViaFriendCell>();
	private GameObject _forExperienceFriend;
	public EvriViaFriendCell.SortType sortType = EvriViaFriendCell.SortType.Rank;

	private int _selectedTab;

	private GdStage _gdStage;
	private GdQuest[] _gdQuests;
	private List<GdQuest> _filteredGdQuests = new List<GdQuest>(8);
	private Dictionary<int, int> _questCountOfTypeDict = new Dictionary<int, int>();
	private List<EvriViaSubStageInfo_QuestSlot> _list = new List<EvriViaSubStageInfo_QuestSlot>();

	public EvriViaSubStageInfo subStageInfo
	{
		get
		{
			var ui = EvriViaUIManager.Inst.GetUI<EvriViaSubStageInfo>(EvriViaUIManager.Kind.SubStageInfo);

			return ui;
		}
	}

	public EvriViaSubStageInfo_QuestInfo questInfo;

	public int openQuestId { get; private set; }
	public int lastUnclearedQuestId { get; private set; }

	public GameObject forExperienceFriend
	{
		get { return _forExperienceFriend; }
	}

	public override void Show()
	{
		base.Show();

		if (cell != null)
			cell.gameObject.SetActive(false);

		int stageId = 0;
		// Show stops here when the stage id on the sub-stage screen is not an integer, so no quest
		// is shown and no friend request is sent.
		if (!int.TryParse(subStageInfo.StageID, out stageId))
			return;

		_gdStage = DataManager.instance.GdStageInfo[stageId];
		_gdQuests = DataManager.instance.GetGdQuests(stageId);

		// 퀘스트 정보 활성화 처리
		if (questInfo != null)
			questInfo.gameObject.SetActive(false);
	    _SetQuestData(_gdQuests[0].id);

		// The list appears only once the tutorial status reaches 16. Below that the request below
		// still runs, but the scroll view stays hidden.
		if (scrollView != null)
			scrollView.gameObject.SetActive(DataManager.instance.UdUserInfo.statusTutorial >= 16);

		RequestData();
	}

	public override void Hide()
	{
		base.Hide();
	}

	public override void Back()
	{
		var ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SubStageInfo);
		ui.Back();
	}

	public void Close()
	{
		SoundManager.PlaySFX("WindowClose");
		this.Back();
	}

	public void SetData(Dictionary<string, UdFriend> data)
	{
		if (grid == null)
			return;

		// Without an assigned template, the first friend cell found under the grid becomes the
		// template. If none is found, no cells are built, but the grid is still repositioned.
		if (cell == null)
			cell = grid.transform.GetComponentInChildren<EvriViaFriendCell>();

		if (_cells != null)
		{
			foreach (var item in _cells)
			{
				item.Value.gameObject.SetActive(false);
				NGUITools.Destroy(item.Value.gameObject);
			}
		}
		_forExperienceFriend = null;

		if (cell != null)
		{
			cell.gameObject.SetActive(false);

			_cells = new Dictionary<string, EvriViaFriendCell>();

			foreach (var item in data)
			{
				var obj = NGUITools.AddChild(grid.gameObject, cell.gameObject);
				var tempCell = obj.GetComponent<EvriViaFriendCell>();

				tempCell.SetData(item.Value, sortType);
				tempCell.gameObject.SetActive(true);
				// Dictionary.Add throws if two friends carry the same friendSNo.
				_cells.Add(tempCell.sNo, tempCell);

				// Only the first cell with friendType 1 is remembered, and it is cleared
				// whenever the list is rebuilt.
				if (_forExperienceFriend == null)
				{
					if (item.Value.friendType == 1)
						_forExperienceFriend = tempCell.gameObject;
				}
			}
		}

		grid.Reposition();

		// Restores the earlier choice after a rebuild. Select sets the matching cell's toggle with
		// notification turned on.
		string fSno = Global.selectedBattleFriend.friendSNo;
		if (!string.IsNullOrEmpty(fSno) && _cells.ContainsKey(fSno))
			_cells[fSno].Select(true);

		if (scrollBar != null)
			scrollBar.Set(0f, true);
	}

	public void Sorting(EvriViaFriendCell.SortType type)
	{
		sortType = type;

		// Rewrites each cell's name-based sort key through Rename. sortType is kept so that cells
		// built later by SetData use the same order.
		foreach (var item in _cells)
		{
			item.Value.Rename(type);
		}
	}

	public void RequestData()
	{
		NetworkManager.ListBattleFriend(DataManager.instance.UdUserInfo.sNo, _ListBattleFriendResponse);
	}

	private void _ListBattleFriendResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		var data = res.GetData<NetworkManager.ListBattleFriendResult>();

		if (data.Code.Equals("0"))
		{
			// The points go into Global before SetData because each cell's friendship label reads
			// Global.friendPoint or Global.guestPoint while it is filled in.
			Global.guestPoint = data.GuestPoint;
			Global.friendPoint = data.FriendPoint;

			DataManager.instance.SetUdBattleFriendInfo(data.UdBattleFriendList, data.UdBattleFriendUnit, data.UdBattleFriendEquip);
			SetData(DataManager.instance.UdBattleFriendInfo);
		}
		else
		{
			NetworkManager.APIError(data.Code);
		}
	}
    
    private void _SetQuestData(int questId)
    {
        if (questInfo != null)
        {
            questInfo.Questid = questId;
            questInfo.Refresh();
            questInfo.gameObject.SetActive(true);
        }
    }
	
	public void Enter()
	{
        SoundManager.PlaySFX("Click");

        Global.autoQuestRepeat = false;

        _OpenStageInfo();
	}

    private void _OpenStageInfo()
    {
        /** 스테이지 정보 : 시작 */
        var ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SubStageInfo) as EvriViaSubStageInfo;
        // Loads the stage and quests here when Show returned early or never ran. A non-numeric
        // stage id again aborts without opening the panel.
        if(_gdQuests == null)
        {
            int id = 0;
            if (!int.TryParse(subStageInfo.StageID, out id))
                return;

            _gdStage = DataManager.instance.GdStageInfo[id];
            _gdQuests = DataManager.instance.GetGdQuests(id);
        }

        // The sub-stage index is always the first quest of the stage: quests with ids 301 and 302
        // give "301".
        if(_gdQuests != null && _gdQuests.Length > 0)
            ui.SubStageIdx = _gdQuests[0].id.ToString();
  
        ui.ShowSubPanel(EvriViaSubStageInfo.STATE.STAGEINFO, isRefresh: true);
        /** 스테이지 정보 : 종료 */
    }
}
