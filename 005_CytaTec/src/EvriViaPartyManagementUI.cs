/*
 * Party editing screen that hosts three sub-views (party, hero list, details), which reach it
 * through SubViewBase.parentUI. It keeps a per-party cache of member arrays, loaded lazily from
 * EvriViaUserSettings and edited in place. Hiding persists the cache: dimension mode (party 101)
 * saves locally, party 6 sends the arena party, and any other party number sends parties 1 to 5 to
 * the server. Show turns off the stage info, the party manager and the main camera if they were
 * active, and _Hide and _UpdateData turn them back on. StartArena checks and uploads party 6, then
 * requests an arena start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaPartyManagementUI : EvriViaUI {
	public EvriViaPartyManagementUIPartyManage partyManageView;
	public EvriViaPartyManagementUIHeroList    heroListView;
	public EvriViaPartyManagementUIDetails     detailsView;

	public int partyNumber  { get; private set; }
	public int formationId  { get; private set; }
	public bool isDimensionMode { get; private set; }

	/// <summary>
	/// Returns the cached array for the current party, so edits to it change the cache directly.
	/// </summary>
	public long[] PartyMembers { get { return GetPartyMembers(partyNumber); } }

	/// <summary>
	/// These record what Show switched off, so that only those UIs are restored later.
	/// </summary>
	private bool _uiSubStageInfo;
	private bool _uiPartyMgr;
	private bool _mainCam;

	/// <summary>
	/// Keyed by party number (1-5, 6 for arena, 101 for dimension). It is filled on the first
	/// GetPartyMembers call and cleared by InitData, so a new session reloads from settings.
	/// </summary>
	private Dictionary<int, long[]> _partyMembers = new Dictionary<int, long[]>();

	public class SubViewBase : MonoBehaviour {
		public EvriViaPartyManagementUI parentUI;

		public int partyNumber {
			get { return (parentUI != null) ? parentUI.partyNumber : 0; }
			// Through this setter sub-views can select only parties 1 to 5; parties 6 and 101 are
			// reached only through Set.
			set { if (parentUI != null) parentUI.partyNumber = Mathf.Clamp(value, 1, 5); }
		}
	}

	public override void InitData() {
		base.InitData();

		var localPosition = base.transform.localPosition;
		localPosition.z = -1500;
		base.transform.localPosition = localPosition;

		// Sub-views are linked to this UI before their Init calls run; _Hide clears the links
		// again.
		partyManageView.parentUI = this;
		heroListView.parentUI    = this;
		detailsView.parentUI     = this;

		this.partyNumber = 1;
		this.isDimensionMode = false;
		_partyMembers.Clear();

		heroListView.Init();
		partyManageView.Init();

		partyManageView.gameObject.SetActive(true);
		detailsView.gameObject.SetActive(false);
	}

	public override void Show() {
		var oldShowing = isShowing;
		base.Show();
		// Other UIs are recorded and hidden only on the hidden-to-shown transition. A repeated
		// Show therefore cannot overwrite the saved flags with states that are already hidden.
		if (!oldShowing) {
			// 다른 UI 정리
			_uiSubStageInfo = EvriViaUIManager.Inst.IsShowing(EvriViaUIManager.Kind.SubStageInfo);
			_uiPartyMgr     = EvriViaUIManager.Inst.IsShowing(EvriViaUIManager.Kind.PartyManager);
			_mainCam        = (EvriViaUIManager.Inst.mainCamera != null) ? EvriViaUIManager.Inst.mainCamera.enabled : false;

			if (_uiSubStageInfo)
				EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SubStageInfo).SetActive(false);
			if (_uiPartyMgr)
				EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.PartyManager).SetActive(false);
			if (_mainCam)
				EvriViaUIManager.Inst.mainCamera.enabled = false;
		}
	}

	public override void Back() {
		// Back first closes the details view and returns to the party view; only from the party
		// view does it close the screen.
		if (detailsView.gameObject.activeSelf) {
			detailsView.gameObject.SetActive(false);
			partyManageView.gameObject.SetActive(true);
		}
		else {
			Hide();
		}
	}

	public override void Hide() {
		// While the UI manager is being torn down, nothing is saved or sent.
		if (EvriViaUIManager.Inst.isDestroying) {
			base.Hide();
			return;
		}

		if (this.isDimensionMode) {
			// Dimension parties are stored only in local settings before closing.
			EvriViaUserSettings.SetPartyMembers(this.partyNumber, GetPartyMembers(this.partyNumber));
			_Hide(); 
		}
		else if (this.partyNumber == 6) {
			// The arena party is sent after closing. No handler is passed, so the reply only
			// updates settings.
			_Hide();
			_ModifyArenaParty();
		}
		else
			_SyncToServer();
	}

	private void _SyncToServer() {
		var sb = new System.Text.StringBuilder();
		// Builds one string for parties 1 to 5: the formation id, then each member slot padded
		// with 0, all joined by "_". For example, a party with formation 2 and members 11, 0, 12
		// adds "2_11_0_12_", and the final underscore is removed afterwards.
		for (int i = 1; i <= 5; i++) {
			var members = GetPartyMembers(i);
			sb.AppendFormat("{0}_", EvriViaUserSettings.GetPartyFormation(i));
			for (int j = 0; j < Global.MAX_PARTY_MEMBER; j++)
				sb.AppendFormat("{0}_", members.Length > j ? members[j] : 0);
		}
		sb.Remove(sb.Length-1, 1);
		// The screen closes before the reply arrives. Settings are then overwritten from the
		// server's parties, and _UpdateData runs on both success and error.
		_Hide();
		NetworkManager.ModifyParty(DataManager.instance.UdUserInfo.sNo, sb.ToString(), delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			var data = res.GetData<NetworkManager.ModifyUserPartyResult>();
			if (data.Code == "0") {
				if (data.UdParty != null) {
					for( int i = 0; i < data.UdParty.Length; i++ ) {
						UdParty udParty = data.UdParty[i];
						int dataPartyNum = udParty.partyId;
						int dataFomationId = udParty.formationId;
						EvriViaUserSettings.SetPartyMembers(dataPartyNum, data.UdParty[i].GetUnitIds());
						EvriViaUserSettings.SetPartyFormation(dataPartyNum, dataFomationId);
					}
				}
				_UpdateData();
			}
			else {
				NetworkManager.APIError (data.Code);
				_UpdateData();
			}
		});
	}

	private void _ModifyArenaParty(Action<bool> handler = null) {
		var sb = new System.Text.StringBuilder();
		var members = GetPartyMembers(this.partyNumber);
		sb.AppendFormat("{0}_", EvriViaUserSettings.GetPartyFormation(this.partyNumber));
		for (int j = 0; j < Global.MAX_PARTY_MEMBER; j++)
			sb.AppendFormat("{0}_", members.Length > j ? members[j] : 0);
		sb.Remove(sb.Length-1, 1);
		NetworkManager.ModifyArenaParty(DataManager.instance.UdUserInfo.sNo, sb.ToString(), delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			var data = res.GetData<NetworkManager.ModifyArenaPartyResult>();
			if (data.Code == "0") {
				// Arena members and formation are written and saved only on success; handler
				// receives true or false accordingly.
				EvriViaUserSettings.SetPartyMembers(6, data.UdParty.GetUnitIds());
				EvriViaUserSettings.SetPartyFormation(6, data.UdParty.formationId);
				EvriViaUserSettings.Save();
				if (handler != null)
					handler(true);
			}
			else {
				NetworkManager.APIError(data.Code);
				if (handler != null)
					handler(false);
			}
		});
	}

	private void _Hide() {
		base.Hide();

		// With parentUI cleared, the sub-views' partyNumber getter returns 0 and the details
		// view's OnDisable skips its cleanup.
		partyManageView.parentUI = null;
		heroListView.parentUI = null;
		detailsView.parentUI  = null;

		EvriViaUserSettings.Save();

		if (EvriViaUIManager.Inst.isDestroying)
			return;

		if (_uiSubStageInfo)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SubStageInfo).SetActive(true);
		if (_mainCam)
			EvriViaUIManager.Inst.mainCamera.enabled = true;

		var heroSideUI = EvriViaUIManager.Inst.GetUI<EvriViaHeroMgr_UIMenu>(EvriViaUIManager.Kind.HeroSide);
		if (heroSideUI != null)
			heroSideUI.ActiveBlackLayer(true);

		_UpdateData();
	}

	private void _UpdateData() {
		// 편성 데이터 리프레시
		if (_uiPartyMgr) {
			var partyBtn = EvriViaUIManager.Inst.GetUI<PartyManager>(EvriViaUIManager.Kind.PartyManager);
			partyBtn.SetPartyNumber(this.partyNumber);
			partyBtn.SetActive(true);
		}

		EvriViaTownMgr townUI = EvriViaUIManager.Inst.GetUI<EvriViaTownMgr>(EvriViaUIManager.Kind.Town);
		if (townUI != null)
			townUI.ResetRoamingUnits();
	}

	/// <summary>
	/// Dimension mode forces party 101 whatever newPartyNumber is. formationId is then read from
	/// settings for the chosen party, and both lists are redrawn.
	/// </summary>
	public void Set(int newPartyNumber = 1, bool newDimensionMode = false) {
		if (newDimensionMode) {
			this.partyNumber = 101;
		} else {
			this.partyNumber = newPartyNumber;
		}
		this.formationId = EvriViaUserSettings.GetPartyFormation(this.partyNumber);
		this.isDimensionMode = newDimensionMode;

		heroListView.Refresh();
		partyManageView.Refresh();
	}

	public long[] GetPartyMembers(int partyNumber) {
		// Loads lazily from settings when the entry is missing or null, and returns the cached
		// array itself.
		if( !_partyMembers.ContainsKey( partyNumber ) || _partyMembers[ partyNumber ] == null ) {
			_partyMembers[ partyNumber ] = EvriViaUserSettings.GetParty( partyNumber );
		}
		return _partyMembers[ partyNumber ];
	}

	/// <summary>
	/// slotNumber is 1-based. The method puts unitSeq in that slot and clears any other slot
	/// holding it, so a unit moves rather than duplicates: [5,7,0] with unit 5 into slot 3 becomes
	/// [0,7,5]. It returns false with no change when isCheck rejects the unit.
	/// </summary>
	public bool SetPartyMember(int partyNumber, long unitSeq, int slotNumber) {

		var members = GetPartyMembers(partyNumber);
		if( !isCheck( members, unitSeq ) ) return false;


		for (int i = 0; i < members.Length; i++) {
			if (i + 1 == slotNumber) { // slotNumber는 1부터 시작한다. 
				members[slotNumber - 1] = unitSeq;
			}
			else if (members[i] == unitSeq) // 해당 유닛이 다른 배치에 있다면 제외해준다. 
				members[i] = 0;
		}
		SetPartyMembers(partyNumber, members);
		return true;
	}

	/// <summary>
	/// Puts toSeq where fromSeq was and empties toSeq's old slot, so [5,7,9] replacing 7 with 9
	/// gives [5,9,0]. Nothing changes if fromSeq is not in the party.
	/// </summary>
	public void ReplacePartyMember(int partyNumber, long fromSeq, long toSeq) {
		long fromSlot = -1, toSlot = -1;
		var members = GetPartyMembers(partyNumber);


		for (int i = 0; i < members.Length; i++) {
			if (members[i] == fromSeq) fromSlot = i;
			else if (members[i] == toSeq) toSlot = i;
		}

		if (fromSlot != -1) {
			if (toSlot != -1) members[toSlot] = 0; // if toSeq was in the party, remove it.

			members[fromSlot] = toSeq;
			SetPartyMembers(partyNumber, members);
		}
	}

	public void SetPartyMembers(int partyNumber, long[] party) {
		if( !_partyMembers.ContainsKey( partyNumber ) || _partyMembers[ partyNumber ] == null ) {
			_partyMembers[ partyNumber ] = EvriViaUserSettings.GetParty( partyNumber );
		}
		// Copies element by element into the cached array and keeps that array, so references
		// handed out earlier see the new values.
		for (int i = 0; i < party.Length; i++) {
			_partyMembers[partyNumber][i] = party != null && party.Length > i ? party[i] : 0;
		}
	}

	/// <summary>
	/// Rejects toSeq when another slot holds a different unit with the same base unit id, and shows
	/// a popup. Empty slots and toSeq itself are skipped, so moving a unit within the party passes
	/// the check.
	/// </summary>
	public bool isCheck(long[] party, long toSeq ) {

		UdUnit udUnitA;
		UdUnit udUnitB;
		for (int i = 0; i < party.Length; i++) {
			if( party[ i ] == 0 ) {
				continue;
			}
			if( party[ i ] == toSeq ) {
				continue;
			}
			udUnitA = DataManager.instance.UdUnitInfo[ party[ i ] ];
			udUnitB = DataManager.instance.UdUnitInfo[ toSeq ];


			if( udUnitA.gdUnit.id == udUnitB.gdUnit.id ) {
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("party_unit_put_error"));
				return false;
			}

		}

		return true;

	}

	#region Callbacks
	public void Close() {
		SoundManager.PlaySFX("Click");
		Back();
	}

	public void StartArena() {
		SoundManager.PlaySFX("Click");

		var heroCount = 0;
		var members = GetPartyMembers(6);
		for (int i = 0; i < members.Length; i++) {
			if (members[i] != 0)
				++heroCount;
		}
		// An arena start needs at least one member in party 6; otherwise popup "1004" is shown and
		// nothing is sent.
		if (heroCount == 0) {
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1004"));
			return;
		}

		// The party is uploaded first, and the arena starts only if that upload succeeded.
		_ModifyArenaParty(delegate (bool modified) {
			if (modified)
				_StartArena(false);
		});
	}

	public static void StartArenaStatic() {
		_StartArena(false);
	}

	private static void _StartArena(bool useDia) {
		// 사용하지 않으면 초기화.
		Global.selectedBattleFriend = new UdFriend();
		NetworkManager.StartArena(DataManager.instance.UdUserInfo.sNo, (useDia ? 1 : 0), delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			var data = res.GetData<NetworkManager.StartArenaResult>();
			if (data.Code == "0") {
				DataManager.instance.UdUserInfo           = data.UdUser;
				DataManager.instance.UdStaminaInfo        = data.UdStamina;
				EvriViaUserPointManager.Init(data.CurrentDate);

				Global.SetGameMode(GameMode.Arena);
				Global.InitStageVariables();
				// Arena battles use party 6 with its stored formation.
				Global.partyNumber = 6;
				Global.partyFormationId = EvriViaUserSettings.GetPartyFormation(Global.partyNumber);

				var matchInfo = new DataManager.ArenaMatchInfo(data);
				DataManager.instance.arenaMatchInfo = matchInfo;

				DataManager.instance.UdArenaInfo = data.UdArena;

				SoundManager.PlaySFX("Snd_SE_Battle_Enter");
				SceneManager.NextScene("LevelScene", "Loading", worldState: GameMode.Quest);
			} 
			else if (data.Code == "1032")
			{
				//No Stamina Show Store
				var info = EvriViaUIPopup.Info.TwoButtonDefault;
				// Code 1032 offers to open the shop on its stamina tab.
				info.message = LocalizationManager.GT_Etc("net_1032");
				info.okHandler = delegate (EvriViaUIPopup.Result resPopup) {
					var sui = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
					sui.ShowStore(EvriViaShopItem.ItemShopTab.STAMINA);
				};
				EvriViaUIManager.Inst.ShowPopup(info);
			}
			else if (data.Code == "1255") {
				// Code 1255 offers a paid retry using the diamond cost from arena row 1. If that
				// cost is not positive, it falls back to the generic error.
				var gdArena = DataManager.instance.GdArenaInfo[1];
				var seasonCost = gdArena.costDia;
				if (seasonCost <= 0) {
					NetworkManager.APIError(data.Code);
					return;
				}

				var info = EvriViaUIPopup.Info.TwoButtonDefault;
				var seasonUserDia = DataManager.instance.UdUserInfo.userDia;
				info.message = string.Format(LocalizationManager.GT_Etc("arena_point_error_popup"), seasonCost.ToString("N0"), seasonUserDia.ToString("N0"));
				// The same handler serves OK and cancel, and only a positive result retries with
				// useDia true.
				info.okHandler = info.cancelHandler = delegate(EvriViaUIPopup.Result resPopup) {
					if (resPopup.result) {
						_StartArena(true);
					}
				};
				EvriViaUIManager.Inst.ShowPopup(info);
			}
			else {
				NetworkManager.APIError(data.Code);
			}
		});
	}
	#endregion
}
