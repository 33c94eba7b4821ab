/*
 * Shows the ranking tab: the player's own rank, total score and percentage, plus a top list for
 * one difficulty. Lists come from ListTop100Boss, are sorted by descending summed score and are
 * cached per difficulty, so later views of that difficulty skip the request. Rows are pooled like
 * the other lists on this screen, and the first three rows get their own colors.
 * EvriViaBossDungeon_Slot draws one entry of the boss list and keeps its highlight.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EvriViaBossDungeon_Ranking : EvriViaUI
{
	public UIToggle[] _toggle;
	
	public UILabel _labelMyRanking;
	public UILabel _labelMyScore;
	public UILabel _labelPercent;
	
	public UIGrid _slotGrid;
	public UIScrollView scrollview;
	
	public EvriViaBossRanking_Slot _rankingSlot;
	
	
	/// <summary>
	/// Keyed by difficulty; filled only by successful server replies and never cleared here.
	/// </summary>
	private Dictionary<int, RankingList[]> _dicRankingList = new Dictionary<int, RankingList[]>();
	
	private List<EvriViaBossRanking_Slot> _list = new List<EvriViaBossRanking_Slot>();
	private List<EvriViaBossRanking_Slot> _listTemp = new List<EvriViaBossRanking_Slot>();
	
	/// <summary>
	/// Indexed by 0-based position: ranks 1 to 3 take these colors, and later ranks take _colorEtc.
	/// </summary>
	private Color[] _colorTop = new Color[]
	{
		new Color(255f/255f, 206f/255f, 56f/255f),
		new Color(233f/255f, 233f/255f, 233f/255f),
		new Color(212f/255f, 158f/255f, 101f/255f),
	};
	private Color[] _colorBot = new Color[]
	{
		new Color(205f/255f, 141f/255f, 79f/255f),
		new Color(179f/255f, 174f/255f, 168f/255f),
		new Color(161f/255f, 117f/255f, 87f/255f),
	};
	
	private Color _colorEtc = new Color(190f/255f, 161f/255f, 90f/255f);
	
	/// <summary>
	/// ?정렬
	/// </summary>
	private void Reposition()
	{
		//정렬
		_slotGrid.sorting = UIGrid.Sorting.Alphabetic; //정렬
		_slotGrid.onReposition = () =>
		{
			scrollview.ResetPosition();
		};
		_slotGrid.Reposition();
		_slotGrid.repositionNow = true; //바로 실행하도록
	}
	
	
	/// <summary>
	/// 랭킹 띄우기 
	/// </summary>
	private void OutputRanking(int difficulty)
	{
        //랭킹 구하기
        int myRank = EvriViaBossRanking.GetRanking(difficulty);
        string percent = EvriViaBossRanking.GetPercentage(difficulty);
        
        //점수 구하기
        int totalScore = DataManager.instance.UdBoss.GetSumScore(difficulty);
        
		//내 랭킹
        string myRankString = string.Format("{0}{1}", myRank.ToString(), LocalizationManager.GT_Etc("bossdungeon_ranking_text"));
        // When the percentage text is "-", all three labels show "-" instead of a rank and score.
        _labelMyRanking.text = (percent == "-") ? percent : myRankString;
        _labelMyScore.text = (percent == "-") ? percent : string.Format("{0}{1}", totalScore.ToString("N0"), LocalizationManager.GT_Etc("bossdungeon_score_text"));
        _labelPercent.text = percent;
	}
	
	//리스트 슬롯 그리기
	private void CreateRankingSlotList(int difficultyType)
	{
		//리스트 삭제
		DeleteRankingSlot();
		
		//이미 rankingListList 에 가지고 있음
		RankingList[] list = _dicRankingList[difficultyType];
				
		// Reads the cached list directly; callers invoke this only after that difficulty's entry
		// has been stored.
		EvriViaBossRanking_Slot evriviaRankingSlot = null;
        
        for (int i = 0; i < list.Length; i++)
        {
			int num = i;
			
			Color colorTop = _colorTop.Length > num ? _colorTop[num] : _colorEtc;
			Color colorBot = _colorBot.Length > num ? _colorBot[num] : _colorEtc;
            
            RankingList rankingList = list[i];
            
			evriviaRankingSlot = CreateRankingSlot(_slotGrid.gameObject);
			// Seven-digit zero-padded positions keep Alphabetic grid order equal to rank order.
			evriviaRankingSlot.name = string.Format("{0:0000000}", num);
			// The shown rank is position plus one, so the sort in ListTop100Boss decides it.
			evriviaRankingSlot.Set(rankingList.nickname, rankingList.guildname, i + 1, rankingList.unitId, rankingList.GetSumScore(difficultyType), colorTop, colorBot);
		}
		
		//정렬
		Reposition();
		
		// Scrolling is enabled only when there are more than five rows.
		scrollview.enabled = list.Length > 5;
	}
	
	//슬롯추가
	private EvriViaBossRanking_Slot CreateRankingSlot(GameObject goParent)
	{
		EvriViaBossRanking_Slot slot = null;

		// Reuses the last pooled row, or else instantiates the prefab under goParent; either way
		// the row is activated and tracked.
		if (_listTemp.Count != 0)
		{
			int index = _listTemp.Count - 1;
			slot = _listTemp[index];
			_listTemp.Remove(slot);
		}
		else
		{
			GameObject createSlot = NGUITools.AddChild (goParent, _rankingSlot.gameObject);               
			slot = createSlot.GetComponent<EvriViaBossRanking_Slot>();
			
		}

		//초기화
		if(!slot.gameObject.activeSelf)
			slot.gameObject.SetActive(true);
		
		_list.Add(slot);   
        
		return slot;
	}
	
	//슬롯삭제
	private void DeleteRankingSlot()
	{
		// Rows are hidden and pooled, never destroyed.
		for(int i=0; i<_list.Count; ++i)
		{
			_list[i].gameObject.SetActive(false);
			_listTemp.Add(_list[i]);
		}
		
		_list.Clear();
	}
	
	public override void InitData()
	{
		base.InitData();
		
		// Toggle 0 is hard, 1 normal and 2 easy, the reverse of the difficulty numbers.
		UIEventListener.Get(_toggle[0].gameObject).onClick = OnClickTabHard;
		UIEventListener.Get(_toggle[1].gameObject).onClick = OnClickTabNormal;
		UIEventListener.Get(_toggle[2].gameObject).onClick = OnClickTabEasy;

        int diff = Global.bossDungeondiffculty;
		for (int k = 0; k < _toggle.Length; ++k)
		{
			// Tab k is selected when k equals 3 minus the difficulty: difficulty 3 selects tab 0,
			// difficulty 1 selects tab 2.
			_toggle[k].Set(3 - diff == k, true);
		}
		
        // The player's own rank and score show at once; the list follows from the cache or the
        // reply, without a click sound.
        OutputRanking(diff);
		//랭킹 가져오기
        ListTop100Boss(diff, false);
	}
	
	/// <summary>
	/// 클릭 반영
	/// </summary>
	private void OnClickTabHard(GameObject go)
	{
		ListTop100Boss(3);
	}

	private void OnClickTabNormal(GameObject go)
	{
		ListTop100Boss(2);
	}

	private void OnClickTabEasy(GameObject go)
	{
		ListTop100Boss(1);
	}
	

	
	#region Network

    
    /// <summary>
    /// 100위 까지 리스트
    /// </summary>
    private void ListTop100Boss(int difficultyType, bool isSfx = true)
    {
        if (isSfx)
            SoundManager.PlaySFX("Snd_UI_Button_Click");

        // A cached difficulty is redrawn at once without a request.
        if (_dicRankingList.ContainsKey(difficultyType))
        {
            CreateRankingSlotList(difficultyType);
            OutputRanking(difficultyType);
        }
        else
        {
            NetworkManager.ListTop100Boss(DataManager.instance.UdUserInfo.sNo, difficultyType, (req, res) =>
            {
                var data = res.GetData<NetworkManager.ListTop100BossResult>();
                if (data.Code.Equals("0"))
                {
                    List<RankingList> list = new List<RankingList>(data.listTop100);
                    // Descending by this difficulty's summed score: with scores 100 and 300, the
                    // 300 entry comes first.
                    list.Sort((RankingList a, RankingList b) =>
                    {
                        return b.GetSumScore(difficultyType).CompareTo(a.GetSumScore(difficultyType));
                    });

                    // Stored and drawn under the difficulty the reply reports, while the cache
                    // check above uses the requested one.
                    _dicRankingList[data.difficultyType] = list.ToArray();
                    
                    CreateRankingSlotList(data.difficultyType);
                    OutputRanking(difficultyType);
                }
                else
                    NetworkManager.APIError(data.Code);
            });
        }
    }


	
	#endregion
}


/// <summary>
/// Refresh loads the boss image, name and timer text and dims the entry when closed;
/// SetSpriteSelect toggles its highlight.
/// </summary>
public class EvriViaBossDungeon_Slot : MonoBehaviour
{
	public int _npcId;

	//Raid 정보
    public GdBossDungeonList gdBossDungeonList;
	
	public UITexture _texture;
	
	public UILabel _labelName;
	public UILabel _labelEnterCnt;
	
	public UISprite _spriteGauge;
	public UISprite _spriteSelected;
	
	private string _timerText = string.Empty;
	//컨텐츠 정보에 따른 세팅
	public void Refresh(int idx, bool isOpen, string timer)
	{
        GdMonsterGroup monsterGroup =
            DataManager.instance.GdMonsterGroupInfo[gdBossDungeonList.monsterGroup];
        GdNpc bossData = monsterGroup.GetHeadNpc();
        string resource = LocalizationManager.GT_Npc(string.Format("{0}_img", bossData.id), 1);
        // Loads DungeonBoss/ plus the localized image name for the boss's NPC id. The as cast
        // yields null if nothing is found or the asset is not a Texture.
        _texture.mainTexture = Resources.Load(string.Format("DungeonBoss/{0}", resource)) as Texture;
		
		// Closed entries are drawn dark grey, and the gauge switches between its open and closed
		// colors.
		Color bodyColor = isOpen ? Color.white : new Color(0.3f, 0.3f, 0.3f);
		
        _labelName.text = bossData.name;
		_labelName.color = bodyColor;
		
		_timerText = timer;
		_labelEnterCnt.text = _timerText;
		
		// The highlight is cleared on every refresh, so CreateSlot selects the first slot only
		// after refreshing it.
		_spriteSelected.enabled = false;
        _spriteGauge.color = (isOpen) ? new Color(34f / 255f, 201f / 255f, 152f / 255f) : new Color(193f / 255f, 26f / 255f, 26f / 255f);
	}
	
	public void SetSpriteSelect(bool isEnabled)
	{
		_spriteSelected.enabled = isEnabled;
	}
}
