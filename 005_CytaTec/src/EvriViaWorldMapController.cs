/*
 * Coordinates the 2D and 3D world maps: it picks the zone and difficulty to show, lays out stage
 * objects, places the leader unit and switches cameras and UI between views. Static difficultyType
 * and zoneId outlive any controller instance, and Init fills them from saved progress only while
 * they are zero. Init resolves those values, initializes both maps, lays out stages for each and
 * then always enters the 3D view. Set redoes the layout for a new difficulty and re-enters the
 * current view, while ChangeView swaps the MainCamera tag, the UI manager's camera and the visible
 * UI, and is ignored while the 2D map is tweening.
 */
using UnityEngine;

public class EvriViaWorldMapController : MonoBehaviour
{
	/// <summary>
	/// Seconds used for the camera move, the UI scale tween and the 2D map tween in ChangeView.
	/// </summary>
	private const float CAM_TWEEN_DURATION = 0.5f;

	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy.
	/// </summary>
	public static EvriViaWorldMapController sharedInstance
	{
		get;
		private set;
	}

	public enum ViewMode
	{
		World3D,
		World2D
	}

	public ViewMode viewMode
	{
		get;
		private set;
	}

	/// <summary>
	/// Static, so the chosen difficulty survives this controller being destroyed; 0 means not
	/// chosen yet.
	/// </summary>
	public static byte difficultyType
	{
		get;
        set;
	}

	/// <summary>
	/// Static like difficultyType; 0 means not chosen yet.
	/// </summary>
	public static int zoneId
	{
		get;
        set;
	}

	/// <summary>
	/// Highest zone laid out as reachable; _InitStage walks zones 1 through this value.
	/// </summary>
	public static int lastZoneId
	{
		get;
		private set;
	}

	public EvriViaWorldMap2D worldMap2D;
	public EvriViaWorldMap3D worldMap3D;

	public void Awake()
	{
		sharedInstance = this;
	}

	public void OnDestroy()
	{
		sharedInstance = null;
	}

	public void Init()
	{
		var udMaxPlayedInfo = DataManager.instance.UdMaxPlayedInfo;
		// The check reads the saved maximum difficulty, not the selected one: when it is 1 the
		// saved zone is used, otherwise the last zone of that difficulty from the zone table.
		if (udMaxPlayedInfo.difficultyType == 1)
		{
			lastZoneId = udMaxPlayedInfo.zoneId;
		}
		else
		{
			lastZoneId = DataManager.instance.GdZoneInfo.GetLastZoneId(udMaxPlayedInfo.difficultyType);
		}

		// Values chosen earlier are kept; saved progress fills them only when they are still zero.
		if (difficultyType == 0)
		{
			difficultyType = udMaxPlayedInfo.difficultyType;
		}

		if (zoneId == 0)
		{
			zoneId = udMaxPlayedInfo.zoneId;
		}

		// An unfinished tutorial or the booster flag forces zone 1 on difficulty 1, overriding any
		// kept values.
		if (!DataManager.instance.UdUserInfo.IsCompletedTutorial() || Global.isTutorialEXPBooster)
        {
			zoneId = 1;
            difficultyType = 1;
        }

		worldMap2D.Init();
		worldMap3D.Init();

		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.CommonTopAdventure, true);

		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_WorldButton, true);
		
		ResolutionManager.Refresh();

		// Name panels and the leader unit are built only on the 2D map; the 3D map only has its
		// stages repositioned.
		_InitStage(worldMap2D, true);
		_InitStage(worldMap3D);

		// Init 시점의 출발 지역은 항상 3D
		ChangeView(ViewMode.World3D);

		// The start UI is shown once per controller instance, not on each Init.
		if (!showStartUI)
		{
			showStartUI = true;
			ShowWorldMapStartUI();
		}
	}

	bool showStartUI = false;

	public void ShowWorldMapStartUI()
	{
		EvriViaWorldMap3DStageObjUI worldMap3DUI = EvriViaUIManager.Inst.GetUI<EvriViaWorldMap3DStageObjUI>(EvriViaUIManager.Kind.WorldMapStageObj);
		// The fallback chain runs only when the 3D stage UI is missing or shows no tutorial
		// scenario; it then tries mission clear, then open content, and finally the start UI.
		if (worldMap3DUI == null || worldMap3DUI.ShowTutorialSceanrio() == false)
        {
            EvriViaUI missionClearUI = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionClear, true);
			if (missionClearUI.gameObject.activeSelf == false)
            {
                if(GlobalFunc.GetInstance().ShowOpenContent() == false)
				{
					GlobalFunc.GetInstance().ShowStartUI();
				}

				Global.mainUIState = MainUIState.None;
            }
        }
	}

	/// <summary>
	/// Each stage child named "worldmap_stage_1_N" for zones 1..lastZoneId is positioned: on the 3D
	/// map only the current zoneId sits at y 0 and the rest sink to -11, while on the 2D map all
	/// sit at 0.
	/// </summary>
	private void _InitStage(EvriViaWorldMapBase worldMapBase, bool initNamePanels = false)
	{
		var stageNamePrefix = "worldmap_stage_1_{0}";
		var normalStageParent = worldMapBase.normalStageParent;
		Transform stageSrc;
        Transform namePanelTrans;
		Vector3 pos = Vector3.zero;

		GameObject namePanelGO = null;
		GameObject namePanelPrefab = null;

		var udMaxPlayedInfo = DataManager.instance.UdMaxPlayedInfo;
		var maxZoneId = udMaxPlayedInfo.zoneId;
		// When saved progress is on a higher difficulty, maxZoneId becomes lastZoneId; saved
		// difficulty 2 at zone 3, while viewing difficulty 1 with lastZoneId 8, gives maxZoneId 8
		// and puts the leader on zone 8.
		if (udMaxPlayedInfo.difficultyType > difficultyType)
		{
			maxZoneId = lastZoneId;
		}

		namePanelPrefab = EvriViaResourceManager.Load<GameObject>("UI/WorldMap/MainNamePanel");

		int stageCount = 0;
        // Only the name panels need the stage count of the max zone.
        if(initNamePanels)
            stageCount = UdQuest.GetZoneStage(difficultyType, maxZoneId).Count;

        for (int i = 0; i < lastZoneId; i++)
		{
			// This local hides the static zoneId, which is why the comparison below names the
			// class explicitly.
			int zoneId = i + 1;
			stageSrc = normalStageParent.Find(string.Format(stageNamePrefix, i + 1));
            if(stageSrc == null)
                continue;
            
			pos = stageSrc.localPosition;
			if (worldMapBase == worldMap3D)
			{
				pos.y = (i + 1) == EvriViaWorldMapController.zoneId ? 0f : -11f;
			}
			else
			{
				pos.y = 0f;
			}
			stageSrc.localPosition = pos;
            
            if(initNamePanels)
            {
				// An existing NamePanel is reused, so a panel's Set runs only when the panel is
				// first built.
				namePanelTrans = stageSrc.FindChild("NamePanel");
				if (namePanelTrans == null)
				{
					namePanelGO = NGUITools.AddChild(stageSrc.gameObject, namePanelPrefab);
					namePanelGO.transform.localScale = Vector3.one * 0.003f;
					namePanelGO.transform.localPosition = Vector3.up * -0.1f;
					namePanelGO.transform.position += new Vector3(0f, 0f, -8f);
					namePanelGO.transform.eulerAngles = Vector3.zero;
					namePanelGO.name = "NamePanel";

					var udZone = DataManager.instance.GetUdZone(zoneId);
					var namePanel = namePanelGO.GetComponent<EvriViaWorldMap2DNamePanel>();
					// The highlight argument is true only for the max zone, and only when it has
					// exactly one stage.
					namePanel.Set(udZone, maxZoneId == udZone.zoneId && stageCount == 1);
				}

				// The leader unit is placed on the max zone's stage.
				if ((i + 1) == maxZoneId)
				{
					var unitSeq = DataManager.instance.UdUserInfo.userDelegateUnit;
					var tParent = stageSrc;
					ChangeLeaderUnit(worldMapBase, unitSeq, tParent);
				}
			}
		}

        // Children after lastZoneId are looked up by name as zones lastZoneId+1 through childCount
        // and sunk to -11; names that are not found are skipped.
        for(int j = lastZoneId; j < normalStageParent.childCount; j++)
        {
            stageSrc = normalStageParent.Find(string.Format(stageNamePrefix, j + 1));
            if(stageSrc != null)
            {
                pos = stageSrc.localPosition;
                pos.y = -11f;
                stageSrc.localPosition = pos;
            }
        }
	}

	/// <summary>
	/// The 2D leader is rebuilt under its current parent, and the 3D stage UI builds its own unit
	/// when it exists.
	/// </summary>
	public void ChangeLeaderUnit(long unitSeq)
	{
        ChangeLeaderUnit(worldMap2D, unitSeq);

		EvriViaWorldMap3DStageObjUI worldMap3DUI = EvriViaUIManager.Inst.GetUI<EvriViaWorldMap3DStageObjUI>(EvriViaUIManager.Kind.WorldMapStageObj);
		if (worldMap3DUI != null)
		{
			worldMap3DUI.CreateUnit(unitSeq);
		}
	}

	public void ChangeLeaderUnit(EvriViaWorldMapBase worldMapBase, long unitSeq, Transform tParent = null)
	{
		// The old unit is destroyed at once and the new one arrives asynchronously; without
		// tParent, the new unit takes the old unit's parent, or no parent at all if there was no
		// old unit.
		if (worldMapBase.leaderUnitGO != null)
		{
			if (tParent == null)
			{
				tParent = worldMapBase.leaderUnitGO.transform.parent;
			}
			UnityEngine.Object.Destroy(worldMapBase.leaderUnitGO);
		}

		// leaderUnitGO is assigned only when the callback delivers a unit.
		EvriViaObjectMaker.MakeHeroAsync(DataManager.instance.GetUdUnit(unitSeq), (GameObject goUnit) =>
		{
			if (goUnit != null)
			{
				goUnit.transform.parent = tParent;
				// Fixed local offset, tilt and scale relative to the stage object.
				goUnit.transform.localPosition = new Vector3(0.241f, 0.082f, -0.35f);
				goUnit.transform.localEulerAngles = new Vector3(-30f, -180f, 0f);
				goUnit.transform.localScale = Vector3.one * 0.166f;
				goUnit.GetComponent<Animation>().Play("idle_01");
				goUnit.GetComponent<Animation>().wrapMode = WrapMode.Loop;
				goUnit.SetActive(true);

				worldMapBase.leaderUnitGO = goUnit;
			}
		});
	}

	public void Set(byte newDifficultyType, int newZoneId = 0)
	{
		var udMaxPlayedInfo = DataManager.instance.UdMaxPlayedInfo;

		difficultyType = newDifficultyType;

		// Same lastZoneId rule as Init, but non-1 saved difficulties use the new difficulty's last
		// zone.
		if (udMaxPlayedInfo.difficultyType == 1)
		{
			lastZoneId = udMaxPlayedInfo.zoneId;
		}
		else
		{
			lastZoneId = DataManager.instance.GdZoneInfo.GetLastZoneId(newDifficultyType);
		}

		// A zoneId of 0 keeps the current zone, while a larger one is clamped; with lastZoneId 5,
		// a request for 9 becomes 5.
		if (newZoneId == 0)
		{
			newZoneId = zoneId;
		}
		else if (newZoneId > lastZoneId)
        {
			newZoneId = lastZoneId;
        }

		zoneId = newZoneId;

		_InitStage(worldMap2D, true);
		_InitStage(worldMap3D);

		// In the 2D view, int.MinValue takes the quest-entry branch; in the 3D view, 0 keeps the
		// zoneId just set.
		ChangeView(viewMode, viewMode == ViewMode.World2D ? int.MinValue : 0);
	}

	public void DisableCamera()
	{
		if (worldMap2D.mainCamera != null && worldMap2D.mainCamera.gameObject != null)
		{
			worldMap2D.mainCamera.enabled = false;
		}

		if (worldMap3D.mainCamera != null && worldMap3D.mainCamera.gameObject != null)
		{
			worldMap3D.mainCamera.enabled = false;
		}
	}

	public void EnableCamera()
	{
		if (worldMap2D.mainCamera != null && worldMap2D.mainCamera.gameObject != null)
		{
			// Only the camera of the active view is re-enabled.
			worldMap2D.mainCamera.enabled = viewMode == ViewMode.World2D;
		}

		if (worldMap3D.mainCamera != null && worldMap3D.mainCamera.gameObject != null)
		{
			worldMap3D.mainCamera.enabled = viewMode == ViewMode.World3D;
		}
	}

	public void ChangeView(ViewMode view, int newZoneId = 0)
	{
		// The whole call is dropped while the 2D map tweens, so viewMode is left unchanged.
		if (worldMap2D.IsTween)
		{
			return;
		}	

		ViewMode oldViewMode = viewMode;
		viewMode = view;

		switch (viewMode)
		{
			case ViewMode.World2D:
			{
                SoundManager.PlaySFX("Snd_SE_Worldmap_Enter");

                // The 3D camera pulls back 10 units and the 3D stage UI shrinks to 0.6 over the
                // tween while the 2D camera takes over.
                var scalePos = worldMap3D.mainCamera.transform.localPosition;
				var scalePosNew = scalePos + Vector3.back * 10f;
				GoTweenConfig worldMap3DCamConfig = new GoTweenConfig();
                worldMap3DCamConfig.localPosition(scalePosNew);
                Go.to(worldMap3D.mainCamera.transform, CAM_TWEEN_DURATION, worldMap3DCamConfig);

				Transform objExitParent = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.WorldMapStageObj).transform;
				objExitParent = objExitParent.FindChild("Obj_Parent");
				worldMap3DCamConfig = new GoTweenConfig();
                worldMap3DCamConfig.scale(0.6f);
                Go.to(objExitParent, CAM_TWEEN_DURATION, worldMap3DCamConfig);

                // After the tag swap, Camera.main resolves to the 2D camera.
                worldMap3D.mainCamera.tag = "Untagged";
                worldMap2D.mainCamera.tag = "MainCamera";
                worldMap2D.mainCamera.enabled = true;
				EvriViaUIManager.Inst.mainCamera = worldMap2D.mainCamera;

                EvriViaUI evriviaUI = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.WorldMapStageObj);
				if (evriviaUI != null)
				{
					evriviaUI.Hide();
				}

				// The "Int" effect restarts through the inactive-then-active toggle in every case
				// except quest entry.
				if (newZoneId != int.MinValue)
				{
					var mapEffect = GameObject.Find("MapEffect");
					if (mapEffect != null)
					{
						var stageEffect = mapEffect.transform.FindChild("Int");
						stageEffect.gameObject.SetActive(false);
						stageEffect.gameObject.SetActive(true);
					}
				}

                //로바 일 때
                if (newZoneId == int.MaxValue)
				{
					worldMap3D.mainCamera.enabled = false;
                    worldMap2D.mainCamera.clearFlags = CameraClearFlags.Color;
					worldMap2D.SetFocusMap(true);
				}
				//퀘스트에 들어가는 경우
				else if (newZoneId == int.MinValue)
				{
					worldMap3D.mainCamera.enabled = false;
                    worldMap2D.mainCamera.clearFlags = CameraClearFlags.Color;
					worldMap2D.SetFocusMap(false);
				}
				else
				{
					// In the default case, the 2D camera draws over the still-enabled 3D camera
					// without clearing while the map tweens in.
					worldMap2D.mainCamera.clearFlags = CameraClearFlags.Nothing;
					worldMap2D.SetWorldMapTween(CAM_TWEEN_DURATION);
				}
			}
				break;
			case ViewMode.World3D:
			{
				// A zero argument keeps the current zoneId.
				if (newZoneId != 0)
				{
					zoneId = newZoneId;
				}

				SoundManager.PlaySFX("Snd_SE_Adventure_Enter");

				worldMap2D.mainCamera.tag = "Untagged";
				worldMap2D.mainCamera.enabled = false;
				worldMap3D.mainCamera.tag = "MainCamera";
				worldMap3D.mainCamera.enabled = true;
				// Resetting the local position undoes the 10-unit pull-back; the zone's camera
				// position and rotation go on the camera's grandparent.
				worldMap3D.mainCamera.transform.localPosition = Vector3.zero;
				worldMap2D.IsFocus = false;

				var zone = DataManager.instance.GdZoneInfo[zoneId];
				worldMap3D.mainCamera.transform.parent.parent.localPosition = zone.GetCameraPos();
				worldMap3D.mainCamera.transform.parent.parent.localEulerAngles = zone.GetCameraRot();

				EvriViaUIManager.Inst.mainCamera = worldMap3D.mainCamera;
				EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UserInfo);
				EvriViaWorldMap3DStageObjUI worldMap3DUI = EvriViaUIManager.Inst.Show<EvriViaWorldMap3DStageObjUI>(EvriViaUIManager.Kind.WorldMapStageObj);

				worldMap3DUI.InitData();

				// Stages are laid out again only when arriving from the 2D view; on Init, viewMode
				// already holds its default World3D, so no second layout runs there.
				if (oldViewMode != view)
				{
					_InitStage(worldMap3D);
				}

				{
					EvriViaCtrlBtn ctrlBtnUI = EvriViaUIManager.Inst.GetUI<EvriViaCtrlBtn>(EvriViaUIManager.Kind.Obj_WorldButton);
					if (ctrlBtnUI != null)
					{
						ctrlBtnUI.SetBtnToWorld(ctrlBtnUI.buttonWorld);
					}
				}
			}
			break;
		}
	}

	/// <summary>
	/// After a scenario, refreshes the name panel of the last normal-difficulty zone on the 2D map,
	/// logging an error if the panel is not found.
	/// </summary>
	public void CompleteStageScenario()
	{
		var lastZoneId = UdZone.GetLastZone(DifficultyType.normal);

		var className = "worldmap_stage_1_{0}";
		var stage = worldMap2D.normalStageParent.FindChild(string.Format(className, lastZoneId));

		stage = stage.FindChild("NamePanel");
		if (stage == null)
		{
			Debug.LogError("Find Error!");
			return;
		}

		var namePanel = stage.GetComponent<EvriViaWorldMap2DNamePanel>();
		if (namePanel != null)
		{
			namePanel.Set(DataManager.instance.GetUdZone(lastZoneId), false);
		}
	}
}
