/*
 * Runs a single-round intrusion boss battle. Init settles the stage id, loads boss and scenario
 * data, spawns the party on round 1 and the boss group on every call, starts the boss intro, and
 * starts a per-frame coroutine that polls for a win or a loss. The intro's end starts the camera
 * move: its start shows the input collider and the battle HUD, and its end hides the collider and
 * starts combat. On a win or loss, the damage dealt is sent to the server, and the asynchronous
 * reply chooses the result screen from _isWin.
 */
using UnityEngine;
using CytaTec;
using System.Collections;
using System.Collections.Generic;

public class EvriViaModeIntrusion : EvriViaMode
{
	public GdBossDungeonList gdBoss { get; private set; }

	public GdScenarioSetting gdScenarioSetting { get; private set; }

	/// <summary>
	/// Set before the network request and read in _EndIntrusionResponse, so the callback knows
	/// whether to show the win or the fail result.
	/// </summary>
	private bool _isWin;

	#region Override EvriViaMode
	public override void Init()
	{
		base.Init();

		// stageId 확정
		if (Global.GetModeStageID(GameMode.Intrusion) < 1)
		{
			// A stored stage id below 1 is replaced with 1, so the dictionary lookups below get a
			// positive key.
			Global.SetModeStageID(GameMode.Intrusion, 1, 1);
		}

		stageId = Global.GetModeStageID(GameMode.Intrusion);
		gdBoss = DataManager.instance.GdBossDungeonListInfo[stageId];
		gdScenarioSetting = DataManager.instance.GdScenarioSettingInfo[stageId];
		// With totalRound fixed at 1, _CheckRoundState never takes its NextRound branch, and
		// clearing the round leads straight to a final win or loss.
		gamePlayManager.totalRound = 1;
		gamePlayManager.isBossRound = true;

		// Heroes are spawned only when currentRound is 1, while enemies are recreated on every
		// Init call.
		if (gamePlayManager.currentRound == 1)
		{
			_CreateHero();
		}

		// Enemy Create
		_CreateEnemy();

		// Round Start
		_StartRound();

		StartRoundCheck();

		gameBattleUIManager.InitUnitStateHUD();
	}

	public override void StartRoundCheck()
	{
		StartCoroutine(_CheckRoundState());
	}

	public override void Win()
	{
		base.Win();

		_EndIntrusionRequest(true);
	}

	public override void Lose()
	{
		base.Lose();

		_EndIntrusionRequest(false);
	}

	public override void Reset()
	{
		StartCoroutine(_ResetRound());
	}

	/// <summary>
	/// 시간 초과
	/// </summary>
	public override void TimeOver()
	{
		if (Global.useDebugLog) Debug.Log("TimeOver");
	}

	#endregion

	#region Create Methods

	/// <summary>
	/// 사용자 캐릭터를 생성한다.
	/// </summary>
	private void _CreateHero()
	{
		// 각 파티별 유닛 uuid 배열
		long[] partyUnitUUIDArray = null;
		// Party slots holding 0 are empty and are skipped by the loop.
		partyUnitUUIDArray = EvriViaUserSettings.GetParty(Global.partyNumber);

		// 캐릭터 생성
		for (var i = 0; i < partyUnitUUIDArray.Length; i++)
		{
			long uuid = partyUnitUUIDArray[i];
			if (uuid == 0) continue;

			// 유닛 정보
			var unitInfo = DataManager.instance.GetUdUnit(uuid);
			EvriViaUnit unit = EvriViaObjectMaker.MakeHeroUnit(unitInfo);
			if (unit != null)
			{
				unit.onDie += OnHeroUnitDie;
				unit.onRevive += OnHeroUnitRevive;
				AddUnit(unit, EvriViaParty.Type.My, true);
			}
		}

		// 파티 버프
		AddFormationBuffs(partyUnitUUIDArray, myParty.members);

		// Counts only the members actually added, so empty slots and failed builds are excluded.
		gamePlayManager.heroCount = gamePlayManager.myParty.members.Count;
		gamePlayManager.heroDeadCount = 0;
	}

	// 스테이지에 몬스터 생성
	private void _CreateEnemy()
	{
		var startWayPos = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_START);

		// Cleared first, so enemyCount below counts only the units added by this call.
		gamePlayManager.otherParty.members.Clear();

		// 몬스터 그룹 정보
		GdMonsterGroup targetGdMonsterGroup = DataManager.instance.GdMonsterGroupInfo[gdBoss.monsterGroup];
		List<GdNpc> monsterList = targetGdMonsterGroup.gdNpcList;

		// The position and scale caches are reallocated only when their length differs from the
		// group size; otherwise repeated Init calls reuse them.
		if (_enemyPositions == null || _enemyPositions.Length != monsterList.Count)
		{
			_enemyPositions = new Vector3[monsterList.Count];
		}
		if (_enemyScales == null || _enemyScales.Length != monsterList.Count)
		{
			_enemyScales = new Vector3[monsterList.Count];
		}

		for (var i = 0; i < monsterList.Count; i++)
		{
			GdNpc targetGdNpc = monsterList[i];

			//보스 몬스터가 null일 경우는 무시.
			if (targetGdNpc.id == 0) continue;

			// 몬스터 생성
			EvriViaUnit npc = EvriViaObjectMaker.MakeNPCUnit(targetGdNpc, gdBoss.bossLevel);
			if (npc != null)
			{
				//NPC가 보스인지 아닌지 체크.
				bool bIsBossNpc = (npc.npcType == NPCType.Boss || npc.npcType == NPCType.Named || npc.npcType == NPCType.Raid);

				// Each spawned NPC is regenerated to the stored intrusion HP, which is also the
				// baseline for the damage reported in _EndIntrusionRequest.
				npc.Regen(DataManager.instance.UdIntrusionInfo.currentHp);

				// 사망시 이벤트 등록
				npc.onDie += OnEnemyUnitDie;
				npc.onRevive += OnEnemyUnitRevive;

				// 위치 
				Vector3 spawnPosition = gameStageManager.bossAppearPosition.position;
				float scale = targetGdNpc.objScale;

				// 계산된 위치를 저장
				_enemyPositions[i] = spawnPosition;
				// A negative objScale flips only the X axis: -2 gives (-2, 2, 2), while 1.5 gives
				// (1.5, 1.5, 1.5).
				if (scale < 0)
				{
					_enemyScales[i] = new Vector3(scale, -scale, -scale);
				}
				else
				{
					_enemyScales[i] = new Vector3(scale, scale, scale);
				}

				if (targetGdNpc.objName.Contains("Agnios"))
				{
					// NPCs whose objName contains "Agnios" get an attack range offset of 6.5, and
					// their simple shadow component is disabled if they have one.
					npc.attackRangeOffset = 6.5f;
					var shadow = npc.GetComponent<FS_ShadowSimple>();
					if(shadow != null)
					{
						shadow.enabled = false;
					}
				}

				// 스폰 위치
				if (gamePlayManager.isBossRound)
				{
					// Init always sets isBossRound before calling this method, so this branch is
					// the one taken. Boss, named and raid NPCs stand at the boss appear transform,
					// others are parked at (1000, 0, 0) facing the start waypoint on the
					// horizontal plane, and no cached scale is applied.
					if (bIsBossNpc)
					{
						npc.cachedTransform.position = gameStageManager.bossAppearPosition.position;
						npc.cachedTransform.rotation = gameStageManager.bossAppearPosition.rotation;
					}
					else
					{
						npc.cachedTransform.position = new Vector3(1000, 0, 0);

						Vector3 startPostWithYPos = new Vector3(startWayPos.x, npc.cachedTransform.position.y, startWayPos.z);
						Vector3 dir = startPostWithYPos - npc.cachedTransform.position;
						dir.Normalize();

						npc.cachedTransform.rotation = Quaternion.LookRotation(dir);
					}
				}
				else
				{
					// Places the unit at its cached position, which is the boss appear position in
					// every case, and applies the cached scale.
					npc.cachedTransform.position = _enemyPositions[i];

					Vector3 startPostWithYPos = new Vector3(startWayPos.x, npc.cachedTransform.position.y, startWayPos.z);
					Vector3 dir = startPostWithYPos - npc.cachedTransform.position;
					dir.Normalize();

					npc.cachedTransform.rotation = Quaternion.LookRotation(dir);
					npc.cachedTransform.localScale = _enemyScales[i];
				}

				AddUnit(npc, EvriViaParty.Type.Other, true);
			}
			else
			{
				Debug.LogError(string.Format("Adventure - Failed to create NPC idx ({0}, {1})", i, targetGdNpc.id));
			}
		}

		gamePlayManager.enemyCount = gamePlayManager.otherParty.members.Count;
		gamePlayManager.enemyDeadCount = 0;
	}
	#endregion

	#region Private Methods

	/// <summary>
	/// 라운드 승리 체크
	/// </summary>
	private IEnumerator _CheckRoundState()
	{
		while (true)
		{
			// A wiped party is checked before the clear condition, so it loses even when the clear
			// condition also holds on that frame.
			if (gamePlayManager.GetAliveHeroCount() == 0)
			{
				EndRound();
				Lose();
				break;
			}
			// 조건 확인
			else if (gamePlayManager.CheckRoundClearCondition())
			{
				// 전투상태
				if (gamePlayManager.inBattle)
				{
					// 캐릭터 전투중지
					foreach (EvriViaUnit unit in gamePlayManager.myParty)
					{
						unit.Stop(false);
					}

					// 몬스터 연출 종료.
					foreach (EvriViaUnit unit in gamePlayManager.otherParty)
					{
						// Kills any remaining enemies so their presentation ends together with the
						// round.
						unit.Die();
					}

					// not last round
					if (gamePlayManager.currentRound < gamePlayManager.totalRound)
					{
						// 현재 라운드 종료
						EndRound();
						// 다음 라운드
						NextRound();
						break;
					}


					// Clearing inBattle sends later frames to the branch below, which waits for
					// the slow effect to stop before it ends the round.
					gamePlayManager.inBattle = false;

				}
				// last round end and waiting
				else if (gamePlayManager.currentRound == gamePlayManager.totalRound && !gamePlayManager.isRunningSlowEffect)
				{
					EndRound();

					// 캐릭터가 모두 죽었으면 실패! 
					if (gamePlayManager.GetAliveHeroCount() <= 0)
					{
						// Heroes are counted again, since one may have died after the clear
						// condition was met.
						Lose();
					}
					else
					{
						Win();
					}

					break;
				}
			}

			// Polls once per frame until one of the branches above breaks out.
			yield return null;

		}
	}

	private void _StartRound()
	{
		StartRound();


		BossStageActionStart();
	}

	private IEnumerator _ResetRound()
	{
		// 재시작 전 라운드 정리
		ResetRound();

		// Waits half a second after the cleanup before Init rebuilds the heroes, enemies and
		// round.
		yield return new WaitForSeconds(0.5f);

		// Battle 시작
		Init();
	}

	// 인전 전투 매니져 표시
	private void _ShowGameBattleUIManager()
	{
		if (gameBattleUIManager != null)
		{
			if (otherParty.Count > 0)
			{
				// Only the first enemy gets the top HUD.
				gameBattleUIManager.ShowUnitTopHUD(otherParty[0]);
			}
			gameBattleUIManager.Show();
			gameBattleUIManager.ShowBattleStart();
		}
	}

	private void _EndIntrusionRequest(bool isWin)
	{
		gamePlayManager.GameOver();

		_isWin = isWin;

		gameController.OnGameClear(_isWin);

		// 인전 종료 요청
		var member = DataManager.instance.UdIntrusionMemberList[DataManager.instance.UdUserInfo.sNo];

		// The end request goes out only when this user's member entry has a non-empty battleUuid;
		// otherwise no response arrives and no result screen is shown from here.
		if (!string.IsNullOrEmpty(member.battleUuid))
		{
			// Damage is the stored HP minus the first enemy's current HP. For example, 50000
			// stored and 32000 left gives 18000, and a negative result is clamped to 0.
			int totalDamage = DataManager.instance.UdIntrusionInfo.currentHp - (int)gamePlayManager.otherParty.members[0].currentHP;
			if (totalDamage < 0)
			{
				totalDamage = 0;
			}

			NetworkManager.EndIntrusion(DataManager.instance.UdUserInfo.sNo,
				DataManager.instance.UdIntrusionInfo.uuid,
				member.battleUuid,
				totalDamage,
				_EndIntrusionResponse);
		}
	}

	private void _EndIntrusionResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		var jsonObj = res.GetData<NetworkManager.EndIntrusionResult>();

		// 성공
		if (jsonObj.Code.Equals("0"))
		{
			// On code "0", the result and the updated intrusion info are stored before the result
			// screen opens; any other code is passed to APIError.
			Global.ResultCleared = jsonObj;
			DataManager.instance.UdIntrusionInfo = jsonObj.UdIntrusion;

			if (_isWin)
			{
				ResultWin();
			}
			else
			{
				ResultFail();
			}
		}
		else
		{
			NetworkManager.APIError(jsonObj.Code);
		}
	}

	#endregion

	// 보스 액션 시작 전 등장 연출이 끝난 후 다음 연출 시작 구간
	protected override void _OnBossStageActionEnd(bool skip)
	{
		base._OnBossStageActionEnd(skip);

		// The base handling runs first, then the camera move toward the battlefield begins.
		MoveToBattleFieldActionStart();
	}

	// 전투 개시 전 카메라 이동을 하면서 전투 준비를 하는 구간 시작
	protected override void _OnMoveToBattleFieldStart()
	{
		base._OnMoveToBattleFieldStart();

		// The collider stays shown for the whole camera move and is hidden only when combat starts
		// below.
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UICollider, true);

		_ShowGameBattleUIManager();
	}

	// 카메라 이동이 끝나고 실제 전투가 시작되는 구간
	protected override void _OnMoveToBattleFieldEnd()
	{
		base._OnMoveToBattleFieldEnd();

		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UICollider);

		BattleStart();
	}

}
