/*
 * Runs the pre-battle party screen. It loads one saved party (five unit ids, where 0 marks an
 * empty slot) into _nowPartyInfo and shows member icons, an optional friend unit, the party's
 * total combat force and the stamina cost. InitData builds the slot icons once through _InitUI,
 * then calls SetPartyNumber, which copies the party and calls Refresh to redraw everything.
 * Starting a battle goes On_BtnEvent_Start, then _BattleStart, then the equip-count check
 * callback, then BattleStartHandler, which sends a request chosen by Global.gameMode. Each
 * response handler either stores the returned state, saves settings and loads the battle scene, or
 * shows a popup for the failure code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class PartyManager : EvriViaUI
{
	/// <summary>
	/// Unit ids of the shown party, one per slot, indexed like emptySlots and _heroSlots; 0 marks
	/// an empty slot.
	/// </summary>
	public long[] _nowPartyInfo = new long[5];

	public UILabel ATKLabel;

	public UILabel partyNumberLabel;

	/// <summary>
	/// Placeholders for the five member slots. _InitUI clones a hero icon onto each one's position,
	/// and Output_PartyMember shows either the placeholder or the icon.
	/// </summary>
	public Transform[] emptySlots;

	public Transform friendSlot;

	public Transform friendTag;

	public UIButton battleButton;

	public UIWidget battleBtnIcon;

	public UILabel battleBtnStaminaLabel;

	public UIButton previousPartyButton;

	public UIButton nextPartyButton;

	public GameObject _goButtonEffect;

	/// <summary>
	/// Count of nonzero ids in _nowPartyInfo, recounted by SetPartyNumber. It blocks starting with
	/// an empty party and decides whether plus signs show.
	/// </summary>
	public int _nowNumMembers;

	/// <summary>
	/// Set by InitAddEvent so that repeated InitData calls don't reassign the click listeners.
	/// </summary>
	private bool _isInit;

	/// <summary>
	/// Hero icons cloned once by _InitUI and reused for every later party change.
	/// </summary>
	private EvriViaHeroSlot[] _heroSlots;

	private EvriViaHeroSlot _friendSlot;

	/// <summary>
	/// Running tween on ATKLabel, kept so that Output_Power can remove it before starting a new
	/// one.
	/// </summary>
	private AbstractGoTween _atkLabelTween;

	/// <summary>
	/// Ranges over 1 to 5 through the next and previous buttons; Dimension mode uses 101 instead.
	/// </summary>
	public int partyNumber
	{
		get;
		private set;
	}

	public int formationId
	{
		get;
		private set;
	}

	/// <summary>
	/// Set by the caller before the screen opens and cleared by Hide. Quest, EventDungeon,
	/// Dimension and Suppress-free paths read it when starting.
	/// </summary>
	public int stageID
	{
		get;
		set;
	}

	/// <summary>
	/// Shown on the battle button only when above zero; Hide clears it so a later opening doesn't
	/// show a stale cost.
	/// </summary>
	public int NeedStamina
	{
		get;
		set;
	}

	/// <summary>
	/// Raised at the end of Back, after this screen hides.
	/// </summary>
	public event Action onClose;

	/// <summary>
	/// _InitUI must run before SetPartyNumber, because SetPartyNumber's Refresh uses the slot icons
	/// that _InitUI creates.
	/// </summary>
	public override void InitData()
	{
		this._goButtonEffect.SetActive(false);
		// The selected friend survives only when the mode equals the enum's default value; in any
		// other mode it is cleared.
		if (Global.gameMode != default(GameMode))
		{
			Global.selectedBattleFriend = default(UdFriend);
		}
		this._InitUI();
		if (Global.gameMode == GameMode.Dimension)
		{
			// Dimension always shows party 101. SetPartyNumber does not write that number back to
			// the saved settings.
			this.SetPartyNumber(101);
		}
		else
		{
			this.SetPartyNumber(EvriViaUserSettings.partyNumber);
		}
	}

	/// <summary>
	/// Listens for clicks on Obj_Bottom/Sprite_HeroSlot_1 through _5 (names are 1-based); any child
	/// that is missing is skipped.
	/// </summary>
	private void InitAddEvent()
	{
		if (this._isInit)
		{
			return;
		}
		this._isInit = true;
		Transform transform = null;
		for (int i = 1; i <= 5; i++)
		{
			transform = base.transform.Find("Obj_Bottom/Sprite_HeroSlot_" + i);
			if (transform != null)
			{
				UIEventListener.Get(transform.gameObject).onClick = new UIEventListener.VoidDelegate(this.OnClickEmptySlot);
			}
		}
	}

	/// <summary>
	/// If the sub-stage intrusion popup is open, Back closes only that popup and returns, leaving
	/// this screen open. Otherwise it closes the active sub-stage and raid screens, hides itself
	/// and raises onClose.
	/// </summary>
	public override void Back()
	{
		EvriViaUI uI = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SubStageInfo);
		if (uI != null && uI.gameObject.activeSelf)
		{
			if (uI.GetComponent<EvriViaSubStageInfo>().stageInfo.intrusionInfo.isShowingPopup)
			{
				uI.GetComponent<EvriViaSubStageInfo>().stageInfo.intrusionInfo.Back();
				return;
			}
			uI.Back();
		}
		uI = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Raid);
		if (uI != null && uI.gameObject.activeSelf)
		{
			uI.Back();
		}
		this.Hide();
		if (this.onClose != null)
		{
			this.onClose();
		}
	}

	public override void Hide()
	{
		// Resets the per-stage values so that the next caller must set them again.
		this.stageID = 0;
		this.NeedStamina = 0;
		base.Hide();
	}

	public void SetPartyNumber(int newPartyNumber)
	{
		this.partyNumber = newPartyNumber;
		// The number is saved only outside Dimension, so the fixed 101 never replaces the player's
		// normal party choice.
		if (Global.gameMode != GameMode.Dimension)
		{
			EvriViaUserSettings.partyNumber = this.partyNumber;
		}
		this.formationId = EvriViaUserSettings.GetPartyFormation(this.partyNumber);
		long[] party = EvriViaUserSettings.GetParty(this.partyNumber);
		// Recounts from zero. For example, party {12,0,7,0,0} gives _nowNumMembers 2.
		this._nowNumMembers = 0;
		for (int i = 0; i < party.Length; i++)
		{
			this._nowPartyInfo[i] = party[i];
			if (this._nowPartyInfo[i] != 0L)
			{
				this._nowNumMembers++;
			}
		}
		if (this.partyNumberLabel != null)
		{
			if (Global.gameMode == GameMode.Dimension)
			{
				this.partyNumberLabel.text = LocalizationManager.GT_Etc("dimension", false);
			}
			else
			{
				// The localized pattern takes the party number as its first placeholder.
				this.partyNumberLabel.text = string.Format(LocalizationManager.GT_Etc("party_number", false), this.partyNumber);
			}
		}
		this.Refresh();
	}

	private void _InitUI()
	{
		Vector3 localPosition = base.transform.localPosition;
		// Clamps z to at most -1500. For example, -1000 becomes -1500, while -2000 stays
		// unchanged.
		if (localPosition.z > -1500f)
		{
			localPosition.z = -1500f;
		}
		base.transform.localPosition = localPosition;
		// The icons are built only on the first call; later InitData calls reuse them.
		if (this._heroSlots == null)
		{
			this._heroSlots = new EvriViaHeroSlot[5];
			EvriViaHeroSlot original = EvriViaResourceManager.Load<EvriViaHeroSlot>("UI/Icon/Obj_HeroSlot_S");
			for (int i = 0; i < 5; i++)
			{
				// Each clone goes under the placeholder's parent at the placeholder's local
				// position, so it overlays the placeholder. It stays inactive until
				// Output_PartyMember shows it.
				this._heroSlots[i] = NGUITools.AddChild(this.emptySlots[i].parent.gameObject, original.gameObject).GetComponent<EvriViaHeroSlot>();
				this._heroSlots[i].transform.localPosition = this.emptySlots[i].transform.localPosition;
				this._heroSlots[i].gameObject.SetActive(false);
			}
			this._friendSlot = NGUITools.AddChild(this.friendSlot.parent.gameObject, original.gameObject).GetComponent<EvriViaHeroSlot>();
			this._friendSlot.transform.localPosition = this.friendSlot.transform.localPosition;
			this._friendSlot.gameObject.SetActive(false);
		}
		this.ATKLabel.text = "0";
		// The party arrows are hidden in Dimension because that mode is fixed to party 101.
		this.previousPartyButton.gameObject.SetActive(Global.gameMode != GameMode.Dimension);
		this.nextPartyButton.gameObject.SetActive(Global.gameMode != GameMode.Dimension);
		this.InitAddEvent();
	}

	public void Refresh()
	{
		// Output_PartyMember already calls Output_Power, so the next call removes that tween and
		// starts a new one with the same total.
		this.Output_PartyMember();
		this.Output_Power(true);
		this.Output_Stamina();
	}

	private void Output_PartyMember()
	{
		for (int i = 0; i < this._nowPartyInfo.Length; i++)
		{
			long num = this._nowPartyInfo[i];
			bool flag = num == 0L;
			// For each slot, exactly one of the placeholder and the hero icon is active.
			this.emptySlots[i].gameObject.SetActive(flag);
			this._heroSlots[i].gameObject.SetActive(!flag);
			if (!flag)
			{
				this._heroSlots[i].Set(num, false, true);
			}
		}
		// A friend counts as selected when its friendSNo is non-empty; the friend's unit is then
		// drawn in the friend icon.
		bool flag2 = !string.IsNullOrEmpty(Global.selectedBattleFriend.friendSNo);
		this.friendSlot.gameObject.SetActive(!flag2);
		this._friendSlot.gameObject.SetActive(flag2);
		if (flag2)
		{
			this._friendSlot.SetFriendUnit(Global.selectedBattleFriend.unit, true);
		}
		// This overrides the friend placeholder's visibility set above: the placeholder and tag
		// are shown only in Quest mode, whether or not a friend is selected.
		this.friendSlot.gameObject.SetActive(Global.gameMode == GameMode.Quest);
		this.friendTag.gameObject.SetActive(Global.gameMode == GameMode.Quest);
		this.Output_Power(true);
		this.ShowEmptySlotPlusSign();
	}

	/// <summary>
	/// Adds GetCombatForce for each slot whose looked-up unit has a nonzero unitId, plus the
	/// selected friend's unit. For example, 1200 + 800 + friend 500 gives 2500. Without animation
	/// the label shows "2,500" through the N0 format, whose separator follows the current culture.
	/// </summary>
	public void Output_Power(bool animate = true)
	{
		int num = 0;
		for (int i = 0; i < this._nowPartyInfo.Length; i++)
		{
			long uuID = this._nowPartyInfo[i];
			UdUnit udUnit = DataManager.instance.GetUdUnit(uuID);
			if (udUnit.unitId != 0)
			{
				num += udUnit.GetCombatForce();
			}
		}
		if (!string.IsNullOrEmpty(Global.selectedBattleFriend.friendSNo))
		{
			num += Global.selectedBattleFriend.unit.GetCombatForce();
		}
		if (this._atkLabelTween != null)
		{
			// Stops the previous tween first, so that two tweens never write the label at the same
			// time.
			Go.removeTween(this._atkLabelTween);
			this._atkLabelTween = null;
		}
		if (animate)
		{
			// Animates the label's text as an integer toward num over 0.166 seconds.
			this._atkLabelTween = Go.to(this.ATKLabel, 0.166f, new GoTweenConfig().stringIntProp("text", num, true, false, false, false));
		}
		else
		{
			this.ATKLabel.text = string.Format("{0:N0}", num);
		}
	}

	public void Output_Stamina()
	{
		// The label is hidden at zero or below. A cost of 8 displays as "-8".
		NGUITools.SetActive(this.battleBtnStaminaLabel.cachedGameObject, this.NeedStamina > 0);
		if (this.NeedStamina > 0)
		{
			this.battleBtnStaminaLabel.text = string.Format("-{0}", this.NeedStamina);
		}
	}

	private void OnClickEmptySlot(GameObject go)
	{
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		Transform transform = go.transform.Find("Sprite_Plus");
		// If the slot has a Sprite_Plus child that is inactive, the click is ignored. Slots
		// without that child always open the editor.
		if (!(transform == null) && !transform.gameObject.activeSelf)
		{
			return;
		}
		EvriViaPartyManagementUI evriViaPartyManagementUI = (EvriViaPartyManagementUI)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.PartyManager_PartyManagerEdit, true);
		// The editor opens on the current party number; the flag tells it whether the mode is
		// Dimension.
		evriViaPartyManagementUI.Set(this.partyNumber, Global.gameMode == GameMode.Dimension);
	}

	private void ShowEmptySlotPlusSign()
	{
		int nowNumMembers = this._nowNumMembers;
		int count = DataManager.instance.UdUnitInfo.Count;
		// Plus signs show on every empty slot only if the party has room and the player owns more
		// units than it holds. For example, 3 members with 10 owned units shows them, but 3
		// members with 3 owned units hides them.
		bool flag = nowNumMembers < this._nowPartyInfo.Length && nowNumMembers < count;
		for (int i = 0; i < this.emptySlots.Length; i++)
		{
			Transform transform = this.emptySlots[i];
			Transform transform2 = transform.Find("Sprite_Plus");
			if (transform2 != null)
			{
				transform2.gameObject.SetActive(flag);
			}
		}
	}

	public void On_BtnEvent_PartyEdit()
	{
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		// Unlike OnClickEmptySlot, this path doesn't check the plus sign, and it null-checks the
		// editor before calling Set.
		EvriViaPartyManagementUI evriViaPartyManagementUI = (EvriViaPartyManagementUI)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.PartyManager_PartyManagerEdit, true);
		if (evriViaPartyManagementUI != null)
		{
			evriViaPartyManagementUI.Set(this.partyNumber, Global.gameMode == GameMode.Dimension);
		}
	}

	public void On_BtnEvent_Back()
	{
		// Ignored while the screen isn't showing, so a late press cannot run Back twice.
		if (!base.isShowing)
		{
			return;
		}
		SoundManager.PlaySFX("WindowClose", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		this.Back();
	}

	/// <summary>
	/// Writes the total right away without a tween. Unlike Output_Power, it leaves any running
	/// tween in place.
	/// </summary>
	private void SetCombatForce(int combatForce = 0)
	{
		this.ATKLabel.text = string.Format("{0:N0}", combatForce);
	}

	public void On_BtnEvent_Start()
	{
		EvriViaSubStageInfo uI = EvriViaUIManager.Inst.GetUI<EvriViaSubStageInfo>(EvriViaUIManager.Kind.SubStageInfo);
		if (uI != null)
		{
			EvriViaSubStageInfo_StageInfo component = uI._uiPanel[0].GetComponent<EvriViaSubStageInfo_StageInfo>();
			if (component != null)
			{
				// Copies the stage panel's auto-skill and scenario toggles into the user settings,
				// assigning each one only when it differs.
				if (EvriViaUserSettings.skillAuto != component.skillAuto)
				{
					EvriViaUserSettings.skillAuto = component.skillAuto;
				}
				if (EvriViaUserSettings.scenarioOn != component.scenarioOn)
				{
					EvriViaUserSettings.scenarioOn = component.scenarioOn;
				}
			}
		}
		// An empty party gets a popup instead of a battle, except in Tutorial mode, which may
		// start with no members.
		if (this._nowNumMembers == 0 && Global.gameMode != GameMode.Tutorial)
		{
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1004", false), null, null);
		}
		else
		{
			this._BattleStart();
		}
	}

	public void OnClickPartyNext()
	{
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		// Wraps from 5 back to 1; any number at or above 5, 101 included, goes to 1.
		if (this.partyNumber >= 5)
		{
			this.SetPartyNumber(1);
		}
		else
		{
			this.SetPartyNumber(this.partyNumber + 1);
		}
	}

	public void OnClickPartyPrev()
	{
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		// Wraps from 1 or below up to 5.
		if (this.partyNumber <= 1)
		{
			this.SetPartyNumber(5);
		}
		else
		{
			this.SetPartyNumber(this.partyNumber - 1);
		}
	}

	private void _BattleStart()
	{
		// The battle request is sent only if CheckEquipCount invokes this callback.
		GlobalFunc.GetInstance().CheckEquipCount(delegate
		{
			this.BattleStartHandler();
		}, null);
	}

	private void BattleStartHandler()
	{
		// Modes without a case send nothing. Daily does not record a stage id here; it sends
		// Global.dailyDungeonID with "N", and the "Y" retry is in _StartDailyDungeonResponse.
		switch (Global.gameMode)
		{
		case GameMode.Quest:
			Global.SetModeStageID(GameMode.Quest, this.stageID, 1);
			// Only Quest passes the selected friend's serial, unit and type to the server.
			NetworkManager.StartQuest(DataManager.instance.UdUserInfo.sNo, this.stageID, this.partyNumber, Global.selectedBattleFriend.friendSNo, Global.selectedBattleFriend.unitId, Global.selectedBattleFriend.friendType, new NetworkManager.APIHandler(this._StartQuestResponse));
			break;
		case GameMode.EventDungeon:
			Global.SetModeStageID(GameMode.EventDungeon, this.stageID, 1);
			NetworkManager.StartEventDungeon(DataManager.instance.UdUserInfo.sNo, EvriViaUIManager.Inst.GetUI<EvriViaEventDungeonInfo>(EvriViaUIManager.Kind.EventDungeon).GdSpecialDungeonScheduleId, this.stageID, this.partyNumber, new NetworkManager.APIHandler(this._StartEventDungeon));
			break;
		case GameMode.Daily:
			NetworkManager.StartDailyDungeon(DataManager.instance.UdUserInfo.sNo, Global.dailyDungeonID, "N", new NetworkManager.APIHandler(this._StartDailyDungeonResponse));
			break;
		case GameMode.Dimension:
		{
			Global.SetModeStageID(GameMode.Dimension, this.stageID, 1);
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < this._nowPartyInfo.Length; i++)
			{
				if (this._nowPartyInfo[i] != 0L)
				{
					// Joins the nonzero ids with "&unitSeq=" and no leading separator. For
					// example, {12,0,7,0,0} becomes "12&unitSeq=7".
					stringBuilder.AppendFormat("{0}{1}", (stringBuilder.Length == 0) ? string.Empty : "&unitSeq=", this._nowPartyInfo[i]);
				}
			}
			NetworkManager.StartDimension(DataManager.instance.UdUserInfo.sNo, stringBuilder.ToString(), new NetworkManager.APIHandler(this._StartDimensionResponse));
			break;
		}
		case GameMode.Raid:
			// Raid sends the sequence that EvriViaUserSettings builds from the current slots, not
			// a party number.
			NetworkManager.StartRaid(DataManager.instance.UdUserInfo.sNo, EvriViaUserSettings.GetPartyMemberSequence(this._nowPartyInfo), Global.raidID, Global.raidDugeonID, new NetworkManager.APIHandler(this._StartRaidResponse));
			break;
		case GameMode.Suppress:
			// Looks up the boss list entry from the boss id and difficulty and stores its id
			// globally before the request.
			Global.bossdungeonListId = GdBossDungeonList.GetBossDungeonList(Global.bossDungeonId, Global.bossDungeondiffculty).id;
			// Uses the saved EvriViaUserSettings.partyNumber rather than this.partyNumber; they
			// match here because SetPartyNumber writes it outside Dimension mode.
			NetworkManager.StartBoss(DataManager.instance.UdUserInfo.sNo, EvriViaUserSettings.partyNumber, Global.bossDungeondiffculty, Global.bossIdx, Global.bossdungeonListId, new NetworkManager.APIHandler(this._StartBossResponse));
			break;
		case GameMode.Intrusion:
			NetworkManager.StartIntrusion(DataManager.instance.UdUserInfo.sNo, DataManager.instance.UdIntrusionInfo.uuid, new NetworkManager.APIHandler(this._StartIntrusionResponse));
			break;
		}
	}

	private void _StartBossResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.StartBossResult data = res.GetData<NetworkManager.StartBossResult>();
		// On code "0" it stores the boss uuid and stamina, resets stage state, records the party
		// and its formation, saves settings, and loads the battle stage named in the boss list
		// entry.
		if (data.Code.Equals("0"))
		{
			Global.stageUUID = data.UdBoss.uuid;
			DataManager.instance.UdStaminaInfo = data.UdStamina;
			EvriViaUserPointManager.Init(data.CurrentDate);
			Global.InitStageVariables();
			Global.partyNumber = this.partyNumber;
			Global.partyFormationId = EvriViaUserSettings.GetPartyFormation(Global.partyNumber);
			EvriViaUserSettings.Save();
			string battleStage = GdBossDungeonList.GetBossDungeonList(Global.GetModeStageID(GameMode.Suppress)).battleStage1;
			// Every mode loads its battle scene with GameMode.Quest as the scene mode.
			SceneManager.NextScene(battleStage, "Loading", null, null, GameMode.Quest);
			SoundManager.PlaySFX("Snd_SE_Battle_Enter", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		}
		else if (data.Code.Equals("1169"))
		{
			// Code "1169" shows the message stored under key "1003"; other unhandled codes go to
			// the generic APIError.
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1003", false), null, null);
		}
		else if (data.Code.Equals("1032"))
		{
			// Code "1032" shows a two-button popup; OK opens the item shop on the stamina tab.
			// Most start handlers here treat this code the same way.
			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;
			info.message = LocalizationManager.GT_Etc("net_1032", false);
			info.okHandler = delegate(EvriViaUIPopup.Result resPopup)
			{
				EvriViaShop evriViaShop = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
				evriViaShop.ShowStore(EvriViaShopItem.ItemShopTab.STAMINA, false);
			};
			EvriViaUIManager.Inst.ShowPopup(info);
		}
		else
		{
			NetworkManager.APIError(data.Code, string.Empty, null, null);
		}
	}

	private void _StartEventDungeon(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.StartEventDungeonResult data = res.GetData<NetworkManager.StartEventDungeonResult>();
		if (data.Code.Equals("0"))
		{
			// Takes the stage uuid from the first UdQuestTemporary entry, so a success response
			// needs at least one entry.
			Global.stageUUID = data.UdQuestTemporary[0].uuid;
			DataManager.instance.UdStaminaInfo = data.UdStamina;
			EvriViaUserPointManager.Init(data.CurrentDate);
			Global.InitStageVariables();
			Global.partyNumber = this.partyNumber;
			Global.partyFormationId = EvriViaUserSettings.GetPartyFormation(Global.partyNumber);
			EvriViaUserSettings.Save();
			// The battle stage comes from the quest table, keyed by the EventDungeon stage id that
			// BattleStartHandler stored.
			GdQuest gdQuest = DataManager.instance.GdQuestInfo[Global.GetModeStageID(GameMode.EventDungeon)];
			SceneManager.NextScene(gdQuest.battleStage1, "Loading", null, null, GameMode.Quest);
			SoundManager.PlaySFX("Snd_SE_Battle_Enter", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		}
		else if (data.Code.Equals("1032"))
		{
			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;
			info.message = LocalizationManager.GT_Etc("net_1032", false);
			info.okHandler = delegate(EvriViaUIPopup.Result resPopup)
			{
				EvriViaShop evriViaShop = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
				evriViaShop.ShowStore(EvriViaShopItem.ItemShopTab.STAMINA, false);
			};
			EvriViaUIManager.Inst.ShowPopup(info);
		}
		else
		{
			NetworkManager.APIError(data.Code, string.Empty, null, null);
		}
	}

	private void _StartQuestResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.StartQuestResult data = res.GetData<NetworkManager.StartQuestResult>();
		if (data.Code.Equals("0"))
		{
			Global.stageUUID = data.UdQuestTemporary[0].uuid;
			DataManager.instance.UdStaminaInfo = data.UdStamina;
			EvriViaUserPointManager.Init(data.CurrentDate);
			Global.InitStageVariables();
			Global.partyNumber = this.partyNumber;
			Global.partyFormationId = EvriViaUserSettings.GetPartyFormation(Global.partyNumber);
			EvriViaUserSettings.Save();
			// The battle stage comes from the quest table, keyed by the Quest stage id that
			// BattleStartHandler stored.
			GdQuest gdQuest = DataManager.instance.GdQuestInfo[Global.GetModeStageID(GameMode.Quest)];
			SceneManager.NextScene(gdQuest.battleStage1, "Loading", null, null, GameMode.Quest);
			SoundManager.PlaySFX("Snd_SE_Battle_Enter", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		}
		else if (data.Code.Equals("1032"))
		{
			// When the tutorial status is 14, 15, 16 or 17, the shop popup is skipped. Instead the
			// error is shown, and closing it plays the "tutorial_9_partyset_3" scenario behind a
			// loading indicator that hides when the scenario finishes.
			if (DataManager.instance.UdUserInfo.statusTutorial != 14 && DataManager.instance.UdUserInfo.statusTutorial != 16 && DataManager.instance.UdUserInfo.statusTutorial != 15 && DataManager.instance.UdUserInfo.statusTutorial != 17)
			{
				EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;
				info.message = LocalizationManager.GT_Etc("net_1032", false);
				info.okHandler = delegate(EvriViaUIPopup.Result resPopup)
				{
					EvriViaShop evriViaShop = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
					evriViaShop.ShowStore(EvriViaShopItem.ItemShopTab.STAMINA, false);
				};
				EvriViaUIManager.Inst.ShowPopup(info);
			}
			else
			{
				NetworkManager.APIError(data.Code, string.Empty, delegate
				{
					EvriViaUIManager.Inst.ShowLoadingIndicator();
					EvriViaScenarioUI.Show("tutorial_9_partyset_3", delegate(bool load)
					{
						EvriViaUIManager.Inst.HideLoadingIndicator();
					}, null);
				}, null);
			}
		}
		else
		{
			NetworkManager.APIError(data.Code, string.Empty, null, null);
		}
	}

	private void _StartDailyDungeonResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.StartDailyDungeonResult data = res.GetData<NetworkManager.StartDailyDungeonResult>();
		if (data.Code.Equals("0"))
		{
			// Daily success also replaces the stored schedule and merges the returned items before
			// loading the stage.
			Global.stageUUID = data.UdDailyDungeonSchedule.uuid;
			DataManager.instance.UdStaminaInfo = data.UdStamina;
			DataManager.instance.UdDailyDungeonScheduleInfo = data.UdDailyDungeonSchedule;
			DataManager.instance.UpdateUdItemInfo(data.UdItem);
			EvriViaUserPointManager.Init(data.CurrentDate);
			Global.InitStageVariables();
			Global.partyNumber = this.partyNumber;
			Global.partyFormationId = EvriViaUserSettings.GetPartyFormation(Global.partyNumber);
			EvriViaUserSettings.Save();
			GdDailyDungeon gdDailyDungeon = DataManager.instance.GdDailyDungeonInfo[Global.GetModeStageID(GameMode.Daily)];
			SceneManager.NextScene(gdDailyDungeon.battleStage1, "Loading", null, null, GameMode.Quest);
			SoundManager.PlaySFX("Snd_SE_Battle_Enter", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		}
		else if (data.Code.Equals("1003"))
		{
			// Code "1003" offers the shop on the ETC tab instead of the stamina tab.
			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;
			info.message = LocalizationManager.GT_Etc("daily_warning_play_limit_ticket2", false);
			info.okHandler = delegate(EvriViaUIPopup.Result popupRes)
			{
				EvriViaShop evriViaShop = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
				evriViaShop.ShowStore(EvriViaShopItem.ItemShopTab.ETC, false);
			};
			EvriViaUIManager.Inst.ShowPopup(info);
		}
		else if (data.Code.Equals("1032"))
		{
			EvriViaUIPopup.Info info2 = EvriViaUIPopup.Info.TwoButtonDefault;
			info2.message = LocalizationManager.GT_Etc("net_1032", false);
			info2.okHandler = delegate(EvriViaUIPopup.Result resPopup)
			{
				EvriViaShop evriViaShop = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
				evriViaShop.ShowStore(EvriViaShopItem.ItemShopTab.STAMINA, false);
			};
			EvriViaUIManager.Inst.ShowPopup(info2);
		}
		else if (data.Code.Equals("1265") || data.Code.Equals("1266"))
		{
			GdDailyDungeon gdDailyDungeon2 = DataManager.instance.GdDailyDungeonInfo[Global.GetModeStageID(GameMode.Daily)];
			GdDailyDungeonSchedule schedule = gdDailyDungeon2.GetSchedule();
			// A nonzero schedule id means a schedule exists. The popup then shows its ticketCount,
			// and OK resends the same request with "Y", routed back to this handler.
			if (schedule.id != 0)
			{
				int ticketCount = schedule.ticketCount;
				EvriViaUIPopup.Info info3 = EvriViaUIPopup.Info.TwoButtonDefault;
				info3.message = string.Format(LocalizationManager.GT_Etc("daily_warning_play_limit_ticket", false), ticketCount);
				info3.okHandler = delegate(EvriViaUIPopup.Result popupRes)
				{
					NetworkManager.StartDailyDungeon(DataManager.instance.UdUserInfo.sNo, Global.dailyDungeonID, "Y", new NetworkManager.APIHandler(this._StartDailyDungeonResponse));
				};
				EvriViaUIManager.Inst.ShowPopup(info3);
			}
			else
			{
				// With no schedule found, "1265" or "1266" goes to the generic error.
				NetworkManager.APIError(data.Code, string.Empty, null, null);
			}
		}
		else
		{
			NetworkManager.APIError(data.Code, string.Empty, null, null);
		}
	}

	private void _StartDimensionResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.StartDimensionResult data = res.GetData<NetworkManager.StartDimensionResult>();
		if (data.Code.Equals("0"))
		{
			DataManager.instance.UdDimensionInfo = data.UdDimension;
			DataManager.instance.UdStaminaInfo = data.UdStamina;
			Global.stageUUID = data.UdDimension.uuid;
			EvriViaUserPointManager.Init(data.CurrentDate);
			Global.InitStageVariables();
			Global.partyNumber = this.partyNumber;
			Global.partyFormationId = EvriViaUserSettings.GetPartyFormation(Global.partyNumber);
			EvriViaUserSettings.Save();
			// Dimension passes an empty scene name, unlike the other modes, which pass a stage
			// from a data table.
			SceneManager.NextScene(string.Empty, "Loading", null, null, GameMode.Quest);
			SoundManager.PlaySFX("Snd_SE_Battle_Enter", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		}
		else if (data.Code.Equals("1032"))
		{
			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;
			info.message = LocalizationManager.GT_Etc("net_1032", false);
			info.okHandler = delegate(EvriViaUIPopup.Result resPopup)
			{
				EvriViaShop evriViaShop = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
				evriViaShop.ShowStore(EvriViaShopItem.ItemShopTab.STAMINA, false);
			};
			EvriViaUIManager.Inst.ShowPopup(info);
		}
		else if (data.Code.Equals("1103"))
		{
			// Code "1103" asks the Dimension screen to show its reset popup; if that screen isn't
			// present, nothing is shown.
			EvriViaDimensionUI uI = EvriViaUIManager.Inst.GetUI<EvriViaDimensionUI>(EvriViaUIManager.Kind.Dimension);
			if (uI != null)
			{
				uI.ShowResetPopup();
			}
		}
		else
		{
			NetworkManager.APIError(data.Code, string.Empty, null, null);
		}
	}

	private void _StartRaidResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.StartRaidResult data = res.GetData<NetworkManager.StartRaidResult>();
		if (data.Code.Equals("0"))
		{
			DataManager.instance.UdRaid = data.UdRaid;
			DataManager.instance.UdStaminaInfo = data.UdStamina;
			Global.stageUUID = data.UdRaid.uuid;
			EvriViaUserPointManager.Init(data.CurrentDate);
			Global.InitStageVariables();
			Global.partyNumber = this.partyNumber;
			Global.partyFormationId = EvriViaUserSettings.GetPartyFormation(Global.partyNumber);
			EvriViaUserSettings.Save();
			GdRaidDungeonList gdRaidDungeonList = DataManager.instance.GdRaidDungeonListInfo[Global.GetModeStageID(GameMode.Raid)];
			SceneManager.NextScene(gdRaidDungeonList.battleStage1, "Loading", null, null, GameMode.Quest);
			SoundManager.PlaySFX("Snd_SE_Battle_Enter", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		}
		else if (data.Code.Equals("1032"))
		{
			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;
			info.message = LocalizationManager.GT_Etc("net_1032", false);
			info.okHandler = delegate(EvriViaUIPopup.Result resPopup)
			{
				EvriViaShop evriViaShop = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
				evriViaShop.ShowStore(EvriViaShopItem.ItemShopTab.STAMINA, false);
			};
			EvriViaUIManager.Inst.ShowPopup(info);
		}
		else if (data.Code.Equals("1117"))
		{
			// Code "1117" shows a single-message popup with no shop link.
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("raid_warning_enter_time", false), null, null);
		}
		else
		{
			NetworkManager.APIError(data.Code, string.Empty, null, null);
		}
	}

	private void _StartIntrusionResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.StartIntrusionResult data = res.GetData<NetworkManager.StartIntrusionResult>();
		if (data.Code.Equals("0"))
		{
			UdIntrusion udIntrusion = data.UdIntrusion;
			DataManager.instance.UdIntrusionInfo = udIntrusion;
			string text = DataManager.instance.UdUserInfo.sNo;
			// Creates the member dictionary if it is missing, then inserts or overwrites the entry
			// keyed by the user's own sNo with the returned member.
			if (DataManager.instance.UdIntrusionMemberList == null)
			{
				DataManager.instance.UdIntrusionMemberList = new Dictionary<string, UdIntrusionMember>();
			}
			if (DataManager.instance.UdIntrusionMemberList != null)
			{
				if (DataManager.instance.UdIntrusionMemberList.ContainsKey(text))
				{
					DataManager.instance.UdIntrusionMemberList[text] = data.UdIntrusionMember;
				}
				else
				{
					DataManager.instance.UdIntrusionMemberList.Add(text, data.UdIntrusionMember);
				}
			}
			Global.stageUUID = udIntrusion.uuid;
			DataManager.instance.UdStaminaInfo = data.UdStamina;
			EvriViaUserPointManager.Init(data.CurrentDate);
			Global.InitStageVariables();
			Global.partyNumber = this.partyNumber;
			Global.partyFormationId = EvriViaUserSettings.GetPartyFormation(Global.partyNumber);
			EvriViaUserSettings.Save();
			// The battle stage is looked up by the dungeonId of the intrusion the server returned,
			// not by a stored mode stage id.
			GdBossDungeonList gdBossDungeonList = DataManager.instance.GdBossDungeonListInfo[udIntrusion.dungeonId];
			SceneManager.NextScene(gdBossDungeonList.battleStage1, "Loading", null, null, GameMode.Quest);
			SoundManager.PlaySFX("Snd_SE_Battle_Enter", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		}
		else if (data.Code.Equals("1032"))
		{
			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;
			info.message = LocalizationManager.GT_Etc("net_1032", false);
			info.okHandler = delegate(EvriViaUIPopup.Result resPopup)
			{
				EvriViaShop evriViaShop = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
				evriViaShop.ShowStore(EvriViaShopItem.ItemShopTab.STAMINA, false);
			};
			EvriViaUIManager.Inst.ShowPopup(info);
		}
		else
		{
			NetworkManager.APIError(data.Code, string.Empty, null, null);
		}
	}
}
