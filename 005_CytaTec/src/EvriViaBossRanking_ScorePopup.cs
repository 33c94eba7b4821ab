/*
 * Shows the player's boss dungeon results for one difficulty. That covers each dungeon's score,
 * boss name and face, plus the total score, rank and percentile. Toggle indexes map to
 * difficulties in reverse, as index = 3 - difficulty. Set takes the starting difficulty from
 * Global.bossDungeondiffculty, and a toggle click changes the difficulty and redraws through
 * SetUI. The rank and percentile come from the static values in EvriViaBossRanking.
 */
using UnityEngine;

public class EvriViaBossRanking_ScorePopup : MonoBehaviour
{
	public GameObject[] _goObj;

	public UIToggle[] _toggle;

	public UILabel _labelMyRanking;
	public UILabel _labelMyScore;
	public UILabel _labelPercent;

	int _difficulty = -1;

	void Start()
	{
		for(int i = 0; i < _toggle.Length; i++)
		{
			// The loop index is copied so each click handler captures its own value. The for
			// loop's variable is shared across iterations, so without the copy every handler would
			// see the final i.
			int idx = i;
			UIEventListener.Get(_toggle[i].gameObject).onClick = delegate(GameObject go) {
				OnChangeValue(idx);
			};
		}
	}

	void SetDifficulty()
	{
		_difficulty = Global.bossDungeondiffculty;

		for(int i = 0; i < _toggle.Length; i++)
		{
			// Only the toggle at index 3 - difficulty is switched on, so difficulty 1 selects
			// toggle 2.
			_toggle[i].Set((3 - _difficulty) == i, true);
		}
	}

	public void Set()
	{
		SetDifficulty();
		SetUI();
	}

	void SetUI()
	{
		gameObject.SetActive(true);
		GdBossDungeon gdBossDungeon = DataManager.instance.GdBossDungeonInfo[DataManager.instance.UdRaidInfo.bossId];
		int[] arrBossDungeonId = gdBossDungeon.GetDungeonList();

		// _goObj is indexed in step with the current raid boss's dungeon list. The score lookup
		// uses i + 1 because dungeon numbers there start at 1.
		for(int i = 0; i < arrBossDungeonId.Length; i++)
		{
			GdBossDungeonList gdBossDungeonList = GdBossDungeonList.GetBossDungeonList(arrBossDungeonId[i], _difficulty);
			SetObj(_goObj[i], DataManager.instance.UdBoss.GetScore(_difficulty, i + 1), gdBossDungeonList.monsterGroup);
		}

		int ranking = EvriViaBossRanking.GetRanking(_difficulty);
		string percent = EvriViaBossRanking.GetPercentage(_difficulty);
		int sumScore = DataManager.instance.UdBoss.GetSumScore(_difficulty);
		string strRanking = string.Format("{0}{1}", ranking.ToString(), LocalizationManager.GT_Etc("bossdungeon_ranking_text"));

		// A percentile of "-" means unranked, so the rank and total score also show "-".
		_labelMyRanking.text = percent == "-" ? percent : strRanking;
		_labelMyScore.text = percent == "-" ? percent : string.Format("{0}{1}", sumScore.ToString("N0"), LocalizationManager.GT_Etc("bossdungeon_score_text"));
		_labelPercent.text = percent;
	}

	void SetObj(GameObject goParent, int bossScore, int npcGroupId)
	{
		Transform child = null;
		UILabel label = null;

		// Each dungeon object must have children named Label_BossScore, Label_BossName and
		// Sprite_BossFace. The name and face come from the head NPC of the dungeon's monster
		// group.
		child = goParent.transform.FindChild("Label_BossScore");
		label = child.GetComponent<UILabel>();
		label.text = string.Format("{0}{1}", bossScore.ToString("N0"), LocalizationManager.GT_Etc("bossdungeon_score_text"));

		GdMonsterGroup gdMonsterGroup = DataManager.instance.GdMonsterGroupInfo[npcGroupId];
		GdNpc headNpc = gdMonsterGroup.GetHeadNpc();

		child = goParent.transform.FindChild("Label_BossName");
		label = child.GetComponent<UILabel>();
		label.text = headNpc.name;

		child = goParent.transform.FindChild("Sprite_BossFace");
		UI2DSprite sprite = child.GetComponent<UI2DSprite>();
		sprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(headNpc.iconName);
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
		SoundManager.PlaySFX("WindowClose");
	}

	void OnChangeValue(int idx)
	{
		SoundManager.PlaySFX("Snd_UI_Button_Click");
		// This is the inverse of the index mapping in SetDifficulty, so toggle 0 means difficulty
		// 3.
		_difficulty = 3 - idx;
		_toggle[idx].Set(true, true);
		SetUI();
	}
}
