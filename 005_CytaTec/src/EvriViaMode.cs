/*
 * Runs the staged sequences of a battle mode and keeps its unit bookkeeping. The sequences are the
 * stage entry, the boss appearance, the move onto the battlefield, the move to the next round and
 * the direct battlefield view; each is a coroutine that moves units, camera and screen fades and
 * then calls an empty virtual hook for a subclass to continue. Units are built, assigned to the
 * hero or enemy party, given events, runes, triggers and formation buffs, and counted in the play
 * manager. Manager references come lazily from EvriViaController.sharedInstance and are cached.
 * The boss sequence saves the frame-rate settings, the map transform and the boss unit's nav-mesh
 * flag; the skip path or the later battlefield move restores them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Pathfinding;
using PathologicalGames;


using CytaTec;

/// <summary>
/// Shared base for mode behaviours; subclasses extend it through the empty _On... hooks and the
/// virtual Init, StartRoundCheck, Win, Lose, Reset, TimeOver, Continue, ResultWin and ResultFail.
/// </summary>
public class EvriViaMode : MonoBehaviour
{
	#region * const variables
	/// <summary>
	/// AddUnit and AddFriendUnit write these layer numbers onto unit GameObjects, together with the
	/// tags "Enemy" and "Player".
	/// </summary>
	public const int LAYER_ID_ENEMY = 13;
	public const int LAYER_ID_PLAYER = 14;
	#endregion

	#region * public variables [auto]

	/// <summary>
	/// In this class it is only read by _ResultFail, which casts it to int for the Suppress result;
	/// only this class and subclasses can set it.
	/// </summary>
	public long score { get; protected set; }
	/// <summary>
	/// Both pools are created by Init only when the current round is 1; effectPool supplies the
	/// "Eff_run" dust effects attached to heroes.
	/// </summary>
	public SpawnPool objectPool { get; protected set; }
	public SpawnPool effectPool { get; protected set; }

	#region quest
	/// <summary>
	/// Init always resets this to 1.
	/// </summary>
	public int stageId { get; protected set; }				    // current stageID
	#endregion

	/// <summary>
	/// Win sets it true and Lose sets it false; nothing else here touches it.
	/// </summary>
	public bool isWin { get; protected set; }
	#endregion

	#region * protected variables
	/// <summary>
	/// Indexed in parallel with otherParty: the boss and battlefield sequences read index i for
	/// enemy i, so each array needs at least otherParty.Count entries. This class only writes them
	/// in the Khan case of _BossStageActionStart, which overwrites entries 0 to 2.
	/// </summary>
	protected Vector3[] _enemyPositions;
	protected Vector3[] _enemyScales;
	#endregion

	#region * private variables
	/// <summary>
	/// UI object added under the first UIRoot when a boss with a camera clip appears;
	/// _MoveToBattleField destroys it and clears the field.
	/// </summary>
	private GameObject _bossNameSplash;
	/// <summary>
	/// Holds the camera tween of the sequence that is running; _MoveToBattleField removes it from
	/// Go when it finishes or when its wait ends, and the other sequences only drop the reference.
	/// </summary>
	protected AbstractGoTween _camMoveTween;

	/// <summary>
	/// Skip button instance, loaded and created once by _ShowSkipButton and then reused by every
	/// later boss sequence.
	/// </summary>
	private GameObject _objSkip;
	/// <summary>
	/// Cleared at the start of each boss sequence and set by SkipBossAppearAction; while set, the
	/// boss coroutine creates no name splash and does not run its own ending.
	/// </summary>
	private bool _isBossSkip;

	/// <summary>
	/// Copied from QualitySettings and Application by _SaveFrameRateSettings at boss start and
	/// written back by _RevertFrameRateSettings.
	/// </summary>
	private int _targetFrameRate;
	private int _vSyncCount;

	/// <summary>
	/// Enemy whose animator holds a "cam" clip; when several do, the last one in otherParty wins.
	/// It is set to null again on the normal ending or on skip.
	/// </summary>
	private EvriViaUnit _bossAppearUnit;
	/// <summary>
	/// The boss unit's own enablesNavMeshComponent value, kept so the flag can be restored after
	/// the sequence turns it off.
	/// </summary>
	private bool _prevBossAppearUnitEnablesNavMeshComponent = false;

	/// <summary>
	/// The map transform as it was before the boss-specific branches moved it; _MoveToBattleField
	/// writes it back when _changedMapObjectTf is true.
	/// </summary>
	private Vector3 _prevMapObjectPos;
	private Quaternion _prevMapObjectRot;
	private bool _changedMapObjectTf = false;

	/// <summary>
	/// Starts true in each boss sequence; the name-specific branches clear it so the camera and the
	/// boss are not placed at the stage's bossAppearPosition.
	/// </summary>
	private bool _setToBossAppearPosition = false;
	#endregion

	#region * protected frequantly-used component

	/// <summary>
	/// Each cache is filled on first read by the matching property further down and is not
	/// refreshed once it holds a value.
	/// </summary>
	private EvriViaController _gameController;
	private EvriViaPlayManager _gamePlayManager;
	private EvriViaBattleUIManager _gameBattleUIManager;
	private EvriViaStageManager _gameStageManager;
	private EvriViaDirector _gameDirector;
	private TriggerManager _gameTriggerManager;
	private EvriViaAggroManager _gameAggroManager;
	
	private EvriViaParty _myParty;
	private EvriViaParty _otherParty;

	#endregion

	#region * public variables
	/// <summary>
	/// True from the start of the boss sequence until _MoveToBattleField, which uses it to decide
	/// whether the frame-rate settings must be restored.
	/// </summary>
	public bool isPlayingBossStageAction { get; protected set; }
	#endregion

	#region * protected action methods
	// Stage Enter Action
	protected void StageEnterActionStart()
	{
		// Every action runs as a coroutine on this component, so EndRound's StopAllCoroutines also
		// ends any sequence still running.
		StartCoroutine(_StageEnterActionStart());
	}

	// Boss Stage Action
	protected void BossStageActionStart()
	{
		StartCoroutine(_BossStageActionStart());
	}

	// Move To Battle Field
	protected void MoveToBattleFieldActionStart()
	{
		StartCoroutine(_MoveToBattleField());
	}

	// Move To Next Field
	protected void MoveToNextActionStart()
	{
		StartCoroutine(_MoveToNextActionStart());
	}

	// View Battle Field
	protected void ViewBattleFieldActionStart()
	{
		StartCoroutine(_ViewBattleFieldActionStart());
	}
	#endregion

	#region * private action methods
	/// <summary>
	/// Places living heroes in the start formation and walks them to the first waypoint while the
	/// field of view tweens, then fades the screen in and out and calls _OnStageEnterActionEnd
	/// about two seconds after starting.
	/// </summary>
	private IEnumerator _StageEnterActionStart()
	{
		// CameraFadeOut부터 시작하기 때문에 CameraFadeInit으로 CameraFade 효과를 초기화 시킨다
		GlobalFunc.GetInstance().CameraFadeInit(1f);

		// 카메라 설정
		_camMoveTween = Go.to(gameDirector.mainCamera, 1f, new GoTweenConfig().floatProp("fieldOfView", gameStageManager.camStartFOV).setEaseType(GoEaseType.QuadOut));
		
		// 스테이지 시작 -> 웨이포인트1
		var wp1 = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_ONE);
		var wpStart = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_START);

		// The start-to-wp1 direction orients both formations and the heroes' initial facing.
		var direction = (wp1 - wpStart).normalized;

		// Start slots use the party index i, while destination slots use heroIdx, which counts
		// only living heroes. With four heroes and slot 1 dead, the heroes start in slots 0, 2 and
		// 3 and walk to slots 0, 1 and 2.
		for (int i = 0, heroIdx = 0; i < myParty.Count; i++)
		{
			var unit = myParty[i];
			if (unit.isAlive)
			{
				// 초기 시작 위치
				unit.cachedTransform.position = gameStageManager.GetPlayerPosition(wpStart, direction, Global.partyFormationId, i);
				unit.cachedTransform.rotation = Quaternion.LookRotation(direction);
				
				// 웨이포인트1 위치로 이동
				var dest = gameStageManager.GetPlayerPosition(wp1, direction, Global.partyFormationId, heroIdx++);
				unit.Move(dest, false);
			}
		}

		GlobalFunc.GetInstance().CameraFadeIn(0.5f, 0f, null);

		// The timing is a 0.5 s fade-in, 1.5 s in total before the fade-out, then a 0.5 s
		// fade-out, so the hook fires at about 2 s.
		yield return new WaitForSeconds(1.5f);

		GlobalFunc.GetInstance().CameraFadeOut(0.5f, 0f, null);
		
		yield return new WaitForSeconds(0.5f);
		
		_OnStageEnterActionEnd();
	}

	/// <summary>
	/// Boss appearance sequence: stops and lines up the heroes and resets the camera, then stages
	/// each Boss, Named or Raid enemy. A boss with a camera clip drives the camera, and otherwise a
	/// default zoom plays. It shows the skip button, waits in two parts with an optional name
	/// splash between them, and ends through a fade unless a skip or the battlefield move happened
	/// during the waits.
	/// </summary>
	private IEnumerator _BossStageActionStart()
	{
		_isBossSkip = false;
		isPlayingBossStageAction = true;
		gamePlayManager.isBossRound = true;

		// Saved before any limiting so _RevertFrameRateSettings gets back the values in force
		// before the boss sequence.
		_SaveFrameRateSettings();

		// Captured before the per-boss branches below can move or rotate the map.
		_prevMapObjectPos = gameStageManager.mapObject.transform.position;
		_prevMapObjectRot = gameStageManager.mapObject.transform.rotation;
		_changedMapObjectTf = false;

		foreach (var hero in myParty)
		{
			hero.Stop(false);
		}

		var wpStart = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_START);
		var wp1 = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_ONE);
		var wp2 = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_TWO);

		// 첫 라운드가 아닐 때, 시작 지점이 wp1이다
		bool moveFromWp1 = ((gamePlayManager.currentRound == 1) && (gamePlayManager.totalRound > 1));

		// Heroes start from wp1 only when currentRound is 1 and totalRound is above 1. For round 1
		// of 3 they start at wp1; for a single-round stage or for round 2 they start at the start
		// waypoint.
		var wpDir = (wp2 - (moveFromWp1 ? wp1 : wpStart)).normalized;

		for (int i = 0, heroIdx = 0; i < myParty.Count; i++)
		{
			var unit = myParty[i];
			if (unit.isAlive)
			{
				var pos = gameStageManager.GetPlayerPosition(moveFromWp1 ? wp1 : wpStart, wpDir, Global.partyFormationId, heroIdx++);
				// Heights are flattened to 0.05 and every living hero faces wp2.
				unit.cachedTransform.position = new Vector3(pos.x, 0.05f, pos.z);
				unit.cachedTransform.LookAt(wp2, Vector3.up);
				unit.Stop(false);
			}
		}

		// The default is the shared appearance position; the name branches below may clear it.
		_setToBossAppearPosition = true;

		// The camera is reset to the origin with player control off, so only the animation clips
		// and the targets set below move it.
		gameDirector.SetCameraPosition(Vector3.zero);
		gameDirector.SetCameraRotation(0f, 0f);
		gameDirector.SetCameraDistance(0f);
		gameDirector.SetCameraMoveEnable(false);
		
		GlobalFunc.GetInstance().CameraFadeInit(1f);
		GlobalFunc.GetInstance().CameraFadeIn(1f, 0.1f, null);

		var animNameAppear = "appear"; // 보스 등장
		var animNameCam = "cam";	   // 카메라 무빙
		var animNameAppearDefault = "appearmob";	// 보스가 없는 경우- 줌인

		// An Animation component is added when missing, so the boss "cam" clip or the default
		// "appearmob" zoom can always be played on the main camera.
		var mainCamAnim = gameDirector.mainCamera.GetComponent<Animation>();
		if (mainCamAnim == null)
		{
			// not found
			mainCamAnim = gameDirector.mainCamera.gameObject.AddComponent<Animation>();
		}

		float appearTime = 0f;
		foreach (var enemy in otherParty)
		{
			// Only Boss, Named and Raid enemies take part in the staging; other enemies are only
			// repositioned in the no-camera-clip branch.
			if (enemy.npcType == CytaTec.NPCType.Boss || enemy.npcType == CytaTec.NPCType.Named ||
				enemy.npcType == CytaTec.NPCType.Raid)
			{
				// 음... 아이템토템이라... 그냥 박아두자.
				if (enemy.name.ToLower().Contains("_agnios"))
				{
					// The branches below match the enemy GameObject name, and for some the map
					// name, and then set a fixed camera target, map transform or enemy transform.
					// Each branch that moves the map sets _changedMapObjectTf, so heroes are
					// re-placed afterwards and _MoveToBattleField restores the map.
					gameController.gameDirector.cameraMove.target.position = new Vector3(10f, 0f, 0f);
					_setToBossAppearPosition = false;
				}
				else if (enemy.name.ToLower().Contains("_deaththul"))
				{
					// This branch switches the appear clip name to "appear_01", and the new name
					// stays in use for the rest of the loop, for appearTime and for the later
					// PlayAnimation pass.
					animNameAppear = "appear_01";
					gameStageManager.mapObject.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                    gameDirector.SetCameraRotation(0f, 180f);
					_setToBossAppearPosition = false;
					_changedMapObjectTf = true;
				}
				else if (enemy.name.StartsWith("BDb31_Rosinante"))
				{
					enemy.transform.localPosition = new Vector3(3f, 0f, 3f);
				}
                else if (enemy.name.ToLower().Contains("bdm11_ishila") && gameStageManager.mapObject.name.ToLower().StartsWith("st02_niflheimchain"))
                {
                    gameStageManager.mapObject.transform.position = new Vector3(-9.5f, 0.3f, 4f);
                    gameStageManager.mapObject.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
                    _changedMapObjectTf = true;
                    _setToBossAppearPosition = false;
                }
                else if (enemy.name.ToLower().Contains("bdt31_pinatubo") && gameStageManager.mapObject.name.ToLower().StartsWith("st04_redoasis"))
                {
                    gameStageManager.mapObject.transform.position = new Vector3(-6f, 0f, -9.6f);
                    gameStageManager.mapObject.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
                    _changedMapObjectTf = true;
                    _setToBossAppearPosition = false;
                }
                else if (enemy.name.ToLower().Contains("btw31_kramute") && gameStageManager.mapObject.name.ToLower().StartsWith("st07_deadseaside"))
                {
                    gameStageManager.mapObject.transform.position = new Vector3(-9.16f, 0f, 3.62f);
                    gameStageManager.mapObject.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
                    enemy.transform.localRotation = Quaternion.Euler(enemy.transform.localEulerAngles + new Vector3(0f, 0f, 3.6f));
                    _changedMapObjectTf = true;
                    _setToBossAppearPosition = false;
                }

				// The legacy Animation plays even when off-screen, and its appear state starts 0.1
				// s in.
				if (enemy.animator.HasAnimationClip(animNameAppear))
				{
					var animation = enemy.GetComponentInChildren<Animation>();
					if (animation != null)
					{
						animation.cullingType = AnimationCullingType.AlwaysAnimate;
						animation[animNameAppear].time = 0.1f;
					}
				}

				// The enemy's camera clip is copied onto the main camera's Animation and played at
				// once; that enemy becomes _bossAppearUnit.
				var animClipCam = enemy.animator.GetAnimationClip(animNameCam);
				if (animClipCam != null)
				{
					mainCamAnim.AddClip(animClipCam, animNameCam);
					mainCamAnim.Play(animNameCam);
					_bossAppearUnit = enemy;
				}

                // For a name containing "rochester", an effect is scheduled 4.1 s later for 0.9 s
                // and every child particle system starts now.
                if (enemy.name.ToLower().Contains("rochester"))
                {
                    // 특수효과: 기계보스 로체스터
                    StartCoroutine(_BossAppearEffect(enemy, "Eff4_Spiralspear_Charge", 4.1f, 0.9f));

                    var particles = enemy.GetComponentsInChildren<ParticleSystem>();
                    foreach (var particle in particles)
                    {
                        particle.Play();
                    }
                }
			}
		}

		// Heroes were placed in world space before the map moved, so their positions are mapped
		// through the map's new transform as if they were map-local.
		if (_changedMapObjectTf)
		{
			for (int i = 0; i < myParty.Count; i++)
			{
				var unit = myParty[i];
				if (unit.isAlive)
				{
					// Example: with the map moved to (-9.5, 0.3, 4) and turned 90° about Y, a hero
					// at (1, 0.05, 0) is rotated to (0, 0.05, -1) and ends at (-9.5, 0.35, 3). wp2
					// is mapped the same way so the heroes keep facing it.
					var adjPos = gameStageManager.mapObject.transform.TransformPoint(unit.cachedTransform.position);
					var adjLook = gameStageManager.mapObject.transform.TransformPoint(wp2);

					unit.cachedTransform.position = adjPos;
					unit.cachedTransform.LookAt(adjLook, Vector3.up);
				}
			}
		}

		// NOTE: 보스 웨이브가 위치가 카메라 날릴까봐.. 이거 순서 원복시킴

		if (_setToBossAppearPosition)
		{
			// The camera pitch is the negated pitch of the appearance point, and its yaw is 180°
			// from the point's yaw.
			gameDirector.SetCameraPosition(gameStageManager.bossAppearPosition.position);

			gameDirector.SetCameraRotation(-gameStageManager.bossAppearPosition.eulerAngles.x, 
				gameStageManager.bossAppearPosition.eulerAngles.y + 180f);
		}

		// The "wallfront" child is shown only for the boss sequence; _MoveToBattleField and
		// _ViewBattleFieldActionStart hide it again.
		if (gameStageManager.mapObject != null && gameStageManager.mapObject.name.StartsWith("St03_HolyGalatea"))
		{
			Transform wallFront = gameStageManager.mapObject.transform.Find("02_DFOBJ/wallfront");
			if (wallFront != null)
				wallFront.gameObject.SetActive(true);
		}

		// 등장 보스가 있는 경우
		if (_bossAppearUnit != null)
		{
			// When a camera-clip boss exists, the total wait is based on the length of the appear
			// clip in use.
			appearTime = _bossAppearUnit.animator.GetAnimationLength(animNameAppear);

			// The nav-mesh flag is saved and turned off here; the normal ending or
			// SkipBossAppearAction writes the saved value back.
			_prevBossAppearUnitEnablesNavMeshComponent = _bossAppearUnit.enablesNavMeshComponent;
			_bossAppearUnit.enablesNavMeshComponent = false;

			if (_setToBossAppearPosition)
			{
				_bossAppearUnit.cachedTransform.position = gameStageManager.bossAppearPosition.position;
				_bossAppearUnit.cachedTransform.forward = gameStageManager.bossAppearPosition.TransformDirection(Vector3.forward);
			}
			
			// Scale is forced to one, and buryOnDead is turned off for this unit.
			_bossAppearUnit.cachedTransform.localScale = Vector3.one;
			_bossAppearUnit.buryOnDead = false;

			// NGUI Frame Rate Control
			_LimitFrameRateSettings();
		}
		else
		{
			// Without a camera-clip boss the sequence uses a fixed 4 s; each enemy is set from the
			// saved position and scale arrays and faces the start waypoint at its own height.
			appearTime = 4f;

			Transform targetUnitTransform = null; // default main boss

			for (int i = 0, cnt = otherParty.Count; i < cnt; ++i)
			{
				otherParty[i].cachedTransform.localPosition = _enemyPositions[i];
				otherParty[i].cachedTransform.localScale = _enemyScales[i];

				var dest = new Vector3(wpStart.x, otherParty[i].cachedTransform.position.y, wpStart.z);

				var dir = dest - otherParty[i].cachedTransform.position;
				dir.Normalize();
				otherParty[i].cachedTransform.localRotation = Quaternion.LookRotation(dir);

				// The camera target starts as the first enemy and is replaced by every later Boss
				// or Raid. For [Normal, Boss, Normal] it is the Boss, for [Normal, Normal] it is
				// the first enemy, and for [Boss, Raid] it is the Raid.
				if (targetUnitTransform == null || otherParty[i].npcType == CytaTec.NPCType.Boss ||
					otherParty[i].npcType == CytaTec.NPCType.Raid)
				{
					targetUnitTransform = otherParty[i].cachedTransform;
				}
			}

			if (targetUnitTransform != null)
			{
				// The target takes the chosen unit's local position and faces opposite to that
				// unit's forward.
				gameDirector.cameraMove.target.localPosition = targetUnitTransform.localPosition;
				gameDirector.cameraMove.target.localRotation = Quaternion.LookRotation(-targetUnitTransform.forward);
			}

			mainCamAnim.Play(animNameAppearDefault);	// 줌 인
		}

		// Appear clips play once on every enemy that has one, but only when a camera-clip boss
		// exists.
		if (_bossAppearUnit != null)
		{
			foreach (var enemy in otherParty)
			{	
				if (enemy.animator.HasAnimationClip(animNameAppear))
				{
					enemy.animator.PlayAnimation(animNameAppear, WrapMode.Once, true, true);
				}
			}
		}
		
		// Pressing the skip button calls SkipBossAppearAction, which acts only while the boss
		// round is on and the party is not yet in the battlefield.
		_ShowSkipButton(() =>
		{
			SkipBossAppearAction();
		});

		// The hook runs before the first wait and gets null when no enemy had a camera clip.
		_OnBossStageActionStart(_bossAppearUnit);

		// Waits are split around the splash. With a boss whose clip is 5 s long, the waits are 3 s
		// and 1.5 s, 4.5 s in all; without one they are 1.2 s and 2.4 s, 3.6 s in all.
		if (_bossAppearUnit != null)
			yield return new WaitForSeconds(appearTime * 0.6f);
		else
			yield return new WaitForSeconds(appearTime * 0.3f);

		var bossName = string.Empty;
		GameObject bossAniPrefab = null;

		// The splash prefab is chosen by mode: Raid always uses one fixed prefab, and other modes
		// build the path from the boss infoId. A failed load leaves no splash.
		if (_bossAppearUnit != null && !_isBossSkip)
		{
			if (gameController.gameMode == GameMode.Raid)
			{
				bossName = "Raid_Boss_01_Ani";
				bossAniPrefab = EvriViaResourceManager.Load<GameObject>(string.Format("UI/Raid/{0}", bossName));
			}
			else
			{
				// Example: infoId 301 loads "UI/BossAni/Boss_301_Ani".
				bossName = string.Format("Boss_{0}_Ani", _bossAppearUnit.infoId);
				bossAniPrefab = EvriViaResourceManager.Load<GameObject>(string.Format("UI/BossAni/{0}", bossName));
			}

			if (bossAniPrefab != null)
			{
				// The splash is parented under the first UIRoot, and _MoveToBattleField destroys
				// it.
				_bossNameSplash = NGUITools.AddChild(UIRoot.list[0].gameObject, bossAniPrefab);
			}
		}

		if (_bossAppearUnit != null)
			yield return new WaitForSeconds(appearTime * 0.3f);
		else
			yield return new WaitForSeconds(appearTime * 0.6f);
		
		// 보스 출현, 스킵 종료
		if (!gamePlayManager.inBattleField && !_isBossSkip)
		{
			// This normal ending runs only when neither a skip nor a battlefield move happened
			// during the waits. It hides the skip button, fades out over 0.5 s and then calls
			// _OnBossStageActionEnd(false).
			if (_objSkip != null)
			{
				_objSkip.SetActive(false);
			}
			
			GlobalFunc.GetInstance().CameraFadeOut(0.5f, 0f, () =>
			{
				_OnBossStageActionEnd(false);
			});
			
			if (_bossAppearUnit != null)
			{
				// 칸용 보스 예외처리
				if (_bossAppearUnit.name.Contains("Khan("))
				{
					// For a boss whose name contains "Khan(", its position is reset and enemy
					// entries 0 to 2 are overwritten, so the later battlefield placement uses
					// these values; the arrays need at least three entries.
					var bossKhan = _bossAppearUnit.gameObject.GetComponent<EvriViaBossKhan>();
					bossKhan.PositionReset();

					_enemyScales[0] = Vector3.one * 0.7f;
					_enemyPositions[0] = new Vector3(11.5f, -10f, -3f);
					_enemyPositions[1] = _enemyPositions[2] = Vector3.zero;
				}
				// The nav-mesh flag saved at the start is restored and the boss reference is
				// released.
				_bossAppearUnit.enablesNavMeshComponent = _prevBossAppearUnitEnablesNavMeshComponent;
				_bossAppearUnit = null;	
			}
		}
	}

	/// <summary>
	/// Waits the given delay and then shows the named effect on the unit, but only if the party has
	/// not entered the battlefield meanwhile.
	/// </summary>
	private IEnumerator _BossAppearEffect(EvriViaUnit unit, string effectName, float delay, float duration)
	{
		yield return new WaitForSeconds(delay);

		// After a battlefield move during the delay, nothing is shown.
		if (!gamePlayManager.inBattleField)
		{
			unit.ShowEffect(
				effectName,
				null,
				duration,
				1f,
				"Effect",
				0,
				true,
				false,
				false
			);
		}
	}

	/// <summary>
	/// Must run before _LimitFrameRateSettings, or the limited values would be saved instead.
	/// </summary>
	private void _SaveFrameRateSettings()
	{
		_vSyncCount = QualitySettings.vSyncCount;
		_targetFrameRate = Application.targetFrameRate;
	}

	/// <summary>
	/// In Unity, targetFrameRate is ignored while vSyncCount is above zero, so vSync is turned off
	/// first to make the 30 fps cap take effect.
	/// </summary>
	private void _LimitFrameRateSettings()
	{
		// NGUI FrameRate Hack
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 30;
	}

	/// <summary>
	/// Writes back the values captured by _SaveFrameRateSettings; it is called only after a boss
	/// sequence has saved them.
	/// </summary>
	private void _RevertFrameRateSettings()
	{
		// NGUI FrameRate Hack
		QualitySettings.vSyncCount = _vSyncCount;
		Application.targetFrameRate = _targetFrameRate;
	}

	/// <summary>
	/// Moves into battle. The first part always restores what the boss sequence changed (frame
	/// rate, map transform, wall, camera animation, splash). The rest runs only once per entry,
	/// placing heroes and enemies, tweening the camera from the first hero to the battle position
	/// and enabling camera control before _OnMoveToBattleFieldEnd.
	/// </summary>
	private IEnumerator _MoveToBattleField()
	{
		// The frame rate is restored only if a boss sequence ran, since only that path saved it.
		if (isPlayingBossStageAction)
		{
			_RevertFrameRateSettings();
			isPlayingBossStageAction = false;
		}

		// The flag is cleared before the map is restored, so a second call does not write the
		// saved transform again.
		if (_changedMapObjectTf)
		{
			_changedMapObjectTf = false;

			// NOTE: 보스웨이브 이전시 맵 오브젝트 옮겼던 것 다시 갖고오기	
			gameStageManager.mapObject.transform.position = _prevMapObjectPos;
			gameStageManager.mapObject.transform.rotation = _prevMapObjectRot;
		}

		// 보스출현 연출에 집중
		if (gameStageManager.mapObject != null && gameStageManager.mapObject.name.StartsWith("St03_HolyGalatea"))
		{
			Transform wallFront = gameStageManager.mapObject.transform.Find("02_DFOBJ/wallfront");
			if(wallFront != null)
				wallFront.gameObject.SetActive(false);
		}

		var mainCamAnim = gameDirector.mainCamera.gameObject.GetComponent<Animation>();
		if (mainCamAnim == null)
		{
			// not found
			mainCamAnim = gameDirector.mainCamera.gameObject.AddComponent<Animation>();
		}

		// The boss camera clip moved the camera's local transform; stopping it and zeroing
		// position and rotation hands the camera back to cameraMove.
		mainCamAnim.Stop();
		
		gameDirector.mainCamera.transform.localPosition = Vector3.zero;
		gameDirector.mainCamera.transform.localRotation = Quaternion.identity;
        
		gameDirector.cameraMove.SetPlayEvent(false);
		gameDirector.cameraMove.zoomValue = 1.0f;

		if (_bossNameSplash != null)
		{
			Destroy(_bossNameSplash);
			_bossNameSplash = null;
		}

		// The restore steps above run on every call, but the entry into battle runs only once
		// while inBattleField is already true.
		if (gamePlayManager.inBattleField)
		{
			yield break;
		}

		gamePlayManager.inBattleField = true;

		_OnMoveToBattleFieldStart();

		#region [전투 시작] 애니메이션 준비 - 영웅
		// On first play a pooled "Eff_run" effect is spawned and parented to each living hero. On
		// later entries the existing one is found by that name and its particles are stopped,
		// cleared and restarted.
		if (!gamePlayManager.isPlaying)
		{
			// for first play
			var goRunDust = EvriViaResourceManager.Load<GameObject>("Eff_run");
			foreach (EvriViaUnit hero in myParty.members)
			{
				if (hero.isAlive)
				{
					var dustTf = effectPool.Spawn(goRunDust.transform, hero.cachedTransform.position, Quaternion.identity);
					dustTf.name = "Eff_run";
					dustTf.parent = hero.cachedTransform;
					dustTf.localPosition = Vector3.zero;
				}
			}
		}
		else
		{
			// not first play
			foreach (EvriViaUnit hero in myParty.members)
			{
				if (hero.isAlive)
				{
					// Find works only because the spawned effect was renamed to exactly "Eff_run"
					// when it was created.
					var dustTf = hero.cachedTransform.Find("Eff_run");
					if (dustTf != null)
					{
						var ps = dustTf.GetComponentInChildren<ParticleSystem>();
						if (ps != null)
						{
							ps.Stop(true);
							ps.Clear(true);
							ps.SetParticles(new ParticleSystem.Particle[0], 0); // remove all particles
							ps.Play(true);
						}
					}
				}
			}
		}
		#endregion

		#region [전투 시작] 애니메이션 준비 - 적
		foreach (EvriViaUnit enemy in otherParty)
		{
			// Every enemy, living or not, is put into the looping "idle_01" animation.
			enemy.animator.PlayAnimation("idle_01", WrapMode.Loop, false, true);
		}
		#endregion

		#region [전투 시작] 테스트
		var wp2 = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_TWO);
		var wp1 = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_ONE);
		var wpStart = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_START);

		// 첫 라운드가 아닐 때, 시작 지점이 wp1이다
		bool moveFromWp1 = ((gamePlayManager.currentRound == 1) && (gamePlayManager.totalRound > 1));

		// Same start rule as the boss sequence: wp1 only for round 1 of a multi-round stage,
		// otherwise the start waypoint.
		var direction = (wp2 - (moveFromWp1 ? wp1 : wpStart)).normalized;

		int enemyCnt = otherParty.Count;

		for (int i = 0; i < enemyCnt; i++)
		{
			var enemyUnit = otherParty[i];
			var enemyUnitTf = otherParty[i].cachedTransform;

			// Only in a boss round are living enemies set from the saved position and scale
			// arrays, turned toward the start waypoint at their own height, and cleared of
			// effects.
			if (enemyUnit.isAlive && gamePlayManager.isBossRound)
			{
				enemyUnitTf.localPosition = _enemyPositions[i];
				enemyUnitTf.localScale = _enemyScales[i];

				enemyUnitTf.LookAt(new Vector3(wpStart.x, enemyUnitTf.position.y, wpStart.z));

				enemyUnit.HideAllEffects();
			}
		}

		var camAnim = gameDirector.mainCamera.GetComponent<Animation>();
		if (camAnim != null)
		{
			camAnim.Stop();
		}

		// 카메라 설정
		gameDirector.SetCameraStartBattle();
		gameDirector.SetCameraMoveEnable(false);
		// The camera starts at distance 18 and the flow tween below moves it to camBattleDist.
		gameDirector.SetCameraDistance(18.0f);	// 이게 과연 camStartDist를 오버라이딩 할지...

		// The very high animationSpeed holds only while the tween runs; it drops to 0.5 when
		// camera control is enabled again.
		gameDirector.cameraMove.animationSpeed = 10000f;	// Go Tween 갈아 엎을 것이니 상관없네

		GlobalFunc.GetInstance().CameraFadeIn(0.8f, 0f, null);

		Transform firstHero = null;

		for (int i = 0, heroIdx = 0; i < myParty.Count; i++)
		{
			var unit = myParty[i];
			if (unit.isAlive)
			{
				if (heroIdx == 0)
				{
					firstHero = unit.cachedTransform;
				}

				// !NOTE: 아셔갤 너무 화면에 꽉차서 이동 처리 예외 추가
				bool heroVsDeatthul = (Global.gameMode == GameMode.Raid) && (otherParty.Count > 0) && otherParty[0].name.ToLower().Contains("agnios");
				if (!heroVsDeatthul)
				{
					var pos = gameStageManager.GetPlayerPosition(moveFromWp1 ? wp1 : wpStart, direction, Global.partyFormationId, heroIdx);
					unit.cachedTransform.position = new Vector3(pos.x, 0.05f, pos.z);
					unit.cachedTransform.LookAt(wp2, Vector3.up);
				}
				
				var dest = gameStageManager.GetPlayerPosition(wp2, direction, Global.partyFormationId, heroIdx++);
				unit.Move(dest, false);
			}
		}

		// From wp1 the distance tween starts after 0.5 s and the sequence waits 1.5 s; from the
		// start waypoint these become 1.0 s and 2.5 s.
		float camMoveDelayTime = 0.5f;
		float camMoveWaitTime = 1.5f;

		if (!moveFromWp1)
		{
			camMoveDelayTime = 1.0f;
			camMoveWaitTime = 2.5f;
		}

		if (firstHero != null)
		{
			var firstHeroPos = firstHero.position;
			firstHeroPos.y = gameStageManager.camBattlePos.y;

			gameDirector.cameraMove.SetTargetPos(firstHeroPos, false);

			// 직선 거리가 페이스 체크 기간을 넘지 않도록 함
			var camBattlePos = gameStageManager.camBattlePos;

			float camMoveSpeed = 8.0f;	// 초당 거리
			// The position tween lasts the distance at 8 units per second, capped at the wait
			// time. Example: 12 units gives 1.5 s; 24 units gives 3 s, capped to 2.5 s or 1.5 s.
			float duration = Mathf.Min(camMoveWaitTime, Vector3.Distance(firstHeroPos, camBattlePos) / camMoveSpeed);

			var tweenConfig1 = new GoTweenConfig();
			tweenConfig1.vector3Prop("position", camBattlePos);
			tweenConfig1.setEaseType(GoEaseType.QuadInOut);
			var tween1 = new GoTween(gameDirector.cameraMove, duration, tweenConfig1);

			var tweenConfig2 = new GoTweenConfig();
			tweenConfig2.floatProp("distance", gameStageManager.camBattleDist);
			tweenConfig2.setEaseType(GoEaseType.QuadInOut);
			var tween2 = new GoTween(gameDirector.cameraMove, 1f, tweenConfig2);

			// In the flow, the position tween starts at time 0 and the 1 s distance tween starts
			// at camMoveDelayTime, for example from 1.0 s to 2.0 s within a 2.5 s wait.
			var tween = new GoTweenFlow();
			tween.insert(0f, tween1);
			tween.insert(camMoveDelayTime, tween2);
			tween.setOnCompleteHandler(tweenComplete =>
			{
				Go.removeTween(_camMoveTween);
				_camMoveTween = null;
			});

			tween.play();

			_camMoveTween = tween;
		}

		// After the wait, any tween still registered is removed, so the camera is never tweened
		// while player control is on.
		yield return new WaitForSeconds(camMoveWaitTime);

		if (_camMoveTween != null)
		{
			Go.removeTween(_camMoveTween);
			_camMoveTween = null;
		}
		#endregion

		// Camera control and normal speed return only after the tween ends; the hook is called
		// last.
		gameDirector.SetCameraMoveEnable(true);
		gameDirector.cameraMove.animationSpeed = 0.5f;

		_OnMoveToBattleFieldEnd();
	}

	/// <summary>
	/// Round transition: cancels hero actions, calls _OnMoveToNextStart, waits 1 s and then the
	/// subclass wait. It then tweens the camera target to the end waypoint, sends every party
	/// member there, waits 1 s and fades out, calling _OnMoveToNextEnd when the fade finishes.
	/// </summary>
	private IEnumerator _MoveToNextActionStart()
	{
		GlobalFunc.GetInstance().CameraFadeInit(0f);
		
		foreach (EvriViaUnit unit in myParty)
		{
			unit.SkillCancel();
			unit.Stop(true);
			unit.isTouchAttack = false;
		}

		_OnMoveToNextStart();

		yield return new WaitForSeconds(1f);
		// The subclass coroutine is awaited in full; the base version ends at once, so only the
		// fixed 1 s wait remains.
		yield return StartCoroutine(_OnMoveToNextWait());

        var wpEnd = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_END);
        var nextPos = wpEnd;
        nextPos.y = gameDirector.cameraMove.position.y;

        // The camera height is kept and the tween lasts distance divided by 8. Example: 16 units
        // takes 2 s, which outlasts the 1 s wait before the fade.
        _camMoveTween = Go.to(gameDirector.cameraMove, Vector3.Distance(gameDirector.cameraMove.position, nextPos) / 8f,
                new GoTweenConfig().vector3Prop("targetPosition", nextPos).setEaseType(GoEaseType.QuadInOut));

		// Move is issued to every party member without an isAlive check.
		foreach (EvriViaUnit unit in myParty)
		{
            unit.Move(wpEnd, false);
		}

		yield return new WaitForSeconds(1f);

        _camMoveTween = null;

		GlobalFunc.GetInstance().CameraFadeOut(0.5f, 0f, () => 
		{
			_OnMoveToNextEnd();
		});

	}

	/// <summary>
	/// Direct entry into battle without the walk-in: it hides the wall, enters battle only once,
	/// spawns dust on first play, puts enemies to idle, then fades in and tweens the camera
	/// distance from 18 to camBattleDist. It calls _OnViewBattleFieldStart at once and
	/// _OnViewBattleFieldEnd after 2.5 s.
	/// </summary>
	private IEnumerator _ViewBattleFieldActionStart()
	{
		if (gameStageManager.mapObject != null && gameStageManager.mapObject.name.StartsWith("St03_HolyGalatea"))
		{
			Transform wallFront = gameStageManager.mapObject.transform.Find("02_DFOBJ/wallfront");
			if(wallFront != null)
				wallFront.gameObject.SetActive(false);
		}

		if (gamePlayManager.inBattleField)
		{
			yield break;
		}

		gamePlayManager.inBattleField = true;

		#region [전투 시작] 애니메이션 준비 - 영웅
		// Unlike _MoveToBattleField, there is no branch here that resets existing dust effects on
		// later plays.
		if (!gamePlayManager.isPlaying)
		{
			// for first play
			var goRunDust = EvriViaResourceManager.Load<GameObject>("Eff_run");
			foreach (EvriViaUnit hero in myParty.members)
			{
				if (hero.isAlive)
				{
					Transform dustTf = effectPool.Spawn(goRunDust.transform, hero.cachedTransform.position, Quaternion.identity);
					dustTf.name = "Eff_run";
					dustTf.parent = hero.cachedTransform;
					dustTf.localPosition = Vector3.zero;
				}
			}
		}
		#endregion

		var camAnim = gameDirector.mainCamera.GetComponent<Animation>();
		if (camAnim != null)
		{
			camAnim.Stop();
		}

		#region [전투 시작] 애니메이션 준비 - 적
		foreach (EvriViaUnit enemy in otherParty)
		{
			enemy.animator.PlayIdleAnimation();
		}
		#endregion
			
		#region last
		GlobalFunc.GetInstance().CameraFadeInit(1f);
		GlobalFunc.GetInstance().CameraFadeIn(0.8f, 0f, null);

		gameController.gameDirector.SetCameraStartBattle();
		// Camera control is enabled before the distance tween, which starts after 0.5 s and lasts
		// 1 s.
		gameController.gameDirector.SetCameraMoveEnable(true);
		gameController.gameDirector.SetCameraDistance(18.0f);
		_camMoveTween = Go.to(gameController.gameDirector.cameraMove, 1f, new GoTweenConfig().setDelay(0.5f).floatProp("distance", gameStageManager.camBattleDist).setEaseType(GoEaseType.QuadInOut));

		_OnViewBattleFieldStart();

		yield return new WaitForSeconds(2.5f);


		_camMoveTween = null;

		_OnViewBattleFieldEnd();
		#endregion
	}

	// Skip Feature
	protected void _ShowSkipButton(System.Action handler)
	{
		// Builds the skip button once and shows it again on later calls, anchoring it to the first
		// UIRoot and replacing its click handler each time.
		if (_objSkip == null)
		{
			var prefab = EvriViaResourceManager.Load<GameObject>("UI/Battle/Obj_Skip");
			if (prefab != null)
			{
				_objSkip = NGUITools.AddChild(UIRoot.list[0].gameObject, prefab);
				if (_objSkip != null)
				{
					// 더 급한 건들이 보여지게
					var widgets = _objSkip.GetComponentsInChildren<UIWidget>();
					// Raising every child widget's depth by 500 draws the button above the other
					// widgets.
					foreach (var widget in widgets)
					{
						widget.depth += 500;
					}
				}
			}
		}
	
		if (_objSkip != null)
		{
			_objSkip.SetActive(true);

			var widget = _objSkip.GetComponent<UIWidget>();
			if (widget != null)
			{
				var trans = UIRoot.list[0].transform;
				
				// In NGUI, relative 1 is the right edge and relative 0 is the bottom. The button
				// spans from 160 to 32 pixels left of the right edge and from 32 to 82 pixels
				// above the bottom, a 128 by 50 box in the bottom-right.
				widget.leftAnchor.target = widget.rightAnchor.target = widget.topAnchor.target = widget.bottomAnchor.target = trans;
				widget.leftAnchor.relative = widget.rightAnchor.relative = 1f;
				widget.topAnchor.relative = widget.bottomAnchor.relative = 0f;
				widget.leftAnchor.absolute = -160;
				widget.rightAnchor.absolute = -32;
				widget.topAnchor.absolute = 82;
				widget.bottomAnchor.absolute = 32;
			}

			// onClick is replaced rather than added to, so only the latest handler runs; a null
			// handler makes a click do nothing.
			UIEventListener.Get(_objSkip).onClick = delegate(GameObject go)
			{
				if (handler != null)
				{
					handler();
				}
			};
		}
	}

	/// <summary>
	/// The button object is kept and only deactivated, so the next _ShowSkipButton reuses it.
	/// </summary>
	protected void _HideSkipButton()
	{
		if (_objSkip != null)
			_objSkip.SetActive(false);
	}

	/// <summary>
	/// Acts once per boss sequence, only in a boss round before entering the battlefield. It stops
	/// sound effects, hides the button, fades out and calls _OnBossStageActionEnd(true), and
	/// restores the boss nav-mesh flag. The running boss coroutine then sees _isBossSkip and skips
	/// its splash and its own ending.
	/// </summary>
	protected void SkipBossAppearAction()
	{
		if (gamePlayManager.isBossRound && !gamePlayManager.inBattleField && !_isBossSkip)
		{
			_isBossSkip = true;

			SoundManager.StopSFX();

			_HideSkipButton();
			
			GlobalFunc.GetInstance().CameraFadeOut(0.5f, 0f, () =>
			{
				_OnBossStageActionEnd(true);
			});			

			if( _bossAppearUnit != null )
			{
				_bossAppearUnit.enablesNavMeshComponent = _prevBossAppearUnitEnablesNavMeshComponent;
				_bossAppearUnit = null;	
			}
		}
	}
	#endregion

	#region * virtual methods
	/// <summary>
	/// The base hooks do nothing; each sequence calls them at fixed points and does not wait for
	/// them, except _OnMoveToNextWait.
	/// </summary>
	protected virtual void _OnStageEnterActionEnd()
	{

	}
	
	protected virtual void _OnBossStageActionStart(EvriViaUnit appearUnit)
	{
		
	}

	protected virtual void _OnBossStageActionEnd(bool skip)
	{
		
	}

	protected virtual void _OnMoveToBattleFieldStart()
	{
		
	}
	
	protected virtual void _OnMoveToBattleFieldEnd()
	{
		
	}
	
	protected virtual void _OnMoveToNextStart()
	{
		
	}
	
	/// <summary>
	/// Awaited by _MoveToNextActionStart; a subclass override can hold the round transition until
	/// its own coroutine ends.
	/// </summary>
	protected virtual IEnumerator _OnMoveToNextWait()
	{
		yield break;
	}
	
	protected virtual void _OnMoveToNextEnd()
	{
		
	}
	
	protected virtual void _OnViewBattleFieldStart()
	{
		
	}
	
	protected virtual void _OnViewBattleFieldEnd()
	{
		
	}
	#endregion

	#region * protected components for frequently use

	/// <summary>
	/// All the other manager properties go through this one, so they stay null while sharedInstance
	/// is null and are retried on the next read.
	/// </summary>
	protected EvriViaController gameController
	{
		get
		{
			if (_gameController == null)
			{
				_gameController = EvriViaController.sharedInstance;
			}
			return _gameController;
		}
	}

	/// <summary>
	/// Cached only when non-null, so a missing play manager is looked up again on each access.
	/// </summary>
	protected EvriViaPlayManager gamePlayManager
	{
		get
		{
			if (_gamePlayManager == null && gameController != null)
			{
				_gamePlayManager = gameController.playManager;
			}
			return _gamePlayManager;
		}
	}

	protected EvriViaBattleUIManager gameBattleUIManager
	{
		get
		{
			if (_gameBattleUIManager == null && gameController != null)
			{
				_gameBattleUIManager = gameController.battleUIManager;
			}
			
			return _gameBattleUIManager;
		}
	}

	protected EvriViaStageManager gameStageManager
	{
		get
		{
			if (_gameStageManager == null && gameController != null)
			{
				_gameStageManager = gameController.stageManager;
			}
			
			return _gameStageManager;
		}
	}

	protected EvriViaDirector gameDirector
	{
		get
		{
			if (_gameDirector == null && gameController != null)
			{
				_gameDirector = gameController.gameDirector;
			}
			
			return _gameDirector;
		}
	}
	
	protected TriggerManager gameTriggerManager
	{
		get
		{
			if (_gameTriggerManager == null && gameController != null)
			{
				_gameTriggerManager = gameController.GetTriggerManager();
			}
			
			return _gameTriggerManager;
		}
	}

	protected EvriViaAggroManager gameAggroManager
	{
		get
		{
			if (_gameAggroManager == null && gameController != null)
			{
				_gameAggroManager = gameController.aggroManager;
			}
			
			return _gameAggroManager;
		}
	}

	/// <summary>
	/// The "as" cast gives null when the play manager's party is not an EvriViaParty; the cache
	/// then stays empty and the lookup repeats.
	/// </summary>
	protected EvriViaParty myParty
	{
		get
		{
			if (_myParty == null)
			{
				var playManager = gamePlayManager;
				if (playManager != null)
				{
					_myParty = playManager.myParty as EvriViaParty;
				}
			}

			return _myParty;
		}
	}

	protected EvriViaParty otherParty
	{
		get
		{
			if (_otherParty == null)
			{
				var playManager = gamePlayManager;
				if (playManager != null)
				{
					_otherParty = playManager.otherParty as EvriViaParty;
				}
			}

			return _otherParty;
		}
	}

	#endregion

	#region * public methods

	#region create unit

	/// <summary>
	/// Builds a hero or NPC through EvriViaObjectMaker and registers it through _SetupUnit; when
	/// the maker returns null, null is returned and nothing is registered.
	/// </summary>
	public EvriViaUnit CreateUnit(UdUnit udUnit, EvriViaParty.Type partyType = EvriViaParty.Type.My)
	{
		var unit = EvriViaObjectMaker.MakeHeroUnit(udUnit, null);
		_SetupUnit(unit, partyType);

		return unit;
	}

	public EvriViaUnit CreateUnit(GdNpc gdNpc, int level, EvriViaParty.Type partyType = EvriViaParty.Type.Other)
	{
		var unit = EvriViaObjectMaker.MakeNPCUnit(gdNpc, level);
		_SetupUnit(unit, partyType);

		return unit;
	}

	/// <summary>
	/// Chooses the builder by table type. Npc rows are looked up with seq cast to int, and any
	/// other table type returns null.
	/// </summary>
	public EvriViaUnit CreateUnit(CytaTec.TableType tableType, long seq, int level, EvriViaParty.Type partyType)
	{
		if (tableType == CytaTec.TableType.Unit) 
		{
			var udUnit = DataManager.instance.GetUdUnit(seq);
			return CreateUnit(udUnit, partyType);
		}
		else if (tableType == CytaTec.TableType.Npc)
		{
			var npcUnit = DataManager.instance.GdNpcInfo[(int)seq];
			return CreateUnit(npcUnit, level, partyType);
		}

		return null;
	}

	/// <summary>
	/// The handler runs after _SetupUnit inside the maker's callback and receives the unit as
	/// given, so a null unit reaches the handler unregistered.
	/// </summary>
	public void CreateUnitAsync(UdUnit udUnit, EvriViaParty.Type partyType = EvriViaParty.Type.My, System.Action<EvriViaUnit> handler = null)
	{
		EvriViaObjectMaker.MakeHeroUnitAsync(udUnit, (EvriViaUnit unit) =>
		{
			_SetupUnit(unit, partyType);

			if(handler != null)
			{
				handler(unit);
			}

		});
	}

	public void CreateUnitAsync(GdNpc gdNpc, int level, EvriViaParty.Type partyType = EvriViaParty.Type.Other, System.Action<EvriViaUnit> handler = null)
	{
		EvriViaObjectMaker.MakeNPCUnitAsync(gdNpc, level, (EvriViaUnit unit) =>
		{
			_SetupUnit(unit, partyType);

			if(handler != null)
			{
				handler(unit);
			}
		});
	}

	/// <summary>
	/// For a table type other than Unit or Npc, nothing is built and the handler is never invoked.
	/// </summary>
	public void CreateUnitAsync(CytaTec.TableType tableType, long seq, int level, EvriViaParty.Type partyType, System.Action<EvriViaUnit> handler)
	{
		if (tableType == CytaTec.TableType.Unit) 
		{
			var udUnit = DataManager.instance.GetUdUnit(seq);
			CreateUnitAsync(udUnit, partyType, handler);
		}
		else if (tableType == CytaTec.TableType.Npc)
		{
			var npcUnit = DataManager.instance.GdNpcInfo[(int)seq];
			CreateUnitAsync(npcUnit, level, partyType, handler);
		}
	}

	/// <summary>
	/// Adds the unit to its party, counts it and subscribes the die and revive events. A unit
	/// created during battle also gets its runes, a refreshed state HUD and an aggro entry. Party
	/// types other than My and Other get no counts or events.
	/// </summary>
	private void _SetupUnit(EvriViaUnit unit, EvriViaParty.Type partyType)
	{
		if (unit == null )
		{
			return;
		}

		AddUnit(unit, partyType);
		
		// set event for dump
		if (partyType == EvriViaParty.Type.My)
		{
			// heroCount and enemyCount grow on every call, with no duplicate check.
			gamePlayManager.heroCount++;
			
			unit.onDie += OnHeroUnitDie;
			unit.onRevive += OnHeroUnitRevive;
		}
		else if (partyType == EvriViaParty.Type.Other)
		{
			gamePlayManager.enemyCount++;
			
			unit.onDie += OnEnemyUnitDie;
			unit.onRevive += OnEnemyUnitRevive;
		}

		// game 에 등록하는 과정이 필요함
		if (gamePlayManager.inBattle)
		{
			// Only units added while inBattle need this; units present at battle start get their
			// runes from BattleStart.
			ShowUnitRunes(unit, partyType);
			_gameBattleUIManager.InitUnitStateHUD();

			gameAggroManager.AddUnit(unit);
		}
	}

	#endregion

	public void OnDestroy()
	{
		
	}

	/// <summary>
	/// Pools, the camera target and the default camera are set only on round 1. Every round
	/// disables camera movement and resets the fade, so a sequence must enable the camera again.
	/// </summary>
	public virtual void Init()
	{
		// for quest
		stageId = 1;

		// objectPool 생성
		if (gamePlayManager.currentRound == 1)
		{
			// Pools are created on round 1 only, so later rounds keep using the pools made then.
			objectPool = PoolManager.Pools.Create("Objects");
			effectPool = PoolManager.Pools.Create("Effects");

			// camera target
			gameDirector.cameraMove.SetTarget(gameController.transform);
			gameDirector.cameraMove.enabled = false;
		}

		// 카메라 셋업
		if (gamePlayManager.currentRound == 1)
		{
			gameDirector.SetCameraDefault();
		}

		// 카메라 이동 막기
		gameDirector.SetCameraMoveEnable(false);

		// The fade is reset to full; each sequence then chooses its own fade-in.
		GlobalFunc.GetInstance().CameraFadeInit(1f);
	}
	
	public virtual void StartRoundCheck()
	{
		
	}

	public virtual void Win()
	{
		// block control
		isWin = true;
	}

	/// <summary>
	/// Stops the fight in place: when any hero is alive, living heroes cancel skills and stop, and
	/// every living unit on both sides is force-moved to its own position.
	/// </summary>
	public virtual void Lose()
	{
		isWin = false;

		// When the whole party is dead, nothing here moves; only isWin changes.
		if (myParty.isAlive)
		{
			for (int i = 0; i < myParty.Count; i++)
			{
				var unit = myParty[i];
				if (unit.isAlive)
				{
					unit.SkillCancel();
					unit.Stop(true);
					// ForceMove to the unit's current position with 0 holds it where it stands.
					unit.ForceMove(unit.cachedTransform.position, 0f, true);
				}
            }

			for (int i = 0; i < otherParty.Count; i++)
			{
				var unit = otherParty[i];
				if (unit.isAlive)
				{
					unit.ForceMove(unit.cachedTransform.position, 0f, true);
				}
			}
		}
	}
    
	public virtual void Reset()
	{
		
	}
	
	public virtual void TimeOver()
	{
		
	}

	/// <summary>
	/// Resumes a battle: sets the play flags, regenerates heroes with 0 and shows runes. Living
	/// enemies that count toward clearing are added to the clear condition again, then the round
	/// display and the round check run.
	/// </summary>
	public virtual void Continue()
	{
		gamePlayManager.isPlaying = true;
		gamePlayManager.inBattle = true;
		gamePlayManager.isTimerOn = true;
		
		{ // show unit runes
			foreach (var unit in myParty)
			{
				// Every hero is handled here, living or not; dead heroes also get Regen(0) and
				// runes.
				unit.Regen(0f);
				ShowUnitRunes(unit, EvriViaParty.Type.My);
			}
			foreach (var unit in otherParty)
			{
				if (unit.isAlive && unit.containClearCondition)
				{
					gamePlayManager.AddClearConditionUnits(unit);
				}
				ShowUnitRunes(unit, EvriViaParty.Type.Other);
			}
		}
        
		StartRound();
		StartRoundCheck();
	}
	
	/// <summary>
	/// 유닛을 파티에 추가, 타입에 따라 마름모에 추가한다
	/// </summary>
	public void AddUnit(EvriViaUnit unit, EvriViaParty.Type partyType, bool containClearCondition = true)
	{
		// Hero units never count toward the clear condition and are added to playerUnits at most
		// once. Enemy units take containClearCondition from the argument (default true) and are
		// added to the clear-condition set without a duplicate check.
		if (unit != null)
		{
			// damage effect: party type이 Other일 때, damage-effect color = white
			Color effectColor = Color.white;

			if (partyType == EvriViaParty.Type.My)
			{
				unit.party = myParty;
				unit.cachedGameObject.layer = LAYER_ID_PLAYER;
				unit.tag = "Player";

				effectColor = new Color(0.5f, 0f, 0f);	// 50% red
				unit.containClearCondition = false;

				// The Contains check keeps a unit from being listed twice when AddUnit runs again
				// for the same hero.
				if (!gamePlayManager.playerUnits.Contains(unit))
				{
					gamePlayManager.playerUnits.Add(unit);
				}
			}
			else if (partyType == EvriViaParty.Type.Other)
			{
				unit.party = otherParty;
				unit.cachedGameObject.layer = LAYER_ID_ENEMY;
				unit.tag = "Enemy";
				
				effectColor = Color.white;
				unit.containClearCondition = containClearCondition;

				if (unit.containClearCondition)
				{
					gamePlayManager.AddClearConditionUnits(unit);
				}
			}

			// Aggro is set up for every party type; afterwards the damage effect is reused or
			// added, its color set and then refreshed.
			unit.aggro.Init(unit);

			// An existing damage effect is reused; heroes flash dark red and enemies flash white.
			var damageEffect = unit.GetComponent<EvriViaUnitDamageEffect>();
			if (damageEffect == null)
			{
				damageEffect = unit.cachedGameObject.AddComponent<EvriViaUnitDamageEffect>();
			}
			damageEffect.enabled = true;
			damageEffect.effectColor = effectColor;
			damageEffect.Refresh();

			// add trigger
			foreach (var pair in unit.skillDict)
			{
				// Each skillDict entry passes its key as the skill id and its value as the second
				// argument, the same order AddWeaponSkillTrigger uses for the skill level.
				gameTriggerManager.AddSkillTrigger(pair.Key, pair.Value, unit.id);
			}

			// equip 인챈트
			var weapon01 = DataManager.instance.GetUdEquipOfUnit(unit.unitSeq, UdEquipDummyType.MainWeapon);
			// The four equipment slots are read by unitSeq for every party type, each giving two
			// special attributes; attributes whose skill id is 0 add nothing.
			var weapon02 = DataManager.instance.GetUdEquipOfUnit(unit.unitSeq, UdEquipDummyType.SubWeapon);

			var protect01 = DataManager.instance.GetUdEquipOfUnit(unit.unitSeq, UdEquipDummyType.Protective1);
			var protect02 = DataManager.instance.GetUdEquipOfUnit(unit.unitSeq, UdEquipDummyType.Protective2);

			// 1. main weapon
			AddWeaponSkillTrigger(weapon01.special01Id, unit.id, weapon01.equipLevel);
			AddWeaponSkillTrigger(weapon01.special02Id, unit.id, weapon01.equipLevel);

			// 2. sub weapon
			AddWeaponSkillTrigger(weapon02.special01Id, unit.id, weapon02.equipLevel);
			AddWeaponSkillTrigger(weapon02.special02Id, unit.id, weapon02.equipLevel);

			// 3. armor1
			AddWeaponSkillTrigger(protect01.special01Id, unit.id, protect01.equipLevel);
			AddWeaponSkillTrigger(protect01.special02Id, unit.id, protect01.equipLevel);

			// 4. armor2
			AddWeaponSkillTrigger(protect02.special01Id, unit.id, protect02.equipLevel);
			AddWeaponSkillTrigger(protect02.special02Id, unit.id, protect02.equipLevel);

			gameBattleUIManager.AddDelegate(unit);
		}
	}

	/// <summary>
	/// Builds the friend's hero and places it in the party, then applies formation buffs, adjusts
	/// counts and reports the slot to the controller. idx stays -1 and null is returned when the
	/// friend's unitSeq is 0.
	/// </summary>
	public EvriViaUnit AddFriendUnit(out int idx)
	{
		idx = -1;
		var udUnit = Global.battleFriend.unit;
		// A unitSeq of 0 returns before any counters change.
		if (udUnit.unitSeq == 0)
		{
			return null;
		}

		var unit = EvriViaObjectMaker.MakeHeroUnit(udUnit, null);
		EvriViaUnit prevHero = null;
		if (unit != null)
		{
			// set event for dump
			unit.onDie += OnHeroUnitDie;
			unit.onRevive += OnHeroUnitRevive;

			// The first dead hero within the first heroCount slots is taken as the one to replace.
			for (int i = 0; i < gamePlayManager.heroCount; i++)
			{
				if (!myParty[i].isAlive)
				{
					prevHero = myParty[i];
					idx = i;
					break;
				}
			}

			// 가장 앞에 아무도 없는 경우만 남게 됨
			if (gamePlayManager.heroCount < 4)
			{
				// With fewer than four heroes the found dead hero is ignored and the friend takes
				// the next free index. Example: heroCount 3 gives idx 3 and no replacement;
				// heroCount 4 with slot 2 dead gives idx 2 and replaces that hero.
				prevHero = null;
				idx = gamePlayManager.heroCount;
			}

			unit.cachedGameObject.layer = LAYER_ID_PLAYER;

			ShowUnitRunes(unit, EvriViaParty.Type.My);

			// SetPosition
			var wpStart = gameStageManager.GetStartPoint(0);
			var wp1 = gameStageManager.GetStartPoint(1);

			var direction = (wp1 - wpStart).normalized;

			// The friend is placed from start points 0 and 1 using its slot index.
			unit.cachedTransform.position = gameStageManager.GetPlayerPosition(wpStart, direction, Global.partyFormationId, idx);

			// The replaced hero loses its skill triggers and its melee and range entries, and is
			// detached from the party; the friend takes its member slot, or is appended if the
			// party is shorter.
			if (prevHero != null)
			{
				gameTriggerManager.RemoveSkillUnit(prevHero.id);
				gamePlayManager.meleeHeros.Remove(prevHero);
				gamePlayManager.rangeHeros.Remove(prevHero);

				// unit 정보는 지워지지 않으므로, change해주어야 한다.
				if (myParty.Count > idx)
				{
					// Only when a dead hero is replaced does this method write the friend into
					// myParty.members.
					myParty.members[idx] = unit;
				}
				else
				{
					myParty.AddUnit(unit);
				}
                
				prevHero.party = null;
			}

			unit.party = myParty;
			unit.cachedGameObject.layer = LAYER_ID_PLAYER;
			unit.tag = "Player";

			// add play unit for hose-cancel
			if (!gamePlayManager.playerUnits.Contains(unit))
			{
				gamePlayManager.playerUnits.Add(unit);
			}

			var damageEffect = unit.GetComponent<EvriViaUnitDamageEffect>();
			if (damageEffect == null)
			{
				damageEffect = unit.cachedGameObject.AddComponent<EvriViaUnitDamageEffect>();
			}
			damageEffect.enabled = true;
			damageEffect.effectColor = new Color(0.5f, 0f, 0f);
			damageEffect.Refresh();

			// add trigger
			foreach (var pair in unit.skillDict)
			{
				gameTriggerManager.AddSkillTrigger(pair.Key, pair.Value, unit.id);
			}

			// equip 인챈트
			if (Global.battleFriend.equips != null)
			{
				// Each friend equip adds its two attribute triggers. Visible main or sub weapons,
				// with showType above 0 and allowed by the unit data, rebuild the mesh under the
				// "Right" or "Left" child.
				var isInit = false;
				foreach (UdEquip equip in Global.battleFriend.equips)
				{
					AddWeaponSkillTrigger(equip.special01Id, unit.id, equip.equipLevel);
					AddWeaponSkillTrigger(equip.special02Id, unit.id, equip.equipLevel);

					// 친구 보유 무기에 대해 HUD 표시
					var gdUnit = udUnit.gdUnit;
					var gdEquip = DataManager.instance.GdEquipInfo[equip.equipId];
					// Equips with id 0 or showType 0 still add triggers but change no mesh.
					if (gdEquip.id > 0 && gdEquip.showType > 0)			// showType이 0이면 보여주지 않는다
					{
						if (gdUnit.isShowMainWeapon && equip.dummyType == (int)UdEquipDummyType.MainWeapon)
						{
							var meshObj = unit.cachedTransform.Find("Right");

							EvriViaObjectMaker.CleanEquipment(meshObj);
							EvriViaObjectMaker.MakeEquipment(equip, meshObj);

							isInit = true;
						}
						else if (gdUnit.isShowSubWeapon && equip.dummyType == (int)UdEquipDummyType.SubWeapon)
						{
							var meshObj = unit.cachedTransform.Find("Left");

							EvriViaObjectMaker.CleanEquipment(meshObj);
							EvriViaObjectMaker.MakeEquipment(equip, meshObj);

							isInit = true;
						}
					}
				}

				// Attack effects are set up again only if at least one weapon mesh was rebuilt.
				if (isInit)
				{
					EvriViaObjectMaker.SetUnitLDAttackEffects(unit, false);
				}
			}

			gameBattleUIManager.AddDelegate(unit);
		}

		// formation 체크
		if (unit != null)
		{
			// Formation buffs use the default formation for this single unit, so its slot is taken
			// from the first slot type.
			AddFormationBuffs(new[] { unit.unitSeq }, new List<EvriViaUnit>(){ unit });
		}

		// 카운트만 증가 (프리뷰 될때 카운트는 추가됨)
		if (gamePlayManager.heroCount == 4)
		{
            // With four heroes the friend fills a dead slot, so the dead count drops; otherwise
            // the hero count grows. These updates and the controller call below also run when the
            // maker returned null.
            gamePlayManager.heroDeadCount--;
		}
		else
		{
            gamePlayManager.heroCount++;
		}

		// The controller receives the slot index, which may still be -1.
		gameController.OnAddFriendUnit(unit, idx);

		return unit;
	}

	/// <summary>
	/// 스킬 아이디와 레벨을 통해 유닛에 스킬 트리거를 할당한다
	/// </summary>
	public void AddWeaponSkillTrigger(int attrId, int unitId, int level)
	{
		// Looks up the equipment attribute by id; an attribute whose skillId is 0 adds no trigger.
		GdEquipSpecialAttrList gdAttr = DataManager.instance.GdEquipSpecialAttrListInfo[attrId];
		if (gdAttr.skillId != 0)
		{
			// The trigger level is the equipment level divided by 10 in integer math, plus one:
			// levels 0 to 9 give 1, 10 to 19 give 2, and 25 gives 3.
			gameTriggerManager.AddSkillTrigger(gdAttr.skillId, (level / 10) + 1, unitId);
		}
	}

	/// <summary>
	/// Shows the party rune and select rune on heroes, or the normal or boss rune on enemies, after
	/// clearing old ones.
	/// </summary>
	public void ShowUnitRunes(EvriViaUnit unit, EvriViaParty.Type partyType)
	{
		if (unit == null)
		{
			return ;
		}
		
		// Old runes are removed first, so repeated calls do not stack effects.
		HideUnitRunes(unit);

		if (partyType == EvriViaParty.Type.My)
		{
			var goPartyRune = EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/partyrune");
			if (goPartyRune != null)
			{
				unit.partyRune = unit.ShowEffect(
					"_unit_partyrune",
					goPartyRune,
					0f,
					1f,
					"Effect",
					0,
					true,
					false,
					false
				);
			}
			var goSelectRune = EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/selectrune");
			if (goSelectRune != null)
			{
				unit.selectRune = unit.ShowEffect(
					"_unit_selectrune",
					goSelectRune,
					0f,
					1f,
					"Effect",
					0,
					true,
					false,
					false
				);
			}

			// A hero's rune object shows only if it belongs to the group the battle UI has
			// selected; other group types hide it.
			switch (gameBattleUIManager.groupType)
			{
				case EvriViaBattleUIManager.UnitGroupType.MeleeUnit:
					unit.ShowRuneObject(gamePlayManager.meleeHeros.Contains(unit));
					break;
				case EvriViaBattleUIManager.UnitGroupType.RangeUnit:
					unit.ShowRuneObject(gamePlayManager.rangeHeros.Contains(unit));
					break;
				default:
					unit.ShowRuneObject(false);
					break;
			}
		}
		else if (partyType == EvriViaParty.Type.Other)
		{
			var goSelectEnemyRune = EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/selectEnemyRune");
			var goSelectEnemyRuneBoss = EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/selectEnemyRuneBoss");

			if (goSelectEnemyRune != null)
			{
				var goEnemyRune = goSelectEnemyRune;
				// Boss and Raid enemies use the boss rune prefab, but only when the normal prefab
				// loaded as well.
				if (unit.npcType == NPCType.Boss || unit.npcType == NPCType.Raid)
				{
					goEnemyRune = goSelectEnemyRuneBoss;
				}
				unit.partyRune = unit.ShowEffect(
					"_unit_partyrune",
					goEnemyRune,
					0f,
					1f,
					"Effect",
					0,
					true,
					false,
					false
				);

				// for boss instance
				if (unit.partyRune != null)
				{
					// In Raid game mode the boss rune is created and then deactivated.
					if (unit.npcType == NPCType.Boss || unit.npcType == NPCType.Raid)
					{
						if (Global.gameMode == GameMode.Raid)
						{
							unit.partyRune.SetActive(false);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Effects are removed by the fixed names used in ShowUnitRunes, and the references are cleared
	/// so later checks see no rune.
	/// </summary>
	public void HideUnitRunes(EvriViaUnit unit)
	{
		if (unit == null)
		{
			return ;
		}

		if (unit.partyRune != null)
		{
			unit.HideEffect("_unit_partyrune");
			unit.partyRune = null;
		}

		if (unit.selectRune != null)
		{
			unit.HideEffect("_unit_selectrune");
			unit.selectRune = null;
		}
	}
	#endregion

	#region * protected methods
	/// <summary>
	/// Only updates the round shown in the battle UI from the play manager's current and total
	/// round.
	/// </summary>
	protected void StartRound()
	{
		gameBattleUIManager.SetNowRound(gamePlayManager.currentRound, gamePlayManager.totalRound);
	}
	
	/// <summary>
	/// Starts battle play: sets the play flags, resets living heroes and shows runes on every
	/// living unit, then reports the round start to the controller.
	/// </summary>
	public void BattleStart()
	{
		gamePlayManager.isPlaying = true;
		gamePlayManager.inBattle = true;
		gamePlayManager.isTimerOn = true;
		
		foreach (var unit in myParty)
		{
			if (unit.isAlive)
			{
				unit.SkillCancel();
				unit.Stop(false);
				ShowUnitRunes(unit, EvriViaParty.Type.My);
			}
		}
		
		foreach (var unit in otherParty)
		{
			if (unit.isAlive)
			{
				ShowUnitRunes(unit, EvriViaParty.Type.Other);
			}
		}

		gameController.OnRoundStart(gamePlayManager.currentRound);
	}

	/// <summary>
	/// Ends the round: optional zoom, clears runes and hold state, stops timers and this
	/// component's coroutines, reports clear or fail to the controller, and resets the clear
	/// condition last.
	/// </summary>
	protected void EndRound()
	{
		// The camera zooms unless this is the final round with survivors. Round 2 of 3 zooms;
		// round 3 of 3 with survivors does not; any round with every hero dead zooms.
		bool allDead = (gamePlayManager.GetAliveHeroCount() == 0);
		if (gamePlayManager.currentRound != gamePlayManager.totalRound || allDead)
		{
			gameDirector.cameraMove.Zoom(1f);
		}

		gamePlayManager.RemoveMoveArrowHold();

		foreach (var unit in myParty)
		{
			HideUnitRunes(unit);
			unit.isHoldMove = false;
		}
		
		foreach (var unit in otherParty)
		{
			HideUnitRunes(unit);
		}
		
		gamePlayManager.inBattle = false;
		gamePlayManager.isTimerOn = false;
		
		// Any sequence coroutine still running on this component is stopped before the result is
		// reported.
		StopAllCoroutines();

		// 파티에 생존 캐릭터 수 체크해서 라운드 종료 처리
		if (gamePlayManager.GetAliveHeroCount() == 0)
		{
			// lose
			gameController.OnRoundFail(gamePlayManager.currentRound);
		}
		else
		{
			// win
			gameController.OnRoundClear(gamePlayManager.currentRound);
		}
		
		// The clear condition is reset only after the controller has handled the clear or fail.
		gamePlayManager.ResetClearCondition();
	}

	protected void NextRound()
	{
		MoveToNextActionStart();
	}

	/// <summary>
	/// Puts living heroes back into the start formation at height 3 facing wp1, destroys every
	/// enemy, and reports the reset to the controller.
	/// </summary>
	protected void ResetRound()
	{
		var start = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_START);
		var wp1 = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_ONE);

		var direction = (wp1 - start).normalized;

		// place to start position
		for (int i = 0, heroIdx = 0; i < myParty.Count; i++)
		{
			var unit = myParty[i];
			if (unit.isAlive)
			{
				var pos = gameStageManager.GetPlayerPosition(start, direction, Global.partyFormationId, heroIdx++);
				unit.cachedTransform.position = new Vector3(pos.x, 3f, pos.z);
				unit.cachedTransform.LookAt(wp1, Vector3.up);
				unit.Stop(false);
			}
		}

        // The member list is copied first because RemoveAllUnits empties the party before the
        // destroy loop.
        var enemies = new List<EvriViaUnit>(otherParty.members);
        otherParty.RemoveAllUnits();

        for (int i = 0, max = enemies.Count; i < max; i++)
        {
            var enemy = enemies[i];
            if (enemy != null && enemy.cachedGameObject != null)
            {
                // Die and revive events are unsubscribed before destruction, so destroyed enemies
                // no longer reach the counters.
                enemy.onRevive -= OnEnemyUnitRevive;
                enemy.onDie -= OnEnemyUnitDie;
                
                Destroy(enemy.cachedGameObject);
            }
        }
        
		gameController.OnRoundReset(gamePlayManager.currentRound);
	}

	/// <summary>
	/// Waits for the heroes' win pose; Quest mode then runs the quest result step and hides the
	/// battle UI, and other modes show the battle result as a win.
	/// </summary>
	protected virtual void ResultWin()
	{
		// 승리 장면
		gamePlayManager.HeroWinPose(() =>
		{
			if( Global.gameMode.Equals( GameMode.Quest ) )
			{
				// The quest result component is added on first use and reused afterwards.
				EvriViaBattleUIResult_QuestMgr questMgr = gameObject.GetComponent<EvriViaBattleUIResult_QuestMgr>(); 

				if (questMgr == null)
				{
					questMgr = gameObject.AddComponent<EvriViaBattleUIResult_QuestMgr>();
				}
				
				questMgr.StartStep(true);

				// 퀘스트 결과창은 Battle UI를 숨김
				gameBattleUIManager.Hide();
			}
			else
			{
				gameBattleUIManager.ShowBattleResult(true);
			}
		});
	}

	protected virtual void ResultFail()
	{
		// 패배 장면
		StartCoroutine(_ResultFail());
	}

	/// <summary>
	/// Shows the common UI collider for 1.5 s, then shows the failure result that matches the game
	/// mode.
	/// </summary>
	private IEnumerator _ResultFail()
	{
		// The failure screen is chosen only after this 1.5 s pause.
		EvriViaUIManager.Inst.Show( EvriViaUIManager.Kind.Common_UICollider, true );
		yield return new WaitForSeconds( 1.5f );
		EvriViaUIManager.Inst.Hide( EvriViaUIManager.Kind.Common_UICollider );

		if (Global.gameMode.Equals(GameMode.Arena))
		{
			gameBattleUIManager.ShowArenaResult(false);
		}
		else if ( Global.gameMode.Equals( GameMode.Suppress ) )
		{
			// The Suppress result gets the score as int and the first party member's unitSeq, or 0
			// when the party is empty.
			long unitSeq = 0;
			if (myParty.Count > 0)
			{
				unitSeq = myParty[0].unitSeq;
			}

			gameBattleUIManager.ShowSuppressResult( (int)score,  unitSeq);
		}
		else if ( Global.gameMode.Equals( GameMode.Intrusion ) )
		{
			// Intrusion mode passes true to ShowBattleResult even on this failure path.
			gameBattleUIManager.ShowBattleResult(true);
		}
		else if (Global.gameMode.Equals(GameMode.Quest))
		{
			// 퀘스트 실패 연출
			EvriViaBattleUIResult_QuestMgr questMgr = gameObject.GetComponent<EvriViaBattleUIResult_QuestMgr>(); 
			
            if (questMgr == null)
            {
                questMgr = gameObject.AddComponent<EvriViaBattleUIResult_QuestMgr>();
            }
            
            questMgr.StartStep(false);
            
            // 퀘스트 결과창은 Battle UI를 숨김
            gameBattleUIManager.Hide();
		}
		else
		{
			gameBattleUIManager.ShowBattleResult(false);
		}
	}
	#endregion

	#region * util methods
	/// <summary>
	/// Maps a formation offset into the world: the offset is local to a frame at pos facing
	/// direction. Example: pos (10, 0, 5), direction +Z and offset (1, 0, -2) give (11, 0.03, 3).
	/// </summary>
	public Vector3 PointToPosition(Vector3 pos, Vector3 direction, int objectIdx, bool isStart = true, PartyFormation formationType = PartyFormation.Start)
	{
		// Heights below 0.03 are raised to 0.03 before the transform.
		if (pos.y < 0.03f)
		{
			pos.y = 0.03f;
		}
		
		Vector3 objectPosition = pos;
		// The frame is rotation and translation only, with unit scale, so offsets keep their
		// length.
		Matrix4x4 matrix = Matrix4x4.TRS(pos, Quaternion.LookRotation(direction), Vector3.one);
		
		// 포지션 변경
		if (isStart)
		{
			if (objectIdx >= gameStageManager.heroStartFormation.Length) 
			{
				// An index past the formation table returns the clamped pos unchanged.
				return objectPosition;
			}
			objectPosition = matrix.MultiplyPoint(gameStageManager.heroStartFormation[objectIdx]);
		}
		else
		{
			if (objectIdx >= gameStageManager.GetBattleFormationList(formationType).Length)
			{
				return objectPosition;
			}
			objectPosition = matrix.MultiplyPoint(gameStageManager.GetBattleFormation(formationType, objectIdx));
		}
		
		return objectPosition;
	}
	
	/// <summary>
	/// Places formation slot objIdx around pos, using the Raid formation for the melee group and
	/// Phalanx otherwise, turned to face the first living enemy.
	/// </summary>
	public Vector3 VectorToFormationC(Vector3 pos, int objIdx)
	{
		if (pos.y < 0.03f)
		{
			pos.y = 0.03f;
		}
		
		Vector3 objectPosition = Vector3.zero;
		
		// Any group type other than MeleeUnit uses the Phalanx formation.
		if (gameBattleUIManager.groupType.Equals(EvriViaBattleUIManager.UnitGroupType.MeleeUnit))
		{
			objectPosition = gameStageManager.GetBattleFormation(PartyFormation.Raid, objIdx);
		}
		else
		{
			objectPosition = gameStageManager.GetBattleFormation(PartyFormation.Phalanx, objIdx);
		}

		Vector3 lookDirection = Vector3.zero;
		// Only the first living enemy sets the facing; null or dead entries are skipped.
		for (int i = 0, max = otherParty.Count; i < max; i++)
		{
			if (otherParty[i] != null && otherParty[i].isAlive)
			{
				lookDirection = otherParty[i].cachedTransform.position;
				break;
			}
		}

		// With no living enemy, or one at the exact origin, the frame keeps the identity rotation.
		Quaternion q = (lookDirection != Vector3.zero) ? Quaternion.LookRotation(lookDirection - pos) : Quaternion.identity;

		Matrix4x4 matrix = Matrix4x4.TRS(pos, q, Vector3.one);
        
		return matrix.MultiplyPoint(objectPosition);
	}
	#endregion

#region * event
	/// <summary>
	/// Subscribes the enemy die and revive handlers only for units in the other party; other units
	/// are left unchanged.
	/// </summary>
	public void SetEnemyUnitEvent(EvriViaUnit unit)
	{
		if (unit.IsOtherParty())
		{
			unit.onDie += OnEnemyUnitDie;
			unit.onRevive += OnEnemyUnitRevive;
		}
	}

	protected void OnHeroUnitDie(EvriViaUnit me, EvriViaUnit from)
	{
		gamePlayManager.heroDeadCount++;
	}
	
	/// <summary>
	/// Counts the death and removes the unit from the clear condition. On the last round, once the
	/// condition is met, it hides the battle UI and starts the slow effect.
	/// </summary>
	protected void OnEnemyUnitDie(EvriViaUnit me, EvriViaUnit from)
	{
		gamePlayManager.enemyDeadCount++;
		if (me.containClearCondition)
		{
			gamePlayManager.RemoveClearConditionUnits(me);
		}
		
		// 퀘스트 라운드 클리어
		if (gamePlayManager.currentRound >= gamePlayManager.totalRound && gamePlayManager.CheckRoundClearCondition())
		{
			// currentRound at or above totalRound marks the final round; earlier rounds only
			// update the counters here.
			gameBattleUIManager.Hide();
			gamePlayManager.BeatEnemySlowEffect(me, from);
		}
	}
	
	/// <summary>
	/// Mirrors OnHeroUnitDie; runes come back only when the revive happens during battle.
	/// </summary>
	protected void OnHeroUnitRevive(EvriViaUnit me)
	{
		gamePlayManager.heroDeadCount--;

		if (gamePlayManager.inBattle)
		{
			ShowUnitRunes(me, EvriViaParty.Type.My);
		}
	}
	
	protected void OnEnemyUnitRevive(EvriViaUnit me)
	{
		gamePlayManager.enemyDeadCount--;
		if (me.containClearCondition)
		{
			gamePlayManager.AddClearConditionUnits(me);
		}

		if (gamePlayManager.inBattle)
		{
			ShowUnitRunes(me, EvriViaParty.Type.Other);
		}
	}

	// NOTE: 진형 버프를 추가함
	public void AddFormationBuffs(long[] seqs, List<EvriViaUnit> list, int formationId = 0, int formationLevel = 0)
	{
		// Units are keyed by unitSeq, so with duplicate seqs the last unit in the list gets the
		// buff.
		var dicUnitTable = new Dictionary<long, EvriViaUnit>();

		foreach (var unit in list)
		{
			dicUnitTable[unit.unitSeq] = unit;
		}

		// A formationId of 0 means the player's current formation.
		if (formationId == 0)
		{
			formationId = Global.partyFormationId;
		}

		// The level is read from the player's formation data only for the current formation with
		// no level given; an unknown id leaves the level at 0.
		if (formationId == Global.partyFormationId && formationLevel == 0)
		{
			UdFormation udFormation;
			if (DataManager.instance.UdFormationInfo.TryGetValue(formationId, out udFormation))
			{
				formationLevel = udFormation.formationLevel;
			}
		}

		// Nothing is applied unless both id and level are above 0.
		if (formationId > 0 && formationLevel > 0)
		{
			GdFormation gdFormation = DataManager.instance.GdFormationInfo[formationId];
			// The set id joins id and level: formation 3 at level 2 gives set 302.
			int formationSetId = (formationId * 100) + formationLevel;

			GdFormationSet gFormationSet = DataManager.instance.GdFormationSetInfo[formationSetId];

			// Slot types line up with seqs by index. A seq of 0 is skipped, as is any index past
			// the slot list or a seq with no unit.
			var slotTypeList = Global.playerFormations[gdFormation.formationType].slotType;

			for (int i = 0; i < seqs.Length; i++)
			{
				var seq = seqs[i];
				if (seq == 0)
				{
					continue;
				}

				// load-> one unit
				EvriViaUnit unit = null;
				if (dicUnitTable.TryGetValue(seq, out unit))
				{
					if (slotTypeList != null && slotTypeList.Count > i)
					{
						// Slot type 0 gets the front buff built from the melee values; any other
						// slot type gets the behind buff built from the range values.
						if (slotTypeList[i] == 0)
						{
							// NOTE: 1~100000 사이는 유니크한 값으로 쓰도록 협의
							// FormationFrontBuffId
							EvriViaBuff buff = EvriViaController.sharedInstance.buffManager.GetBuffByID(-8500, 1);
							// The buff is built and registered only when the manager has no buff
							// with this id. Later calls reuse it without updating its stats, even
							// for a different formation set.
							if (buff == null)
							{
								buff = new EvriViaBuff(-8500);
								buff.buffName = "formation_front";
								buff.buffType = EvriViaBuff.BuffType.Buff;
								buff.dispelType = EvriViaBuff.DispelType.Passive;
								
								EvriViaBuffStat stat = new EvriViaBuffStat();
								// Armor and Resist both take the defence value and AttackPower and
								// SpellPower the attack value; the rare stat is then added on top.
								stat.coefficientBuffer[CytaTec.StatType.Armor] = gFormationSet.meleeDEF;
								stat.coefficientBuffer[CytaTec.StatType.Resist] = gFormationSet.meleeDEF;
								stat.coefficientBuffer[CytaTec.StatType.AttackPower] = gFormationSet.meleeATK;
								stat.coefficientBuffer[CytaTec.StatType.SpellPower] = gFormationSet.meleeATK;

								_SetFormationAllBuffStat(stat, gFormationSet.rareStatType, gFormationSet.rareStatValue);

								buff.AddComponent(stat);
								// The reference is replaced by what AddBuff returns, and only a
								// non-null result is added to the unit.
								buff = gameController.buffManager.AddBuff(buff);
							}

							if (buff != null)
							{
								unit.AddBuff(buff, unit);
							}
						}
						else
						{
							// FormationBehindBuffId
							EvriViaBuff buff = EvriViaController.sharedInstance.buffManager.GetBuffByID(-8501, 1);
							if (buff == null)
							{
								buff = new EvriViaBuff(-8501);
								buff.buffName = "formation_behind";
								buff.buffType = EvriViaBuff.BuffType.Buff;
								buff.dispelType = EvriViaBuff.DispelType.Passive;
								
								EvriViaBuffStat stat = new EvriViaBuffStat();
								stat.coefficientBuffer[CytaTec.StatType.Armor] = gFormationSet.rangeDEF;
								stat.coefficientBuffer[CytaTec.StatType.Resist] = gFormationSet.rangeDEF;
								stat.coefficientBuffer[CytaTec.StatType.AttackPower] = gFormationSet.rangeATK;
								stat.coefficientBuffer[CytaTec.StatType.SpellPower] = gFormationSet.rangeATK;

								_SetFormationAllBuffStat(stat, gFormationSet.rareStatType, gFormationSet.rareStatValue);

								buff.AddComponent(stat);
								buff = gameController.buffManager.AddBuff(buff);
							}

							if (buff != null)
							{
								unit.AddBuff(buff, unit);
							}
						}
					}
				}
			}
		}
	}
#endregion

    /// <summary>
    /// Adds the formation set's rare stat value onto the matching buff coefficient.
    /// </summary>
    private static void _SetFormationAllBuffStat(EvriViaBuffStat stat, int type, float value)
    {
        // The int is cast to Status and values with no case change nothing. Because the value is
        // added, a rare Armor stat stacks onto the defence set earlier: 0.05 plus 0.03 gives 0.08.
        switch ((Status)type)
        {
            case Status.criticalRate:
                stat.coefficientBuffer[CytaTec.StatType.CriticalRate] += value;
                break;

            case Status.criticalDmg:
                stat.coefficientBuffer[CytaTec.StatType.CriticalDamage] += value;
                break;

            case Status.hitRate:
                stat.coefficientBuffer[CytaTec.StatType.HitRating] += value;
                break;

            case Status.atk:
                stat.coefficientBuffer[CytaTec.StatType.AttackPower] += value;
                break;

            case Status.armorPenetration:
                stat.coefficientBuffer[CytaTec.StatType.ArmorPenetration] += value;
                break;

            case Status.spell:
                stat.coefficientBuffer[CytaTec.StatType.SpellPower] += value;
                break;

            case Status.spellPenetration:
                stat.coefficientBuffer[CytaTec.StatType.SpellPenetration] += value;
                break;

            case Status.hp:
                stat.coefficientBuffer[CytaTec.StatType.HP] += value;
                break;

            case Status.dodge:
                stat.coefficientBuffer[CytaTec.StatType.Dodge] += value;
                break;

            case Status.armor:
                stat.coefficientBuffer[CytaTec.StatType.Armor] += value;
                break;

            case Status.resist:
                stat.coefficientBuffer[CytaTec.StatType.Resist] += value;
                break;

            case Status.str:
                stat.coefficientBuffer[CytaTec.StatType.Strength] += value;
                break;

            case Status.dex:
                stat.coefficientBuffer[CytaTec.StatType.Dexterity] += value;
                break;

            case Status.integer:
                stat.coefficientBuffer[CytaTec.StatType.Intelligence] += value;
                break;

            case Status.con:
                stat.coefficientBuffer[CytaTec.StatType.Constitution] += value;
                break;

            default:
                break;
        }
    }
}
