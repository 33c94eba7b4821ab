/*
 * Drives the in-battle options panel. Showing it copies the saved user settings into the toggles
 * and asks for a background blur. Each toggle handler flips one setting and applies it. Hiding
 * saves PlayerPrefs and removes the blur. The resume, give-up and return-to-stage actions go
 * through the shared EvriViaController instance and skip their controller work when it is absent.
 */
using UnityEngine;

public class EvriViaBattleUIOption : EvriViaUI {
	public const float OPTION_V_WIDTH = 450f;
	public const float OPTION_T_HEIGHT = 468f;


	private Transform _tf;
	private EvriViaBlurEffect _mainCamBlurEffect;
	/// <summary>
	/// Prefers the controller's battle UI manager and falls back to one found among this object's
	/// parents, so ToggleElemental can still reach a manager without a controller.
	/// </summary>
	private EvriViaBattleUIManager battleUI {
		get {
			if (EvriViaController.sharedInstance != null) {
				return EvriViaController.sharedInstance.battleUIManager;
			}
			return GetComponentInParent<EvriViaBattleUIManager>();
		}
	}

	public override EvriViaUI.Layer layer {
		get {
			return EvriViaUI.Layer.Common;
		}
	}

	public UIToggle bgmToggle;
	public UIToggle sfxToggle;
	public UIToggle unitSelectHUDToggle;
	public UIToggle cutInToggle;
	public UIToggle elementalToggle;
	public UIToggle doubleTapMoveToggle;

	
	public AnimationCurve bounceAnimationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	public bool isSwiped { get; set; }

	private float _prevOffsetPos;

	public void Start() {
		_tf = transform;
	}

	public override void Show() {
		// Toggles are synced before the base Show so they show the current settings when the panel
		// opens. Without a controller they keep whatever state they last had.
		_Init();
		base.Show();

		EvriViaUIManager.Inst.RequestShowBlurEffect();		
	}


	private void _Init() {
		if (EvriViaController.sharedInstance != null) {
			bgmToggle.value = EvriViaUserSettings.bgmOn;
			sfxToggle.value = EvriViaUserSettings.sfxOn;
			
			if (unitSelectHUDToggle != null) {
				unitSelectHUDToggle.value = EvriViaUserSettings.unitHud;
			}

			if (cutInToggle != null) {
				cutInToggle.value = EvriViaUserSettings.cutIn;
			}

			if (elementalToggle != null) {
				elementalToggle.value = EvriViaUserSettings.showElemental;
			}

			// The double-tap option's row is hidden instead of synced, so its toggle is not set
			// from doubleTapMove here.
			if (doubleTapMoveToggle != null) {
				doubleTapMoveToggle.transform.parent.gameObject.SetActive(false);
			}
		}
	}

	public override void Back() {
		Play();		
	}

	public override void Hide() {
		// Saving and the blur removal request happen only while isShowing is true; otherwise the
		// call does nothing.
		if (isShowing == true) {
			PlayerPrefs.Save();

			EvriViaUIManager.Inst.RequestHideBlurEffect(true);
			
			base.Hide();
		}
	}

	public void BackToStage() {
		if (EvriViaController.sharedInstance == null) {
			return;
		}
		
		SoundManager.PlaySFX("Click");
		
		// Time scale is reset to 1 before the scene change, so the loaded scene does not start at
		// the scale the battle left it at.
		Time.timeScale = 1f;
		// EventDungeon and Daily both return to the quest sub-stage; unlisted modes return to the
		// default main state.
		if (Global.gameMode == GameMode.EventDungeon) {
			Global.mainUIState = MainUIState.SubStageQuest;
		}
		else if (Global.gameMode == GameMode.Daily) {
			Global.mainUIState = MainUIState.SubStageQuest;
		}
		else if (Global.gameMode == GameMode.Dimension) {
			Global.mainUIState = MainUIState.SubStageDimension;
		}
		else {
			Global.mainUIState = MainUIState.None;
		}
		SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
	}

	// 포기하기
	// 전투 중에만 활성화
	public void GiveUp() {
		SoundManager.PlaySFX("Click");

		EvriViaController gc = EvriViaController.sharedInstance;
		
		if (gc != null) {
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("battleoption_giveup_msg"), LocalizationManager.GT_Etc("yes"), res => {
				// Only a confirmed answer acts: play resumes and the panel hides before Lose is
				// called.
				if (res.result == true) {
					gc.Play();
					Hide();
					gc.Lose();
				}
			}, LocalizationManager.GT_Etc("no"));			
		}
    }

	// BGM on/off
	public void ToggleBGM() {
		EvriViaUserSettings.bgmOn = !EvriViaUserSettings.bgmOn;

		// Music volume is the stored bgmVolume scaled by 0.538, or 0 while music is off. For
		// example, a bgmVolume of 0.5 gives 0.269.
		SoundManager.SetVolumeMusic(EvriViaUserSettings.bgmOn ? EvriViaUserSettings.bgmVolume * 0.538f : 0f);
		// If SoundManager's volume1 is still near zero after music is turned on, it is set
		// directly to the same scaled value.
		if (EvriViaUserSettings.bgmOn == true && SoundManager.Instance.volume1 < 0.0001f) {
			SoundManager.Instance.volume1 = EvriViaUserSettings.bgmVolume * 0.538f;
		}

		SoundManager.PlaySFX("Click");
	}

	// SFX on/off
	public void ToggleSFX() {				
		EvriViaUserSettings.sfxOn = !EvriViaUserSettings.sfxOn;

		SoundManager.SetVolumeSFX(EvriViaUserSettings.sfxOn ? EvriViaUserSettings.sfxVolume * 1f : 0f);
		SoundManager.PlaySFX("Click");
	}

	// 유닛 선택 HUD on/off
	public void ToggleUnitSelectHUD() {
		EvriViaUserSettings.unitHud = !EvriViaUserSettings.unitHud;

		SoundManager.PlaySFX("Click");
	}

	// cut in on/off
	public void ToggleCutIn() {
		EvriViaUserSettings.cutIn = !EvriViaUserSettings.cutIn;

		
		SoundManager.PlaySFX("Click");
	}

	// Elemental on/off
	public void ToggleElemental() {
		EvriViaUserSettings.showElemental = !EvriViaUserSettings.showElemental;
		
		SoundManager.PlaySFX("Click");

		// The new setting is applied to each elemental info object that exists, so it takes effect
		// right away.
		if (battleUI.elementalInfo != null) {
			battleUI.elementalInfo.SetActive(EvriViaUserSettings.showElemental);
		}
		if (battleUI.pvpElementalInfo != null) {
			battleUI.pvpElementalInfo.SetActive(EvriViaUserSettings.showElemental);
		}
	}

	public void ToggleDoubleTapMove() {
		EvriViaUserSettings.doubleTapMove = !EvriViaUserSettings.doubleTapMove;
		// Single-tap movement is allowed exactly when double-tap movement is off.
		EvriViaController.sharedInstance.playManager.allowsSingleTapMove = !EvriViaUserSettings.doubleTapMove;
		
		SoundManager.PlaySFX("Click");		
	}

	// 재개하기
	public void Play() {
		// The click sound and the hide happen even without a controller; only the resume call
		// needs one.
		SoundManager.PlaySFX("Click");
		if (EvriViaController.sharedInstance != null) {
			EvriViaController.sharedInstance.Play();
		}
		Hide();
	}
}
