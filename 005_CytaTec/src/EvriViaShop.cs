/*
 * Drives the shop screen, which switches among gacha, store and other tab panels and loads each
 * tab's product lists from the server. Show resets per-opening state and starts the shop music. It
 * also turns off the camera and other screens, recording in private flags which screens were
 * active. Hide reads those flags to reactivate exactly those screens and restore the camera and
 * music. Tab changes go through _ShowTab: opening the item tab requests the item store, and any
 * other tab requests the unit store, whose reply then requests the equip store, so onShow fires
 * only after that chain succeeds. The static helpers read the player's balance for a StoreCost and
 * check affordability, showing a popup on shortfall.
 */
using UnityEngine;

/// <summary>
/// One class serves two screens, the Shop and Shop_Item UI kinds; isGacha picks which one the other
/// shop is when Show and Hide pause and resume it, and how Back behaves on non-main tabs.
/// </summary>
public class EvriViaShop : EvriViaUI
{
	public enum SaleType
	{
		None = 0,
		Normal = 1,
		Event = 2,
		Default = 3,			// 평소 12시간마다 3회
		Friend = 4,				// 친구와 20,000캐쉬 구입시
		ResetMara = 5,			// 마라 초기화시 각인5% 100캐쉬 구입시
		StepUp = 6,				// 능력치 강화시 각인 10% 구입시 10캐쉬
		ChargedDia = 7,			// 유료 캐시 할인
		ItemCost = 8,           // 아이템으로 판매
		SixStar = 9,            // six-star offers, left out of the hero tab
	}

	/// <summary>
	/// onHide is raised from Hide right after base.Hide; onShow is raised only when a store list
	/// response succeeds, not when Show is called.
	/// </summary>
	public delegate void SimpleEventDelegate();
	public event SimpleEventDelegate onHide;
	public event SimpleEventDelegate onShow;

	/// <summary>
	/// _ShowTab maps Main, Hero, Equip, Item, Friend and Event to panels; Dia has no panel, so
	/// selecting it turns every panel off and only the top banner stays on.
	/// </summary>
	public enum TabType
	{
		Main = 0,
		Hero,
		Equip,
		Item,
		Event,
		Dia,
		Friend,
	}

	public GameObject panelMain;
	public GameObject panelHero;
	public GameObject panelEquip;
	public GameObject panelItem;
	public GameObject panelFriend;
	public GameObject panelEvent;
	public GameObject topBanner;
	public GameObject eventButton;
	public EvriViaShopBuyPopUp buyPopUp;
	public UIGrid buttonGrid;
	public UILabel labelTitle;

	public UILabel friendshipPointLabel;

	/// <summary>
	/// When true, Back on a non-main tab returns to the gacha main tab instead of closing, and Show
	/// pauses the Shop_Item screen; when false it pauses the Shop screen.
	/// </summary>
	public bool isGacha = true;

	/// <summary>
	/// Reset to false on every Show, then set from the event panel's SetData result in the unit
	/// store response; it drives every tab's event button.
	/// </summary>
	public bool showEvent = false;

	public TabType currentTab;
	public GameObject goFriendPoint;

	/// <summary>
	/// Both load flags are cleared on each Show so every opening fetches each list once; _ShowTab
	/// sets them as soon as the request is sent, so a failed reply is not retried until the next
	/// Show.
	/// </summary>
	private bool _shopLoaded = false;
	private bool _gachaLoaded = false;
	/// <summary>
	/// While true, Back on a non-main tab in gacha mode returns without doing anything.
	/// </summary>
	private bool _showEffect = false;

	/// <summary>
	/// Each of these flags records whether that screen was active when Show turned it off, so Hide
	/// reactivates only screens that were visible before.
	/// </summary>
	private bool _uiSubStageInfo = false;
	private bool _uiPartyManager = false;
	private bool _uiBooster = false;
	private bool _uiSpecialStage = false;
	private bool _uiDaily = false;
	private bool _uiDimension = false;
	private bool _uiDimenisonStageInfo = false;
	private bool _uiPanelCenter = false;
	private bool _uiRaid = false;
	private bool _cam2D = false;
	private bool _cam3D = false;
	/// <summary>
	/// Holds the main camera's enabled state from Show when there is no world map controller; Hide
	/// writes it back and resets it to false.
	/// </summary>
	private bool _mainCam = false;
	/// <summary>
	/// True when a common top bar was already showing at Show; when false, Show displays the
	/// adventure top bar and Hide hides it again.
	/// </summary>
	private bool _uiCommonTop = false;
	private bool _uiMission = false;
	private bool _uiFriends = false;
	private bool _uiTownInfo = false;
	private bool _isFormation = false;
	private bool _isPartyEdit = false;
	private bool _isArenaLobby = false;
	private bool _isArenaPartyEdit = false;
	private bool _isSpDungeon = false;
	private bool _isEventDungeon = false;
	private bool _isEventDungeonCategory = false;
	private bool _isSpecialStage_BossDungeon = false;
	/// <summary>
	/// Set when Show deactivated the other shop screen; Hide reactivates it, and while it is set
	/// Hide does not stop the music, so the other shop keeps the shop track.
	/// </summary>
	private bool _isOtherShop = false;
	private bool _isWin = false;
	private bool _isLose = false;

	/// <summary>
	/// The music connection playing before the shop opened, replayed by Hide; it is left null when
	/// the shop track was already playing.
	/// </summary>
	private SoundConnection _prevBGM = null;

	/// <summary>
	/// The last shop voice clip; it is stopped before a new one starts so two voice lines never
	/// overlap.
	/// </summary>
	private AudioSource _audioSource;
	/// <summary>
	/// The running label tween; RefreshFriendShipPoint removes it before starting another so two
	/// tweens never write the label at once.
	/// </summary>
	private GoTween _tweenFriendShipPoint;
	/// <summary>
	/// The item panel sub-tab last requested through _ShowTab; OnChageValue and
	/// _ListItemStoreResponse reuse it.
	/// </summary>
	private EvriViaShopItem.ItemShopTab _itemTab;

	public bool ShowEffect { get { return _showEffect; } set { _showEffect = value; } }

	private EvriViaGachaEvent _gachaEvent = null;
	public EvriViaGachaEvent gachaEvent { get { return _gachaEvent; } }
	
	/// <summary>
	/// Loads the gacha effect prefab from an asset bundle asynchronously and instantiates it once.
	/// The null check prevents a second instance. If the bundle or prefab fails to load, the field
	/// stays null and the next InitData call tries again.
	/// </summary>
	public override void InitData()
	{
		base.InitData();

		if (_gachaEvent == null)
		{
			EvriViaResourceManager.LoadAssetBundleAsync("Gameplay/UIEffect", null, (success) =>
			{
				if (success)
				{
					GameObject obj = EvriViaResourceManager.Load<GameObject>("Gameplay/UIEffect:GachaEvent");
					if (obj != null)
					{
						// The instance is created inactive with its local transform reset to zero
						// position, zero rotation and unit scale.
						_gachaEvent = (Instantiate(obj) as GameObject).GetComponent<EvriViaGachaEvent>();
						_gachaEvent.name = "GachaEvent";
						_gachaEvent.transform.localPosition = Vector3.zero;
						_gachaEvent.transform.localEulerAngles = Vector3.zero;
						_gachaEvent.transform.localScale = Vector3.one;
						_gachaEvent.gameObject.SetActive(false);
					}
				}
			});
		}
	}
	
	/// <summary>
	/// Back is handled in a fixed order: tutorial scenes ignore it, an open buy popup only closes
	/// itself, and only then does the base handler run and the tab decide whether the shop closes.
	/// </summary>
	public override void Back()
	{
		if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("Tutorial"))
			return;

		//구매 팝업창이 열려있는경우
		if (buyPopUp != null && buyPopUp.gameObject.activeSelf)
		{
			buyPopUp.Hide();
			return;
		}

		base.Back();

		SoundManager.PlaySFX("Click");

		if (buyPopUp.gameObject.activeSelf)
		{
			buyPopUp.Hide();
		}
		
		// On the main tab Back closes the shop. On other tabs, in gacha mode it returns to the
		// gacha main tab unless an effect is playing; in store mode it closes the shop.
		if(currentTab == TabType.Main)
		{
			Hide();
		}
		else
		{
			if(isGacha)
			{
				if(_showEffect == true)
					return;
				ShowGacha();
			}
			else
			{
				Hide();
			}
		}
	}
	
	/// <summary>
	/// Returns at once when already showing. Otherwise it resets per-opening state, starts the shop
	/// music, hides or pauses other screens, refreshes every tab panel and shows the friendship
	/// points without animation.
	/// </summary>
	public override void Show()
	{
		var showPrevious = isShowing;

		if(isShowing)
			return;
		
		base.Show();
		
		//값들 리셋
		showEvent = false;
		_showEffect = false;
		_shopLoaded = false;
		_gachaLoaded = false;

		//이벤트 버튼 숨기기
		if (eventButton != null)
			eventButton.SetActive(showEvent);

		if(buttonGrid != null)
			buttonGrid.Reposition();

		//구매 창 숨기기
		if (buyPopUp != null)
			buyPopUp.Hide();
		
		// 기존 bgm 을 잠시 담아두었다가 hide 시에 다시 시작
		_prevBGM = SoundManager.GetCurrentSoundConnection();

		// If the shop track is already the current connection, it is replayed with false and
		// _prevBGM is cleared, so Hide does not switch back to it; otherwise the shop track starts
		// and the old one is kept for Hide.
		if (_prevBGM != null && _prevBGM.level.Equals("Shop"))
		{
			SoundManager.PlayConnection(_prevBGM, false);
			_prevBGM = null;
		}
		else
		{
			SoundManager.PlayConnection("Shop");
		}

		//먼저있던 UI 숨기기
		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Inventory);
		if (ui != null)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroManagementList);
		if (ui != null && ui.gameObject.activeSelf)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroUpgrade);
		if (ui != null && ui.gameObject.activeSelf)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroSkill);
		if (ui != null && ui.gameObject.activeSelf)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroInfo);
		if (ui != null && ui.gameObject.activeSelf)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroSide);
		if (ui != null)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgrade);
		if (ui != null)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_CraftItem);
		if (ui != null)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Inventory_InvenSide);
		if (ui != null)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
		if (ui != null)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroEnhanced);
		if (ui != null)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroSell);
		if (ui != null)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_EquipItem);
		if (ui != null)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemRefinement);
		if (ui != null)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgradeSelect);
		if (ui != null)
		{
			ui.Hide();
		}

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.FriendsManagement);
		if (ui != null)
		{
			ui.Hide();
		}

		//메일창 끄기
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Post);
		if (ui != null)
		{
			ui.Hide();
		}

		//다른 상점 끄기
		if (isGacha)
		{
			ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Shop_Item);
			if (ui != null && ui.isShowing)
			{
				_isOtherShop = true;
				ui.gameObject.SetActive(false);
			}
		}
		else
		{
			ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Shop);
			if (ui != null && ui.isShowing)
			{
				_isOtherShop = true;
				ui.gameObject.SetActive(false);
			}
		}

		if (!showPrevious)
		{
			// With a world map controller, its camera is disabled through the controller.
			// Otherwise the UI manager's main camera, or Camera.main, is disabled after its state
			// is saved to _mainCam.
			if (EvriViaWorldMapController.sharedInstance != null)
			{
				EvriViaWorldMapController.sharedInstance.DisableCamera();
			}
			else
			{
				Camera camera = EvriViaUIManager.Inst.mainCamera ?? Camera.main;
				if (camera != null)
				{
					_mainCam = camera.enabled;
					camera.enabled = false;
				}
			}
			//스쿼드 정보 숨기기 SPDungeon)
			//스페셜 보스 던전 스테이지 정보
			_isSpecialStage_BossDungeon = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.SpecialStage_BossDungeon);

			// Each call stores whether the screen was active and then deactivates it, so the
			// matching flag tells Hide what to restore.
			_isSpDungeon = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.SPDungeon);

			//일반 던전 스테이지 정보
			_uiSubStageInfo = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.SubStageInfo);

			//스쿼드 정보
			_uiPartyManager = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.PartyManager);

			//부스터
			_uiBooster = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Booster);

			//스페셜던전
			_uiSpecialStage = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.SpecialStage);

			//데일리던전
			_uiDaily = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.DailyDungeon);

			//차원진입
			_uiDimension = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Dimension);

			//차원스테이지 정보
			_uiDimenisonStageInfo = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Dimension_StageInfo);

			//TabUI
			_uiPanelCenter = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Panel_Center);

			//레이드
			_uiRaid = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Raid);

			//미션
			_uiMission = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Mission);

			//친구관리
			_uiFriends = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.FriendsManagement);

			//가용포메이션
			_isFormation = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.PartyManager_ChangeFormation);

			//파티편성
			_isPartyEdit = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.PartyManager_PartyManagerEdit);

			//아레나 편성
			_isArenaLobby = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Arena_Lobby);
			_isArenaPartyEdit = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Arena_PartyEdit);

			//TownInfo
			_uiTownInfo = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.TownInfo);

			//승리
			_isWin = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Battle_Win);

			//패배
			_isLose = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Battle_Lose);

			//이벤트 던전
			_isEventDungeon = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.EventDungeon);

			//이벤트 던전 카테고리
			_isEventDungeonCategory = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.EventDungeonCategory);

			//CommonTop_Adventure
			ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
			// Common_CommonTop is looked up first and CommonTopAdventure only when it is absent;
			// the flag is true only when the bar found is showing.
			if (ui == null) ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.CommonTopAdventure);
			_uiCommonTop = ui != null && ui.isShowing;

			//올 3D백그라운드 씬 일떈 CommonTop 유아이를 띄어준다.
			if (_uiCommonTop == false && Global.gameMode != GameMode.Tutorial)
			{
				// In tutorial game mode no top bar is shown, and Hide applies the same mode check
				// before hiding one.
				EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.CommonTopAdventure);
			}

			if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("Town"))
			{
				// The friend point widget sits at x -255 when the active scene name contains
				// "Town" and at x -175 otherwise, both at y -35.
				goFriendPoint.transform.localPosition = new Vector3(-255,-35, 0);
			}
			else
			{
				goFriendPoint.transform.localPosition = new Vector3(-175,-35, 0);
			}
		}
		
		// refresh tabs
		if (panelHero != null)
		{
			// The friend panel uses EvriViaShopEquip and the event panel uses EvriViaShopHero, the
			// same component types the response handlers fill.
			panelHero.GetComponent<EvriViaShopHero>().Refresh();
		}

		if (panelEquip != null)
		{
			panelEquip.GetComponent<EvriViaShopEquip>().Refresh();
		}
		
		if (panelItem != null)
		{
			panelItem.GetComponent<EvriViaShopItem>().Refresh();
		}

		if (panelFriend != null)
		{
			panelFriend.GetComponent<EvriViaShopEquip>().Refresh();
		}

		if (panelEvent != null)
		{
			panelEvent.GetComponent<EvriViaShopHero>().Refresh();
		}


		//친한친구 포인트 창 숨기기
		if (panelItem != null)
		{
			// This passes NONE to the panel only; _itemTab keeps its last value for OnChageValue.
			panelItem.GetComponent<EvriViaShopItem>().ShowTab(EvriViaShopItem.ItemShopTab.NONE);
		}

		RefreshFriendShipPoint(false);
	}

	/// <summary>
	/// Returns the GameObject's activeSelf before deactivating it, or false when the manager has no
	/// UI of that kind; an already inactive screen is deactivated again and reports false.
	/// </summary>
	private bool _CheckUIActiveAndDisable(EvriViaUIManager.Kind kind)
	{
		bool isActive = false;
		//스쿼드 정보 숨기기
		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(kind);
		if (ui != null)
		{
			isActive = ui.gameObject.activeSelf;
			ui.gameObject.SetActive(false);
		}

		return isActive;
	}
	
	/// <summary>
	/// Order: base hide and onHide, then music, exit voice and camera, then the screens Show
	/// recorded, the other shop, the top bar, mission and friends screens, and finally the mission
	/// clear popup.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		if(onHide != null)
			onHide();
		
		//BGM 재생
		if (_prevBGM != null)
		{
			// A one-shot track is not restarted; music is stopped instead, unless the other shop
			// is coming back and keeps the shop track.
			if (_prevBGM.playMethod == SoundManager.PlayMethod.OncePlayThrough || _prevBGM.playMethod == SoundManager.PlayMethod.OncePlayThroughWithDelay || _prevBGM.playMethod == SoundManager.PlayMethod.OncePlayThroughWithRandomDelayInRange)
			{
				if (!_isOtherShop)
					SoundManager.StopMusic();
			}
			else
			{
				// Any other play method is resumed with PlayConnection.
				SoundManager.PlayConnection(_prevBGM, false);
			}
			_prevBGM = null;
		}
		else
		{
			// A null _prevBGM means the shop track was already playing or nothing was saved; music
			// stops unless the other shop is being reactivated.
			if (!_isOtherShop)
				SoundManager.StopMusic();
		}

		//SFX 재생
		SoundManager.StopSFX();
		// The exit voice plays only when the shop closes from the main tab.
		if(currentTab.Equals(TabType.Main))
		{
			if(_audioSource != null) SoundManager.StopSFXObject(_audioSource);
			_audioSource = SoundManager.PlaySFX("Snd_SE_Shop_Voice_Exit");
		}

		if (EvriViaWorldMapController.sharedInstance != null)
		{
			EvriViaWorldMapController.sharedInstance.EnableCamera();
		}
		else
		{
			Camera camera = EvriViaUIManager.Inst.mainCamera ?? Camera.main;
			if (camera != null)
			{
				// Restores the enabled state saved by Show.
				camera.enabled = _mainCam;
			}
			_mainCam = false;
		}


		if(_isSpDungeon)
		{
			// The SP dungeon screen refreshes its top bar before it is reactivated.
			EvriViaUIManager.Inst.GetUI<EvriViaSpDungeon>(EvriViaUIManager.Kind.SPDungeon).CommonTopRefresh();
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SPDungeon).gameObject.SetActive(true);
		}
			

		//스페셜 보스 던전 스테이지 정보
		if (_isSpecialStage_BossDungeon)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SpecialStage_BossDungeon).gameObject.SetActive(true);

		//일반 던전 스테이지 정보
		if (_uiSubStageInfo)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SubStageInfo).gameObject.SetActive(true);

		//스쿼드 정보
		if (_uiPartyManager)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.PartyManager).gameObject.SetActive(true);

		//부스터
		if (_uiBooster)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Booster).gameObject.SetActive(true);

		//스페셜던전
		if (_uiSpecialStage)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SpecialStage).gameObject.SetActive(true);

		//데일리던전
		if (_uiDaily)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.DailyDungeon).gameObject.SetActive(true);

		//차원진입
		if (_uiDimension)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Dimension).gameObject.SetActive(true);

		//차원스테이지 정보
		if (_uiDimenisonStageInfo)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Dimension_StageInfo).gameObject.SetActive(true);

		//TabUI
		if (_uiPanelCenter)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center).gameObject.SetActive(true);

		//레이드
		if (_uiRaid)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Raid).gameObject.SetActive(true);

		//가용포메이션
		if (_isFormation) EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.PartyManager_ChangeFormation).gameObject.SetActive(true);

		//파티편성
		if (_isPartyEdit) EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.PartyManager_PartyManagerEdit).gameObject.SetActive(true);

		//아레나 편성
		if (_isArenaLobby) EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Arena_Lobby).gameObject.SetActive(true);
		if (_isArenaPartyEdit) EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Arena_PartyEdit).gameObject.SetActive(true);

		//TownInfo
		if (_uiTownInfo)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.TownInfo).gameObject.SetActive(true);

		//승리
		if (_isWin)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Battle_Win).gameObject.SetActive(true);

		//패배
		if (_isLose)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Battle_Lose).gameObject.SetActive(true);

		//이벤트 던전
		if (_isEventDungeon)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.EventDungeon).SetActive(true);

		//이벤트 던전 카테고리
		if (_isEventDungeonCategory)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.EventDungeonCategory).SetActive(true);

		//다른 상점 켜기
		if (_isOtherShop)
		{
			// The flag is cleared before reactivation so a later Hide does not reactivate the
			// other shop again.
			_isOtherShop = false;
			if (isGacha)
			{
				EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Shop_Item);
				if (ui != null)
				{
					ui.gameObject.SetActive(true);
				}
			}
			else
			{
				EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Shop);
				if (ui != null)
				{
					ui.gameObject.SetActive(true);
				}
			}
		}

		//CommonTop_Adventure
		if (_uiCommonTop == false && Global.gameMode != GameMode.Tutorial)
		{
			// Hides the bar Show displayed, checking Common_CommonTop before CommonTopAdventure in
			// the same order as Show.
			if (EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop) != null)
			{
				EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_CommonTop);
			}
			else if (EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.CommonTopAdventure) != null)
			{
				EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.CommonTopAdventure);
			}
		}

		//미션
		if (_uiMission)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Mission).gameObject.SetActive(true);

		//친구관리
		if (_uiFriends)
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.FriendsManagement).gameObject.SetActive(true);

		// In a scene whose name contains "Main", the mission clear popup always shows. In a "Town"
		// scene it shows only when unitGambleCount is below 2 or the potion tutorial is complete;
		// for example, a count of 2 with the potion tutorial unfinished skips it.
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("Main") || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("Town"))
		{
			//슬라이드 4번째 유닛 뽑기(10회) 후 치초 1회 띄워줍니다.
			if(DataManager.instance.UdUserInfo.unitGambleCount < 2 || DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Potion) == true || !UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("Town"))
				EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionClear);
		}
	}
	
	/// <summary>
	/// The unit voice plays only when leaving the main tab; switching between other tabs plays just
	/// the click.
	/// </summary>
	public void ShowHeroTab()
	{
		SoundManager.PlaySFX("Click");
		if(currentTab.Equals(TabType.Main))
		{
			if(_audioSource != null) SoundManager.StopSFXObject(_audioSource);
			_audioSource = SoundManager.PlaySFX("Snd_SE_Shop_Voice_Unit");
		}

		OnChageValue(TabType.Hero);
	}

	public void ShowEquipTab()
	{
		SoundManager.PlaySFX("Click");
		if(currentTab.Equals(TabType.Main))
		{
			if(_audioSource != null) SoundManager.StopSFXObject(_audioSource);
			_audioSource = SoundManager.PlaySFX("Snd_SE_Shop_Voice_Equip");
		}
		OnChageValue(TabType.Equip);
	}
	
	public void ShowItemTab()
	{
		SoundManager.PlaySFX("Click");

		OnChageValue(TabType.Item);
	}

	public void ShowMain()
	{
		SoundManager.PlaySFX("Click");
		OnChageValue(TabType.Main);
	}

	public void ShowFriendTab()
	{
		SoundManager.PlaySFX("Click");
		OnChageValue(TabType.Friend);
	}
	
	public void ShowEventTab()
	{
		SoundManager.PlaySFX("Click");

		OnChageValue(TabType.Event);
	}

	/// <summary>
	/// With immediately true the sub-tab is applied to the item panel at once. Otherwise it is only
	/// stored in _itemTab and applied by _ListItemStoreResponse, which runs only on the first item
	/// tab request after Show.
	/// </summary>
	public void ShowStore(EvriViaShopItem.ItemShopTab subTab = EvriViaShopItem.ItemShopTab.BOOSTER, bool immediately = false)
	{
		_ShowTab(TabType.Item, subTab, false, immediately);
	}

	public void ShowGacha()
	{
		_ShowTab(TabType.Main, showMain: true);
	}

	/// <summary>
	/// Shows 0 when the user has no sNo. With tween, the label's text is animated over 0.5 seconds.
	/// Without it the value is written using N0 group separators, e.g. 12345 as "12,345" under an
	/// English culture.
	/// </summary>
	public void RefreshFriendShipPoint(bool tween = true)
	{
		if (friendshipPointLabel == null)
			return;
		
		int point = 0;

		if (string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo) == false)
		{
			point = DataManager.instance.UdUserInfo.friendshipPoint;
		}

		if (_tweenFriendShipPoint != null)
		{
			Go.removeTween(_tweenFriendShipPoint);
			_tweenFriendShipPoint = null;
		}

		if (tween)
		{
			_tweenFriendShipPoint = Go.to(friendshipPointLabel, 0.5f, new GoTweenConfig().setIsFrom().stringIntProp("text", point, true));
		}
		else
		{
			friendshipPointLabel.text = point.ToString("N0");
		}
	}
	
	/// <summary>
	/// Activates only the panel for the tab and shows the top banner on every tab except Main. It
	/// records the tab and sets the title for Main and Item only, so other tabs keep the previous
	/// title. It then sends the item store request for Item, or the unit store request for any
	/// other tab, each at most once per Show.
	/// </summary>
	void _ShowTab(TabType tab, EvriViaShopItem.ItemShopTab subTab = EvriViaShopItem.ItemShopTab.BOOSTER, bool showMain = true, bool immediately = false)
	{
		//화면 껏다키기
		if (panelMain != null) panelMain.SetActive(tab == TabType.Main);
		if (topBanner != null) topBanner.SetActive(tab != TabType.Main);
		if (panelHero != null) panelHero.SetActive(tab == TabType.Hero);
		if (panelEquip != null) panelEquip.SetActive(tab == TabType.Equip);
		if(panelItem != null) 
		{
			panelItem.SetActive(tab == TabType.Item);
			if (tab == TabType.Item)
			{
				// The sub-tab is stored even when not applied immediately, so the item store
				// response can apply it later.
				_itemTab = subTab;

				if (immediately)
				{
					panelItem.GetComponent<EvriViaShopItem>().ShowTab(_itemTab);
				}
			}
		}

		if (panelFriend != null) panelFriend.SetActive(tab == TabType.Friend);
		if (panelEvent != null) panelEvent.SetActive(tab == TabType.Event);

		//설정해준 탭 기록
		currentTab = tab;

		//타이틀 표시
		if (labelTitle != null)
		{
			if (currentTab == TabType.Main)
			{
				labelTitle.text = LocalizationManager.GT_Etc("gacha");
			}
			else if (currentTab == TabType.Item)
			{
				labelTitle.text = LocalizationManager.GT_Etc("store");
			}
		}

		//상점 리스트 가져오기
		if(currentTab == TabType.Item)
		{
			if (_shopLoaded == false)
			{
				NetworkManager.ListItemStore(DataManager.instance.UdUserInfo.sNo, _ListItemStoreResponse);
				_shopLoaded = true;
			}
		}
		else
		{
			if (_gachaLoaded == false)
			{
				NetworkManager.ListUnitStore(DataManager.instance.UdUserInfo.sNo, _ListUnitStoreResponse);
				_gachaLoaded = true;
			}
		}
	}

	void OnChageValue(TabType tab)
	{
		// A remembered NONE sub-tab is replaced by BOOSTER, so switching to the item tab never
		// opens it with no sub-tab.
		_ShowTab(tab, _itemTab == EvriViaShopItem.ItemShopTab.NONE ? EvriViaShopItem.ItemShopTab.BOOSTER : _itemTab);
	}

	/// <summary>
	/// On a "0" code, copies currencies, stamina, the unit store list and event data into
	/// DataManager and fills the event and hero panels. It then requests the equip store. On any
	/// other code it reports the error and stops the chain, so onShow is not raised.
	/// </summary>
	void _ListUnitStoreResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ListUnitStoreResult data = res.GetData<NetworkManager.ListUnitStoreResult>();

		if(data.Code.Equals("0"))
		{
			//재화 데이터 갱신
			DataManager.instance.UdUserInfo.userGold = data.userGold;
			DataManager.instance.UdUserInfo.userDiaPay = data.userDiaPay;
			DataManager.instance.UdUserInfo.userDiaBonus = data.userDiaBonus;

			//스테미나 데이터 갱신
			DataManager.instance.UdStaminaInfo = data.UdStamina;

			//상품 리스트 설정
			DataManager.instance.UdUnitStoreListInfo = data.UnitStoreList;

			//이벤트 데이터 갱신
			DataManager.instance.UpdateUdEvent(data.UdEvent);

			//이벤트 뽑기 리스트 갱신
			if (panelEvent != null)
			{
				EvriViaShopHero tab = panelEvent.GetComponent<EvriViaShopHero>();

				if (tab != null)
				{
					// The event panel is filled first because its SetData result sets showEvent,
					// which the hero panel's button and the shop's own event button then use.
					showEvent = tab.SetData(data.UnitStoreList);

					if (tab.eventButton != null)
					{
						tab.eventButton.SetActive(showEvent);
					}
				}
			}

			//일반 뽑기 리스트 갱신
			if (panelHero != null)
			{
				EvriViaShopHero tab = panelHero.GetComponent<EvriViaShopHero>();

				if (tab != null)
				{
					tab.SetData(data.UnitStoreList);

					if (tab.eventButton != null)
					{
						tab.eventButton.SetActive(showEvent);
					}
				}
			}

			if (eventButton != null)
				eventButton.SetActive(showEvent);

			if (buttonGrid != null)
				buttonGrid.Reposition();

			// The equip store request happens only after the unit list succeeds; its response
			// plays the entry sounds and raises onShow.
			NetworkManager.ListEquipStore(DataManager.instance.UdUserInfo.sNo, _ListEquipStoreResponse);
		}
		else
		{
			NetworkManager.APIError(data.Code);
		}
	}

	/// <summary>
	/// On success, updates currencies, stamina and the equip store list, and gives the same list to
	/// both the friend and equip panels. It then plays the entry voice and sound when on the main
	/// tab, animates the friendship points and raises onShow.
	/// </summary>
	void _ListEquipStoreResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ListEquipStoreResult data = res.GetData<NetworkManager.ListEquipStoreResult>();
		
		if(data.Code.Equals("0"))
		{
			//재화 데이터 갱신
			DataManager.instance.UdUserInfo.userGold = data.userGold;
			DataManager.instance.UdUserInfo.userDiaPay = data.userDiaPay;
			DataManager.instance.UdUserInfo.userDiaBonus = data.userDiaBonus;
			
			//스테미나 데이터 갱신
			DataManager.instance.UdStaminaInfo = data.UdStamina;
			
			//상품 리스트 설정
			DataManager.instance.UdEquipStoreListInfo = data.EquipStoreList;
			

			//마니또 뽑기 리스트 갱신
			if (panelFriend != null)
			{
				EvriViaShopEquip tab = panelFriend.GetComponent<EvriViaShopEquip>();

				if (tab != null)
				{
					tab.SetData(data.EquipStoreList);

					if (tab.eventButton != null)
					{
						tab.eventButton.SetActive(showEvent);
					}
				}
			}

			//재료 뽑기 리스트 갱신
			if (panelEquip != null)
			{
				EvriViaShopEquip tab = panelEquip.GetComponent<EvriViaShopEquip>();

				if (tab != null)
				{
					tab.SetData(data.EquipStoreList);

					if (tab.eventButton != null)
					{
						tab.eventButton.SetActive(showEvent);
					}

				}
			}

			//쇼핑창 소리 + 목소리 재생
			if(currentTab.Equals(TabType.Main))
			{
				if(_audioSource != null) SoundManager.StopSFXObject(_audioSource);
				_audioSource = SoundManager.PlaySFX("Snd_SE_Shop_Voice_Enter");
				SoundManager.PlaySFX("Snd_SE_Shop_Enter");
			}

			RefreshFriendShipPoint();

			if (onShow != null)
				onShow();
		}
		else
		{
			NetworkManager.APIError(data.Code);
		}
	}

	/// <summary>
	/// On success, stores the item store list and events and opens the remembered sub-tab. The
	/// panel's list is filled only after in-app product info loads; that callback ignores its
	/// result flag and checks gameObject so a destroyed shop is skipped. onShow is raised without
	/// waiting for that callback.
	/// </summary>
	void _ListItemStoreResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ListItemStoreResult result = res.GetData<NetworkManager.ListItemStoreResult>();
		
		if(result.Code.Equals("0"))
		{
			//재화 데이터 갱신
			DataManager.instance.UdUserInfo.userGold = result.userGold;
			DataManager.instance.UdUserInfo.userDiaPay = result.userDiaPay;
			DataManager.instance.UdUserInfo.userDiaBonus = result.userDiaBonus;
			
			//스테미나 데이터 갱신
			DataManager.instance.UdStaminaInfo = result.UdStamina;
			
			//상품 리스트 설정
			DataManager.instance.UdItemStoreListInfo = result.GdItemStore;

			// 이벤트 데이터 갱신
			DataManager.instance.UpdateUdEvent(result.UdEvent);

			//아이템 리스트 갱신
			if (panelItem != null)
			{
				EvriViaShopItem tab = panelItem.GetComponent<EvriViaShopItem>();

				tab.ShowTab(_itemTab);

				EvriViaIAPHelper.LoadProductInfos((bool f) =>
				{
					if (gameObject != null)
					{
						tab.SetData(result.GdItemStore);

						if (tab.eventButton != null)
						{
							tab.eventButton.SetActive(showEvent);
						}

						RefreshFriendShipPoint();
					}
				});
			}

			if (onShow != null)
				onShow();
		}
		else
		{
			NetworkManager.APIError(result.Code);
		}
	}

	public void RefreshMainButtons()
	{
		if(panelMain != null)
		{
		}
	}
	/// <summary>
	/// Returns the balance that pays for the cost type, cast from long to int; an unchecked cast of
	/// a balance over int.MaxValue, e.g. 3,000,000,000, yields a negative number. For
	/// ChargedDiamond only paid diamonds count. For Item it is the owned count when the id is
	/// positive and the lookup returns an itemId above 0. Every other case returns 0.
	/// </summary>
	public static int GetMyMoney(StoreCost data)
	{
		switch (data.costType)
		{
		case StoreCostType.Gold:
			return (int)DataManager.instance.UdUserInfo.userGold;
		case StoreCostType.Diamond:
			return (int)DataManager.instance.UdUserInfo.userDia;
		case StoreCostType.ChargedDiamond:
			//유료만 체크 무료 다이아는 결재 가능
			return (int)DataManager.instance.UdUserInfo.userDiaPay;
		case StoreCostType.FriendShipPoint:
			return (int)DataManager.instance.UdUserInfo.friendshipPoint;
		case StoreCostType.Item:
			{
				if (0 < data.costItemId)
				{
					UdItem targetItem = DataManager.instance.GetUdItem(data.costItemId);
					
					if (targetItem.itemId > 0)
					{
						return targetItem.itemCount;
					}
				}
			}
			break;
		default:
			break;
		}
		return 0;
	}

	/// <summary>
	/// Returns false and shows a popup when the balance for Diamond, ChargedDiamond,
	/// FriendShipPoint or Item is below the cost. A cost equal to the balance passes, e.g. 100
	/// against 100 diamonds. Types with no case, Gold among them, return true without a check.
	/// </summary>
	public static bool CheckCost(StoreCost data)
	{
		// 가격 확인
		switch (data.costType)
		{
		case StoreCostType.Diamond:
			{
				long userCost = DataManager.instance.UdUserInfo.userDia;
				if (data.cost > userCost)
				{
					EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1016"), null);//보유 다이아가 부족합니다.
					return false;
				}
			}
			break;
		case StoreCostType.ChargedDiamond:
			{
				long userCost = DataManager.instance.UdUserInfo.userDiaPay;
				// Only paid diamonds are compared; the popup shows both the paid and bonus counts.
				// Its confirm button opens the Shop_Item screen on the DIA sub-tab immediately.
				if (data.cost > userCost)
				{
					long freeDiamond = DataManager.instance.UdUserInfo.userDiaBonus;

					EvriViaUIManager.Inst.ShowPopup(
						string.Format(
							LocalizationManager.GT_Etc("shop_purchase_charged_dia_error_popup")
							, userCost
							, freeDiamond
						)
						, LocalizationManager.GT_Etc("shop_move_shop_button")
						, (result) =>
						{
							EvriViaShop shopUi = EvriViaUIManager.Inst.Show<EvriViaShop>(EvriViaUIManager.Kind.Shop_Item);
							if (shopUi != null)
							{
								shopUi.ShowStore(EvriViaShopItem.ItemShopTab.DIA, true);
							}
						}
						,LocalizationManager.GT_Etc("cancel")
					);//보유 결재 다이아가 부족합니다.
					return false;
				}
			}
			break;
		case StoreCostType.FriendShipPoint:
			{
				int userCost = DataManager.instance.UdUserInfo.friendshipPoint;
				if (data.cost > userCost)
				{
					EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1184"), null);//보유 우정포인트가 부족합니다.
					return false;
				}
			}
			break;
		case StoreCostType.Item:
			{
				// Fails with one popup unless the id is positive, the lookup returns an itemId
				// above 0 and the owned count is at least the cost; e.g. a cost of 3 with 2 owned
				// fails.
				if (0 < data.costItemId)
				{
					UdItem targetItem = DataManager.instance.GetUdItem(data.costItemId);

					if (targetItem.itemId > 0)
					{
						if (data.cost <= targetItem.itemCount)
						{
							return true;
						}
					}
				}

				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1253"), null);//해당 아이템을 보유하지 않습니다.
				return false;
			}
		default:
			break;
		}

		return true;
	}
}
