/*
 * Drives the dimension screen. Show fades the panel in and calls Refresh, which clones stage items
 * to match the stage count from DataManager, marks the treasure stage and centers the current
 * stage in the scroll view. While the component is enabled, a once-a-second timer updates the
 * remaining-time label; when time runs out it opens a reset popup that fetches dimension data
 * again through GetContents and then refreshes or hides the screen. ShowReward fills a popup with
 * reward entries, and HideRewardAndRefresh closes it and springs the scroll view to the new
 * current stage.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaDimensionUI : EvriViaUI
{
	public UIWidget background;
	public GameObject popupPanel;
	public UILabel titleLabel;
	public EvriViaDimensionUIRewardItem rewardItemPrefab;
	public UIGrid rewardItemGrid;
	public UILabel rewardMessageLabel;
	public GameObject rewardBoxEffect;
	public GameObject objCollider;

	public UILabel remainTimeLabel;
	public UILabel crystalPointLabel;
	public UILabel resetPointLabel;

	public UIScrollView scrollView;
	public UIWidget lastSpaceDummy;

	/// <summary>
	/// Horizontal gap between a stage item and its clone three slots later: Refresh places stage
	/// index i at the position of item i % 3, plus this value times i / 3.
	/// </summary>
	public float stageItem3Distance = 968.0f;

	/// <summary>
	/// Stage items in stage order, so index i shows stage number i + 1. The list is filled from the
	/// scroll view's children on the first Refresh and grows when items are cloned.
	/// </summary>
	private List<EvriViaDimensionUIStageItem> _stages = new List<EvriViaDimensionUIStageItem>();
	private List<EvriViaDimensionUIRewardItem> _rewardItems = new List<EvriViaDimensionUIRewardItem>();
	/// <summary>
	/// Pooled item slots reused across ShowReward calls; slots that are not needed are deactivated
	/// rather than destroyed.
	/// </summary>
	private List<InventoryItemSlot> _rewardSlots = new List<InventoryItemSlot>();
	/// <summary>
	/// Scale tweens started by ShowReward, kept so that the next call can remove them before
	/// starting new ones.
	/// </summary>
	private List<AbstractGoTween> _rewardTweens = new List<AbstractGoTween>();

	private UIPanel _panel;
	/// <summary>
	/// Set while the reset popup is open, so the once-a-second time check does not open it a second
	/// time.
	/// </summary>
	private bool _resetPopup = false;
	private bool _isHiding = false;

	public int currentStage { get; set; }
	public int totalStageCount { get; set; }

	/// <summary>
	/// Read by the next Show: when set, the panel appears at full alpha with a zero-length fade,
	/// and then the flag is cleared.
	/// </summary>
	public static bool ignoresTweenOnShow { get; set; }

	public UIPanel panel
	{
		get
		{
			// Looked up once on first access and cached after that.
			if (_panel == null)
				_panel = GetComponent<UIPanel>();
			return _panel;
		}
	}

	#region Interface

	public override void Show()
	{
		// The collider is left off here; HideReward turns it on only while the reward popup fades
		// out.
		if (objCollider != null)
			objCollider.SetActive(false);
		
		// Closes any reward popup left open from an earlier visit before the panel becomes
		// visible.
		HideReward();

		base.Show();

		// Starts transparent so the fade below runs from zero; with ignoresTweenOnShow the alpha
		// is set straight to one.
		panel.alpha = 0.0f;

		// 게임진입 최초 진입시 블랙 페이드 없이 바로 화면에 등장
		if (ignoresTweenOnShow)
			panel.alpha = 1.0f;

		var tween = TweenAlpha.Begin(panel.cachedGameObject, ignoresTweenOnShow ? 0.0f : 0.5f, 1.0f);
		// The world map camera is disabled only after the fade ends, so the map keeps rendering
		// behind the panel while it is partly transparent.
		tween.SetOnFinished(delegate
		{	
			if (EvriViaWorldMapController.sharedInstance != null)
				EvriViaWorldMapController.sharedInstance.DisableCamera();
		});

		ignoresTweenOnShow = false;

		Refresh();
	}

	public override void Hide()
	{
		// 이미 Hiding중인 경우 중복 호출을 무시
		if (_isHiding)
			return;

		_isHiding = true;

		HideReward();

		foreach (var stage in _stages)
			stage.Hide();

		// The world map camera is enabled again before the fade-out starts, so the map is visible
		// as the panel fades away.
		if (EvriViaWorldMapController.sharedInstance != null)
			EvriViaWorldMapController.sharedInstance.EnableCamera();

		var tween = TweenAlpha.Begin(panel.cachedGameObject, 0.25f, 0.0f);
		// base.Hide runs only when the 0.25 second fade ends, and the guard is cleared at that
		// moment so a later Hide can proceed.
		tween.SetOnFinished(delegate
		{
			_isHiding = false;

			base.Hide();
		});
	}

	public override void Back()
	{
		// Back first closes an open reward popup, which also moves the scroll through
		// RefreshLastStage, and only hides the screen when no popup is showing.
		if (popupPanel.activeSelf)
			HideRewardAndRefresh();
		else
			Hide();
	}

	public override void InitData()
	{
		base.InitData();
	}

	#endregion

	public void OnEnable()
	{
		// Calls RefreshRemainedTime at once and then every second while the component is enabled;
		// OnDisable cancels the calls.
		InvokeRepeating("RefreshRemainedTime", 0.0f, 1.0f);
	}

	public void OnDisable()
	{
		if (IsInvoking("RefreshRemainedTime"))
			CancelInvoke("RefreshRemainedTime");
	}

	public void Refresh()
	{
		var dimensionInfo = DataManager.instance.GdDimensionInfo;
		var currentDimension = DataManager.instance.UdDimensionInfo;

		#region 스테이지를 차원에 맞게 초기화

		// Collects only the stage items placed in the scene; later calls reuse this list,
		// including any clones.
		if (_stages.Count == 0)
			_stages.AddRange(scrollView.GetComponentsInChildren<EvriViaDimensionUIStageItem>());

		totalStageCount = dimensionInfo.StageCount;

		// Stage number of the user's current dimension. A value of 0 is handled below as a special
		// case that maps to the last stage item.
		currentStage = dimensionInfo.GetStageNumber(currentDimension.dimensionId);

		if (_stages.Count < totalStageCount)
		{
			for (int i = _stages.Count; i < totalStageCount; i++)
			{
				// Clones cycle through the first three items as templates. For example, with
				// stageItem3Distance 968, index 7 copies item 1 and is shifted right from it by
				// 968 * 2 = 1936.
				var stageOrigin = _stages[i % 3].gameObject;
				var newStage = NGUITools.AddChild(stageOrigin.transform.parent.gameObject, stageOrigin).GetComponent<EvriViaDimensionUIStageItem>();
				newStage.transform.localPosition = stageOrigin.transform.localPosition + Vector3.right * stageItem3Distance * (i / 3);

				_stages.Add(newStage);
			}
		}
		else if (_stages.Count > totalStageCount)
		{
			// Extra items are only deactivated, not removed, so the list keeps its length.
			for (int i = totalStageCount; i < _stages.Count; i++)
				_stages[i].gameObject.SetActive(false);
		}
			
		// True when the user's dimension is the reward box dimension of the current stage.
		bool isTreasureRejionNow = (dimensionInfo.GetRewardBoxDimensionId(currentStage) == currentDimension.dimensionId);

		for (int i = 0; i < totalStageCount; i++)
		{
			int stageNumber = i + 1;
			int dimensionId = dimensionInfo.GetRewardBoxDimensionId(stageNumber);

			// Only the current stage can show treasure, and only while the user is in its reward
			// box dimension.
			bool hasTreasure = (isTreasureRejionNow && currentStage == stageNumber);

			var stage = _stages[i];

			// Uses a two-digit number, so index 4 gives stage_05.
			stage.name = string.Format("stage_{0:00}", i + 1);
			stage.dimensionUI = this;
			stage.Set(stageNumber, hasTreasure);
		}

		#endregion

		#region 차원의 현재 진행 스테이지로 스크롤

		// Stops any spring animation in progress before the instant move below.
		scrollView.DisableSpring();

		// 스크롤뷰 패널 중앙 위치 찾기
		var worldCorners = scrollView.panel.worldCorners;
		// Corners 0 and 2 are opposite corners of the panel, so their midpoint is the panel's
		// center.
		var worldCenterPos = (worldCorners[0] + worldCorners[2]) * 0.5f;

		// 현재 차원의 스테이지가 중심에 오도록 스크롤 조정 (이전 스테이지가 화면에 보이게됨)
		var centerStage = _stages[currentStage != 0 ? currentStage - 1 : totalStageCount - 1];
		var centerTargetPos = centerStage.transform.position;
		// In the treasure dimension, or at stage 0, the treasure button is centered instead of the
		// stage item itself.
		if (isTreasureRejionNow || currentStage == 0)
			centerTargetPos = centerStage.treasureButton.transform.position;
		var deltaPos = worldCenterPos - centerTargetPos;

		// Only the x offset is applied, so the scroll view moves horizontally only.
		scrollView.MoveAbsolute(new Vector3(deltaPos.x, 0.0f, 0.0f));

		if (lastSpaceDummy != null)
		{
			// Sets the dummy widget to the panel's width and moves it onto the centered stage
			// item.
			lastSpaceDummy.width = Mathf.RoundToInt(scrollView.panel.width);
			lastSpaceDummy.transform.position = centerStage.transform.position;
		}

		#endregion
	}

	public void RefreshLastStage()
	{
		var currentDimension = DataManager.instance.UdDimensionInfo;
		EvriViaDimensionUIStageItem currentStageUI = null;

		// Reads the stage number again from current data instead of using the value Refresh
		// stored.
		currentStage = DataManager.instance.GdDimensionInfo.GetStageNumber(currentDimension.dimensionId);

		// Stage n is at index n - 1, so index n - 2 is the stage before the current one, and its
		// treasure is cleared; at stage 0 the last item is cleared instead.
		var stageUI = _stages[currentStage != 0 ? currentStage - 2 : totalStageCount - 1];
		stageUI.HideTreasure();

		if (currentStage > 0)
		{
			// The new current stage is shown without treasure.
			currentStageUI = _stages[currentStage - 1];
			currentStageUI.Set(currentStage, false);
		}

		if (currentStageUI != null)
		{
			scrollView.DisableSpring();

			// 스크롤뷰 패널 중앙 위치 찾기
			var worldCorners = scrollView.panel.worldCorners;
			var worldCenterPos = (worldCorners[0] + worldCorners[2]) * 0.5f;

			// 현재 차원의 스테이지가 중심에 오도록 스크롤 조정 (이전 스테이지가 화면에 보이게됨)
			var centerTargetPos = currentStageUI.transform.position;
			var deltaPos = worldCenterPos - centerTargetPos;
			var absPos = new Vector3(deltaPos.x, 0.0f, 0.0f);

			var scrollTr = scrollView.panel.cachedTransform;

			// Both the target and the origin are converted into the panel's local space and then
			// subtracted. This way only the offset, not an absolute position, is added to the
			// panel's local position.
			var destPos = scrollTr.InverseTransformPoint(absPos);
			var startPos = scrollTr.InverseTransformPoint(Vector3.zero);

			// Unlike Refresh, this moves the scroll with a spring at strength 8 instead of jumping
			// there.
			SpringPanel.Begin(scrollTr.gameObject, scrollTr.localPosition + (destPos - startPos), 8.0f);
		}
	}

	public void RefreshRemainedTime()
	{
		double dimensionRemainedTime = EvriViaUserPointManager.remainDimensionTime;

		remainTimeLabel.text = string.Format("{0} : {1}", LocalizationManager.GT_Etc("dimension_time_remained", false), GlobalFunc.GetInstance().getHourTime((int)dimensionRemainedTime));

		// At zero or less remaining time, the reset popup opens only if the screen is showing, no
		// loading indicator is visible and the popup is not already open. Otherwise the next
		// one-second tick checks again.
		if (dimensionRemainedTime <= 0)
		{
			var loadingIndicator = EvriViaUIManager.Inst.GetUI<EvriViaUILoadingIndicator>(EvriViaUIManager.Kind.Common_LoadingIndicator);
			if (isShowing)
			{
				if (loadingIndicator == null || !loadingIndicator.isShowing)
				{
					if (!_resetPopup)
					{
						ShowResetPopup();
					}
				}
			}
		}
	}

	public void ShowResetPopup()
	{
		_resetPopup = true;

		EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("dimension_popup_reset", false), string.Empty, delegate(EvriViaUIPopup.Result popupRes)
		{
			// Any popup result starts a new fetch; popupRes is not checked.
			GetContents(
				delegate(bool flag)
				{
					// The flag is cleared only once the server answers, so after that the timer
					// can open the popup again.
					_resetPopup = false;

					if (flag)
					{
						// On success, an open stage info UI is closed before the stage list is
						// rebuilt from the new data.
						var ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Dimension_StageInfo);
						if (ui != null)
							ui.Hide();
						
						Refresh();
					}
					else
					{
						Hide();
					}
				});		
		});
	}

	#region Server - ContentDimension

	/// <summary>
	/// Requests dimension content for the current user and passes handler a flag telling whether
	/// the response was applied. The handler may be null.
	/// </summary>
	public static void GetContents(System.Action<bool> handler)
	{
		NetworkManager.ContentDimension(DataManager.instance.UdUserInfo.sNo, delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			bool success = _ResponseContentDimension(req, res);

			if (handler != null)
			{
				handler(success);
			}
		});
	}

	private static bool _ResponseContentDimension(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		var data = res.GetData<NetworkManager.ContentDimensionResult>();

		// Code "0" stores the user's dimension, dimension unit and stamina data, then restarts the
		// point manager with the server's current date. Every other code returns false.
		if (data.Code.Equals("0"))
		{
			DataManager.instance.UdDimensionInfo = data.UdDimension;
			DataManager.instance.UdDimensionUnitInfo = data.UdDimensionUnit;
			DataManager.instance.UdStaminaInfo = data.UdStamina;

			EvriViaUserPointManager.Init(data.CurrentDate);

			return true;
		}
		else if (data.Code.Equals("1100"))
		{
			// (주의) 실제로는 이벤트2에서만 해당되는 팝업으로서, 별도로 분리 설계되지는 않음
			var limitInfo = GdDungeonLimitedRank.GetData(2);

			// Code 1100 shows a rank-limit message filled with limitedRank from entry 2 of the
			// limited-rank data.
			EvriViaUIManager.Inst.ShowPopup(
				string.Format(LocalizationManager.GT_Etc("1040", false), limitInfo.limitedRank), null, null);
		}
		else
		{
			// Any other code goes to the shared API error handling.
			NetworkManager.APIError(data.Code, string.Empty, null, null);
		}

		return false;
	}

	#endregion

	#region Button Events

	public void Shop()
	{
		SoundManager.PlaySFX("Click");

		// The shop button only shows a fading message.
		EvriViaUIManager.Inst.ShowFadePopup(LocalizationManager.GT_Etc("1007", false));
	}

	public void GoMain()
	{
		SoundManager.PlaySFX("Click");

		Hide();
	}

	public void ResetStage()
	{
	}
	#endregion

	#region Rewards

	/// <summary>
	/// Shows the reward popup. Gold and paid currency use fresh EvriViaDimensionUIRewardItem clones
	/// that are destroyed each time; item, equipment and scroll entries reuse pooled
	/// InventoryItemSlot objects, with only the first rewardSlotCount active.
	/// </summary>
	public void ShowReward(NetworkManager.RewardDimensionResult reward)
	{
		popupPanel.SetActive(true);
		rewardItemPrefab.gameObject.SetActive(false);

		// Icon prefab used when a new item slot has to be created.
		var prefab = EvriViaResourceManager.Load<GameObject>("UI/Icon/Obj_AllIcon");

		// Set only when an equipment reward is not found among the user's equipment; at the end it
		// decides whether rewardMessageLabel is shown.
		bool existsReaminedItems = false;
		int rewardSlotCount = 0;

		// 폴업 표시
		var popupScaleTween = TweenScale.Begin(popupPanel, 0.166f, Vector3.one);
		// The popup scales from 0.75 to 1 and fades in from 0 over 0.166 seconds.
		popupScaleTween.from = Vector3.one * 0.75f;
		var popupAlphaTween = TweenAlpha.Begin(popupPanel, 0.166f, 1.0f);
		popupAlphaTween.from = 0;
		popupAlphaTween.ResetToBeginning();
		popupAlphaTween.PlayForward();
		popupAlphaTween.SetOnFinished(delegate {
		});

		#region Clean existing

		// Stops earlier scale tweens before their targets are destroyed or reused.
		for (int i = 0; i < _rewardTweens.Count; i++)
			Go.removeTween(_rewardTweens[i]);

		_rewardTweens.Clear();

		if (_rewardItems.Count > 0)
		{
			for (int i = 0, max = _rewardItems.Count; i < max; i++)
				NGUITools.Destroy(_rewardItems[i].gameObject);

			_rewardItems.Clear();
		}

		if (_rewardSlots.Count > 0)
		{
			// rewardSlotCount below counts how many of these pooled slots are used again.
			for (int i = 0, max = _rewardSlots.Count; i < max; i++)
				NGUITools.SetActive(_rewardSlots[i].gameObject, false);
		}
		#endregion

		#region 보상 표시

		// (2) 골드
		if (reward.rewardUserGold > 0)
		{
			var newItem = NGUITools.AddChild(rewardItemGrid.gameObject, rewardItemPrefab.gameObject).GetComponent<EvriViaDimensionUIRewardItem>();
			newItem.gameObject.SetActive(true);
			_rewardItems.Add(newItem);

			newItem.ShowGold(reward.rewardUserGold);
		}

		// (3) 로코 (유료+보너스 합산)
		if (reward.rewardUserDiaPay + reward.rewardUserDiaBonus > 0)
		{
			var newItem = NGUITools.AddChild(rewardItemGrid.gameObject, rewardItemPrefab.gameObject).GetComponent<EvriViaDimensionUIRewardItem>();
			newItem.gameObject.SetActive(true);
			_rewardItems.Add(newItem);

			// Paid and bonus amounts share one entry; for example, 30 paid plus 20 bonus shows 50.
			newItem.ShowDia(reward.rewardUserDiaPay + reward.rewardUserDiaBonus);
		}

		// (4) 아이템
		if (reward.rewardItem != null && reward.rewardItem.Count > 0)
		{
			foreach (var kvp in reward.rewardItem)
			{
				int itemId = kvp.Key;
				int itemCount = kvp.Value;

				var gdItem = DataManager.instance.GdItemInfo[itemId];
				// An entry whose lookup returns a different id is skipped, and the message flag is
				// left as it is.
				if (gdItem.id == itemId)
				{
					InventoryItemSlot slot = null;

					// Uses the next pooled slot when one exists; otherwise it creates a new slot
					// and adds it to the pool.
					if (_rewardSlots.Count > rewardSlotCount)
						slot = _rewardSlots[rewardSlotCount];
					else
					{
						slot = NGUITools.AddChild(rewardItemGrid.gameObject, prefab).GetComponent<InventoryItemSlot>();
						_rewardSlots.Add(slot);
					}

					slot.gameObject.SetActive(true);
					slot.SetItem(gdItem, itemCount, false);
					slot.SetSize(100);
					// itemId and itemCount are loop-local copies, so each click delegate keeps its
					// own values.
					slot.onClick = delegate {
						_OnClickRewardItem(itemId, itemCount);
					};

					++rewardSlotCount;
				}
			}
		}

		// (5) 장비
		if (reward.rewardEquip != null && reward.rewardEquip.Count > 0)
		{
			foreach (var kvp in reward.rewardEquip)
			{
				int slotId = kvp.Key;
				long equipSeq = kvp.Value;

				var udEquip = DataManager.instance.GetUdEquip(equipSeq);
				// An equipment seq that does not match the looked-up equipment sets
				// existsReaminedItems, which makes the message label show.
				if (udEquip.equipSeq == equipSeq)
				{
					InventoryItemSlot slot = null;

					if (_rewardSlots.Count > rewardSlotCount)
						slot = _rewardSlots[rewardSlotCount];
					else
					{
						slot = NGUITools.AddChild(rewardItemGrid.gameObject, prefab).GetComponent<InventoryItemSlot>();
						_rewardSlots.Add(slot);
					}
					
					slot.gameObject.SetActive(true);
					slot.SetItem(DataManager.instance.GdEquipInfo[udEquip.equipId], 0, false, 0, false);
					slot.SetSize(100);
					slot.onClick = delegate {
						_OnClickRewardEquip(udEquip);
					};

					++rewardSlotCount;
				}
				else
				{
					existsReaminedItems = true;
				}
			}
		}

		// (6) 스크롤 등
		if (reward.rewardScroll != null && reward.rewardScroll.Count > 0)
		{
			foreach (var kvp in reward.rewardScroll)
			{
				int itemId = kvp.Key;
				int itemCount = kvp.Value;

				var gdItem = DataManager.instance.GdItemInfo[itemId];
				if (gdItem.id == itemId)
				{
					InventoryItemSlot slot = null;

					if (_rewardSlots.Count > rewardSlotCount)
						slot = _rewardSlots[rewardSlotCount];
					else
					{
						slot = NGUITools.AddChild(rewardItemGrid.gameObject, prefab).GetComponent<InventoryItemSlot>();
						_rewardSlots.Add(slot);
					}

					slot.gameObject.SetActive(true);
					// Scroll slots are given -1 as their count, while a click still opens the info
					// panel with the real count.
					slot.SetItem(gdItem, -1, false);
					slot.SetSize(100);
					slot.onClick = delegate {
						_OnClickRewardItem(itemId, itemCount);
					};

					++rewardSlotCount;
				}
			}
		}

		rewardItemGrid.Reposition();

		#endregion

		// Entries appear 0.166 s apart. With two currency entries, those start at 0.166 and 0.332
		// s; slot 0 also starts at 0.332 s and slot 1 at 0.498 s.
		for (int i = 0; i < _rewardItems.Count; i++)
		{
			var ri = _rewardItems[i];
			ri.transform.localScale = Vector3.one * 0.01f;
			_rewardTweens.Add(Go.to(ri.transform, 0.333f, new GoTweenConfig().setDelay((i + 1) * 0.166f).scale(1.0f, false).setEaseType(GoEaseType.BackOut)));
		}

		// Runs over every pooled slot, including slots left inactive from earlier calls.
		for (int i = 0; i < _rewardSlots.Count; i++)
		{
			var rs = _rewardSlots[i];
			rs.transform.localScale = Vector3.one * 0.01f;
			_rewardTweens.Add(Go.to(rs.transform, 0.333f, new GoTweenConfig().setDelay((_rewardItems.Count + i) * 0.166f).scale(1.0f, false).setEaseType(GoEaseType.BackOut)));
		}

		NGUITools.SetActive(rewardMessageLabel.cachedGameObject, existsReaminedItems);
	}

	private void _OnClickRewardItem(int itemId, int itemCount)
	{
		// The loading indicator covers the async load of the center panel and is hidden in the
		// callback.
		EvriViaUIManager.Inst.ShowLoadingIndicator();

		EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.Panel_Center, delegate(EvriViaUI ui)
		{
			EvriViaUIManager.Inst.HideLoadingIndicator();

			var panel = (EvriViaPanelCenter)ui;
			panel.AllHide();

			var subPanel = (EvriViaPanelItemInfo)panel.ShowSubPanel(EvriViaPanelCenter.KIND.ITEM_INFO, true);
			subPanel.InitVariables(itemId, itemCount, false, true, true);
			subPanel.InitData();
			subPanel.transform.localPosition = new Vector3(0, -30f, -1500);
		});
	}

	private void _OnClickRewardEquip(UdEquip udEquip)
	{
		EvriViaUIManager.Inst.ShowLoadingIndicator();

		EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.Panel_Center, delegate(EvriViaUI ui)
		{
			EvriViaUIManager.Inst.HideLoadingIndicator();

			var panel = (EvriViaPanelCenter)ui;
			panel.AllHide();

			var subPanel = (EvriViaPanelHeroEquipInfo)panel.ShowSubPanel(EvriViaPanelCenter.KIND.HERO_EQUIP_INFO, true);
			subPanel.NowBtnType = EvriViaPanelHeroEquipInfo.BTN_TYPE.BTN_04;
			subPanel.InitVariables(udEquip.equipId, 0, 0, true, false, false, 0, 0, true, "601");
			subPanel.udEquip = udEquip;
			subPanel.InitData();
			subPanel.transform.localPosition = new Vector3(0, -30f, -500);
		});
	}

	public void HideReward()
	{
		// The collider is active only during the fade-out; when the fade ends, both the collider
		// and the popup are turned off.
		if (popupPanel.activeSelf)
		{
			objCollider.SetActive(true);
			var popupAlphaTween = TweenAlpha.Begin(popupPanel, 0.166f, 0.0f);
			popupAlphaTween.from = 1;
			popupAlphaTween.ResetToBeginning();
			popupAlphaTween.PlayForward();
			popupAlphaTween.SetOnFinished(delegate {
				objCollider.SetActive(false);
				popupPanel.SetActive(false);
			});
		}

		// The reward box effect is turned off whether or not the popup was open.
		rewardBoxEffect.SetActive(false);
	}

	public void HideRewardAndRefresh()
	{
		SoundManager.PlaySFX("Click");

		// HideReward starts the fade-out, and RefreshLastStage then springs the scroll to the new
		// current stage.
		HideReward();
		RefreshLastStage();
	}
	#endregion

    public void OnClickGuide()
    {
        // Opens a guide page in a web view, with a localized title.
        GlobalFunc.ShowRENRELIAWebView("http://guide.example/wv/info/detail?docid=10067781&page=2", LocalizationManager.GT_Etc("menu_notification_webview", false));
    }
}
