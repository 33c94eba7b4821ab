/*
 * Shows a material item's tooltip with shortcut buttons to the modes where the item is obtained,
 * each gated by a minimum user rank. InitData activates the goLock overlays and writes the
 * required rank on each, and each OnClick handler except the store refuses to leave while its
 * overlay is active. Set fills in the item, hides every button and asks the server for the
 * intrusion list. The response looks up the shortcut entry for the stored itemId and shows up to
 * two buttons.
 */
using UnityEngine;
using System;

public class EvriViaTooltipMaterial : EvriViaUI
{
	public GameObject[] goButton;
	public GameObject[] goLock;
	public UIGrid grid;
    public UILabel labelItemName;
    public UILabel labelItemText;
	public InventoryItemSlot itemSlot;

	/// <summary>
	/// Item id from the last Set call; _ListIntrusionResponse uses it when the server answers.
	/// </summary>
	int itemId = 0;

	/// <summary>
	/// True when the last intrusion list had at least one entry; OnClickIntrusion refuses entry
	/// while it is false.
	/// </summary>
	bool isReadyIntrusion = false;


#region BASE

	public override void Hide()
	{
		base.Hide();

        SoundManager.PlaySFX("WindowClose");
	}

	public override  void Back()
	{
		base.Back();

		Hide();
	}

	public override void InitData ()
	{
		base.InitData ();

		// Each rank is one mode's minimum; a lock shows when it exceeds the user's rank, e.g.
		// limit 20 with user rank 15 keeps the lock active.
		int rankSuppress = GdDungeonLimitedRank.GetData(GdDungeonLimitedRank.DungeonType.Raid).limitedRank;

		int rankRaid = GdDungeonLimitedRank.GetData(GdDungeonLimitedRank.DungeonType.Boss).limitedRank;
		
		int rankDimension = GdDungeonLimitedRank.GetData(GdDungeonLimitedRank.DungeonType.Dimension).limitedRank;

		int rankSpecial = GdSpecialDungeonSchedule.GetMinLv(); // 스페셜미션 최소렙

		int rankIntrusion = GdDungeonLimitedRank.GetData(GdDungeonLimitedRank.DungeonType.Intrusion).limitedRank;

		int userRank = DataManager.instance.UdUserInfo.userRank;

		Transform tr = null;
		UILabel text = null;

		
		// Locks 0 and 1 both use the special-mission minimum level; lock 0 is the one the class
		// and jewel handlers check.
		goLock[0].SetActive(rankSpecial > userRank);
		tr = goLock[0].transform.FindChild("Label_UserRank");
		text = tr.GetComponent<UILabel>();
		text.text = string.Format("{0}{1}",LocalizationManager.GT_Etc("rank"),rankSpecial);

		goLock[1].SetActive(rankSpecial > userRank);
		tr = goLock[1].transform.FindChild("Label_UserRank");
		text = tr.GetComponent<UILabel>();
		text.text = string.Format("{0}{1}",LocalizationManager.GT_Etc("rank"),rankSpecial);

		// Lock 2 takes the Raid entry's limit and is checked by OnClickSuppress; lock 4 takes the
		// Boss entry and is checked by OnClickRaid.
		goLock[2].SetActive(rankSuppress > userRank);
		tr = goLock[2].transform.FindChild("Label_UserRank");
		text = tr.GetComponent<UILabel>();
		text.text = string.Format("{0}{1}",LocalizationManager.GT_Etc("rank"),rankSuppress);


		goLock[3].SetActive(rankDimension > userRank);
		tr = goLock[3].transform.FindChild("Label_UserRank");
		text = tr.GetComponent<UILabel>();
		text.text = string.Format("{0}{1}",LocalizationManager.GT_Etc("rank"),rankDimension);

		goLock[4].SetActive(rankRaid > userRank);
		tr = goLock[4].transform.FindChild("Label_UserRank");
		text = tr.GetComponent<UILabel>();
		text.text = string.Format("{0}{1}",LocalizationManager.GT_Etc("rank"),rankRaid);

		goLock[5].SetActive(rankIntrusion > userRank);
		tr = goLock[5].transform.FindChild("Label_UserRank");
		text = tr.GetComponent<UILabel>();
		text.text = string.Format("{0}{1}",LocalizationManager.GT_Etc("rank"),rankIntrusion);
	}
#endregion BASE

	public void Set(int itemId)
	{
		this.itemId = itemId;
		GdShortCut gdShortCut;

		// A shortcut entry with id 0 closes the tooltip before any item data is shown.
		gdShortCut = DataManager.instance.GdShortCutInfo[itemId];
		if (gdShortCut.id == 0)
		{
			Hide();
			return;
		}

		GdItem gdItem1;

		gdItem1 = DataManager.instance.GdItemInfo[itemId];

        itemSlot.SetItem(gdItem1, -1);
        labelItemName.text = gdItem1.name;

        string text = gdItem1.description;
        // With exactly one '、' the split gives two parts and a line break is added after it, so
        // "A、B" becomes "A、\r\nB"; two or more leave the text unchanged.
        if (text.Contains("、"))
        {
            string[] arrString = text.Split(new char[]{'、'});
            if (arrString.Length == 2)
            {
                text = text.Replace("、", "、\r\n");
            }
        }
        labelItemText.text = text;

#region SET ITEM BUTTON

		for (int i = 0; i < goButton.Length; i++)
		{
			goButton[i].SetActive(false);
		}


		NetworkManager.ListIntrusion(DataManager.instance.UdUserInfo.sNo, _ListIntrusionResponse);
#endregion SET ITEM BUTTON

	}

	/// <summary>
	/// Shows the button at index movePoint - 1, so moveId 3 shows goButton[2]; 0 or a value past
	/// the array shows nothing.
	/// </summary>
	void SetItem(int movePoint)
	{
		if ( movePoint == 0 )
			return;

		for (int i = 0; i < goButton.Length; i++)
		{
			if ( (i+ 1) == movePoint)
			{
				goButton[i].SetActive(true);
			}
		}
	}

	void _ListIntrusionResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ListIntrusionResult result = res.GetData<NetworkManager.ListIntrusionResult>();

		if (result.Code.Equals("0"))
		{
			isReadyIntrusion = (result.UdIntrusion != null && result.UdIntrusion.Length > 0) ? true : false;

			GdShortCut gdShortCut;

			// Reads the entry for the stored itemId, so the latest Set call decides which buttons
			// appear.
			gdShortCut = DataManager.instance.GdShortCutInfo[itemId];
			if (gdShortCut.id == 0)
			{
				Hide();
				return;
			}

			SetItem(gdShortCut.moveId1);
			SetItem(gdShortCut.moveId2);


			//재배치 해준다.
			grid.repositionNow = true;
			grid.Reposition();
		}
		else
		{
			// Any non-zero code goes to the shared API error handler and no buttons are shown.
			NetworkManager.APIError(result.Code);
		}
	}

	public void OnClickClassDungeon()
	{
        SoundManager.PlaySFX("Click");

		if (goLock[0].activeSelf == true) {
			EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("error_code_1100"));
			return;
		}

		// Time scale is set back to 1 before loading, so the next scene does not start slowed or
		// stopped.
		Time.timeScale = 1f;

        SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
        Global.mainUIState = MainUIState.SubStageDaily;
	}

	public void OnClickJewelDungeon()
	{
        SoundManager.PlaySFX("Click");

		if (goLock[0].activeSelf == true) {
			EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("error_code_1100"));
			return;
		}

		Time.timeScale = 1f;

		SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
        Global.mainUIState = MainUIState.SubStageJewel;
	}




	public void OnClickDimension()
	{
        SoundManager.PlaySFX("Click");

		// Dimension checks lock 3, which InitData sets up from the dimension rank.
		if (goLock[3].activeSelf == true) {
			EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("error_code_1100"));
			return;
		}

		Time.timeScale = 1f;

		// The scene loads only if the dimension contents callback reports true; otherwise the
		// tooltip stays open.
		EvriViaDimensionUI.GetContents((flag) => { 
            if (flag) {
                SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
                Global.mainUIState = MainUIState.SubStageDimension; 
            }
        });
	}


	public void OnClickSuppress()
	{
        SoundManager.PlaySFX("Click");

		if (goLock[2].activeSelf == true) {
			EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("error_code_1100"));
			return;
		}

		Time.timeScale = 1f;

		SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
        Global.mainUIState = MainUIState.Suppress;
	}

	public void OnClickRaid()
	{
        SoundManager.PlaySFX("Click");

		if (goLock[4].activeSelf == true) {
			EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("error_code_1100"));
			return;
		}

		Time.timeScale = 1f;

        SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
        Global.mainUIState = MainUIState.SubStageRaid;
	}

	public void OnClickStore()
	{
		Hide ();
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item);
	}

	public void OnClickIntrusion()
	{
        SoundManager.PlaySFX("Click");

		if (goLock[5].activeSelf == true) {
			EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("error_code_1100"));
			return;
		}

		// Past the rank lock, entry also needs a non-empty intrusion list, else a popup asks the
		// player to earn points.
		if(!isReadyIntrusion) {
			EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("acquire_intrusion_point")); // 침공 포인트를 획득하세요!

			return;
		}

		//침공으로 가자!
		Time.timeScale = 1f;

		SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
        Global.mainUIState = MainUIState.Intrude;
	}
}
