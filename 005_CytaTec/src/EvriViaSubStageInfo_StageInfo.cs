/*
 * Fills a stage-detail panel for the selected sub-stage: its name, gold and exp rewards, stamina
 * cost, enemy list and power, a 3D preview of the lead enemy with its skills, drop items, booster
 * timers and play-option toggles. InitData runs Init, which clears old skill rows, hooks the close
 * button once and calls InitSubStageInfo. That method branches on Global.gameMode to pick the
 * quest data, then passes the enemy list, head npc and drop sets to the InitNpc*, InitDropSet and
 * option helpers. The stage index and the tooltip popup both come from the EvriViaSubStageInfo
 * panel, which is fetched from EvriViaUIManager on every access. Enemy and item slots are pooled
 * in lists and reused on each refresh, and Hide clears the skill rows and stops the
 * once-per-second booster refresh that InitBoosterInfo starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaSubStageInfo_StageInfo : EvriViaUI
{
	public UILabel nameLabel;

	public GameObject objHeroEnter;

	public UILabel heroEnterCountLabel;

	public UILabel weakenCountLabel;

	public UISprite weakenSprite;

	public UISprite rewardGoldSprite;

	public UISprite rewardExpSprite;

	public UILabel rewardGoldLabel;

	public UILabel rewardExpLabel;

	public GameObject objItemInfo;

	public UIGrid itemListGrid;

	public GameObject objEnemyInfo;

	public UIGrid enemyListGrid;

	public GameObject objAttackPowerEnemy;

	public UILabel spDungeonEnterLabel;

	public GameObject _goSkillInfo;

	public GameObject _goHeroSkillGrid;

	public GameObject _goBossSkillGrid;

	public GameObject _goSubQuestInfo;

	public GameObject _goBoosterInfo;

	public GameObject _goAutoSkill;

	public GameObject _goScenario;

	public GameObject _goPopup;

	public GameObject _goAutoQuest;

	public GameObject _goPlayOption;

	public GameObject _goSPDungeonEnter;

	public UIGrid gridPlayOption;

	public EvriViaDifficultyPopUp difficultyPopup;

	public EvriViaDifficultySelect difficultyInfo;

	public EvriViaDifficultyListBox diffcultyListBox;

	public UILabel _labelEnemyPower;

	public EvriViaSubStageInfo_IntrusionInfo intrusionInfo;

	/// <summary>
	/// Pooled drop-item slots, created under itemListGrid on demand and kept across refreshes;
	/// InitDropSet reuses them by index and deactivates those past the current count, so the list
	/// only grows.
	/// </summary>
	private List<InventoryItemSlot> _itemSlots = new List<InventoryItemSlot>();

	/// <summary>
	/// Pooled enemy slots under enemyListGrid, reused by index in InitNpcList; SelectEnemyEff walks
	/// this list to highlight the slot whose id matches the previewed npc.
	/// </summary>
	private List<EvriViaUnitSlot> _enemySlots = new List<EvriViaUnitSlot>();

	/// <summary>
	/// Stamina cost of the shown stage, copied from needStamina of the loaded quest data; it keeps
	/// its previous value when no quest data was loaded.
	/// </summary>
	private int _nNeedStamina;

	/// <summary>
	/// Counter tween currently writing the enemy power label; ChangeDiffculty removes it before
	/// starting a new one.
	/// </summary>
	private GoTween _tweenPower;

	/// <summary>
	/// Set only by InitBossEnterCount to the debuff cycle length and read by
	/// OnClickBossDungeonGuide for the guide text; stays 0 until a Suppress stage has been shown.
	/// </summary>
	private int bossDungeonMaxEnterCount;

	/// <summary>
	/// Guards InitAddEvent so the close-button click handler is assigned only on the first Init.
	/// </summary>
	private bool _isInit;

	/// <summary>
	/// The three toggles are looked up lazily in InitGameplayOptionInfo the first time their option
	/// is shown, so they are null until then and the properties below fall back to defaults.
	/// </summary>
	private UIToggle _toggleSkillAuto;

	private UIToggle _toggleScenario;

	private UIToggle _toggleQuestAuto;

	private bool _mainCam;

	/// <summary>
	/// Fetched from EvriViaUIManager on every access rather than cached; the stage ids and the
	/// description popup all go through this panel.
	/// </summary>
	private EvriViaSubStageInfo subStageInfo
	{
		get
		{
			return EvriViaUIManager.Inst.GetUI<EvriViaSubStageInfo>(EvriViaUIManager.Kind.SubStageInfo);
		}
	}

	private string _stageID
	{
		get
		{
			return this.subStageInfo.StageID;
		}
	}

	private string _subStageIdx
	{
		get
		{
			return this.subStageInfo.SubStageIdx;
		}
	}

	public int needStamina
	{
		get
		{
			return this._nNeedStamina;
		}
	}

	public bool questRepeatAuto
	{
		get
		{
			// False while the auto-quest toggle has not been looked up yet.
			return (!(this._toggleQuestAuto != null)) ? false : this._toggleQuestAuto.value;
		}
	}

	public bool skillAuto
	{
		get
		{
			// Falls back to the saved user setting until the toggle exists, so callers get a value
			// even when the auto-skill option was never shown.
			return (!(this._toggleSkillAuto != null)) ? EvriViaUserSettings.skillAuto : this._toggleSkillAuto.value;
		}
	}

	public bool scenarioOn
	{
		get
		{
			return (!(this._toggleScenario != null)) ? EvriViaUserSettings.scenarioOn : this._toggleScenario.value;
		}
	}

	/// <summary>
	/// Removes the generated skill rows from both skill grids while keeping their Temp templates;
	/// Init calls this before rebuilding and Hide calls it when the panel closes.
	/// </summary>
	public void DeleteObj()
	{
		this.DeleteObject(this._goBossSkillGrid.transform);
		this.DeleteObject(this._goHeroSkillGrid.transform);
	}

	private void DeleteObject(Transform tParent)
	{
		Transform child = null;
		// Object.Destroy only takes effect at the end of the frame, so childCount and the child
		// indices stay stable while this loop runs. Children named Temp are the templates
		// InitNpcSkill clones, so they must be kept.
		for (int i = 0; i < tParent.childCount; i++)
		{
			child = tParent.GetChild(i);
			if (child.name == "Temp")
			{
				continue;
			}
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	public override void InitData()
	{
		base.InitData();
		this.Init();
	}

	public override void Hide()
	{
		base.Hide();
		// When the UI manager is tearing everything down, the skill rows and the booster repeat
		// are left untouched.
		if (EvriViaUIManager.Inst.isDestroying)
		{
			return;
		}
		this.DeleteObj();
		// Stops the once-per-second self-call that InitBoosterInfo schedules, so the booster
		// labels are not refreshed after the panel is hidden.
		if (base.IsInvoking("InitBoosterInfo"))
		{
			base.CancelInvoke("InitBoosterInfo");
		}
	}

	public override void Show()
	{
		bool wasShowing = base.isShowing;
		base.Show();
	}

	private void Init()
	{
		// Old skill rows are removed first, so the rebuild below does not stack new rows on the
		// leftovers.
		this.DeleteObj();
		if (!this._isInit)
		{
			this._isInit = true;
			this.InitAddEvent();
		}
		// Must run before the reset below, which overrides the value InitGameplayOptionInfo copied
		// into the auto-quest toggle.
		this.InitSubStageInfo(this._subStageIdx);
		if (this._toggleQuestAuto != null)
		{
			this._toggleQuestAuto.value = false;
		}
		if (this.difficultyPopup != null)
		{
			this.difficultyPopup.gameObject.SetActive(false);
		}
	}

	private void InitAddEvent()
	{
		Transform transform = null;
		// The panel needs a direct child named Obj_CloseBtn; its click goes to On_BtnEvent_Back.
		transform = base.gameObject.transform.FindChild("Obj_CloseBtn");
		UIEventListener.Get(transform.gameObject).onClick = new UIEventListener.VoidDelegate(this.On_BtnEvent_Back);
	}

	/// <summary>
	/// Highlights the enemy slot whose id equals npcId and clears the highlight on every other
	/// slot; called once the preview model has been created.
	/// </summary>
	private void SelectEnemyEff(int npcId)
	{
		for (int i = 0; i < this._enemySlots.Count; i++)
		{
			this._enemySlots[i].SelectSprite(npcId == this._enemySlots[i].id);
		}
	}

	/// <summary>
	/// The mode branches only gather data (the quest record as gdQuestBase, the enemy list, the
	/// head npc to preview, reward amounts and the random box set) and toggle which sections are
	/// visible. The shared code after them writes the name, rewards and stamina, then calls the
	/// helpers. Without a user sNo nothing is loaded: gdQuestBase stays null and npc keeps id 0, so
	/// only the booster, options, an empty drop list and the entry counter are refreshed.
	/// </summary>
	public void InitSubStageInfo(string subStageID)
	{
		GdQuestBase gdQuestBase = null;
		GdNpc npc = default(GdNpc);
		List<GdNpc> list = new List<GdNpc>();
		int randomDropSet = 0;
		int randomBoxSet = 0;
		bool doGdNpcOut = false;
		long rewardExp = 0L;
		long rewardGold = 0L;
		// Stays -1 on every path, so InitHeroEnterCount at the end hides objHeroEnter for every
		// mode except Suppress.
		int difficulty = -1;
		this._goSubQuestInfo.SetActive(false);
		this._labelEnemyPower.text = "0";
		if (this.intrusionInfo != null)
		{
			this.intrusionInfo.gameObject.SetActive(false);
		}
		GdBossDungeonList bossDungeonList = default(GdBossDungeonList);
		if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
		{
			if (Global.gameMode == GameMode.Quest)
			{
				GdQuest gdQuest = DataManager.instance.GdQuestInfo[subStageID];
				gdQuestBase = gdQuest;
				// A monsterGroup1 of 0 leaves the list empty and npc at id 0, so neither an enemy
				// grid nor a preview is built.
				if (gdQuest.monsterGroup1 > 0)
				{
					int lastMonsterGroup = gdQuest.GetLastMonsterGroup();
					list.AddRange(DataManager.instance.GdMonsterGroupInfo[gdQuest.monsterGroup1].gdNpcList);
					// Groups 2 and 3 are added only when round reaches 2 and 3 respectively. With
					// round 1 the list holds group 1 alone, and with round 3 it holds all three.
					if (gdQuest.round >= 2)
					{
						list.AddRange(DataManager.instance.GdMonsterGroupInfo[gdQuest.monsterGroup2].gdNpcList);
					}
					if (gdQuest.round >= 3)
					{
						list.AddRange(DataManager.instance.GdMonsterGroupInfo[gdQuest.monsterGroup3].gdNpcList);
					}
					// The power label shows only the last group's combat force, formatted with N0,
					// so 12345 appears with group separators as 12,345 in an English culture.
					this._labelEnemyPower.text = DataManager.instance.GdMonsterGroupInfo[lastMonsterGroup].GetCombatForce().ToString("N0");
					doGdNpcOut = true;
					// The head npc of the last group is the one previewed and whose skills are
					// listed.
					npc = DataManager.instance.GdMonsterGroupInfo[lastMonsterGroup].GetHeadNpc();
				}
				// Sub-quest rows are filled only in Quest mode; the other modes keep
				// _goSubQuestInfo hidden from the reset at the top.
				this.InitSubQuest(gdQuest);
				rewardExp = gdQuest.rewardUnitExp;
				rewardGold = gdQuest.rewardGold;
				randomBoxSet = gdQuest.randomDropSet;
				this.difficultyInfo.gameObject.SetActive(false);
				this.objEnemyInfo.SetActive(true);
				this.enemyListGrid.gameObject.SetActive(true);
				this.objHeroEnter.SetActive(false);
				this.objAttackPowerEnemy.SetActive(true);
				this.diffcultyListBox.gameObject.SetActive(false);
			}
			else if (Global.gameMode == GameMode.Daily)
			{
				GdDailyDungeon gdDailyDungeon = DataManager.instance.GdDailyDungeonInfo[Global.dailyDungeonID];
				gdQuestBase = gdDailyDungeon;
				if (gdDailyDungeon.monsterGroup1 > 0)
				{
					// Daily always adds all three groups without checking round, previews the head
					// npc of monsterGroup3, and takes the power value from GetLastMonsterGroup.
					list.AddRange(DataManager.instance.GdMonsterGroupInfo[gdDailyDungeon.monsterGroup1].gdNpcList);
					list.AddRange(DataManager.instance.GdMonsterGroupInfo[gdDailyDungeon.monsterGroup2].gdNpcList);
					list.AddRange(DataManager.instance.GdMonsterGroupInfo[gdDailyDungeon.monsterGroup3].gdNpcList);
					this._labelEnemyPower.text = DataManager.instance.GdMonsterGroupInfo[gdDailyDungeon.GetLastMonsterGroup()].GetCombatForce().ToString("N0");
					doGdNpcOut = true;
					npc = DataManager.instance.GdMonsterGroupInfo[gdDailyDungeon.monsterGroup3].GetHeadNpc();
				}
				this.difficultyInfo.gameObject.SetActive(false);
				this.objEnemyInfo.SetActive(false);
				this.enemyListGrid.gameObject.SetActive(true);
				this.objHeroEnter.SetActive(false);
				this.objAttackPowerEnemy.SetActive(true);
				this.diffcultyListBox.gameObject.SetActive(false);
				rewardExp = gdDailyDungeon.rewardUnitExp;
				rewardGold = gdDailyDungeon.rewardGold;
			}
			else if (Global.gameMode == GameMode.Suppress)
			{
				// Suppress data is looked up by boss id and difficulty. The power label is blanked
				// and the enemy grid hidden, so only the boss preview, name and entry counters
				// remain.
				bossDungeonList = GdBossDungeonList.GetBossDungeonList(Global.bossDungeonId, Global.bossDungeondiffculty);
				gdQuestBase = bossDungeonList;
				if (bossDungeonList.monsterGroup > 0)
				{
					list.AddRange(DataManager.instance.GdMonsterGroupInfo[bossDungeonList.monsterGroup].gdNpcList);
					this._labelEnemyPower.text = string.Empty;
					doGdNpcOut = true;
					npc = DataManager.instance.GdMonsterGroupInfo[bossDungeonList.monsterGroup].GetHeadNpc();
				}
				this.objEnemyInfo.SetActive(false);
				this.enemyListGrid.gameObject.SetActive(false);
				this.objHeroEnter.SetActive(true);
				this.objAttackPowerEnemy.SetActive(false);
				this.difficultyInfo.gameObject.SetActive(false);
				// Shows the head npc's name here; a non-empty questNameKey replaces it further
				// down.
				this.nameLabel.text = npc.name;
				this.diffcultyListBox.gameObject.SetActive(true);
				this.diffcultyListBox.Set();
				rewardExp = bossDungeonList.rewardUnitExp;
				rewardGold = bossDungeonList.rewardGold;
				// The debuff grows by one step per full debuffCycle entries and is capped at
				// debuffMaxCount. Example: 7 entries with a cycle of 3 and a max of 5 give 7 / 3 =
				// 2 steps, and a debuffAttRate of 500 then gives 2 * 500 * 0.0001 = 0.1.
				int count = DataManager.instance.UdBoss.GetCount(Global.bossDungeondiffculty, Global.bossIdx);
				int debuffCount = 0;
				if (count != 0)
				{
					debuffCount = count / bossDungeonList.debuffCycle;
				}
				if (debuffCount > bossDungeonList.debuffMaxCount)
				{
					debuffCount = bossDungeonList.debuffMaxCount;
				}
				// These globals are written as a side effect of showing the panel, so they hold
				// the values of the last Suppress stage displayed.
				Global.bossDungeonAtkReductionRate = debuffCount * bossDungeonList.debuffAttRate * 0.0001f;
				Global.bossDungeonDefReductionRate = debuffCount * bossDungeonList.debuffDefRate * 0.0001f;
			}
			else if (Global.gameMode == GameMode.Intrusion)
			{
				// Intrusion takes the boss from the user's intrusion record rather than from a
				// monster group, so no enemy list is built.
				bossDungeonList = DataManager.instance.GdBossDungeonListInfo[Global.intrusionId];
				gdQuestBase = bossDungeonList;
				UdIntrusion udIntrusionInfo = DataManager.instance.UdIntrusionInfo;
				npc = DataManager.instance.GdNpcInfo[udIntrusionInfo.bossId];
				this.objEnemyInfo.SetActive(false);
				this.objAttackPowerEnemy.SetActive(false);
				this.enemyListGrid.gameObject.SetActive(false);
				this.diffcultyListBox.gameObject.SetActive(false);
				rewardExp = bossDungeonList.rewardUnitExp;
				rewardGold = bossDungeonList.rewardGold;
				this.intrusionInfo.gameObject.SetActive(true);
				// When intrusionInfo.Set returns false, the whole sub-stage panel is hidden and
				// the world button's intrusion component is started again; the rest of this method
				// still runs afterwards.
				if (!this.intrusionInfo.Set())
				{
					this.subStageInfo.Hide();
					EvriViaCtrlBtn ctrlBtn = EvriViaUIManager.Inst.GetUI<EvriViaCtrlBtn>(EvriViaUIManager.Kind.Obj_WorldButton);
					if (ctrlBtn != null && ctrlBtn.intrusion != null)
					{
						ctrlBtn.intrusion.Start();
					}
				}
				// This localized label replaces the npc name; a non-empty questNameKey below can
				// still overwrite it.
				this.nameLabel.text = LocalizationManager.GT_Etc("intrusion", false);
				doGdNpcOut = true;
			}
			else if (Global.gameMode == GameMode.EventDungeon)
			{
				// Follows the same data path as Quest without sub-quests, but objEnemyInfo starts
				// hidden; InitNpcList turns it back on when its filtered list is not empty.
				GdQuest gdQuest2 = DataManager.instance.GdQuestInfo[subStageID];
				gdQuestBase = gdQuest2;
				if (gdQuest2.monsterGroup1 > 0)
				{
					int lastMonsterGroup2 = gdQuest2.GetLastMonsterGroup();
					list.AddRange(DataManager.instance.GdMonsterGroupInfo[gdQuest2.monsterGroup1].gdNpcList);
					if (gdQuest2.round >= 2)
					{
						list.AddRange(DataManager.instance.GdMonsterGroupInfo[gdQuest2.monsterGroup2].gdNpcList);
					}
					if (gdQuest2.round >= 3)
					{
						list.AddRange(DataManager.instance.GdMonsterGroupInfo[gdQuest2.monsterGroup3].gdNpcList);
					}
					this._labelEnemyPower.text = DataManager.instance.GdMonsterGroupInfo[lastMonsterGroup2].GetCombatForce().ToString("N0");
					doGdNpcOut = true;
					npc = DataManager.instance.GdMonsterGroupInfo[lastMonsterGroup2].GetHeadNpc();
				}
				rewardExp = gdQuest2.rewardUnitExp;
				rewardGold = gdQuest2.rewardGold;
				randomBoxSet = gdQuest2.randomDropSet;
				this.difficultyInfo.gameObject.SetActive(false);
				this.objEnemyInfo.SetActive(false);
				this.enemyListGrid.gameObject.SetActive(true);
				this.objHeroEnter.SetActive(false);
				this.objAttackPowerEnemy.SetActive(true);
				this.diffcultyListBox.gameObject.SetActive(false);
			}
		}
		// Each reward icon and label appears only for an amount above 0, and the name is replaced
		// only by a non-empty questNameKey.
		if (gdQuestBase != null)
		{
			if (!string.IsNullOrEmpty(gdQuestBase.questNameKey))
			{
				this.nameLabel.text = gdQuestBase.questNameKey;
			}
			// itemDropSet becomes the first argument of InitDropSet, and the mode's randomDropSet
			// value, held in randomBoxSet, becomes the second, which adds the random box slot.
			randomDropSet = gdQuestBase.itemDropSet;
			NGUITools.SetActive(this.rewardGoldSprite.cachedGameObject, rewardGold > 0L);
			NGUITools.SetActive(this.rewardGoldLabel.cachedGameObject, rewardGold > 0L);
			NGUITools.SetActive(this.rewardExpSprite.cachedGameObject, rewardExp > 0L);
			NGUITools.SetActive(this.rewardExpLabel.cachedGameObject, rewardExp > 0L);
			if (rewardGold > 0L)
			{
				this.rewardGoldLabel.text = rewardGold.ToString("N0");
			}
			if (rewardExp > 0L)
			{
				this.rewardExpLabel.text = rewardExp.ToString("N0");
			}
			this._nNeedStamina = gdQuestBase.needStamina;
		}
		// Suppress and Intrusion skip the enemy grid even when the list has entries.
		if (list.Count > 0 && Global.gameMode != GameMode.Suppress && Global.gameMode != GameMode.Intrusion)
		{
			this.InitNpcList(list, npc);
		}
		// A default npc has id 0, so no preview or skill list is made when no enemy was found. On
		// every path above that sets npc, doGdNpcOut is also set to true, so the phased boss skill
		// layout is the one built.
		if (npc.id != 0)
		{
			this.InitNpcObj(npc, doGdNpcOut);
			this.InitNpcSkill(npc, doGdNpcOut);
		}
		this.InitBoosterInfo();
		this.InitGameplayOptionInfo();
		this.InitDropSet(randomDropSet, randomBoxSet);
		// Suppress shows entries within the current debuff cycle through InitBossEnterCount; the
		// other modes pass -1, which hides the counter.
		if (Global.gameMode == GameMode.Suppress)
		{
			int enterCount = DataManager.instance.UdBoss.GetCount(Global.bossDungeondiffculty, Global.bossIdx);
			this.InitBossEnterCount(enterCount, bossDungeonList);
		}
		else
		{
			this.InitHeroEnterCount(difficulty);
		}
	}

	/// <summary>
	/// Only the Daily branch loads data. In any other mode gdQuestBase stays null, npc keeps id 0
	/// and InitDropSet gets zeros, so the drop list is hidden and only the booster and options are
	/// refreshed. The difficulty argument only reaches difficultyInfo.Change, and the final call
	/// passes -1, which hides objHeroEnter. Unlike InitSubStageInfo, this method does not call
	/// DeleteObj first, and it pushes the new stamina cost into PartyManager.
	/// </summary>
	public void ChangeDiffculty(int difficulty)
	{
		GdQuestBase gdQuestBase = null;
		GdNpc npc = default(GdNpc);
		List<GdNpc> list = new List<GdNpc>();
		int randomDropSet = 0;
		int randomBoxSet = 0;
		bool doGdNpcOut = false;
		int heroEnterCount = -1;
		this._goSubQuestInfo.SetActive(false);
		this._labelEnemyPower.text = "0";
		if (Global.gameMode == GameMode.Daily)
		{
			GdDailyDungeon gdDailyDungeon = DataManager.instance.GdDailyDungeonInfo[Global.dailyDungeonID];
			gdQuestBase = gdDailyDungeon;
			randomDropSet = gdQuestBase.itemDropSet;
			if (gdDailyDungeon.monsterGroup1 > 0)
			{
				list.AddRange(DataManager.instance.GdMonsterGroupInfo[gdDailyDungeon.monsterGroup1].gdNpcList);
				list.AddRange(DataManager.instance.GdMonsterGroupInfo[gdDailyDungeon.monsterGroup2].gdNpcList);
				list.AddRange(DataManager.instance.GdMonsterGroupInfo[gdDailyDungeon.monsterGroup3].gdNpcList);
				this._labelEnemyPower.text = "0";
				int combatForce = DataManager.instance.GdMonsterGroupInfo[gdDailyDungeon.GetLastMonsterGroup()].GetCombatForce();
				if (this._tweenPower != null)
				{
					Go.removeTween(this._tweenPower);
				}
				// This tween counts up from the "0" set just above to the combat force. An earlier
				// tween is removed first so two tweens never write the label at once.
				this._tweenPower = Go.to(this._labelEnemyPower, 0.3f, new GoTweenConfig().setIsFrom().stringIntProp("text", combatForce, true, false, false, false));
				doGdNpcOut = true;
				npc = DataManager.instance.GdMonsterGroupInfo[gdDailyDungeon.monsterGroup3].GetHeadNpc();
			}
			this.difficultyInfo.gameObject.SetActive(true);
			this.difficultyInfo.Change(difficulty);
			this.objEnemyInfo.SetActive(false);
			this.nameLabel.text = gdQuestBase.questNameKey;
			this._nNeedStamina = gdQuestBase.needStamina;
			// Keeps the party screen's stamina display in step with the chosen difficulty; skipped
			// when GetUI returns null.
			PartyManager partyManager = EvriViaUIManager.Inst.GetUI<PartyManager>(EvriViaUIManager.Kind.PartyManager);
			if (partyManager != null)
			{
				partyManager.NeedStamina = this._nNeedStamina;
				partyManager.Output_Stamina();
			}
		}
		if (npc.id != 0)
		{
			this.InitNpcObj(npc, doGdNpcOut);
			this.InitNpcSkill(npc, doGdNpcOut);
		}
		this.InitBoosterInfo();
		this.InitGameplayOptionInfo();
		this.InitDropSet(randomDropSet, randomBoxSet);
		this.InitHeroEnterCount(heroEnterCount);
	}

	/// <summary>
	/// Example: with count 7, a debuffCycle of 3 and a debuffMaxCount of 2, the entry label reads 7
	/// % 3 = 1 as "1/3", the weaken count is min(7 / 3, 2) = 2 so its label reads "2/2", and the
	/// fill amount is 2 / 2 = 1.
	/// </summary>
	public void InitBossEnterCount(int count, GdBossDungeonList bossDungeonList)
	{
		int debuffCycle = bossDungeonList.debuffCycle;
		int debuffMaxCount = bossDungeonList.debuffMaxCount;
		this.bossDungeonMaxEnterCount = debuffCycle;
		this.heroEnterCountLabel.text = string.Format("{0}/{1}", count % debuffCycle, debuffCycle);
		int weakenCount = Mathf.Min(count / debuffCycle, debuffMaxCount);
		this.weakenCountLabel.text = string.Format("{0}/{1}", weakenCount, debuffMaxCount);
		this.weakenSprite.fillAmount = (float)weakenCount / (float)debuffMaxCount;
	}

	/// <summary>
	/// Shows remaining tries out of 3, never below zero: a count of 1 shows "2/3" and a count of 5
	/// gives remain -2, which shows "0/3". Any negative count hides objHeroEnter.
	/// </summary>
	public void InitHeroEnterCount(int count)
	{
		this.objHeroEnter.SetActive(count > -1);
		if (count > -1)
		{
			int remain = 3 - count;
			this.heroEnterCountLabel.text = string.Format("{0}/3", (remain <= 0) ? 0 : remain);
		}
	}

	/// <summary>
	/// Replaces the preview under Obj_NpcPos with a model of npc. The model loads asynchronously;
	/// the callback strips trails and particles, parents the model, makes the holder spinnable,
	/// darkens rim lighting, places and scales it by model name and starts its idle loop. isNpc is
	/// not read here.
	/// </summary>
	private void InitNpcObj(GdNpc npc, bool isNpc)
	{
		string objName = npc.objName;
		// The old preview model is destroyed before the new one is requested; Destroy is deferred
		// to frame end, so the loop indices stay valid.
		Transform parent = base.transform.Find("Obj_NpcPos");
		if (parent != null && parent.transform.childCount != 0)
		{
			for (int i = 0; i < parent.transform.childCount; i++)
			{
				UnityEngine.Object.Destroy(parent.transform.GetChild(i).gameObject);
			}
		}
		// Everything in this delegate runs when the model is ready, using npc, objName and parent
		// captured from this call.
		EvriViaObjectMaker.MakeEnemyAsync(npc, delegate(GameObject goObj)
		{
			EvriViaUIManager.Inst.HideLoadingIndicator();
			this.SelectEnemyEff(npc.id);
			if (goObj == null)
			{
				Debug.LogError(string.Format("Failed to create enemy object \"{0}\".", npc.objName));
			}
			else
			{
				// This tag is what SpinObject._targetTag is set to match below.
				goObj.tag = "Player";
				string childName = string.Empty;
				Transform transform = null;
				// For this exact model name only, direct children tagged Destruct are hidden in
				// the preview.
				if (objName == "BDb21_Bastet")
				{
					for (int j = 0; j < goObj.transform.childCount; j++)
					{
						transform = goObj.transform.GetChild(j);
						childName = transform.name;
						if (transform.tag == "Destruct")
						{
							transform.gameObject.SetActive(false);
						}
					}
				}
				// Any object whose name ends in trail, in any letter case, is turned off and every
				// particle system is stopped, so the preview shows no trails or running effects.
				Transform[] componentsInChildren = goObj.GetComponentsInChildren<Transform>();
				Transform[] array = componentsInChildren;
				foreach (Transform transform2 in array)
				{
					if (transform2.name.ToLower().EndsWith("trail"))
					{
						transform2.gameObject.SetActive(false);
					}
				}
				ParticleSystem[] componentsInChildren2 = goObj.GetComponentsInChildren<ParticleSystem>();
				ParticleSystem[] array2 = componentsInChildren2;
				foreach (ParticleSystem particleSystem in array2)
				{
					particleSystem.Stop(true);
				}
				if (parent != null)
				{
					// The holder's rotation is reset for each new model; SpinObject and the
					// capsule collider are added only if missing and then reused by later
					// previews.
					SceneManager.nParentTrans(goObj.gameObject, parent.gameObject);
				}
				parent.transform.localEulerAngles = Vector3.zero;
				SpinObject spinObject = parent.GetComponent<SpinObject>();
				if (spinObject == null)
				{
					spinObject = parent.gameObject.AddComponent<SpinObject>();
				}
				spinObject._camType = CameraType.UICamera;
				spinObject._targetTag = "Player";
				CapsuleCollider capsuleCollider = parent.GetComponent<CapsuleCollider>();
				if (capsuleCollider == null)
				{
					capsuleCollider = parent.gameObject.AddComponent<CapsuleCollider>();
				}
				capsuleCollider.height = 1f;
				capsuleCollider.center = Vector3.zero;
				capsuleCollider.radius = 0.5f;
				// Turns the model 190 degrees around the vertical axis.
				goObj.transform.localEulerAngles = new Vector3(0f, 190f, 0f);
				// Inactive renderers are included. Renderer.material returns a per-renderer
				// material instance, so the shared asset is left unchanged; shaders with either
				// _RimColor or _RimCol get a dark grey rim.
				Renderer[] componentsInChildren3 = goObj.GetComponentsInChildren<Renderer>(true);
				Renderer[] array3 = componentsInChildren3;
				foreach (Renderer renderer in array3)
				{
					Material material = renderer.material;
					if (material.HasProperty("_RimColor"))
					{
						material.SetColor("_RimColor", new Color(0.1f, 0.1f, 0.1f));
						renderer.material = material;
					}
					else if (material.HasProperty("_RimCol"))
					{
						material.SetColor("_RimCol", new Color(0.1f, 0.1f, 0.1f));
						renderer.material = material;
					}
				}
				// Default placement is scale 0.25 at y -0.5. Names are tested in order on the
				// lowercased objName and the first substring match wins, so a name containing both
				// ishila and khan uses the Ishila values. npcType 91 is checked only when no name
				// matched.
				float scale = 0.25f;
				Vector3 localPosition = new Vector3(0f, -0.5f, 0f);
				if (objName.ToLower().Contains("ancientgolem"))
				{
					localPosition = GlobalConstant.positionAncientGolem;
					scale = 0.2f;
				}
				else if (objName.ToLower().Contains("ishila"))
				{
					localPosition = GlobalConstant.positionIshila;
					scale = 0.25f;
				}
				else if (objName.ToLower().Contains("rochester"))
				{
					localPosition = GlobalConstant.positionRochester;
					scale = 0.25f;
				}
				else if (objName.ToLower().Contains("pinatubo"))
				{
					localPosition = GlobalConstant.positionPinatubo;
					scale = 0.25f;
				}
				else if (objName.ToLower().Contains("sylphid"))
				{
					localPosition = GlobalConstant.positionSylphid;
					scale = 0.25f;
				}
				else if (objName.ToLower().Contains("vermouth"))
				{
					localPosition = GlobalConstant.positionVermouth;
					scale = 0.25f;
				}
				else if (objName.ToLower().Contains("bastet"))
				{
					localPosition = GlobalConstant.positionBastet;
					scale = 0.25f;
				}
				else if (objName.ToLower().Contains("rosinante"))
				{
					localPosition = GlobalConstant.positionRosinante;
					scale = 0.25f;
				}
				else if (objName.ToLower().Contains("thanatos"))
				{
					localPosition = GlobalConstant.positionThanatos;
					scale = 0.25f;
				}
				else if (objName.ToLower().Contains("kramute"))
				{
					localPosition = GlobalConstant.positionKramute;
					scale = 0.25f;
				}
				else if (objName.ToLower().Contains("tigerlord"))
				{
					localPosition = GlobalConstant.positionTigerlord;
					scale = 0.25f;
				}
				else if (objName.ToLower().Contains("khan"))
				{
					localPosition = GlobalConstant.positionKhan;
					scale = 0.12f;
				}
				else if (npc.npcType == 91)
				{
					localPosition = GlobalConstant.positionBossDefault;
				}
				goObj.transform.localScale = Vector3.one * scale;
				goObj.transform.localPosition = localPosition;
				UnityEngine.Animation component = goObj.GetComponent<UnityEngine.Animation>();
				if (component != null)
				{
					component.wrapMode = WrapMode.Loop;
					AnimationClip clip = component.GetClip("idle_01");
					if (clip != null)
					{
						// Starts idle_01 at a random point within the clip: for a 2 s clip the
						// range runs from 0 to 2000, and dividing by 1000 gives 0 to 2 s, so
						// repeated previews do not all begin on the same frame.
						component["idle_01"].time = UnityEngine.Random.Range(0f, clip.length * 1000f) / 1000f;
						component.clip = clip;
					}
					component.Play();
					component.playAutomatically = true;
				}
			}
		}, null, true, true);
	}

	/// <summary>
	/// Builds the skill list for npc. With isNpc true, the boss grid gets one row per phase with
	/// icons and press tooltips; otherwise the hero grid gets one labelled slot per skill. In Quest
	/// mode the skill section is then shown only for npcType 91, and whenever it is shown the
	/// sub-quest section is hidden.
	/// </summary>
	private void InitNpcSkill(GdNpc npc, bool isNpc)
	{
		bool hasSkill = false;
		if (isNpc)
		{
			string[] array = null;
			if (npc.skillId != null)
			{
				// Boss skillId format: phases are separated by | and the skill ids within a phase
				// by commas. A null skillId yields no phases.
				array = npc.skillId.Split(new char[1]
				{
					'|'
				});
			}
			else
			{
				array = new string[0];
			}
			this._goBossSkillGrid.SetActive(true);
			this._goHeroSkillGrid.SetActive(false);
			Transform transform = this._goBossSkillGrid.transform.FindChild("Temp");
			Transform child = null;
			// Clears earlier phase rows but keeps the Temp template; because Destroy is deferred,
			// those rows stay in the hierarchy until the frame ends.
			for (int i = 0; i < this._goBossSkillGrid.transform.childCount; i++)
			{
				child = this._goBossSkillGrid.transform.GetChild(i);
				if (!child.Equals(transform))
				{
					UnityEngine.Object.Destroy(child.gameObject);
				}
			}
			for (int j = 0; j < array.Length; j++)
			{
				string[] array2 = array[j].Split(new char[1]
				{
					','
				});
				// A phase whose first id is "0" is skipped, but j still counts it, so for
				// "0|101,102" the only row is labelled "2 Phase".
				if (array2.Length == 0 || array2[0].Equals("0"))
				{
					continue;
				}
				GameObject gameObject = NGUITools.AddChild(this._goBossSkillGrid, transform.gameObject);
				gameObject.SetActive(true);
				Transform transform2 = gameObject.transform.FindChild("Obj_SkillGrid");
				Transform transform3 = transform2.FindChild("Temp");
				UILabel component = gameObject.transform.FindChild("Label_Phase").GetComponent<UILabel>();
				component.text = string.Format("{0} Phase", j + 1);
				for (int k = 0; k < array2.Length; k++)
				{
					int key = 0;
					if (!int.TryParse(array2[k], out key))
					{
						Debug.LogError(string.Format("SkillNumber Error! {0}", array2[k]));
						continue;
					}
					EvriViaSkill evriViaSkill = default(EvriViaSkill);
					if (!Global.skillTriggerData.TryGetValue(key, out evriViaSkill))
					{
						Debug.LogError(string.Format("KeyValue Error! {0}", array2[k]));
						continue;
					}
					// Skills whose name starts with @ get no icon and do not count toward
					// hasSkill.
					if (evriViaSkill.GetName()[0].ToString() == "@")
					{
						continue;
					}
					hasSkill = true;
					gameObject = NGUITools.AddChild(transform2.gameObject, transform3.gameObject);
					gameObject.SetActive(true);
					// OnPressBossskill strips the Obj_ prefix from this name to recover the skill
					// id when the icon is pressed.
					gameObject.name = string.Format("Obj_{0}", array2[k]);
					gameObject.transform.localScale = transform3.localScale;
					Transform transform4 = gameObject.transform.FindChild("Sprite_SkillImage");
					UI2DSprite component2 = transform4.GetComponent<UI2DSprite>();
					component2.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(evriViaSkill.iconName);
					UIButton componentInChildren = gameObject.GetComponentInChildren<UIButton>();
					if (componentInChildren != null)
					{
						componentInChildren.normalSprite = evriViaSkill.iconName;
					}
					UIEventListener.Get(gameObject).onPress = new UIEventListener.BoolDelegate(this.OnPressBossskill);
				}
				// repositionNow lays out the grid on its next update, after the new children
				// exist.
				transform2.GetComponent<UIGrid>().repositionNow = true;
			}
			this._goBossSkillGrid.GetComponent<UIGrid>().repositionNow = true;
		}
		else
		{
			this._goHeroSkillGrid.SetActive(true);
			this._goBossSkillGrid.SetActive(false);
			// Here skillId is split by commas only, and entries equal to "0" are skipped. Existing
			// children are not removed in this branch; DeleteObj does that when Init or Hide runs.
			string[] array3 = npc.skillId.Split(new char[1]
			{
				','
			});
			Transform transform5 = this._goHeroSkillGrid.transform.FindChild("Temp");
			for (int l = 0; l < array3.Length; l++)
			{
				if (!(array3[l] == "0"))
				{
					EvriViaSkill evriViaSkill2 = default(EvriViaSkill);
					if (!Global.skillTriggerData.TryGetValue(Convert.ToInt32(array3[l]), out evriViaSkill2))
					{
						Debug.LogError(string.Format("KeyValue Error! {0}", array3[l]));
						continue;
					}
					hasSkill = true;
					GameObject gameObject2 = NGUITools.AddChild(this._goHeroSkillGrid, transform5.gameObject);
					gameObject2.SetActive(true);
					gameObject2.name = string.Format("Obj_{0}", array3[l]);
					Transform transform6 = gameObject2.transform.FindChild("Label");
					UILabel component3 = transform6.GetComponent<UILabel>();
					component3.text = evriViaSkill2.GetName();
					transform6 = gameObject2.transform.FindChild("Obj_SkillSlot/Sprite_SkillImage");
					UI2DSprite component4 = transform6.GetComponent<UI2DSprite>();
					component4.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(evriViaSkill2.iconName);
					transform6 = gameObject2.transform.FindChild("Obj_SkillSlot");
					// The press listener sits on Obj_SkillSlot, so OnPressHeroSkill reads the
					// skill id from its parent's Obj_ name.
					UIEventListener.Get(transform6.gameObject).onPress = new UIEventListener.BoolDelegate(this.OnPressHeroSkill);
				}
			}
			this._goHeroSkillGrid.GetComponent<UIGrid>().repositionNow = true;
		}
		// In Quest mode the skill section needs npcType 91 even when skills were found.
		if (Global.gameMode == GameMode.Quest)
		{
			hasSkill = (hasSkill && npc.npcType == 91);
		}
		this._goSkillInfo.SetActive(hasSkill);
		// Skill info and sub-quest info are never left visible together; the skill section wins.
		if (hasSkill)
		{
			this._goSubQuestInfo.SetActive(false);
		}
	}

	/// <summary>
	/// Filters the gathered npcs into unique entries and writes them into pooled slots, then sorts
	/// the grid by slot name so the head npc comes first. Extra pooled slots are hidden rather than
	/// destroyed.
	/// </summary>
	private void InitNpcList(List<GdNpc> gdNpcList, GdNpc head)
	{
		DataManager instance = DataManager.instance;
		EvriViaUnitSlot evriViaUnitSlot = EvriViaResourceManager.Load<EvriViaUnitSlot>("UI/Battle/Obj_EnemySlot");
		List<GdNpc> list = new List<GdNpc>();
		for (int i = 0; i < gdNpcList.Count; i++)
		{
			GdNpc gdNpc = gdNpcList[i];
			// npcType 3 entries are always left out, and a repeat of an id already kept is
			// dropped, so each id appears once in first-seen order.
			bool isNew = gdNpc.npcType != 3;
			for (int j = 0; j < list.Count; j++)
			{
				GdNpc gdNpc2 = list[j];
				int id = gdNpc2.id;
				GdNpc gdNpc3 = gdNpcList[i];
				if (id == gdNpc3.id)
				{
					isNew = false;
					break;
				}
			}
			if (isNew)
			{
				list.Add(gdNpcList[i]);
			}
		}
		int slotIndex = 0;
		int slotCount = Mathf.Max(this._enemySlots.Count, list.Count);
		while (slotIndex < slotCount)
		{
			if (slotIndex < list.Count)
			{
				GdNpc gdNpc4 = list[slotIndex];
				EvriViaUnitSlot evriViaUnitSlot2 = null;
				if (slotIndex < this._enemySlots.Count)
				{
					evriViaUnitSlot2 = this._enemySlots[slotIndex];
				}
				else
				{
					evriViaUnitSlot2 = NGUITools.AddChild(this.enemyListGrid.gameObject, evriViaUnitSlot.gameObject).GetComponent<EvriViaUnitSlot>();
					evriViaUnitSlot2.SetSize(100);
					this._enemySlots.Add(evriViaUnitSlot2);
				}
				// Names drive the alphabetic sort: npcType 1 gives "npc(#999,id)" and npcType 91
				// gives "npc(#909,id)", so higher types sort earlier, while the head npc gets
				// "#000" and sorts first.
				evriViaUnitSlot2.name = string.Format("npc(#{0:000},{1})", 1000 - gdNpc4.npcType, gdNpc4.id);
				if (head.id == gdNpc4.id)
				{
					evriViaUnitSlot2.name = string.Format("npc(#{0:000},{1})", 0, gdNpc4.id);
				}
				NGUITools.SetActive(evriViaUnitSlot2.gameObject, true);
				evriViaUnitSlot2.Set(gdNpc4, 0);
				evriViaUnitSlot2.SetSize(85);
				evriViaUnitSlot2.showsLevel = false;
				evriViaUnitSlot2.button.isEnabled = false;
				evriViaUnitSlot2.Refresh();
				// Stored as the slot's action; when run, it rebuilds the preview from the slot's
				// id at that moment.
				evriViaUnitSlot2.action = delegate
				{
					this.InitNpcObj(DataManager.instance.GdNpcInfo[evriViaUnitSlot2.id], true);
				};
			}
			else
			{
				NGUITools.SetActive(this._enemySlots[slotIndex].gameObject, false);
			}
			slotIndex++;
		}
		this.enemyListGrid.sorting = UIGrid.Sorting.Alphabetic;
		this.enemyListGrid.hideInactive = true;
		this.enemyListGrid.repositionNow = true;
		// Once the grid has laid out, the parent scroll view is reset to its start; the grid's
		// parent must carry a UIScrollView.
		this.enemyListGrid.onReposition = delegate
		{
			this.enemyListGrid.transform.parent.GetComponent<UIScrollView>().ResetPosition();
		};
		// The enemy section is shown only when at least one npc was kept.
		NGUITools.SetActive(this.objEnemyInfo, list.Count > 0);
	}

	/// <summary>
	/// Shows up to three sub-quests of the quest, each with its name and a check mark when cleared;
	/// without sub-quests the section is hidden. The Obj_QuestList child is optional.
	/// </summary>
	private void InitSubQuest(GdQuest gdQuest)
	{
		GdQuestSub[] gdQuestSubs = DataManager.instance.GetGdQuestSubs(gdQuest.id);
		if (gdQuestSubs.Length == 0)
		{
			this._goSubQuestInfo.SetActive(false);
			return;
		}
		this._goSubQuestInfo.SetActive(true);
		Transform transform = this._goSubQuestInfo.transform.Find("Obj_QuestList");
		if (transform == null)
		{
			return;
		}
		// At most three rows, Obj_Q_01 to Obj_Q_03; rows past the sub-quest count are hidden, and
		// sub-quests beyond the third are not shown.
		for (int i = 0; i < 3; i++)
		{
			Transform transform2 = transform.Find(string.Format("Obj_Q_{0:00}", i + 1));
			if (transform2 != null)
			{
				bool hasSubQuest = gdQuestSubs.Length > i;
				transform2.gameObject.SetActive(hasSubQuest);
				if (hasSubQuest)
				{
					Transform transform3 = transform2.Find("Sprite_Check");
					// A sub-quest counts as cleared when the user record returned for it has a
					// non-zero questSubId.
					bool isCleared = DataManager.instance.GetUdQuestSub(gdQuest.id, gdQuestSubs[i].id).questSubId != 0;
					if (transform3 != null)
					{
						transform3.gameObject.SetActive(isCleared);
					}
					Transform transform4 = transform2.Find("Label_Text");
					if (transform4 != null)
					{
						UILabel component = transform4.GetComponent<UILabel>();
						if (component != null)
						{
							component.text = gdQuestSubs[i].subQuestName;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// In Quest mode, shows the exp and gold booster rows with their multipliers and remaining
	/// time, or the booster shop button when neither is active; other modes hide the section.
	/// </summary>
	public void InitBoosterInfo()
	{
		if (Global.gameMode == GameMode.Quest)
		{
			UdBooster udBoosterInfo = DataManager.instance.UdBoosterInfo;
			this._goBoosterInfo.SetActive(true);
			Transform transform = this._goBoosterInfo.transform.Find("Obj_Grid");
			Transform transform2 = transform.Find("Obj_1_EXP");
			transform2.gameObject.SetActive(udBoosterInfo.expBooster > 0);
			if (transform2.gameObject.activeSelf)
			{
				Transform transform3 = transform2.Find("Label");
				// The stored multiplier is divided by 10000 before it is put into the localized
				// multiplier pattern, so a stored 20000 shows as 2.
				transform3.GetComponent<UILabel>().text = string.Format("{0}{1}", LocalizationManager.GT_Etc("booster_item_41", false), string.Format(LocalizationManager.GT_Etc("booster_multiplier", false), udBoosterInfo.expBooster / 10000));
				transform3 = transform2.Find("Sprite_Back/Label_Number");
				// The remaining time is the booster's end timestamp minus currentDate, passed to
				// getTime as a float.
				transform3.GetComponent<UILabel>().text = GlobalFunc.GetInstance().getTime(-(float)(EvriViaUserPointManager.currentDate - EvriViaUserPointManager.GetTimestamp(udBoosterInfo.expBoosterTime)));
			}
			Transform transform4 = transform.Find("Obj_2_Gold");
			transform4.gameObject.SetActive(udBoosterInfo.goldBooster > 0);
			if (transform4.gameObject.activeSelf)
			{
				Transform transform5 = transform4.Find("Label");
				transform5.GetComponent<UILabel>().text = string.Format("{0}{1}", LocalizationManager.GT_Etc("booster_item_42", false), string.Format(LocalizationManager.GT_Etc("booster_multiplier", false), udBoosterInfo.goldBooster / 10000));
				transform5 = transform4.Find("Sprite_Back/Label_Number");
				transform5.GetComponent<UILabel>().text = GlobalFunc.GetInstance().getTime(-(float)(EvriViaUserPointManager.currentDate - EvriViaUserPointManager.GetTimestamp(udBoosterInfo.goldBoosterTime)));
			}
			transform.GetComponent<UIGrid>().Reposition();
			GameObject gameObject = this._goBoosterInfo.transform.Find("Button_Booster").gameObject;
			// The shop button appears only when both boosters are 0; its click plays a sound and
			// opens the Booster UI.
			gameObject.gameObject.SetActive(udBoosterInfo.goldBooster == 0 && udBoosterInfo.expBooster == 0);
			UIEventListener.Get(gameObject).onClick = delegate
			{
				SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
				EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Booster, true);
			};
			// The first call in Quest mode schedules this method every second so the time labels
			// tick down; later calls, including the repeats, see IsInvoking true and add no second
			// schedule. A repeat running outside Quest mode only hides the section, and Hide
			// cancels the schedule.
			if (!base.IsInvoking("InitBoosterInfo"))
			{
				base.InvokeRepeating("InitBoosterInfo", 0f, 1f);
			}
		}
		else
		{
			this._goBoosterInfo.SetActive(false);
		}
	}

	/// <summary>
	/// Chooses which play options to show for the mode, fills the daily entry counter, and on first
	/// display caches each toggle and attaches its click sound. Each call copies the saved settings
	/// back into the toggles.
	/// </summary>
	public void InitGameplayOptionInfo()
	{
		bool showAutoSkill = false;
		bool showScenario = false;
		bool showPlayOption = false;
		bool showSpDungeonEnter = false;
		if (Global.gameMode == GameMode.Quest)
		{
			UdQuest udQuest = DataManager.instance.GetUdQuest(Convert.ToInt32(this._subStageIdx));
			showAutoSkill = true;
			// The scenario option needs at least one clear and a scenario setting for this quest
			// whose id is not 0.
			showScenario = (udQuest.clearCount > 0 && DataManager.instance.GdScenarioSettingInfo[udQuest.questId].id != 0);
			showPlayOption = true;
		}
		else if (Global.gameMode == GameMode.EventDungeon)
		{
			UdEventDungeon udEventdungeon = DataManager.instance.GetUdEventdungeon(Convert.ToInt32(this._subStageIdx));
			showAutoSkill = true;
			showScenario = (udEventdungeon.clearCount > 0 && DataManager.instance.GdScenarioSettingInfo[udEventdungeon.dungeonId].id != 0);
			showPlayOption = true;
		}
		else if (Global.gameMode == GameMode.Daily)
		{
			// Daily mode shows only the play counter, written as playCount/maxPlayCount from the
			// daily dungeon record.
			int playCount = 0;
			int maxPlayCount = 0;
			GdDailyDungeon gdDailyDungeon = DataManager.instance.GdDailyDungeonInfo[Global.GetModeStageID(GameMode.Daily)];
			gdDailyDungeon.GetPlayCount(out playCount, out maxPlayCount);
			this.spDungeonEnterLabel.text = string.Format("{0}/{1}", playCount, maxPlayCount);
			showSpDungeonEnter = true;
		}
		this._goAutoSkill.SetActive(showAutoSkill);
		if (this._goAutoQuest != null)
		{
			this._goAutoQuest.SetActive(false);
		}
		this._goScenario.SetActive(showScenario);
		// The play-option block needs Quest or EventDungeon mode and at least one of its two
		// toggles visible.
		this._goPlayOption.SetActive(showPlayOption && (showAutoSkill || showScenario));
		this._goSPDungeonEnter.SetActive(showSpDungeonEnter);
		if (this.gridPlayOption != null)
		{
			this.gridPlayOption.Reposition();
			this.gridPlayOption.repositionNow = true;
		}
		if (showAutoSkill)
		{
			// Toggles and their click handlers are set up once; later calls only copy the saved
			// settings back in, discarding any change not saved to EvriViaUserSettings.
			if (this._toggleSkillAuto == null)
			{
				this._toggleSkillAuto = this._goAutoSkill.GetComponent<UIToggle>();
				UIEventListener.Get(this._goAutoSkill).onClick = delegate
				{
					SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
				};
			}
			if (this._toggleSkillAuto != null)
			{
				this._toggleSkillAuto.value = EvriViaUserSettings.skillAuto;
			}
			if (this._goAutoQuest != null && this._toggleQuestAuto == null)
			{
				this._toggleQuestAuto = this._goAutoQuest.GetComponent<UIToggle>();
				UIEventListener.Get(this._goAutoQuest).onClick = delegate
				{
					// On click, Global.autoQuestRepeat follows the toggle's current value.
					Global.autoQuestRepeat = this._toggleQuestAuto.value;
					SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
				};
			}
			if (this._toggleQuestAuto != null)
			{
				// Seeded from EvriViaUserSettings.skillAuto; Init then sets it to false after
				// InitSubStageInfo returns.
				this._toggleQuestAuto.value = EvriViaUserSettings.skillAuto;
			}
		}
		if (showScenario)
		{
			if (this._toggleScenario == null)
			{
				this._toggleScenario = this._goScenario.GetComponent<UIToggle>();
				UIEventListener.Get(this._goScenario).onClick = delegate
				{
					SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
				};
			}
			if (this._toggleScenario != null)
			{
				this._toggleScenario.value = EvriViaUserSettings.scenarioOn;
			}
		}
	}

	/// <summary>
	/// Fills the pooled item slots with the entries of drop set dropSetId, then adds one random-box
	/// slot when randomDropSet is not 0. Every press shows a description popup and every release
	/// hides it. Slots not used this time are deactivated.
	/// </summary>
	private void InitDropSet(int dropSetId, int randomDropSet)
	{
		NGUITools.SetActive(this.objItemInfo, dropSetId != 0);
		InventoryItemSlot inventoryItemSlot = EvriViaResourceManager.Load<InventoryItemSlot>("UI/Icon/Obj_AllIcon");
		int slotIndex = 0;
		if (dropSetId != 0)
		{
			DataManager instance = DataManager.instance;
			GdDropSet[] gdDropSets = instance.GetGdDropSets(dropSetId);
			GdDropSet[] array = gdDropSets;
			for (int i = 0; i < array.Length; i++)
			{
				string itemName = string.Empty;
				string itemDesc = string.Empty;
				string itemComment = string.Empty;
				GdDropSet gdDropSet = array[i];
				InventoryItemSlot inventoryItemSlot2 = null;
				if (i < this._itemSlots.Count)
				{
					inventoryItemSlot2 = this._itemSlots[i];
				}
				else
				{
					inventoryItemSlot2 = NGUITools.AddChild(this.itemListGrid.gameObject, inventoryItemSlot.gameObject).GetComponent<InventoryItemSlot>();
					inventoryItemSlot2.SetSize(50);
					this._itemSlots.Add(inventoryItemSlot2);
				}
				bool isVisible = true;
				// dropType 1 and 6 read GdItemInfo, 2 reads GdEquipInfo, 4 always uses the item
				// with id 1, and any other type hides the slot. A looked-up record with id 0 also
				// hides it.
				if (gdDropSet.dropType == 1 || gdDropSet.dropType == 6)
				{
					GdItem gdItem = instance.GdItemInfo[gdDropSet.dropId];
					isVisible = (gdItem.id != 0);
					// For itemType 6 the slot is hidden when the user already has a scroll record
					// with the same id.
					if (gdItem.itemType == 6)
					{
						UdScroll udScroll = DataManager.instance.GetUdScroll(gdItem.id);
						if (udScroll.scrollId == gdItem.id)
						{
							isVisible = false;
						}
					}
					if (isVisible)
					{
						inventoryItemSlot2.SetItem(gdItem, -1, false);
						itemName = gdItem.name;
						itemDesc = gdItem.description;
						// Test builds add the id to the popup comment; other builds leave it
						// empty.
						itemComment = ((!EvriViaConfiguration.isTestBuild) ? string.Empty : ("id : " + gdItem.id));
					}
				}
				else if (gdDropSet.dropType == 2)
				{
					GdEquip gdEquip = instance.GdEquipInfo[gdDropSet.dropId];
					isVisible = (gdEquip.id != 0);
					if (isVisible)
					{
						inventoryItemSlot2.SetItem(gdEquip, 0, false, 0, false);
						itemName = gdEquip.equipName;
						itemComment = ((!EvriViaConfiguration.isTestBuild) ? string.Empty : ("id : " + gdEquip.id));
					}
				}
				else if (gdDropSet.dropType == 4)
				{
					GdItem gdItem2 = instance.GdItemInfo[1];
					isVisible = (gdItem2.id != 0);
					inventoryItemSlot2.SetItem(gdItem2, -1, false);
					isVisible = (gdItem2.id != 0);
					itemName = gdItem2.name;
					itemDesc = gdItem2.description;
					itemComment = ((!EvriViaConfiguration.isTestBuild) ? string.Empty : ("id : " + gdItem2.id));
				}
				else
				{
					isVisible = false;
				}
				// Names carry the zero-padded slot index, so alphabetic sorting keeps drop-set
				// order: slot 2 holding drop 501 becomes "item(#002,501)". Hidden slots still use
				// up an index.
				inventoryItemSlot2.name = string.Format("item(#{0:000},{1})", slotIndex, gdDropSet.dropId);
				NGUITools.SetActive(inventoryItemSlot2.gameObject, isVisible);
				if (isVisible)
				{
					// The lambdas capture this iteration's strings and slot. Hidden slots get no
					// new handler and keep whatever was assigned earlier.
					inventoryItemSlot2.onPress = delegate
					{
						this.subStageInfo.ShowDescPopup(itemName, itemDesc, itemComment, inventoryItemSlot2.transform);
					};
					inventoryItemSlot2.onRelease = delegate
					{
						this.subStageInfo.HideDescPopup();
					};
				}
				slotIndex++;
			}
		}
		// The random box takes the index after the last drop entry, so it sorts last.
		if (randomDropSet != 0)
		{
			string itemName2 = LocalizationManager.GT_Etc("randombox", false);
			string descKeyword = LocalizationManager.GT_Etc("randombox_desc", false);
			string empty = string.Empty;
			InventoryItemSlot inventoryItemSlot3 = null;
			if (slotIndex < this._itemSlots.Count)
			{
				inventoryItemSlot3 = this._itemSlots[slotIndex];
			}
			else
			{
				inventoryItemSlot3 = NGUITools.AddChild(this.itemListGrid.gameObject, inventoryItemSlot.gameObject).GetComponent<InventoryItemSlot>();
				inventoryItemSlot3.SetSize(50);
				this._itemSlots.Add(inventoryItemSlot3);
			}
			inventoryItemSlot3.name = string.Format("item(#{0:000},{1})", slotIndex, randomDropSet);
			inventoryItemSlot3.SetRandomBox(randomDropSet);
			NGUITools.SetActive(inventoryItemSlot3.gameObject, true);
			inventoryItemSlot3.onPress = delegate
			{
				this.subStageInfo.ShowDescPopup(itemName2, descKeyword, empty, inventoryItemSlot3.transform);
			};
			inventoryItemSlot3.onRelease = delegate
			{
				this.subStageInfo.HideDescPopup();
			};
			slotIndex++;
		}
		// Pooled slots beyond those used this time are deactivated rather than destroyed.
		for (int j = slotIndex; j < this._itemSlots.Count; j++)
		{
			this._itemSlots[j].gameObject.SetActive(false);
		}
		// Sorting and the scroll reset are set up only when at least one source exists; with
		// neither, objItemInfo is already hidden.
		if (dropSetId != 0 || randomDropSet != 0)
		{
			this.itemListGrid.sorting = UIGrid.Sorting.Alphabetic;
			this.itemListGrid.hideInactive = true;
			this.itemListGrid.repositionNow = true;
			this.itemListGrid.onReposition = delegate
			{
				this.itemListGrid.transform.parent.GetComponent<UIScrollView>().ResetPosition();
			};
		}
	}

	/// <summary>
	/// Looks up the skill by the numeric id text and shows its name, level-1 explanation and dialog
	/// in the parent panel's popup, anchored at go when it is not null; an unknown id is only
	/// logged.
	/// </summary>
	private void OutputSkillTooltip(GameObject go, string idx)
	{
		EvriViaSkill evriViaSkill = default(EvriViaSkill);
		if (!Global.skillTriggerData.TryGetValue(Convert.ToInt32(idx), out evriViaSkill))
		{
			Debug.LogError(string.Format("KeyValue Error! {0}", idx));
		}
		else
		{
			Transform underTransform = (!(go != null)) ? null : go.transform;
			this.subStageInfo.ShowDescPopup(evriViaSkill.GetName(), evriViaSkill.GetSkillExplanation(1), evriViaSkill.GetDialog(), underTransform);
		}
	}

	/// <summary>
	/// Fills the localized guide with bossDungeonMaxEnterCount, which is the debuff cycle of the
	/// last Suppress stage shown, or 0 if none was shown.
	/// </summary>
	public void OnClickBossDungeonGuide()
	{
		EvriViaUIManager.Inst.ShowPopup(string.Format(LocalizationManager.GT_Etc("bossdungeon_guide", false), this.bossDungeonMaxEnterCount), null, null);
	}

	/// <summary>
	/// Clears the global item selection, plays the close sound and delegates navigation to the
	/// parent panel's Back.
	/// </summary>
	private void On_BtnEvent_Back(GameObject goBtn)
	{
		Global.ItemKind = ITEM_KIND.NONE;
		Global.ClickItem = 0;
		SoundManager.PlaySFX("WindowClose", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SubStageInfo);
		((EvriViaSubStageInfo)ui).Back();
	}

	/// <summary>
	/// Recovers the skill id from the icon name: "Obj_1234" has its first underscore at index 3, so
	/// Remove(0, 4) leaves "1234". Releasing the press hides the popup.
	/// </summary>
	private void OnPressBossskill(GameObject go, bool isPress)
	{
		if (!isPress)
		{
			this.subStageInfo.HideDescPopup();
		}
		else
		{
			int separatorIndex = 0;
			string name = go.name;
			separatorIndex = name.IndexOf("_");
			name = name.Remove(0, separatorIndex + 1);
			this.OutputSkillTooltip(go, name);
		}
	}

	/// <summary>
	/// The pressed object is Obj_SkillSlot, so the id is read from its parent, named Obj_{id} in
	/// InitNpcSkill, and stripped the same way as for boss skills.
	/// </summary>
	private void OnPressHeroSkill(GameObject go, bool isPress)
	{
		if (!isPress)
		{
			this.subStageInfo.HideDescPopup();
		}
		else
		{
			int separatorIndex = 0;
			string name = go.transform.parent.name;
			separatorIndex = name.IndexOf("_");
			name = name.Remove(0, separatorIndex + 1);
			this.OutputSkillTooltip(go, name);
		}
	}
}
