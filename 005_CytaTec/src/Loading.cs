/*
 * Runs the loading screen between scenes: Start sends "LevelScene" and "TutorialBattle" to a
 * battle preload coroutine and every other target to a lighter main-menu coroutine, and "World" is
 * first rewritten to "Main". Both coroutines push a 0–1 figure into _loadValue at each stage, and
 * Update copies it to the progress bar every frame while cycling the background images. Each
 * coroutine ends by loading nextSceneName with activation held back, then makes the UI persistent
 * and releases the scene. Awake runs first, so caches are cleared and any Arena intro UI is
 * created before either coroutine touches it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Loading : UnityEngine.MonoBehaviour
{
	public const float BACK_CHANGE_TIME = 7.5f;
	
	public static string nextSceneName = "Main";

	public UISlider uiProgressBar;
	public UILabel	lblTip;
	public UITexture background;
	
	public ShaderVariantCollection[] shaderCollections;

	/// <summary>
	/// Background images come from the "UI/LoadingImage" bundle on the first _SetBackground call;
	/// _backTexsIdx is the slot currently shown and _backTexChangeTime counts down to the next
	/// swap.
	/// </summary>
	private Texture2D[] _backTexs;
	private int _backTexsIdx = -1;
	private float _backTexChangeTime;

	/// <summary>
	/// Set by _LoadSubStageAssetBundles, either at once when there is nothing to load or from the
	/// async completion callback; _LoadLevelScene polls it each frame.
	/// </summary>
	private bool _loadSubStageAssetBundles;

	/// <summary>
	/// Progress value shared by both coroutines and the bundle callbacks; Update is the only place
	/// it reaches the slider.
	/// </summary>
	private float _loadValue;
	private AsyncOperation _loadAsync;
	
	void Awake()
	{
		_SetBackground();
		_ShowTip();
		
		// Caches are emptied and a collection forced before any preload, so assets from the
		// previous scene are not counted as still in use.
		EvriViaAssetCache.ClearAllCaches();
		GC.Collect();
		
		_loadValue = 0;

		// When an Arena battle is next, the intro UI is shown now but frozen; _LoadLevelScene
		// plays it later, once the battle music resources have been switched.
		if (Global.gameMode == GameMode.Arena)
		{
			// 아레나 오픈인트로
			if (nextSceneName.Equals("LevelScene"))
			{
				EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Arena_StartIntro, true);
				Animation anim = ui.GetComponent<Animation>();
				if (anim != null)
				{
					anim.Stop();								// 씬 오브젝트 애니메이션을 멈춘다.
				}
			}
		}
	}

	void Start()
	{
		if (nextSceneName.Equals("World")) nextSceneName = "Main";

		if (nextSceneName.Equals("LevelScene") || nextSceneName.Equals("TutorialBattle"))
		{
			StartCoroutine(_LoadLevelScene());
		}
		else
		{
			StartCoroutine(_LoadMain());
		}
	}
	
	void Update()
	{
		uiProgressBar.value = _loadValue;

		// Once the countdown reaches zero, _SetBackground moves to the next image and resets it to
		// BACK_CHANGE_TIME, so with four images each stays for 7.5 seconds in turn.
		_backTexChangeTime -= Time.deltaTime;
		if (_backTexChangeTime <= 0)
		{
			_SetBackground();
		}
	}
	
	void _SetBackground()
	{
		if (_backTexs == null)
		{
			_backTexs = EvriViaResourceManager.LoadAllAssetsFromAssetBundle<Texture2D>("UI/LoadingImage");
			if (_backTexs != null)
			{
				// The random start index is advanced again just below, so the first image shown is
				// the one after it. With 4 textures and a roll of 3, (3+1)%4 gives slot 0.
				_backTexsIdx = UnityEngine.Random.Range(0, _backTexs.Length);
			}
		}
		
		// With no bundle, or an empty one, the background is left alone and the timer is not
		// reset, so Update retries this every frame.
		if (_backTexs != null && _backTexs.Length > 0)
		{
			_backTexsIdx = (_backTexsIdx+1) % _backTexs.Length;
			background.mainTexture = _backTexs[_backTexsIdx];
			background.alpha = 1;
			_backTexChangeTime = BACK_CHANGE_TIME;
		}
	}

	void _ShowTip()
	{
		// Random.Range on ints excludes its upper bound, so tipIdx falls in 1..6, and the key is
		// padded to two digits, e.g. "tips_04".
		int tipIdx = UnityEngine.Random.Range(0, 6)+1;
		string tip = LocalizationManager.GT_Etc(string.Format("tips_{0:00}", tipIdx), false);

		// 비활성화.
		lblTip.text = string.Empty;
	}

	/// <summary>
	/// Battle preload. The bar moves 0.1 → 0.45 for sub-stage bundles, 0.45 → 0.55 for unloading,
	/// 0.6 plus 0.03 per party slot, then fixed steps up to 0.9 and 0.9 → 1.0 for the scene itself.
	/// Each yield return null lets a frame render so the bar visibly advances between blocking
	/// loads.
	/// </summary>
	IEnumerator _LoadLevelScene()
	{
		EvriViaAssetCache.managesLifecycles = false;
		EvriViaProjectileInfoManager.Clear();

		SoundManager.StopMusicImmediately();

		GlobalFunc.ReleaseBGMMainResources();
		GlobalFunc.SetBGMBattleResources();

		_loadValue = 0.1f;
		yield return null;

		if (Global.gameMode == GameMode.Arena)
		{
			// 아레나 오픈인트로
			EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Arena_StartIntro);
			if (ui != null)
			{
				Animation anim = ui.GetComponent<Animation>();
				if (anim != null)
				{
					anim.Play();

					if (anim.clip != null)
					{
						// The loading coroutine waits for the whole intro clip before any bundle
						// work starts.
						yield return new WaitForSeconds(anim.clip.length);
					}
				}
			}
		}
		
		_LoadSubStageAssetBundles();
		// Loading continues even if some bundles fail, because the completion callback sets the
		// flag whatever the success and failure lists hold.
		while (!_loadSubStageAssetBundles)
		{
			yield return null;
		}

		yield return null;
		// Runs after the bundles are loaded so that anything they replaced can be freed before the
		// battle prefabs below are loaded.
		var asyncUnload = Resources.UnloadUnusedAssets();
		while (!asyncUnload.isDone)
		{
			_loadValue = 0.45f + 0.1f * asyncUnload.progress;
			yield return null;
		}
		
		_loadValue = 0.55f;
		yield return null;
		var dummyPos = new Vector3(100f, 100f, 0);
		EvriViaUIManager.Inst.Load(EvriViaUIManager.Kind.Battle_Stage);
		EvriViaUIManager.Inst.Load(EvriViaUIManager.Kind.Battle_SubQuestClear);
		EvriViaUIManager.Inst.Load(EvriViaUIManager.Kind.Battle_Win);
		EvriViaUIManager.Inst.Load(EvriViaUIManager.Kind.Battle_Lose);
		EvriViaUIManager.Inst.Load(EvriViaUIManager.Kind.Scenario);
		EvriViaResourceManager.Load<GameObject>("UI/HUD");
		EvriViaResourceManager.Load<GameObject>("UI/HUD_Critical");
		EvriViaResourceManager.Load<GameObject>("UI/HUD_Status");
		EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/SkillName");
		EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/SkillNameEffect_Ani");
		EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/HPBarEnemy");
		EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/HPBarHero");
		EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/selectrune");
		EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/attackrune");
		EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/HoldHero");
		EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/Eff_Mark!");
		EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/Eff_Mark! _Boss");
		EvriViaResourceManager.Load<GameObject>("UI/BattleHeroSkillEffect/HeroSkillCutIn");
		EvriViaResourceManager.Load<GameObject>("UI/BattleHeroSkillEffect/HeroSkillCutIn_new");
		EvriViaResourceManager.Load<Material>("Prefabs/Adventure/Ui_Nb_Arrow");

		_loadValue = 0.6f;
		yield return null;

		if (Global.gameMode == GameMode.Quest)
		{
			// The stage's scenario settings name up to ten scenarios, three per round plus the
			// ending; empty names are skipped inside _LoadScenarioCutImages.
			var scenarioSettingInfo = DataManager.instance.GdScenarioSettingInfo[Global.GetCurrentModeStageID()];
			_LoadScenarioCutImages(scenarioSettingInfo.r1Start);
			_LoadScenarioCutImages(scenarioSettingInfo.r1End);
			_LoadScenarioCutImages(scenarioSettingInfo.r1NpcDead);
			_LoadScenarioCutImages(scenarioSettingInfo.r2Start);
			_LoadScenarioCutImages(scenarioSettingInfo.r2End);
			_LoadScenarioCutImages(scenarioSettingInfo.r2NpcDead);
			_LoadScenarioCutImages(scenarioSettingInfo.r3Start);
			_LoadScenarioCutImages(scenarioSettingInfo.r3End);
			_LoadScenarioCutImages(scenarioSettingInfo.r3NpcDead);
			_LoadScenarioCutImages(scenarioSettingInfo.endStory);

			yield return null;
		}
		
		// Slots whose unit has unitId 0 load nothing but still add 0.03, so a five-slot party
		// always takes the bar from 0.6 to 0.75 before the jump to 0.79.
		foreach (var heroIdx in EvriViaUserSettings.GetParty(Global.partyNumber))
		{
			var unit = DataManager.instance.GetUdUnit(heroIdx);
			string objName = unit.GetObjName();

			if (unit.unitId != 0)
			{
				EvriViaResourceManager.LoadCharacter(objName);
				EvriViaResourceManager.LoadScenarioCutImage(unit.unitId, unit.evolutionId);

				int[] skillId = unit.GetSkillId();
				int[] skillLv = unit.GetSkillLv();
				// skillLv is indexed in step with skillId, so GetSkillLv is expected to return at
				// least as many entries as GetSkillId.
				for (int i = 0; i < skillId.Length; ++i)
				{
					_LoadSkillResources(skillId[i], skillLv[i]);
				}

				string effAttackName = string.Format("Gameplay/EffectAttack:Eff_{0}_Attack", GlobalFunc.GetUnitName(objName));
				EvriViaResourceManager.Load<GameObject>(effAttackName);
				EvriViaResourceManager.Load<GameObject>(unit.GetEffectAttack());
				EvriViaResourceManager.Load<GameObject>(unit.GetEffectLauncher());
				EvriViaResourceManager.Load<GameObject>(unit.GetEffectLauncher() + "_Start");
			}

			_loadValue += 0.03f;
			yield return null;
		}

		if (Global.gameMode == GameMode.Tutorial)
		{
			// Tutorial units come from static tables rather than the saved party. Zero ids, ids
			// with no table entry (id 0) and units without an object name are skipped; only the
			// skill02 skill is preloaded, at level 1.
			for (int i = 0; i < Global.TUTORIAL_UNIT_ID.Length; ++i)
			{
				int unitId = Global.TUTORIAL_UNIT_ID[i];

				if (unitId == 0)
					continue;
				
				var unit = DataManager.instance.GdUnitInfo[unitId];
				if (unit.id == 0)
					continue;
				string objName = unit.objName;
				if (string.IsNullOrEmpty(objName))
					continue;
				EvriViaResourceManager.LoadCharacter(objName);
					EvriViaResourceManager.LoadScenarioCutImage(unit.id, 0);
					_LoadSkillResources(unit.skill02Id, 1);
					
				string effAttackName = string.Format("Gameplay/EffectAttack:Eff_{0}_Attack", GlobalFunc.GetUnitName(objName));
					EvriViaResourceManager.Load<GameObject>(effAttackName);
					if (!string.IsNullOrEmpty(unit.effecAttack))
						EvriViaResourceManager.Load<GameObject>(unit.effecAttack);
					if (!string.IsNullOrEmpty(unit.effectLancher))
					{
						EvriViaResourceManager.Load<GameObject>(unit.effectLancher);
						EvriViaResourceManager.Load<GameObject>(unit.effectLancher + "_Start");
					}
			}

			// The set merges both NPC tables plus one fixed id, so an NPC listed more than once is
			// loaded once; zero entries are left out.
			HashSet<int> tutorialNpcIds = new HashSet<int>();

			for (int i = 0; i < Global.TUTORIAL_NPC_ID.Length; ++i)
			{
				if (Global.TUTORIAL_NPC_ID[i] != 0)
					tutorialNpcIds.Add(Global.TUTORIAL_NPC_ID[i]);
			}

			for (int i = 0; i < Global.TUTORIAL_NPC_ID_2.Length; ++i)
			{
				if (Global.TUTORIAL_NPC_ID_2[i] != 0)
					tutorialNpcIds.Add(Global.TUTORIAL_NPC_ID_2[i]);
			}
			tutorialNpcIds.Add(990102);

			foreach (var npcId in tutorialNpcIds)
			{
				var npc = DataManager.instance.GdNpcInfo[npcId];
				if (npc.id == 0)
					continue;
				string objName = npc.objName;
				if (string.IsNullOrEmpty(npc.objName))
					continue;
				EvriViaResourceManager.LoadCharacter(objName);

				var npcSkillIds = npc.GetSkillIDs();
				for (int i = 0; i < npcSkillIds.Length; ++i)
				{
					// The fixed NPC is passed level 10 and the rest level 1; _LoadSkillResources
					// only checks that the level is positive, so both load the same resources.
					_LoadSkillResources(npcSkillIds[i], npcId == 990102? 10: 1);
				}
				string effAttackName = string.Format("Gameplay/EffectAttack:Eff_{0}_Attack", GlobalFunc.GetUnitName(objName));
				EvriViaResourceManager.Load<GameObject>(effAttackName);
				if (!string.IsNullOrEmpty(npc.effectAttack))
					EvriViaResourceManager.Load<GameObject>(npc.effectAttack);
				if (!string.IsNullOrEmpty(npc.effectLancher))
				{
					EvriViaResourceManager.Load<GameObject>(npc.effectLancher);
					EvriViaResourceManager.Load<GameObject>(npc.effectLancher + "_Start");
				}
			}
		}
		
		#region 강화 조건 Eff Load
		EvriViaResourceManager.Load<GameObject>("Eff9_CC_Stun");					//스턴
		EvriViaResourceManager.Load<GameObject>("Eff2_CC_Freeze");				//동결
		EvriViaResourceManager.Load<GameObject>("Eff9_CC_Sleep");					//수면
		EvriViaResourceManager.Load<GameObject>("Eff9_CC_Silence");				//침묵

		EvriViaResourceManager.Load<GameObject>("Eff1_DOT_Burn");					//화염
		EvriViaResourceManager.Load<GameObject>("Eff3_DOT_Poison");				//중독
		EvriViaResourceManager.Load<GameObject>("Eff9_DOT_Bleeding");				//출혈

		_loadValue = 0.79f;
		yield return null;
		#endregion
		
		#region 버프 Eff Load
		EvriViaResourceManager.Load<GameObject>("Eff9_Buff_APUp_Hand");			//공격력업
		EvriViaResourceManager.Load<GameObject>("Eff9_Buff_SPUp_Hand");			//주문력업
		EvriViaResourceManager.Load<GameObject>("Eff9_Buff_ASUp_Hand");			//공속업
		EvriViaResourceManager.Load<GameObject>("Eff9_Buff_MoveSpeedUp");			//이속업
		EvriViaResourceManager.Load<GameObject>("Eff9_Buff_DpUp");				//물방업
		EvriViaResourceManager.Load<GameObject>("Eff9_Buff_MrUp");				//마방업
		EvriViaResourceManager.Load<GameObject>("Eff9_Buff_Critical");			//방어무시
		_loadValue = 0.83f;
		yield return null;
		#endregion
		
		#region 행로선택 Eff Load
		EvriViaResourceManager.Load<GameObject>("Eff_WhereChoice");
		EvriViaResourceManager.Load<GameObject>("Eff_WhereChoice_01");
		_loadValue = 0.84f;
		yield return null;
		#endregion

		// Only non-null collections that are not already warmed up are compiled, so re-entering
		// this screen does not repeat the work.
		foreach (var sc in shaderCollections)
		{
			if (sc != null && sc.isWarmedUp == false)
			{
				sc.WarmUp ();
			}
		}


		_loadValue = 0.85f;
		yield return null;
		GlobalFunc.InitSFXsInAssetBundle("Sound/Battle");
		GlobalFunc.InitVoiceInAssetBundle();

		_loadValue = 0.9f;
		yield return null;
		// With activation disabled, Unity stops the reported progress at 0.9 until activation is
		// allowed, which is why the loop exits at 0.9 rather than at isDone.
		_loadAsync = Application.LoadLevelAsync(nextSceneName);
		_loadAsync.allowSceneActivation = false;
		// 전체 progress는 0.9까지이나 보기 좋게 barValue를 0.999 까지만 보여준다.
		while (_loadAsync.progress < 0.9f)
		{
			// For example, a progress of 0.45 shows 0.95, and the 0.9 cap shows 0.99999, just
			// under the 1.0 set once the loop ends.
			_loadValue = 0.9f + _loadAsync.progress*0.1111f;		// 실제값은 0.9부터이니 0.9를 감안해서 0.9~0.999의 값이 나오게 한다.
			yield return null;
		}

		_loadValue = 1f;
		yield return null;
		EvriViaUIFade fade = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_Fade, true) as EvriViaUIFade;
		fade.color = Color.black;
		fade.delay = 0f;
		fade.duration = 0.333f;
		fade.Show();

		// The scene is released only after the black fade has fully covered the screen, so the
		// switch is hidden behind it.
		yield return new WaitForSeconds(fade.delay + fade.duration);

		EvriViaUIManager.Inst.MakeUIPersistent();
		_loadAsync.allowSceneActivation = true;
	}

	/// <summary>
	/// Main-menu path: battle sounds are released and unused bundles and assets are unloaded before
	/// the scene load. The bar moves 0.2 → 0.3 during unloading and 0.3 → 1.0 during the scene
	/// load.
	/// </summary>
	IEnumerator _LoadMain()
	{
		EvriViaAssetCache.managesLifecycles = true;
		EvriViaProjectileInfoManager.Clear();

		GlobalFunc.ReleaseBGMBattleResources();
		GlobalFunc.SetBGMMainResources();

		_loadValue = 0.2f;
		yield return null;
		GlobalFunc.ReleaseSFXsInAssetBundle("Battle");
		GlobalFunc.ReleaseSFXsInAssetBundle("Sound/Battle");
		GlobalFunc.ReleaseSFXsInAssetBundle("Sound/Voice");
		GlobalFunc.ReleaseSFXsInAssetBundle("Sound/SkillSFX");

		// Bundles are unloaded first, so Resources.UnloadUnusedAssets can also free assets that
		// only those bundles were holding.
		EvriViaResourceManager.UnloadUnusedAssetBundles();
		yield return null;
		AsyncOperation asyncUnload = Resources.UnloadUnusedAssets();
		while (!asyncUnload.isDone)
		{
			_loadValue = 0.2f + asyncUnload.progress*0.1f;
			yield return null;
		}

		_loadValue = 0.3f;
		yield return null;
		_loadAsync = Application.LoadLevelAsync(nextSceneName);
		_loadAsync.allowSceneActivation = false;
		// 전체 progress는 0.9까지이나 보기 좋게 barValue를 0.999 까지만 보여준다.
		while (_loadAsync.progress < 0.9f)
		{
			// The factor maps the 0.9 progress cap to 0.99993, just under 1; a progress of 0.45
			// shows about 0.65.
			_loadValue = 0.3f + _loadAsync.progress*0.7777f;
			yield return null;
		}

		_loadValue = 1f;
		yield return null;
		EvriViaUIManager.Inst.MakeUIPersistent();
		_loadAsync.allowSceneActivation = true;
	}
	
	void _LoadSubStageAssetBundles()
	{
		var assetBundles = Global.subStageAssetBundles;

		// An empty set counts as already done, so the polling loop in _LoadLevelScene passes on
		// its first check.
		_loadSubStageAssetBundles = assetBundles.Count == 0;
		if (!_loadSubStageAssetBundles)
		{
			var list = new string[assetBundles.Count];
			assetBundles.CopyTo(list);
			EvriViaResourceManager.LoadAssetBundlesAsync(list,
				(_list, _idx, _progress) =>
				{
					// Bundle index plus that bundle's fractional progress, divided by the count,
					// is scaled into 0.1–0.45. With 4 bundles, index 2 at half done gives 0.1 +
					// (2.5/4)·0.35 ≈ 0.319.
					_loadValue = 0.1f + ((_idx+_progress)/(float)_list.Length) * 0.35f;
				},
				(_success, _failed) =>
				{
					_loadValue = 0.45f;
					_loadSubStageAssetBundles = true;
				});
		}
	}
	
	/// <summary>
	/// Preloads the textures a scenario's "script" entries refer to. Any exception while parsing or
	/// loading ends this scenario's preload without an error, and the battle load carries on.
	/// </summary>
	void _LoadScenarioCutImages(string scenarioName)
	{
		if (string.IsNullOrEmpty(scenarioName))
			return;

		try
		{
			var scenario = new EvriViaScenarioData(scenarioName);
			for (int i = 0, iend = scenario.scripts.Count; i < iend; ++i)
			{				
				var ev = scenario.scripts[i];
				if (ev.type.Equals("script"))
				{
					var script = ev as EvriViaScenarioScript;
					if (script != null)
					{
						if (!string.IsNullOrEmpty(script.background))
						{
							// Backgrounds are tried in the Scenario bundle first, then in
							// "Atlas/Image" if that bundle is already loaded, and last by the bare
							// name; side portraits are only tried in the Scenario bundle.
							var background = EvriViaResourceManager.Load<Texture2D>(string.Format("Scenario/Scenario:{0}", script.background));
							if (background == null && EvriViaResourceManager.IsLoadedAssetBundle("Atlas/Image"))
							{
								background = EvriViaResourceManager.Load<Texture2D>(string.Format("Atlas/Image:{0}", script.background));
							}
							if (background == null)
							{
								background = EvriViaResourceManager.Load<Texture2D>(script.background);
							}
						}
						if (!string.IsNullOrEmpty(script.leftImage))
						{
							EvriViaResourceManager.Load<Texture2D>(string.Format("Scenario/Scenario:{0}", script.leftImage));
						}
						if (!string.IsNullOrEmpty(script.rightImage))
						{
							EvriViaResourceManager.Load<Texture2D>(string.Format("Scenario/Scenario:{0}", script.rightImage));
						}
					}
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Walks the skill's action data and preloads every string parameter that names a resource.
	/// Strings starting with "Eff" load as prefabs and those starting with "SND_Skill" are
	/// registered from the skill sound bundle; other parameters are ignored. Unknown skills,
	/// non-positive ids or levels, and a null trigger table load nothing.
	/// </summary>
	void _LoadSkillResources(int skillId, int skillLv)
	{
		if (skillId <= 0 || skillLv <= 0)
			return;

		EvriViaSkill skill = null;
		if (Global.skillTriggerData != null && Global.skillTriggerData.TryGetValue(skillId, out skill))
		{
			var actionDataList = skill.skillActionData;
			if (actionDataList != null && actionDataList.Count > 0)
			{
				for (int i = 0; i < actionDataList.Count; ++i)
				{
					var actionData = actionDataList[i];

					if (actionData.param == null)
						continue;

					for (int j = 0; j < actionData.param.Length; ++j)
					{
						var param = actionData.param[j];
						var rscName = param as string;
						if (string.IsNullOrEmpty(rscName))
							continue;

						if (rscName.StartsWith("Eff"))
						{
							EvriViaResourceManager.Load<GameObject>(rscName);
						}
						else if (rscName.StartsWith("SND_Skill"))
						{
							GlobalFunc.InitSFXInAssetBundle("Sound/SkillSFX", rscName);
						}
					}
				}
			}
		}
	}
}
