/*
 * Drives the in-battle HUD: it picks per-mode controls and frames on setup, keeps timers, arena
 * health bars and the top target display current every frame, and swaps in result screens when a
 * battle ends. Setup runs once through _Init, reached from InitData or from Start when no
 * controller exists, and it subscribes to the controller's round events that OnDestroy later
 * removes. Each unit handed to AddDelegate gets a _UnitDelegate that forwards its damage, HP, MP,
 * shield, buff and crowd-control events back into this class, which turns them into floating text
 * and state HUD refreshes. Visibility changes go through _ShowUI and the replaceable alpha-tween
 * delegates, which fade or snap widgets and deactivate them once a fade-out ends. Auto skill,
 * speed and hold-move choices are mirrored into Global and EvriViaUserSettings, which are saved on
 * destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaBattleUIManager : EvriViaUI
{
	/// <summary>
	/// Selects which heroes ShowUnitTopHUD searches for a target and which heroes SetHeroRuneObject
	/// marks; AllUnit searches the whole party and marks nobody.
	/// </summary>
	public enum UnitGroupType
	{
		AllUnit,
		MeleeUnit,
		RangeUnit
	}

	public EvriViaBattleUIManager.UnitGroupType groupType;

	/// <summary>
	/// Base fade time in seconds: the unit HUD fades in half of it (0.125 s), the container or
	/// counter labels in the full 0.25 s, and the hero slot strip slides in twice it (0.5 s).
	/// </summary>
	public static readonly float commonAlphaTweenTime = 0.25f;

	public GameObject container;

	public UIButton pauseButton;

	public UIToggle autoToggle;

    public UIButton autoQuestRepeat;

	public UIToggle speed2xToggle;

	public UIToggle autoAttackToggle;

	public UIToggle callFriendToggle;

	public Animation callFriendAni;

	public GameObject battleState;

	public UILabel battleRound;

	public UILabel lblGetGold;

	public UILabel lblGetItem;

	public UIWidget battleRoundFrame;

	public UILabel stageTitle_S;

	public UILabel stageTitle_L;

	public UILabel stageNumber;

	public GameObject questFrame;

	public GameObject arenaFrame;

	public EvriViaBattleUIArenaHP arenaMyHP;

	public EvriViaBattleUIArenaHP arenaEnemyHP;

	public GameObject heroSlotUI;

	public GameObject unitSlotParent;

	/// <summary>
	/// Anchor per slot index; slot k of _unitSlots is parented under unitSlotPos[k], and
	/// InitUnitSlots uses at most four of them.
	/// </summary>
	public GameObject[] unitSlotPos;

	public EvriViaUnitHUD unitHUD;

	public EvriViaTopHUD topHUD;

	public EvriViaSkillNameEffectHUD skillNameEffectHUD;

	public EvriViaBattleUISkillInfo bossSkillInfoView;

	public EvriViaBattleUISkillInfo raidSkillInfoView;

	public EvriViaHudDamage HUDRoot;

	public EvriViaBattleUIOption optionUI;

	public EvriViaBattleUIAlertView alertView;

	public UILabel labelSelectTarget;

	public GameObject goTimer;

	public UILabel lblTimer;

	public UILabel arenaTimer;

	/// <summary>
	/// _Init replaces this with arenaFrame or questFrame, so ShowDefaultFrame toggles whichever
	/// frame matches the mode.
	/// </summary>
	public GameObject defaultFrame;

	public GameObject objTimeAttackTimer;

	public UILabel timeAttackTimer;

	public EvriViaUIToolTip skillToolTip;

	public GameObject elementalInfo;

	public GameObject pvpElementalInfo;

	public UIWidget skillWarning;

	/// <summary>
	/// Set in _Init from the controller's mode, or Global's when no controller exists; it switches
	/// the timer, the arena HP updates and the result screen.
	/// </summary>
	public bool isArena;

	/// <summary>
	/// These four flags are written in Awake from the game mode and read only by _ShowUI when it
	/// decides which controls to activate.
	/// </summary>
	private bool _showsAutoToggle;

	private bool _showsSpeed2xToggle;

	private bool _showsAutoAttackToggle;

	private bool _showsPauseButton = true;

	/// <summary>
	/// Guards _Init so that InitData and Start together still run setup once.
	/// </summary>
	private bool _init;

	/// <summary>
	/// Slot widgets in display order; InitUnitSlots and AddFriendUnit keep index k matched to
	/// position unitSlotPos[k].
	/// </summary>
	private List<EvriViaBattleUIUnitSlot> _unitSlots = new List<EvriViaBattleUIUnitSlot>();

	/// <summary>
	/// Last living boss with skills that ShowUnitTopHUD saw; while it is set, picking a non-boss
	/// target does not hide the skill panel.
	/// </summary>
	private EvriViaUnit _bossUnit;

	/// <summary>
	/// One event forwarder per unit; AddDelegate replaces an entry, and RemoveDelegate and
	/// OnDestroy detach it from the unit's events.
	/// </summary>
	private Dictionary<EvriViaUnit, EvriViaBattleUIManager._UnitDelegate> _unitDelegateDict = new Dictionary<EvriViaUnit, EvriViaBattleUIManager._UnitDelegate>();

	public EvriViaController.RoundEventDeleagte roundStart;

	public EvriViaController.RoundEventDeleagte roundClear;

	/// <summary>
	/// Whether the friend should join once AddFriendUnit's conditions allow; starts on and is
	/// flipped by ToggleCallFreind.
	/// </summary>
	private bool _callFriendReservation = true;

	/// <summary>
	/// Set the first time AddFriendUnit passes its checks, so the friend joins at most once for
	/// this UI.
	/// </summary>
	private bool _friendCalled;

	/// <summary>
	/// Localized alert text that NewSkill loads on first use and reuses afterwards.
	/// </summary>
	private string _skillAlertText;

	/// <summary>
	/// Makes ShowBattleStart play its banner only once.
	/// </summary>
	private bool _showBattleStart;

	private float _showSkillWarningDuration = 2f;

	/// <summary>
	/// Countdown in seconds; ShowSkillWarning sets it to the 2 s duration and _UpdateSkillWarning
	/// runs it down to zero.
	/// </summary>
	private float _showSkillWarningTime;

	/// <summary>
	/// Raised by ToggleAutoSkill after the new auto-skill value has been stored.
	/// </summary>
	public event EvriViaUnit.SimpleEventDelegate onSkillAuto;

	public override EvriViaUI.Layer layer
	{
		get
		{
			return EvriViaUI.Layer.Common;
		}
	}

	public GameObject cachedGameObject
	{
		get;
		private set;
	}

	public bool isHoldMove
	{
		get;
		private set;
	}

	public bool canReceiveTouchEvent
	{
		get
		{
			// With no play manager touches are always accepted; otherwise the play manager
			// decides.
			return (!(this.gamePlayManager != null)) ? true : this.gamePlayManager.canReceiveTouchEvent;
		}
	}

	public EvriViaController gameController
	{
		get
		{
			return EvriViaController.sharedInstance;
		}
	}

	public EvriViaPlayManager gamePlayManager
	{
		get
		{
			// Null when no controller instance exists, so code that may run outside a battle must
			// check it before use.
			return (!(this.gameController != null)) ? null : this.gameController.playManager;
		}
	}

	public EvriViaBattleUISkillInfo skillInfoView
	{
		get
		{
			// Raid battles use the raid skill panel; every other mode uses the boss panel.
			return (Global.gameMode != GameMode.Raid) ? this.bossSkillInfoView : this.raidSkillInfoView;
		}
	}

	public bool showsAutoToggle
	{
		get
		{
			return this._showsAutoToggle;
		}
		set
		{
			this._showsAutoToggle = value;
		}
	}

	public bool showsSpeed2xToggle
	{
		get
		{
			return this._showsSpeed2xToggle;
		}
		set
		{
			this._showsSpeed2xToggle = value;
		}
	}

	public bool showsAutoAttackToggle
	{
		get
		{
			return this._showsAutoAttackToggle;
		}
		set
		{
			this._showsAutoAttackToggle = value;
		}
	}

	public bool showsPauseButton
	{
		get
		{
			return this._showsPauseButton;
		}
		set
		{
			this._showsPauseButton = value;
		}
	}

	public void Awake()
	{
		// cachedGameObject must be set before ShowUnitStateHUD does anything, and isHoldMove
		// starts from the global setting until _Init or ToggleAutoAttack changes it.
		this.cachedGameObject = base.gameObject;
		this.isHoldMove = Global.isHoldMove;
        // The auto-skill toggle appears only in Quest and EventDungeon. Tutorial hides the speed,
        // auto-attack and pause controls.
        _showsAutoToggle = Global.gameMode == GameMode.Quest || Global.gameMode == GameMode.EventDungeon;
        _showsSpeed2xToggle = Global.gameMode != GameMode.Tutorial;
        _showsAutoAttackToggle = Global.gameMode != GameMode.Tutorial;
		_showsPauseButton = (Global.gameMode != GameMode.Tutorial);
	}

	public void Start()
	{
		// With a controller present, setup waits for InitData; without one, Start runs it so the
		// UI still comes up on its own.
		if (this.gameController == null)
		{
			this._Init();
		}
	}

	public void Update()
	{
		// Re-picks the top HUD target whenever the shown unit is missing, dead or the HUD is
		// hidden; passing null makes ShowUnitTopHUD search the party's tracing targets.
		if (EvriViaController.sharedInstance != null && this.topHUD != null && (this.topHUD.unit == null || !this.topHUD.unit.isAlive || !this.topHUD.isShowing))
		{
			this.ShowUnitTopHUD(null);
		}
		// All three run every frame; UpdateArenaStates returns at once outside the arena.
		this.UpdateArenaStates();
		this._UpdateTimer();
		this._UpdateSkillWarning();
	}

	public void OnDestroy()
	{
		// Keys are copied first because RemoveDelegate removes entries, and changing a dictionary
		// while enumerating its own key collection throws.
		List<EvriViaUnit> list = new List<EvriViaUnit>(this._unitDelegateDict.Keys);
		int i = 0;
		int count = list.Count;
		while (i < count)
		{
			this.RemoveDelegate(list[i]);
			i++;
		}
		this._unitDelegateDict.Clear();
		// Unhooks the three round handlers added in _Init; skipped when no controller instance is
		// left.
		if (EvriViaController.sharedInstance != null)
		{
			EvriViaController.sharedInstance.onRoundStart -= this.OnRoundStart;
			EvriViaController.sharedInstance.onRoundClear -= this.OnRoundClear;
			EvriViaController.sharedInstance.onRoundFail -= this.OnRoundFail;
		}
		// Persists the auto-skill and speed values that the toggle handlers wrote into
		// EvriViaUserSettings.
		EvriViaUserSettings.Save();
	}

	private void _UpdateTimer()
	{
		// Arena and Suppress count the play manager's remaining time down; other modes show
		// elapsed play time. The float is truncated before dividing, so 125.7 s gives 125 / 60 = 2
		// and 125 % 60 = 5, shown as 02:05.
		if (this.isArena)
		{
			float timerLeftTime = this.gamePlayManager.timerLeftTime;
			int num = (int)timerLeftTime / 60;
			int num2 = (int)timerLeftTime % 60;
			this.arenaTimer.text = string.Format("{0:00}:{1:00}", num, num2);
		}
		else if (EvriViaController.sharedInstance.gameMode.Equals(GameMode.Suppress))
		{
			float timerLeftTime2 = this.gamePlayManager.timerLeftTime;
			int num3 = (int)timerLeftTime2 / 60;
			int num4 = (int)timerLeftTime2 % 60;
			this.timeAttackTimer.text = string.Format("{0:00}:{1:00}", num3, num4);
		}
		else
		{
			float playTime = this.gamePlayManager.playTime;
			int num5 = (int)playTime / 60;
			int num6 = (int)playTime % 60;
			this.lblTimer.text = string.Format("{0:00}:{1:00}", num5, num6);
		}
	}

	private void _UpdateSkillWarning()
	{
		// num is the elapsed fraction of the 2 s warning. Alpha ramps up over the first 5 percent
		// (0.1 s), holds at 1, then fades over the last 20 percent (0.4 s): with 0.2 s left num is
		// 0.9 and alpha is (1 - 0.9) * 5 = 0.5.
		if (this._showSkillWarningTime > 0f && this.skillWarning != null)
		{
			this._showSkillWarningTime -= Time.deltaTime;
			float num = 1f - this._showSkillWarningTime / this._showSkillWarningDuration;
			if (num <= 0.05f)
			{
				this.skillWarning.alpha = num * 20f;
			}
			else if (num >= 0.8f)
			{
				this.skillWarning.alpha = (1f - num) * 5f;
			}
			else
			{
				this.skillWarning.alpha = 1f;
			}
			// The countdown may step slightly below zero; the widget is deactivated then, and the
			// > 0 check above stops further updates.
			if (this._showSkillWarningTime <= 0f)
			{
				this.skillWarning.gameObject.SetActive(false);
			}
		}
	}

	public void ShowSkillWarning()
	{
		// Calling again while the warning is showing restarts it from zero alpha with the full
		// duration.
		this._showSkillWarningTime = this._showSkillWarningDuration;
		if (this.skillWarning != null)
		{
			this.skillWarning.gameObject.SetActive(true);
			this.skillWarning.alpha = 0f;
		}
	}

	public override void InitData()
	{
		// Setup runs before the UI is hidden without animation, so _ShowUI already sees the frame
		// and flags that _Init chose.
		base.InitData();
		this._Init();
		this._ShowUI(false, false, false);
	}

	public override void Show()
	{
		// Show and Hide both reactivate the default frame and unit slots before fading the rest;
		// Hide(bool) leaves the frame as it is.
		this.ShowDefaultFrame(true, true);
		this._ShowUI(true, true, false);
	}

	public override void Hide()
	{
		this.ShowDefaultFrame(true, true);
		this._ShowUI(false, true, false);
	}

	public void Hide(bool animated)
	{
		this._ShowUI(false, animated, false);
	}

	private void _Init()
	{
		if (this._init)
		{
			return;
		}
		this._init = true;
		// The controller's mode takes precedence; Global.gameMode is used only when no controller
		// exists.
		this.isArena = (((this.gameController != null) ? this.gameController.gameMode : Global.gameMode) == GameMode.Arena);
		// In the arena auto skill and auto attack are forced on and their toggles disabled, and
		// hold-move is cleared to match auto attack being on.
		if (this.isArena)
		{
			if (this.speed2xToggle != null)
			{
				// ToggleSpeed2x copies the saved speed into Global, the settings and the play
				// manager's time scale; with speed off it is not called and the scale is left
				// untouched.
				this.speed2xToggle.value = Global.speed2x;
				if (this.speed2xToggle.value)
				{
					this.ToggleSpeed2x();
				}
			}
			if (this.autoToggle != null)
			{
				this.autoToggle.value = true;
				this.autoToggle.enabled = false;
			}
			if (this.autoAttackToggle != null)
			{
				this.autoAttackToggle.value = true;
				this.autoAttackToggle.enabled = false;
				this.isHoldMove = false;
			}
		}
		else
		{
            if (this.autoToggle != null)
            {
                this.autoToggle.value = Global.skillAuto;
            }
			if (this.speed2xToggle != null)
			{
				this.speed2xToggle.value = Global.speed2x;
				if (this.speed2xToggle.value)
				{
					this.ToggleSpeed2x();
				}
			}
			if (this.autoAttackToggle != null)
			{
				// The auto-attack toggle shows the inverse of hold-move.
				this.autoAttackToggle.Set(!this.isHoldMove, false);
			}
			if (this.callFriendToggle != null)
			{
				// The friend toggle mirrors the reservation flag, and the call-friend animation
				// clip is set to loop.
				this.callFriendToggle.Set(this._callFriendReservation, true);
				if (this.callFriendAni != null)
				{
					this.callFriendAni.clip.wrapMode = WrapMode.Loop;
				}
			}
		}
		if (this.elementalInfo != null)
		{
			this.elementalInfo.SetActive(EvriViaUserSettings.showElemental);
		}
		if (this.pvpElementalInfo != null)
		{
			this.pvpElementalInfo.SetActive(EvriViaUserSettings.showElemental);
		}
		this._friendCalled = false;
		// A friend is offered only when battleFriend has a non-empty friendSNo; its hero icon is
		// created under the toggle at 0.8 scale. callFriendToggle must be assigned, as both
		// branches use it directly.
		if (!string.IsNullOrEmpty(Global.battleFriend.friendSNo))
		{
			this.callFriendToggle.gameObject.SetActive(true);
			EvriViaHeroSlot original = EvriViaResourceManager.Load<EvriViaHeroSlot>("UI/Icon/Obj_HeroSlot_S");
			EvriViaHeroSlot component = NGUITools.AddChild(this.callFriendToggle.gameObject, original.gameObject).GetComponent<EvriViaHeroSlot>();
			component.SetFriendUnit(Global.battleFriend.unit, true);
			component.transform.localScale = Vector3.one * 0.8f;
		}
		else
		{
			this.callFriendToggle.gameObject.SetActive(false);
		}
		// Both skill panels start hidden; ShowUnitTopHUD reveals the one skillInfoView selects
		// once a boss is targeted.
		this.bossSkillInfoView.gameObject.SetActive(false);
		this.raidSkillInfoView.gameObject.SetActive(false);
		if (this.isArena)
		{
			if (this.arenaFrame != null)
			{
				this.arenaFrame.SetActive(true);
			}
			if (this.questFrame != null)
			{
				this.questFrame.SetActive(false);
			}
			this.defaultFrame = this.arenaFrame;
			// With a battleState group it is hidden as a whole; without it, the round label, loot
			// counters and round frame are hidden one by one.
			if (this.battleState != null)
			{
				this.battleState.SetActive(false);
			}
			else
			{
				if (this.battleRound != null)
				{
					this.battleRound.cachedGameObject.SetActive(false);
				}
				if (this.lblGetGold != null)
				{
					this.lblGetGold.cachedGameObject.SetActive(false);
				}
				if (this.lblGetItem != null)
				{
					this.lblGetItem.cachedGameObject.SetActive(false);
				}
				if (this.battleRoundFrame != null)
				{
					this.battleRoundFrame.cachedGameObject.SetActive(false);
				}
			}
			if (this.arenaMyHP != null)
			{
				// My bar is built from a default UdArena, the user info and the arena score as a
				// float; the enemy bar from the arena match info.
				this.arenaMyHP.Init(default(UdArena), DataManager.instance.UdUserInfo, null, (float)DataManager.instance.userArenaScore);
			}
			if (this.arenaEnemyHP != null)
			{
				this.arenaEnemyHP.Init(DataManager.instance.arenaMatchInfo);
			}
		}
		else
		{
			if (this.arenaFrame != null)
			{
				this.arenaFrame.SetActive(false);
			}
			if (this.questFrame != null)
			{
				this.questFrame.SetActive(true);
			}
			this.defaultFrame = this.questFrame;
			// Round and loot counters start at 1, 0 and 0; SetNowRound, SetGold and SetItem
			// overwrite them later.
			if (this.battleRound != null)
			{
				this.battleRound.text = "1";
			}
			if (this.lblGetGold != null)
			{
				this.lblGetGold.text = "0";
			}
			if (this.lblGetItem != null)
			{
				this.lblGetItem.text = "0";
			}
		}
		// Subscribed only when a controller exists, so the Start path without a controller never
		// receives round events.
		if (EvriViaController.sharedInstance != null)
		{
			EvriViaController.sharedInstance.onRoundStart += this.OnRoundStart;
			EvriViaController.sharedInstance.onRoundClear += this.OnRoundClear;
			EvriViaController.sharedInstance.onRoundFail += this.OnRoundFail;
		}
		this.ShowDefaultFrame(true, true);
	}

	public void InitUnitSlots(List<EvriViaUnit> list)
	{
		// Maps each unit in the new list to the slot already bound to it, so that slot's widget is
		// kept rather than recreated.
		Dictionary<EvriViaUnit, EvriViaBattleUIUnitSlot> dictionary = new Dictionary<EvriViaUnit, EvriViaBattleUIUnitSlot>();
		if (list != null && list.Count > 0)
		{
			for (int i = 0; i < list.Count; i++)
			{
				// Null units are removed from the caller's list in place; i is decremented so the
				// entry shifted into this index is not skipped.
				if (list[i] == null)
				{
					list.RemoveAt(i--);
				}
				else
				{
					for (int j = 0; j < this._unitSlots.Count; j++)
					{
						if (list[i] != null && this._unitSlots[j] != null && this._unitSlots[j].unit == list[i])
						{
							dictionary[list[i]] = this._unitSlots[j];
							break;
						}
					}
				}
			}
		}
		EvriViaBattleUIUnitSlot original = EvriViaResourceManager.Load<EvriViaBattleUIUnitSlot>("UI/Battle/Obj_BattleUnitSlot2");
		int k = 0;
		// Walks up to four positions, covering both the new units and surplus old slots so the
		// surplus gets hidden. Example: old slots [A,B,C] for units a,b,c and a new list [c,d]
		// give 3 positions; C moves to index 0 for c, A is taken as free for d at index 1, and B
		// stays at index 2 and is deactivated.
		int num = Mathf.Clamp(Mathf.Max(this._unitSlots.Count, list.Count), 0, 4);
		while (k < num)
		{
			EvriViaBattleUIUnitSlot evriViaBattleUIUnitSlot = null;
			// A reserved slot is moved to index k and re-parented under position k with its
			// transform reset.
			if (k < list.Count && dictionary.ContainsKey(list[k]))
			{
				evriViaBattleUIUnitSlot = dictionary[list[k]];
				this._unitSlots.Remove(evriViaBattleUIUnitSlot);
				this._unitSlots.Insert(k, evriViaBattleUIUnitSlot);
				evriViaBattleUIUnitSlot.transform.parent = this.unitSlotPos[k].transform;
				evriViaBattleUIUnitSlot.transform.localPosition = Vector3.zero;
				evriViaBattleUIUnitSlot.transform.localRotation = Quaternion.identity;
				evriViaBattleUIUnitSlot.transform.localScale = Vector3.one;
			}
			else if (k < this._unitSlots.Count && this._MoveFreeUnitSlot(k, list.Count, dictionary))
			{
				evriViaBattleUIUnitSlot = this._unitSlots[k];
				evriViaBattleUIUnitSlot.transform.parent = this.unitSlotPos[k].transform;
				evriViaBattleUIUnitSlot.transform.localPosition = Vector3.zero;
				evriViaBattleUIUnitSlot.transform.localRotation = Quaternion.identity;
				evriViaBattleUIUnitSlot.transform.localScale = Vector3.one;
			}
			else
			{
				evriViaBattleUIUnitSlot = NGUITools.AddChild(this.unitSlotPos[k], original.gameObject).GetComponent<EvriViaBattleUIUnitSlot>();
				this._unitSlots.Insert(k, evriViaBattleUIUnitSlot);
			}
			// Positions past the new list keep their slot but deactivate it.
			if (k < list.Count)
			{
				evriViaBattleUIUnitSlot.gameObject.SetActive(true);
				evriViaBattleUIUnitSlot.Set(list[k]);
			}
			else
			{
				evriViaBattleUIUnitSlot.gameObject.SetActive(false);
			}
			k++;
		}
	}

	/// <summary>
	/// Scans _unitSlots from k for the first slot not reserved by a unit in the new list, moves it
	/// to index k and returns true. Past the end of the list (k &gt;= listCount) any slot
	/// qualifies, as it will only be hidden. Returns false when every remaining slot is reserved.
	/// </summary>
	private bool _MoveFreeUnitSlot(int k, int listCount, Dictionary<EvriViaUnit, EvriViaBattleUIUnitSlot> reserved)
	{
		for (int j = k; j < this._unitSlots.Count; j++)
		{
			EvriViaBattleUIUnitSlot slot = this._unitSlots[j];
			if (k >= listCount || !reserved.ContainsValue(slot))
			{
				this._unitSlots.RemoveAt(j);
				this._unitSlots.Insert(k, slot);
				return true;
			}
		}
		return false;
	}

	public void InitUnitStateHUD()
	{
		if (this.unitHUD != null)
		{
			this.unitHUD.Init();
		}
	}

	/// <summary>
	/// The old forwarder is removed first, so adding the same unit twice still raises each UI
	/// callback once.
	/// </summary>
	public void AddDelegate(EvriViaUnit unit)
	{
		if (unit != null)
		{
			this.RemoveDelegate(unit);
			EvriViaBattleUIManager._UnitDelegate value = EvriViaBattleUIManager._UnitDelegate.New(this, unit);
			this._unitDelegateDict[unit] = value;
		}
	}

	/// <summary>
	/// Units never added are ignored; otherwise the handlers are detached before the entry is
	/// dropped.
	/// </summary>
	public void RemoveDelegate(EvriViaUnit unit)
	{
		if (this._unitDelegateDict.ContainsKey(unit))
		{
			this._unitDelegateDict[unit].Unregister();
			this._unitDelegateDict.Remove(unit);
		}
	}

	/// <summary>
	/// optionMode leaves the hero slot strip, pause button and alert view alone, so opening options
	/// only fades the rest. base.Show runs first when showing; when hiding, base.Hide runs only
	/// after the hero slot tween finishes.
	/// </summary>
	public void _ShowUI(bool show = true, bool animated = true, bool optionMode = false)
	{
		if (show)
		{
			base.Show();
		}
		GameMode gameMode = Global.gameMode;
		if (this.gameController != null)
		{
			gameMode = this.gameController.gameMode;
		}
		bool isTutorialMode = Global.isTutorialMode;
		// The play-time timer is hidden in Tutorial and Suppress; Suppress shows the countdown
		// timer instead.
		this.goTimer.SetActive(gameMode != GameMode.Tutorial && gameMode != GameMode.Suppress);
		this.objTimeAttackTimer.SetActive(gameMode == GameMode.Suppress);
		if (this.stageTitle_S != null)
		{
			if (this.stageTitle_S.cachedTransform.parent != null)
			{
				this.stageTitle_S.cachedTransform.parent.gameObject.SetActive(gameMode != GameMode.Tutorial);
			}
			// true shows the small title, false the large one. Only Quest and EventDungeon keep
			// the small title with a stage number.
			bool flag = true;
			string str = string.Empty;
			if (this.stageNumber != null)
			{
				this.stageNumber.text = string.Empty;
			}
			// Quest and EventDungeon look up the quest by the current stage ID and then its stage
			// for the number label; the title text is the quest's questNameKey.
			if (gameMode == GameMode.Quest)
			{
				GdQuest gdQuest = DataManager.instance.GdQuestInfo[Global.GetCurrentModeStageID()];
				GdStage gdStage = DataManager.instance.GdStageInfo[gdQuest.stageId];
				if (this.stageNumber != null)
				{
					this.stageNumber.text = gdStage.stageName;
				}
				str = gdQuest.questNameKey;
			}
			else if (gameMode == GameMode.Daily)
			{
				GdDailyDungeon gdDailyDungeon = DataManager.instance.GdDailyDungeonInfo[Global.GetCurrentModeStageID()];
				// The difficulty goes on a second line in parentheses, and the large title is
				// used.
				str = gdDailyDungeon.name + "\n(" + gdDailyDungeon.difficultyName + ")";
				flag = false;
			}
			else if (gameMode == GameMode.Suppress)
			{
				// Suppress and Intrusion both title the battle with the head NPC of the boss
				// dungeon's monster group.
				GdBossDungeonList gdBossDungeonList = DataManager.instance.GdBossDungeonListInfo[Global.GetCurrentModeStageID()];
				GdMonsterGroup gdMonsterGroup = DataManager.instance.GdMonsterGroupInfo[gdBossDungeonList.monsterGroup];
				GdNpc headNpc = gdMonsterGroup.GetHeadNpc();
				str = headNpc.name;
				flag = false;
			}
			else if (gameMode == GameMode.Raid)
			{
				GdRaidDungeonList gdRaidDungeonList = DataManager.instance.GdRaidDungeonListInfo[Global.GetCurrentModeStageID()];
				str = gdRaidDungeonList.name;
				flag = false;
			}
			else if (gameMode == GameMode.Intrusion)
			{
				GdBossDungeonList gdBossDungeonList2 = DataManager.instance.GdBossDungeonListInfo[Global.GetCurrentModeStageID()];
				GdMonsterGroup gdMonsterGroup2 = DataManager.instance.GdMonsterGroupInfo[gdBossDungeonList2.monsterGroup];
				GdNpc headNpc2 = gdMonsterGroup2.GetHeadNpc();
				str = headNpc2.name;
				flag = false;
			}
			else if (gameMode == GameMode.Dimension)
			{
				// Dimension looks up by the user's current dimension ID rather than
				// GetCurrentModeStageID.
				GdDimension gdDimension = DataManager.instance.GdDimensionInfo[DataManager.instance.UdDimensionInfo.dimensionId];
				str = gdDimension.stageName;
				flag = false;
			}
			else if (gameMode == GameMode.EventDungeon)
			{
				GdQuest gdQuest2 = DataManager.instance.GdQuestInfo[Global.GetCurrentModeStageID()];
				GdStage gdStage2 = DataManager.instance.GdStageInfo[gdQuest2.stageId];
				if (this.stageNumber != null)
				{
					this.stageNumber.text = gdStage2.stageName;
				}
				str = gdQuest2.questNameKey;
			}
			if (this.stageTitle_L != null)
			{
				this.stageTitle_L.text = str;
			}
			// Both labels receive the same text; flag decides which one stays active.
			this.stageTitle_S.text = str;
			this.stageTitle_S.gameObject.SetActive(flag);
			this.stageTitle_L.gameObject.SetActive(!flag);
		}
		if (this.skillToolTip != null)
		{
			this.skillToolTip.Hide();
		}
		if (this.heroSlotUI != null && !optionMode)
		{
			// While animating, the strip stays active and slides on x to 0 when shown or -100 when
			// hidden, and the finish callback applies the final active state. Without animation it
			// jumps there and any TweenPosition is disabled so it cannot move the strip back.
			this.heroSlotUI.SetActive(animated ? true : show);
			Vector3 localPosition = this.heroSlotUI.transform.localPosition;
			localPosition.x = ((!show) ? -100f : 0f);
			if (!animated)
			{
				this.heroSlotUI.transform.localPosition = localPosition;
				TweenPosition component = this.heroSlotUI.GetComponent<TweenPosition>();
				if (component != null)
				{
					component.enabled = false;
				}
			}
			else
			{
				TweenPosition tweenPosition = TweenPosition.Begin(this.heroSlotUI, EvriViaBattleUIManager.commonAlphaTweenTime * 2f, localPosition);
				tweenPosition.SetStartToCurrentValue();
				// The slide runs on unscaled time, so a changed Time.timeScale does not alter its
				// speed.
				tweenPosition.ignoreTimeScale = true;
				tweenPosition.SetOnFinished(delegate
				{
					this.heroSlotUI.SetActive(show);
					if (!show && !optionMode)
					{
						base.Hide();
					}
				});
				tweenPosition.ResetToBeginning();
				tweenPosition.PlayForward();
			}
		}
		if (this.pauseButton != null && !optionMode)
		{
			// The pause button needs both a visible UI and the Awake flag, so Tutorial never shows
			// it.
			this.pauseButton.gameObject.SetActive(show && this._showsPauseButton);
		}
		if (this.autoToggle != null)
		{
			// These controls follow only the Awake flags, not show, so they stay active while the
			// rest of the UI fades out.
			this.autoToggle.gameObject.SetActive(this._showsAutoToggle);
		}
        if (this.autoQuestRepeat != null)
        {
            // The repeat button appears only where auto skill is offered and
            // Global.autoQuestRepeat is on.
            this.autoQuestRepeat.gameObject.SetActive(this._showsAutoToggle && Global.autoQuestRepeat);
        }
		if (this.speed2xToggle != null)
		{
			this.speed2xToggle.gameObject.SetActive(this._showsSpeed2xToggle);
		}
		if (this.autoAttackToggle != null)
		{
			this.autoAttackToggle.gameObject.SetActive(this._showsAutoAttackToggle);
		}
        this.commonAlphaTweenShow(this.unitHUD.gameObject, show, animated, EvriViaBattleUIManager.commonAlphaTweenTime * 0.5f);
		// Fades the container if assigned, else battleState, else each counter label separately.
		if (this.container != null)
		{
			this.commonAlphaTweenShow(this.container, show, animated, EvriViaBattleUIManager.commonAlphaTweenTime);
		}
		else if (this.battleState != null)
		{
			this.commonAlphaTweenShow(this.battleState, show, animated, EvriViaBattleUIManager.commonAlphaTweenTime);
		}
		else
		{
			if (this.battleRound != null)
			{
				this.commonAlphaTweenShow(this.battleRound.gameObject, show, animated, EvriViaBattleUIManager.commonAlphaTweenTime);
			}
			if (this.lblGetGold != null)
			{
				this.commonAlphaTweenShow(this.lblGetGold.gameObject, show, animated, EvriViaBattleUIManager.commonAlphaTweenTime);
			}
			if (this.lblGetItem != null)
			{
				this.commonAlphaTweenShow(this.lblGetItem.gameObject, show, animated, EvriViaBattleUIManager.commonAlphaTweenTime);
			}
		}
		if (this.topHUD != null)
		{
			// The top HUD is reshown for its current unit only while that unit is alive.
			if (show && this.topHUD.unit != null && this.topHUD.unit.isAlive)
			{
				this.topHUD.Show(this.topHUD.unit);
			}
			else
			{
				this.topHUD.Hide();
			}
		}
		if (this.skillInfoView != null)
		{
			// The skill panel comes back only for a remembered boss that is still alive.
			if (show && this._bossUnit != null && this._bossUnit.isAlive)
			{
				this.skillInfoView.Show();
			}
			else
			{
				this.skillInfoView.Hide();
			}
		}
		if (this.alertView != null && !optionMode)
		{
			this.alertView.Clear();
		}
	}

	/// <summary>
	/// Sets the container alpha directly; the unit HUD fades in over 0.0833 s only when alpha is
	/// exactly 1 and fades out for any other value.
	/// </summary>
	private void _ShowUISwipeAlphaAnimation(float alpha)
	{
		if (this.container != null)
		{
			this.commonAlphaSet(this.container, alpha);
		}
		if (this.unitHUD != null)
		{
			this.commonAlphaTweenShow(this.unitHUD.gameObject, alpha == 1f, true, 0.0833f);
		}
	}

	/// <summary>
	/// Has no body; ShowUnitStateHUD, OnStartCC and OnEndCC call it.
	/// </summary>
	private void HeroAvatarShow(EvriViaUnit gameUnit)
	{
	}

	public void ShowUnitTopHUD(EvriViaUnit gameUnit = null)
	{
		if (this.topHUD != null)
		{
			// With no unit given, takes the first living hero (whole party, melee or range per
			// groupType) whose tracing target is alive and shows that target.
			if (gameUnit == null && this.gamePlayManager != null)
			{
				List<EvriViaUnit> list = this.gamePlayManager.myParty.members;
				if (this.groupType == EvriViaBattleUIManager.UnitGroupType.MeleeUnit)
				{
					list = this.gamePlayManager.meleeHeros;
				}
				else if (this.groupType == EvriViaBattleUIManager.UnitGroupType.RangeUnit)
				{
					list = this.gamePlayManager.rangeHeros;
				}
				int i = 0;
				int count = list.Count;
				while (i < count)
				{
					if (list[i].isAlive)
					{
						if (list[i].tracingTarget != null && list[i].tracingTarget.isAlive)
						{
							gameUnit = list[i].tracingTarget;
							break;
						}
					}
					i++;
				}
			}
			if (gameUnit != null && gameUnit.isAlive)
			{
				// In Suppress the top HUD keeps its first unit and is not switched while it still
				// has one.
				if (Global.gameMode == GameMode.Suppress)
				{
					if (this.topHUD.unit == null)
					{
						this.topHUD.Show(gameUnit);
					}
				}
				else
				{
					this.topHUD.Show(gameUnit);
				}
			}
			if (this.skillInfoView != null)
			{
				// Only a living boss with at least one skill is remembered; a non-boss target
				// hides the panel only when no boss has been remembered.
				if (gameUnit != null && gameUnit.IsBoss() && gameUnit.skillDict.Count > 0 && gameUnit.isAlive)
				{
					this._bossUnit = gameUnit;
					this.skillInfoView.Show();
				}
				else if (this._bossUnit == null)
				{
					this.skillInfoView.Hide();
				}
			}
		}
	}

	public void HideUnitTopHUD()
	{
		if (this.topHUD != null)
		{
			this.topHUD.Hide();
		}
	}

	private void ShowExclamationMark(EvriViaUnit unit)
	{
		if (!unit.isAlive)
		{
			return;
		}
		// The mark is parented to the unit's HudPoint child and destroyed after 2 seconds; Raid
		// and Boss NPCs get the boss prefab.
		Transform transform = unit.cachedTransform.FindChild("HudPoint");
		GameObject original = null;
		if (unit.npcType.Equals(CytaTec.NPCType.Raid) || unit.npcType.Equals(CytaTec.NPCType.Boss))
		{
			original = EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/Eff_Mark! _Boss");
		}
		else
		{
			original = EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/Eff_Mark!");
		}
		if (original != null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(original);
			gameObject.transform.parent = transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			UnityEngine.Object.Destroy(gameObject, 2f);
		}
	}

	/// <summary>
	/// ShowDamageHudStatus and ShowDamageHudBuff forward the same arguments to the same HUDRoot
	/// call.
	/// </summary>
	public void ShowDamageHudStatus(EvriViaUnit to, string status, HudColor hudColor = HudColor.WHITE, bool scattered = false)
	{
		if (this.HUDRoot != null)
		{
			this.HUDRoot.ShowHUD(to, status, hudColor, scattered);
		}
	}

	public void ShowDamageHudBuff(EvriViaUnit to, string status, HudColor hudColor = HudColor.WHITE, bool scattered = false)
	{
		if (this.HUDRoot != null)
		{
			this.HUDRoot.ShowHUD(to, status, hudColor, scattered);
		}
	}

	/// <summary>
	/// Damage numbers come from the DamageInfo overload of ShowHUD, reached through OnDamage.
	/// </summary>
	private void ShowDamageHud(EvriViaUnit to, CytaTec.DamageInfo info)
	{
		if (this.HUDRoot != null)
		{
			this.HUDRoot.ShowHUD(to, info);
		}
	}

	public void ShowUnitStateHUD(EvriViaUnit gameUnit)
	{
		// Does nothing before Awake has cached the game object or when the unit is null.
		if (this.cachedGameObject != null && gameUnit != null)
		{
			if (this.unitHUD != null)
			{
				this.unitHUD.Show(gameUnit);
			}
			this.HeroAvatarShow(gameUnit);
		}
	}

	public void HideUnitStateHUD()
	{
		if (this.unitHUD != null)
		{
			this.unitHUD.Hide(null);
		}
	}

	public void ShowOption()
	{
		// Opens only while the pause button is enabled, so pauseButton must be assigned; the
		// battle UI is then faded in option mode.
		if (this.optionUI != null && this.pauseButton.isEnabled)
		{
			this.optionUI.Show();
			this._ShowUI(false, true, true);
		}
	}

	public void HideOption()
	{
		if (this.optionUI != null)
		{
			this.optionUI.Hide();
			// Fades the battle UI back in option mode, leaving the hero slot strip, pause button
			// and alerts as they were.
			this._ShowUI(true, true, true);
		}
	}

	private void _ShowRandomBoxReward()
	{
		// When a clear result carries a random box, a reward popup is shown first; in both
		// branches the sub-quest clear screen is opened and filled by Set. A RandomBoxType of 0
		// skips the popup.
		if (Global.ResultCleared != null)
		{
			RandomBox randomBox = Global.ResultCleared.RandomBox;
			int rewardHero = Global.ResultCleared.rewardHero;
			if (randomBox.RandomBoxType != 0)
			{
				EvriViaUIPopup.Info one = EvriViaUIPopup.Info.OneButtonDefault;
				GameObject gameObject = null;
				GameObject gameObject2 = null;
				InventoryItemSlot inventoryItemSlot = null;
				UILabel lbl = null;
				Transform transform = null;
				string message = string.Empty;
				// The thumbnail comes from the post icon prefab; its gold and loco sprites are
				// switched on by two specific type values, and EXP and Stamina stay off.
				gameObject = NGUITools.AddChild(base.gameObject, EvriViaResourceManager.Load<GameObject>("UI/Icon/Obj_PostIcon"));
				gameObject.transform.FindChild("Sprite_Gold").gameObject.SetActive(randomBox.RandomBoxType == 4);
				gameObject.transform.FindChild("Sprite_Loco").gameObject.SetActive(randomBox.RandomBoxType == 3);
				gameObject.transform.FindChild("Sprite_EXP").gameObject.SetActive(false);
				gameObject.transform.FindChild("Sprite_Stamina").gameObject.SetActive(false);
				transform = gameObject.transform.Find("Sprite_Back");
				if (transform != null)
				{
					// The background sprite is shown only for Gold and Dia.
					switch ((DropType)randomBox.RandomBoxType)
					{
					case DropType.Gold:
					case DropType.Dia:
						transform.gameObject.SetActive(true);
						break;
					default:
						transform.gameObject.SetActive(false);
						break;
					}
				}
				lbl = gameObject.transform.FindChild("Label_Many").GetComponent<UILabel>();
				if (gameObject != null)
				{
					// Equip, Item and Deign add an item icon, Unit adds an enemy slot, and Gold
					// and Dia rely on the sprites above. Item shows its count with group
					// separators (1200 as x1,200 under an English culture); Dia shows x plus the
					// count and Gold the bare number.
					switch ((DropType)randomBox.RandomBoxType)
					{
					case DropType.Equip:
						gameObject2 = EvriViaResourceManager.Load<GameObject>("UI/Icon/Obj_AllIcon");
						gameObject2 = NGUITools.AddChild(gameObject, gameObject2);
						inventoryItemSlot = gameObject2.GetComponent<InventoryItemSlot>();
						inventoryItemSlot.SetItem(randomBox.RandomBoxFixEquip, false, true, false);
						lbl.text = string.Empty;
						// The name is wrapped in an NGUI colour tag and followed by a localized
						// line on the next row.
						message = string.Format("[ffEE2CFF]{0}[-]\n{1}", randomBox.RandomBoxFixEquip.equipName, LocalizationManager.GT_Etc("battleresult_randombox_equip", false));
						break;
					case DropType.Item:
					{
						gameObject2 = EvriViaResourceManager.Load<GameObject>("UI/Icon/Obj_AllIcon");
						gameObject2 = NGUITools.AddChild(gameObject, gameObject2);
						inventoryItemSlot = gameObject2.GetComponent<InventoryItemSlot>();
						GdItem gdItem = DataManager.instance.GdItemInfo[randomBox.RandomBoxId];
						inventoryItemSlot.SetItem(gdItem, -1, false);
						lbl.text = string.Format("x{0}", randomBox.RandomBoxCount.ToString("N0"));
						message = string.Format("[ffEE2CFF]{0}[-]\n{1}", gdItem.name, LocalizationManager.GT_Etc("battleresult_randombox_item", false));
						break;
					}
					case DropType.Deign:
					{
						gameObject2 = EvriViaResourceManager.Load<GameObject>("UI/Icon/Obj_AllIcon");
						gameObject2 = NGUITools.AddChild(gameObject, gameObject2);
						inventoryItemSlot = gameObject2.GetComponent<InventoryItemSlot>();
						GdItem gdItem2 = DataManager.instance.GdItemInfo[randomBox.RandomBoxId];
						inventoryItemSlot.SetItem(gdItem2, -1, false);
						lbl.text = string.Empty;
						message = string.Format("[ffEE2CFF]{0}[-]\n{1}", gdItem2.name, LocalizationManager.GT_Etc("battleresult_randombox_item", false));
						break;
					}
					case DropType.Gold:
						lbl.text = randomBox.RandomBoxCount.ToString();
						message = LocalizationManager.GT_Etc("battleresult_randombox_gold", false);
						break;
					case DropType.Dia:
						lbl.text = string.Format("x{0}", randomBox.RandomBoxCount.ToString());
						message = LocalizationManager.GT_Etc("battleresult_randombox_diamond", false);
						break;
					case DropType.Unit:
					{
						gameObject2 = EvriViaResourceManager.Load<GameObject>("UI/Battle/Obj_EnemySlot");
						gameObject2 = NGUITools.AddChild(gameObject, gameObject2);
						gameObject2.name = "Obj_EnemySlot";
						gameObject2.SetActive(true);
						GdUnit gdUnit = DataManager.instance.GdUnitInfo[randomBox.RandomBoxId];
						gameObject2.GetComponent<EvriViaUnitSlot>().Set(gdUnit);
						lbl.text = string.Empty;
						message = string.Format("[ffEE2CFF]{0}[-]\n{1}", gdUnit.unitName, LocalizationManager.GT_Etc("battleresult_randombox_unit", false));
						break;
					}
					default:
						// Unknown types only log an error; the popup below is still shown with an
						// empty message.
						Debug.LogError("Error!");
						break;
					}
					one.message = message;
					one.thumbnail = gameObject;
					// The popup's thumbnail area is made 54 units taller than the default to fit
					// the icon.
					one.thumbnailHeight += 54f;
					EvriViaUIManager.Inst.ShowPopup(one);
					gameObject.gameObject.SetActive(false);
				}
			}
			EvriViaBattleUISubQuest evriViaBattleUISubQuest = EvriViaUIManager.Inst.Show<EvriViaBattleUISubQuest>(EvriViaUIManager.Kind.Battle_SubQuestClear, true);
			evriViaBattleUISubQuest.Set();
		}
		else
		{
			EvriViaBattleUISubQuest evriViaBattleUISubQuest2 = EvriViaUIManager.Inst.Show<EvriViaBattleUISubQuest>(EvriViaUIManager.Kind.Battle_SubQuestClear, true);
			evriViaBattleUISubQuest2.Set();
		}
	}

	public void ShowBattleResult(bool isWin = true)
	{
		// The battle UI is hidden before any result screen opens; arena results take precedence
		// over win or loss.
		this.Hide();
		if (this.isArena)
		{
			this.ShowArenaResult(isWin);
		}
		else if (isWin)
		{
			this._ShowRandomBoxReward();
		}
		else
		{
			EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Battle_Lose, true);
		}
	}

	public void HideBattleResult()
	{
		// Hides every result screen kind, so it works whichever result was shown.
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Battle_SubQuestClear);
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Battle_Win);
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Battle_Lose);
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Battle_Result_BossDungeon);
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.BattleResult);
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.BattleResult_Win);
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.BattleResult_Lose);
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.BattleResult_GetReward);
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Arena_Result);
	}

	public void ShowArenaResult(bool win)
	{
		this.Hide();
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Arena_Result, true);
	}

	public void ShowSuppressResult(int damageDealt, long unitSeq)
	{
		this.Hide();
		// The boss dungeon result screen receives the damage dealt and the unit sequence number.
		EvriViaBattleUIResult_Suppress evriViaBattleUIResult_Suppress = EvriViaUIManager.Inst.Show<EvriViaBattleUIResult_Suppress>(EvriViaUIManager.Kind.Battle_Result_BossDungeon, true);
		evriViaBattleUIResult_Suppress.Set(damageDealt, unitSeq);
	}

	public void NewSkill(string skillIconName, string skillName, float coolTime)
	{
		// The alert text is loaded once and cached for later calls.
		if (this._skillAlertText == null)
		{
			this._skillAlertText = LocalizationManager.GT_Etc("bossskill_soonuse", false);
		}
		// Goes to whichever skill panel is active, boss first; with neither active the skill is
		// not announced.
		if (this.bossSkillInfoView != null && this.bossSkillInfoView.gameObject.activeSelf)
		{
			this.bossSkillInfoView.NewSkill(skillIconName, skillName, this._skillAlertText, coolTime);
		}
		else if (this.raidSkillInfoView != null && this.raidSkillInfoView.gameObject.activeSelf)
		{
			this.raidSkillInfoView.NewSkill(skillIconName, skillName, this._skillAlertText, coolTime);
		}
	}

	public void ShowAlert(string text, float fontSize = 32f, float duration = 3f)
	{
		if (this.alertView != null)
		{
			this.alertView.ShowAlert(text, fontSize, duration);
		}
	}

	public void SetNowRound(int nowRound, int totalRound)
	{
		if (this.battleRound != null)
		{
			// A single-round battle shows no round text; otherwise round 2 of 5 reads 2 / 5.
			if (totalRound == 1)
			{
				this.battleRound.text = string.Empty;
			}
			else
			{
				this.battleRound.text = string.Format("{0} / {1}", nowRound, totalRound);
			}
		}
	}

	public void SetGold(int amount)
	{
		if (this.lblGetGold != null)
		{
			this.lblGetGold.text = amount.ToString();
		}
	}

	public void SetItem(int amount)
	{
		if (this.lblGetItem != null)
		{
			this.lblGetItem.text = amount.ToString();
		}
	}

	public void UpdateArenaStates()
	{
		// Refreshes both arena bars from the live parties each frame; the play manager must exist
		// in the arena.
		if (this.isArena)
		{
			if (this.gamePlayManager.myParty != null)
			{
				this.SetArenaHP(this.arenaMyHP, this.gamePlayManager.myParty.members);
			}
			if (this.gamePlayManager.otherParty != null)
			{
				this.SetArenaHP(this.arenaEnemyHP, this.gamePlayManager.otherParty.members);
			}
		}
	}

	public void SetArenaHP(EvriViaBattleUIArenaHP hpBar, List<EvriViaUnit> units)
	{
		if (hpBar != null)
		{
			// Each unit adds a quarter of its currentHP / totalHP, so four units at full health
			// sum to 1 and one full unit alone gives 0.25.
			float num = 0f;
			foreach (EvriViaUnit current in units)
			{
				num += current.currentHP / current.totalHP * 0.25f;
			}
			hpBar.SetValue(num);
		}
	}

	public void OnClickAttackFormation()
	{
		// Ignored while the option screen is open.
		if (this.optionUI.isShowing)
		{
			return;
		}
		this.gamePlayManager.AttackFormation(this.gamePlayManager.myParty.members);
	}

	public void OnPressSpreadFormation()
	{
		// While options are open a press acts as a release; otherwise the party spreads with 12
		// and the current hold-move flag.
		if (this.optionUI.isShowing)
		{
			this.OnReleaseSpreadFormation();
		}
		else
		{
			this.gamePlayManager.SpreadFormation(this.gamePlayManager.myParty.members, 12f, this.isHoldMove);
		}
	}

	public void OnReleaseSpreadFormation()
	{
		// Stops every party unit except those being forced to move.
		int i = 0;
		int count = this.gamePlayManager.myParty.Count;
		while (i < count)
		{
			EvriViaUnit evriViaUnit = this.gamePlayManager.myParty[i];
			if (!evriViaUnit.isForcedToMove)
			{
				evriViaUnit.Stop(false);
			}
			i++;
		}
	}

	public void ToggleAutoSkill()
	{
        // A missing toggle reads as off; the value goes to Global and the saved settings before
        // listeners are told.
        Global.skillAuto = ((this.autoToggle != null) ? this.autoToggle.value : false);
        EvriViaUserSettings.skillAuto = Global.skillAuto;
		if (this.onSkillAuto != null)
		{
			this.onSkillAuto();
		}
	}

	public void ToggleAutoAttack(UIToggle toggle)
	{
		// Auto attack on means hold-move off; the value is copied to Global and, when a play
		// manager exists, to each party member.
		bool value = toggle.value;
		this.isHoldMove = !value;
		Global.isHoldMove = this.isHoldMove;
		if (this.gamePlayManager != null)
		{
			int i = 0;
			int count = this.gamePlayManager.myParty.members.Count;
			while (i < count)
			{
				EvriViaUnit evriViaUnit = this.gamePlayManager.myParty.members[i];
				evriViaUnit.isHoldMove = this.isHoldMove;
				i++;
			}
		}
	}

	public void OffAutoQuestRepeat()
	{
        // Asks for confirmation; only the Yes callback clears Global.autoQuestRepeat, and No
        // passes no callback.
        EvriViaUIManager.Inst.ShowPopup("퀘스트 자동 반복을 종료합니다.", LocalizationManager.GT_Etc("Yes", false), delegate(EvriViaUIPopup.Result r)
        {
            Global.autoQuestRepeat = false;
        }, LocalizationManager.GT_Etc("No", false), null);
	}

	public void ToggleSpeed2x()
	{
		// Saves the toggle state, then sets the play manager's time scale to 1.5 when on and 1
		// when off.
		Global.speed2x = ((this.speed2xToggle != null) ? this.speed2xToggle.value : false);
		EvriViaUserSettings.speed2x = Global.speed2x;
		if (this.gamePlayManager != null)
		{
			this.gamePlayManager.preferredTimeScale = ((!this.speed2xToggle.value) ? 1f : 1.5f);
		}
	}

	public void ToggleCallFreind()
	{
		// Flipping the reservation on also tries to add the friend at once, and the looping
		// animation replays while reserved.
		this._callFriendReservation = !this._callFriendReservation;
		this.AddFriendUnit();
		if (this._callFriendReservation && this.callFriendAni != null)
		{
			this.callFriendAni.clip.wrapMode = WrapMode.Loop;
			this.callFriendAni.Play();
		}
	}

	public void SetHeroRuneObject()
	{
		if (this.gamePlayManager != null)
		{
			List<EvriViaUnit> list = new List<EvriViaUnit>();
			// AllUnit leaves the list empty, so every living member hides its rune; Melee or Range
			// shows the rune only on heroes of that group.
			switch (this.groupType)
			{
			case EvriViaBattleUIManager.UnitGroupType.AllUnit:
				break;
			case EvriViaBattleUIManager.UnitGroupType.MeleeUnit:
				list.AddRange(this.gamePlayManager.meleeHeros);
				break;
			case EvriViaBattleUIManager.UnitGroupType.RangeUnit:
				list.AddRange(this.gamePlayManager.rangeHeros);
				break;
			}
			foreach (EvriViaUnit current in this.gamePlayManager.myParty)
			{
				if (current.isAlive)
				{
					current.ShowRuneObject(list.Contains(current));
				}
			}
		}
	}

	public void PauseButtonTapAction()
	{
		// Opens the options first, then pauses the play manager when one exists.
		this.ShowOption();
		if (this.gamePlayManager != null)
		{
			this.gamePlayManager.Pause();
		}
	}

	public void ShowSelectTargetMessage(bool show, EvriViaUnit.TargetAreaInfo info)
	{
		if (this.labelSelectTarget != null)
		{
			if (show)
			{
				// Position and Self targets share one message; any other target kind gets the
				// generic text.
				if (info.target == EvriViaUnit.TargetAreaInfo.Target.Enemy)
				{
					this.labelSelectTarget.text = LocalizationManager.GT_Etc("game_select_enemy_target", false);
				}
				else if (info.target == EvriViaUnit.TargetAreaInfo.Target.Position || info.target == EvriViaUnit.TargetAreaInfo.Target.Self)
				{
					this.labelSelectTarget.text = LocalizationManager.GT_Etc("game_select_position_target", false);
				}
				else if (info.target == EvriViaUnit.TargetAreaInfo.Target.Ally)
				{
					this.labelSelectTarget.text = LocalizationManager.GT_Etc("game_select_ally_target", false);
				}
				else
				{
					this.labelSelectTarget.text = LocalizationManager.GT_Etc("game_select_target", false);
				}
			}
			// Hiding leaves the last text in place and only deactivates the label.
			this.labelSelectTarget.gameObject.SetActive(show);
		}
	}

	public void ShowSelectTargetMessage(bool show, bool healer = false)
	{
		if (this.labelSelectTarget != null)
		{
			if (show)
			{
				// Healers and other units get different prompts; hiding keeps the old text.
				if (healer)
				{
					this.labelSelectTarget.text = LocalizationManager.GT_Etc("game_select_healer_target", false);
				}
				else
				{
					this.labelSelectTarget.text = LocalizationManager.GT_Etc("game_select_normal_target", false);
				}
			}
			this.labelSelectTarget.gameObject.SetActive(show);
		}
	}

	public void AddFriendUnit()
	{
		// Skipped when not reserved, when already called, when four heroes are fielded with none
		// dead, or outside battle; a death makes room even with four heroes.
		if (!this._callFriendReservation)
		{
			return;
		}
		if (this._friendCalled)
		{
			return;
		}
		if (this.gamePlayManager.heroCount >= 4 && this.gamePlayManager.heroDeadCount == 0)
		{
			return;
		}
		if (!this.gamePlayManager.inBattle)
		{
			return;
		}
		// Marked as called before the spawn, so a failed spawn is not retried.
		this._friendCalled = true;
		EvriViaMode mode = this.gamePlayManager.mode;
		int num;
		// num is the slot index for the new unit; an existing slot at that index is reused,
		// otherwise a new slot is placed at the next free position.
		EvriViaUnit evriViaUnit = mode.AddFriendUnit(out num);
		if (evriViaUnit != null)
		{
			EvriViaBattleUIUnitSlot evriViaBattleUIUnitSlot = null;
			if (this._unitSlots.Count > num)
			{
				evriViaBattleUIUnitSlot = this._unitSlots[num];
			}
			else
			{
				EvriViaBattleUIUnitSlot original = EvriViaResourceManager.Load<EvriViaBattleUIUnitSlot>("UI/Battle/Obj_BattleUnitSlot2");
				evriViaBattleUIUnitSlot = NGUITools.AddChild(this.unitSlotPos[this._unitSlots.Count], original.gameObject).GetComponent<EvriViaBattleUIUnitSlot>();
				this._unitSlots.Add(evriViaBattleUIUnitSlot);
			}
			evriViaBattleUIUnitSlot.Set(evriViaUnit);
			evriViaBattleUIUnitSlot.SetActiveSkillSlot(true);
			// The state HUD is rebuilt so the joined friend gets a state entry, then shown for it.
			this.InitUnitStateHUD();
			this.ShowUnitStateHUD(evriViaUnit);
			GlobalFunc.PlayVoice(evriViaUnit.infoId, "Battle_Shout_00", 0f, null);
		}
		// The toggle is hidden once the checks pass, even if no unit was returned.
		this.callFriendToggle.gameObject.SetActive(false);
	}

	public void OnSkillCancel()
	{
		this.gamePlayManager.CancelUnitControl();
	}

	public void ShowDefaultFrame(bool show, bool unitSlot = true)
	{
		if (this.defaultFrame != null)
		{
			this.defaultFrame.SetActive(show);
		}
		if (this.unitSlotParent != null)
		{
			// Hiding with unitSlot false keeps the slot row visible while the skill buttons still
			// follow show; in every case the skill warning is turned off.
			if (!unitSlot && !show)
			{
				this.unitSlotParent.SetActive(true);
			}
			else
			{
				this.unitSlotParent.SetActive(show);
			}
			this.ShowUnitSkill(show);
		}
		if (this.skillWarning != null)
		{
			this.skillWarning.gameObject.SetActive(false);
		}
	}

	public void ShowUnitSkill(bool show)
	{
		// Only skill slots that hold a skill are toggled, so empty slots keep their state.
		foreach (EvriViaBattleUIUnitSlot current in this._unitSlots)
		{
			if (current.skillSlot1.skill != null)
			{
				current.skillSlot1.gameObject.SetActive(show);
			}
			if (current.skillSlot2.skill != null)
			{
				current.skillSlot2.gameObject.SetActive(show);
			}
		}
	}

	public void ShowBattleStart()
	{
		// The banner plays once, in round 1 only, under the first UIRoot and is destroyed after 5
		// seconds.
		if (this.gamePlayManager.currentRound == 1 && !this._showBattleStart)
		{
			this._showBattleStart = true;
			GameObject gameObject = Resources.Load("UI/Battle/BattleStart") as GameObject;
			if (gameObject != null)
			{
				gameObject = NGUITools.AddChild(UIRoot.list[0].gameObject, gameObject);
				if (gameObject != null)
				{
					UnityEngine.Object.Destroy(gameObject, 5f);
				}
			}
		}
	}

	public void ShowBattleTimeUp()
	{
		// Added under the first UIRoot and destroyed after 5 seconds; unlike the start banner, it
		// plays on every call.
		GameObject gameObject = Resources.Load("UI/Battle/BattleTimeUp") as GameObject;
		if (gameObject != null)
		{
			gameObject = NGUITools.AddChild(UIRoot.list[0].gameObject, gameObject);
			if (gameObject != null)
			{
				UnityEngine.Object.Destroy(gameObject, 5f);
			}
		}
	}

	public void Debug_NextRound()
	{
		// Kills every living member of the other party.
		foreach (EvriViaUnit current in this.gamePlayManager.otherParty)
		{
			if (current.isAlive)
			{
				current.Die(null);
			}
		}
	}

	public void OnDamage(EvriViaUnit from, EvriViaUnit to, CytaTec.DamageInfo info)
	{
		// Shows the floating damage number, then refreshes the hit unit's state HUD.
		this.ShowDamageHud(to, info);
		this.ShowUnitStateHUD(to);
	}

	/// <summary>
	/// The MP, shield, regen and HP handlers all just refresh the changed unit's state HUD.
	/// </summary>
	public void OnMPChange(EvriViaUnit unit)
	{
		this.ShowUnitStateHUD(unit);
	}

	public void OnShieldChange(EvriViaUnit unit)
	{
		this.ShowUnitStateHUD(unit);
	}

	public void OnRegen(EvriViaUnit unit)
	{
		this.ShowUnitStateHUD(unit);
	}

	public void OnHPChange(EvriViaUnit unit)
	{
		this.ShowUnitStateHUD(unit);
	}

	public void OnRoundStart(int round)
	{
		// Refreshes every party member's state HUD; reads the controller directly, which this
		// handler can only be subscribed to while it exists.
		List<EvriViaUnit> members = EvriViaController.sharedInstance.playManager.myParty.members;
		foreach (EvriViaUnit current in members)
		{
			this.ShowUnitStateHUD(current);
		}
	}

	public void OnRoundClear(int round)
	{
		List<EvriViaUnit> members = EvriViaController.sharedInstance.playManager.myParty.members;
		foreach (EvriViaUnit current in members)
		{
			this.ShowUnitStateHUD(current);
		}
	}

	public void OnRoundFail(int round)
	{
		// A failed round refreshes the party the same way as a cleared one.
		this.OnRoundClear(round);
	}

	public void OnStartTracing(EvriViaUnit me, EvriViaUnit target, EvriViaUnit.TracingReason reason)
	{
		// Only units of the other party get an exclamation mark when they start tracing.
		if (me.IsOtherParty())
		{
			this.ShowExclamationMark(me);
		}
	}

	public void OnStartCC(EvriViaUnit me, EvriViaUnit.CrowdControlType cc)
	{
		this.HeroAvatarShow(me);
	}

	public void OnEndCC(EvriViaUnit me, EvriViaUnit.CrowdControlType cc)
	{
		this.HeroAvatarShow(me);
	}

	public void OnResistCC(EvriViaUnit me, EvriViaUnit.CrowdControlType cc)
	{
		string str = null;
		str = LocalizationManager.GT_Etc("battle_cc_resist", false);
		// The resist text is shown only when localization returns a non-empty string.
		if (!string.IsNullOrEmpty(str))
		{
			this.ShowDamageHudStatus(me, str, HudColor.WHITE, false);
		}
	}

	public void OnAddDebuff(EvriViaUnit me, EvriViaUnit.DebuffType debuff)
	{
		string str = null;
		// Each listed debuff maps to its own localized key; any other type leaves str null and
		// shows nothing.
		switch (debuff)
		{
		case EvriViaUnit.DebuffType.Stun:
			str = LocalizationManager.GT_Etc("battle_cc_stun", false);
			break;
		case EvriViaUnit.DebuffType.Freeze:
			str = LocalizationManager.GT_Etc("battle_cc_freeze", false);
			break;
		case EvriViaUnit.DebuffType.Poison:
			str = LocalizationManager.GT_Etc("battle_cc_poison", false);
			break;
		case EvriViaUnit.DebuffType.Burn:
			str = LocalizationManager.GT_Etc("battle_cc_burn", false);
			break;
		case EvriViaUnit.DebuffType.Bleed:
			str = LocalizationManager.GT_Etc("battle_cc_bleed", false);
			break;
		case EvriViaUnit.DebuffType.Silence:
			str = LocalizationManager.GT_Etc("battle_cc_silence", false);
			break;
		case EvriViaUnit.DebuffType.Sleep:
			str = LocalizationManager.GT_Etc("battle_cc_sleep", false);
			break;
		case EvriViaUnit.DebuffType.Slow:
			str = LocalizationManager.GT_Etc("battle_cc_slow", false);
			break;
		}
		if (!string.IsNullOrEmpty(str))
		{
			this.ShowDamageHudStatus(me, str, HudColor.WHITE, false);
		}
	}

	public void OnAddBuff(EvriViaUnit unit, EvriViaBuff buff)
	{
		string str = null;
		// The buff text comes from the unit's effect manager.
		unit.effectManager.ShowHudStat(buff);
		if (!string.IsNullOrEmpty(str))
		{
			this.ShowDamageHudStatus(unit, str, HudColor.WHITE, false);
		}
	}

	public void OnOverlapBuff(EvriViaUnit unit, EvriViaBuff buff)
	{
		string str = null;
		unit.effectManager.ShowHudStat(buff);
		if (!string.IsNullOrEmpty(str))
		{
			this.ShowDamageHudStatus(unit, str, HudColor.WHITE, false);
		}
	}

    /// <summary>
    /// Replaceable fade routine used by _ShowUI; by default it calls AlphaTweenShow.
    /// </summary>
    protected System.Action<GameObject, bool, bool, float> commonAlphaTweenShow = EvriViaBattleUIManager.AlphaTweenShow;

    /// <summary>
    /// Fades go to alpha 1 or 0. While animating the object stays active and is deactivated at the
    /// end of a fade-out; without animation or with a zero time it is set at once.
    /// </summary>
    private static void AlphaTweenShow(GameObject go, bool show, bool animated, float tweenTime)
    {
        go.SetActive(animated ? true : show);
        // A button's default colour alpha is set to the target as well.
        UIButton component = go.GetComponent<UIButton>();
        if (component != null)
        {
            Color defaultColor = component.defaultColor;
            defaultColor.a = ((!show) ? 0f : 1f);
            component.defaultColor = defaultColor;
        }
        // The widget alpha is set when present, else the panel's, and any TweenAlpha is disabled
        // so it cannot override the new value.
        if (!animated || tweenTime <= 0f)
        {
            UIWidget component2 = go.GetComponent<UIWidget>();
            if (component2 != null)
            {
                component2.alpha = ((!show) ? 0f : 1f);
            }
            else
            {
                UIPanel component3 = go.GetComponent<UIPanel>();
                if (component3 != null)
                {
                    component3.alpha = ((!show) ? 0f : 1f);
                }
            }
            TweenAlpha component4 = go.GetComponent<TweenAlpha>();
            if (component4 != null)
            {
                component4.enabled = false;
            }
        }
        else
        {
            // The tween starts from the current alpha on unscaled time, and its finish callback
            // sets the final active state.
            TweenAlpha tweenAlpha = TweenAlpha.Begin(go, tweenTime, (!show) ? 0f : 1f);
            tweenAlpha.SetStartToCurrentValue();
            tweenAlpha.ignoreTimeScale = true;
            tweenAlpha.SetOnFinished(delegate
            {
                go.SetActive(show);
            });
            tweenAlpha.ResetToBeginning();
            tweenAlpha.PlayForward();
        }
    }

    public System.Action<GameObject, float> commonAlphaSet = EvriViaBattleUIManager.AlphaSet;

    /// <summary>
    /// Sets alpha on a UIWidget if the object has one, otherwise on a UIPanel; objects with neither
    /// are left unchanged.
    /// </summary>
    private static void AlphaSet(GameObject go, float alpha)
    {
        UIWidget component = go.GetComponent<UIWidget>();
        if (component != null)
        {
            component.alpha = alpha;
        }
        else
        {
            UIPanel component2 = go.GetComponent<UIPanel>();
            if (component2 != null)
            {
                component2.alpha = alpha;
            }
        }
    }

    /// <summary>
    /// Holds the handlers attached to one unit, so Unregister can remove exactly the instances that
    /// Register added.
    /// </summary>
    private struct _UnitDelegate
    {
        public EvriViaUnit.DamageEventDelegate damage;

        public EvriViaUnit.SimpleEventDelegate hpCharge;

        public EvriViaUnit.SimpleEventDelegate mpCharge;

        public EvriViaUnit.SimpleEventDelegate shieldChange;

        public EvriViaUnit.SimpleEventDelegate regen;

        public EvriViaUnit.TraceEventDelegate startTracing;

        public EvriViaUnit.CrowdControlEventDelegate startCC;

        public EvriViaUnit.CrowdControlEventDelegate endCC;

        public EvriViaUnit.CrowdControlEventDelegate resistCC;

        public EvriViaUnit.DebuffEventDelegate addDebuff;

        public EvriViaUnit.BuffEventDelegate addBuff;

        public EvriViaUnit.BuffEventDelegate overlapBuff;

        private EvriViaUnit _unit;

        /// <summary>
        /// Returns a registered copy; the copy holds the same delegate instances, so unregistering
        /// it removes the handlers from the unit.
        /// </summary>
        public static EvriViaBattleUIManager._UnitDelegate New(EvriViaBattleUIManager battleUI, EvriViaUnit unit)
        {
            EvriViaBattleUIManager._UnitDelegate result = default(EvriViaBattleUIManager._UnitDelegate);
            result.Register(battleUI, unit);
            return result;
        }

        public void Register(EvriViaBattleUIManager battleUI, EvriViaUnit unit)
        {
            // Registers only once per instance and never for a null unit.
            if (this._unit == null && unit != null)
            {
                // These closures capture the unit, so damage reports it as the target and the
                // change handlers report it as the unit that changed.
                this.damage = delegate(EvriViaUnit from, CytaTec.DamageInfo damageInfo)
                {
                    battleUI.OnDamage(from, unit, damageInfo);
                };
                this.mpCharge = delegate
                {
                    battleUI.OnMPChange(unit);
                };
                this.hpCharge = delegate
                {
                    battleUI.OnHPChange(unit);
                };
                this.shieldChange = delegate
                {
                    battleUI.OnShieldChange(unit);
                };
                this.regen = delegate
                {
                    battleUI.OnRegen(unit);
                };
                // These events already pass the unit, so they bind directly to the manager's
                // methods.
                this.startTracing = new EvriViaUnit.TraceEventDelegate(battleUI.OnStartTracing);
                this.startCC = new EvriViaUnit.CrowdControlEventDelegate(battleUI.OnStartCC);
                this.endCC = new EvriViaUnit.CrowdControlEventDelegate(battleUI.OnEndCC);
                this.resistCC = new EvriViaUnit.CrowdControlEventDelegate(battleUI.OnResistCC);
                this.addDebuff = new EvriViaUnit.DebuffEventDelegate(battleUI.OnAddDebuff);
                this.addBuff = new EvriViaUnit.BuffEventDelegate(battleUI.OnAddBuff);
                this.overlapBuff = new EvriViaUnit.BuffEventDelegate(battleUI.OnOverlapBuff);
                unit.onDamage += this.damage;
                unit.onHPChange += this.hpCharge;
                unit.onMPChange += this.mpCharge;
                unit.onShieldChange += this.shieldChange;
                unit.onRegen += this.regen;
                unit.onStartTracing += this.startTracing;
                unit.onStartCC += this.startCC;
                unit.onEndCC += this.endCC;
                unit.onResistCC += this.resistCC;
                unit.onAddDebuff += this.addDebuff;
                unit.onAddBuff += this.addBuff;
                unit.onBuffOverlap += this.overlapBuff;
                this._unit = unit;
            }
        }

        public void Unregister()
        {
            // Detaches only while the unit's game object still exists, then clears the unit so a
            // repeated call does nothing.
            if (this._unit != null && this._unit.cachedGameObject != null)
            {
                this._unit.onDamage -= this.damage;
                this._unit.onHPChange -= this.hpCharge;
                this._unit.onMPChange -= this.mpCharge;
                this._unit.onShieldChange -= this.shieldChange;
                this._unit.onRegen -= this.regen;
                this._unit.onStartTracing -= this.startTracing;
                this._unit.onStartCC -= this.startCC;
                this._unit.onEndCC -= this.endCC;
                this._unit.onResistCC -= this.resistCC;
                this._unit.onAddDebuff -= this.addDebuff;
                this._unit.onAddBuff -= this.addBuff;
                this._unit.onBuffOverlap -= this.overlapBuff;
                this._unit = null;
            }
        }
    }
}
