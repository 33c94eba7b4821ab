/*
 * Runs one dimension battle round: Init places heroes (first round only) and the still-alive
 * enemies from the stored dimension data, starts the round, and starts a per-frame check that ends
 * it. The check calls Win or Lose, which set _isWin before _EndDimensionRequest builds a unit
 * report and sends it to the server. The response handlers either store the returned dimension
 * data and show the result, or go back to the previous scene on error codes. _enemyNpcSlots,
 * filled while enemies are created, lets the failure report map each enemy unit back to its
 * npcParty entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class EvriViaModeDimension : EvriViaMode
{
	public int dimensionId = 0;
	public UdDimension.UnitInfo[] npcParty = null;
	bool _isWin = false;
	/// <summary>
	/// Maps each created enemy unit to its index in npcParty; slots with id 0 or failed creation
	/// get no entry, so otherParty positions need not match npcParty indexes.
	/// </summary>
	Dictionary<EvriViaUnit, int> _enemyNpcSlots = new Dictionary<EvriViaUnit, int>();
	
	public EvriViaModeDimension()
		: base()
	{}
	
	
	public override void Init()
	{
		base.Init();
		
		dimensionId = DataManager.instance.UdDimensionInfo.dimensionId;
		
		// Camera reset and hero creation happen only in round 1; later rounds keep the existing
		// myParty, while enemies are rebuilt on every Init.
		if(gamePlayManager.currentRound == 1)
		{
			EvriViaController.sharedInstance.gameDirector.SetCameraDefault();
		}
		
		EvriViaController.sharedInstance.gameDirector.SetCameraMoveEnable(false);
		GlobalFunc.GetInstance().CameraFadeInit(1.0f);
		
		if(gamePlayManager.currentRound == 1)
		{
			_CreateHero();
		}
		
		_CreateEnemy();
		
		_StartRound();
		
		// The state check starts only after StartRound so it polls a running round.
		StartRoundCheck();
		
		gameBattleUIManager.InitUnitStateHUD();
	}
	
	/*** EvriViaMode override ***/
	public override void StartRoundCheck()
	{
		StartCoroutine(_CheckRoundState());	
	}
	
	public override void Win()
	{
		base.Win();
		
		_isWin = true;
		
		_EndDimensionRequest();
	}
	
	public override void Lose()
	{
		base.Lose();
		
		_isWin = false;
		
		// Only a full hero wipe reports to the server; otherwise every living unit is made
		// invincible and frozen, and the fail result is shown without a report.
		if(gamePlayManager.GetAliveHeroCount() == 0)
		{
			_EndDimensionRequest();
		}
		else
		{
			for(int i = 0; i < myParty.Count; ++i)
			{
				EvriViaUnit unit = myParty[i];
				
				if(unit.isAlive)
				{
					unit.isInvincible = true;
					unit.SkillCancel();
					unit.Stop(true);
					unit.Attack(null);
				}
			}
			
			for(int i = 0; i < otherParty.Count; ++i)
			{
				EvriViaUnit unit = otherParty[i];
				
				if(unit.isAlive)
				{
					unit.isInvincible = true;
					unit.SkillCancel();
					unit.Stop(true);
					unit.Attack(null);
				}
			}

			
			ResultFail();
		}
	}
	
	public override void TimeOver()
	{
		if(Global.useDebugLog) Debug.Log("TimeOver");
	}
	

	private void _CreateHero()
	{
		long[] partyArray = EvriViaUserSettings.GetParty(Global.partyNumber);
		
		Vector3 pmin = gameStageManager.GetStartPoint(0);
		Vector3 pmax = gameStageManager.GetStartPoint(1);
		
		for(int i = 0; i < partyArray.Length; ++i)
		{
			long unitSeq = partyArray[i];
			
			// A zero sequence is an empty party slot; i still advances, so later heroes keep their
			// formation position.
			if(unitSeq == 0) continue;
			
			int unitId = DataManager.instance.UdUnitInfo[unitSeq].unitId;
			
			//DimensionUnit데이터 ( isAlive == "Y" or unitSeq == 0 이면 살아있는 유닛임 )
			UdDimensionUnit dimUnit = DataManager.instance.GetUdDimensionUnit(unitId);
			if(dimUnit.unitSeq == 0 ||
				(!string.IsNullOrEmpty(dimUnit.isAlive) && dimUnit.isAlive.ToLower().Equals("y")))
			{
				UdUnit udUnit = DataManager.instance.GetUdUnit(unitSeq);
				
				EvriViaUnit heroUnit = EvriViaObjectMaker.MakeHeroUnit(udUnit, null);
				
				if (heroUnit != null)
				{
					// Heroes face from start point 0 toward start point 1, and enemies below face
					// the opposite way.
					Vector3 enemyDir = (pmax-pmin).normalized;
					
					heroUnit.cachedTransform.localPosition = gameStageManager.GetPlayerPosition(pmin, enemyDir, Global.partyFormationId, i);
					heroUnit.cachedTransform.rotation = Quaternion.LookRotation(enemyDir);
					
					heroUnit.onDie += OnHeroUnitDie;
					heroUnit.onRevive += OnHeroUnitRevive;
					
					AddUnit(heroUnit, EvriViaParty.Type.My);
				}
			}
			
		}
		
		// Formation buffs are applied once, after every hero has been added.
		AddFormationBuffs(partyArray, myParty.members, 0, 0);
		
		// heroCount becomes the loop bound of the win report, so it must match myParty.Count.
		gamePlayManager.heroCount = myParty.Count;
		gamePlayManager.heroDeadCount = 0;
	}
	
	private void _CreateEnemy()
	{
		UdDimension dimension = DataManager.instance.UdDimensionInfo;
		npcParty = dimension.GetAliveParty();
		_enemyNpcSlots.Clear();
		
		// Arrays are reallocated only when the alive-party length changes; skipped slots keep
		// their earlier values.
		if(_enemyPositions == null || _enemyPositions.Length != npcParty.Length)
			_enemyPositions = new Vector3[npcParty.Length];
		
		if(_enemyScales == null || _enemyScales.Length != npcParty.Length)
			_enemyScales = new Vector3[npcParty.Length];
		

		Vector3 pmin = gameStageManager.GetStartPoint(0);
		Vector3 pmax = gameStageManager.GetStartPoint(1);
		
		for(int i = 0, cnt = npcParty.Length; i < cnt; ++i)
		{
			UdDimension.UnitInfo unitInfo = npcParty[i];
			
			if(unitInfo.id == 0) continue;
			
			
			EvriViaUnit enemyUnit = EvriViaObjectMaker.MakeDimensionNPCUnit(unitInfo, null);
			if(enemyUnit == null)
			{
				if(Global.useDebugLog) Debug.LogError(string.Format("GameModeDimension._CreateEnemy() : Couldn't create enemy unit (id={0})", unitInfo.id));
			}
			else
			{
				Vector3 myDir = (pmin-pmax).normalized;
				
				Vector3 pos = gameStageManager.GetEnemyPosition(i);
				
				enemyUnit.cachedTransform.position = pos;
				
				enemyUnit.cachedTransform.rotation = Quaternion.LookRotation(myDir);
				
				_enemyPositions[i] = pos;
				_enemyScales[i] = enemyUnit.cachedTransform.localScale;
				
				enemyUnit.onDie += OnEnemyUnitDie;
				enemyUnit.onRevive += OnEnemyUnitRevive;
				
				AddUnit(enemyUnit, EvriViaParty.Type.Other);
				_enemyNpcSlots[enemyUnit] = i;
			}
			
		}
		
		gamePlayManager.enemyCount = otherParty.Count;
		gamePlayManager.enemyDeadCount = 0;
	}
	
	/// <summary>
	/// Polled once per frame. On the first clear frame while inBattle, heroes stop and all enemies
	/// die; later frames wait for the slow effect to finish before EndRound and Win, or Lose if no
	/// hero survives.
	/// </summary>
	private IEnumerator _CheckRoundState()
	{
		while(true)
		{
			
			if(gamePlayManager.GetAliveHeroCount() == 0) // 영웅 전멸! 패자!!
			{
				EndRound();
				
				Lose();
				
				break;
			}
			else if(gamePlayManager.CheckRoundClearCondition())
			{
				if(gamePlayManager.inBattle)
				{
					foreach(EvriViaUnit hero in myParty)
					{
						hero.Stop(false);
					}
					
					foreach(EvriViaUnit enemy in otherParty)
					{
						enemy.Die(null);
					}
					
					gamePlayManager.inBattle = false;
				}
				else if(gamePlayManager.isRunningSlowEffect == false)
				{
					EndRound();
					
					if(gamePlayManager.GetAliveHeroCount() <= 0) Lose();
					else Win();
					
					break;
				}
			}
			
			yield return null;
		}
	}
	
	private void _StartRound()
	{
		StartRound();
		
		ViewBattleFieldActionStart();
	}
	
	private void _EndDimensionRequest( )
	{
		gamePlayManager.GameOver();
		
		// Each entry is "seq_alive_hp_mp", joined by "&unitInfo=". Example: hero 101 alive at 0.4
		// HP and hero 202 dead at 0 HP give "101_Y_1_1&unitInfo=202_N_0_0", because a living
		// unit's hp and mp are raised to at least 1.
		StringBuilder sb = new StringBuilder();
		if(_isWin)
		{
			for(int i = 0; i < gamePlayManager.heroCount; ++i)
			{
				EvriViaUnit unit = myParty[i];
				int hp = (int)unit.currentHP;
				int mp = 0;
				
				if(unit.isAlive)
				{
					if(hp < 1) hp = 1;
					if(mp < 1) mp = 1;
				}
				
				sb.AppendFormat("{0}{1}_{2}_{3}_{4}",
					i == 0 ? string.Empty : "&unitInfo=",
					unit.unitSeq,
					unit.isAlive ? "Y" : "N",
					hp,
					mp);
			}
			
			NetworkManager.ClearedDimension(DataManager.instance.UdUserInfo.sNo, Global.stageUUID, sb.ToString(), _ClearedDimensionResponse);
		}
		else
		{
			UdDimension dimension = DataManager.instance.UdDimensionInfo;
			// The failure report always has five entries numbered 1 to 5 by position; each enemy's
			// state is placed at its info.index, and indexes outside 0 to 4 are dropped.
			UdDimension.UnitInfo[] infoArray = new UdDimension.UnitInfo[5];
			
			for(int i = 0; i < gamePlayManager.enemyCount; ++i)
			{
				EvriViaUnit unit = otherParty[i];
				int slot;
				// Units with no recorded slot are skipped, since their npcParty entry cannot be
				// found.
				if(!_enemyNpcSlots.TryGetValue(unit, out slot)) continue;
				UdDimension.UnitInfo info = npcParty[slot];
				
				info.isAlive = unit.isAlive;
				
				int hp = (int)unit.currentHP;
				int mp = 0;
				
				if(unit.isAlive)
				{
					if(hp < 1) hp = 1;
					if(mp < 1) mp = 1;
				}
				
				info.hp = hp;
				info.mp = mp;
				
				if(info.index >= 0 && info.index < infoArray.Length)
					infoArray[info.index] = info;
			}
			
			for(int i = 0; i < infoArray.Length; ++i)
			{
				UdDimension.UnitInfo info = infoArray[i];
				
				sb.AppendFormat("{0}{1}_{2}_{3}_{4}",
					i == 0 ? string.Empty : "&unitInfo=",
					i+1,
					info.isAlive ? "Y" : "N",
					info.hp,
					info.mp);
			}
			
			NetworkManager.FailedDimension(DataManager.instance.UdUserInfo.sNo, Global.stageUUID, sb.ToString(), _FailedDimensionResponse);
		}
	}

	/// <summary>
	/// Code "0" stores the new dimension data, checks for newly cleared missions and shows the win
	/// result; "1103" shows the reset popup; any other code goes through APIError. Both error paths
	/// return to the previous scene.
	/// </summary>
	private void _ClearedDimensionResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ClearedDimensionResult data = res.GetData<NetworkManager.ClearedDimensionResult>();
		
		if(data.Code.Equals("0"))
		{
			DataManager.instance.UdDimensionInfo = data.UdDimension;
			DataManager.instance.InitUdDimensionUnitInfo(data.UdDimensionUnit);
			
			EvriViaUIMissionCleared.CheckNewMission(data.MissionClearList);
			
			ResultWin();
		}
		else if(data.Code.Equals("1103"))
		{
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("dimension_popup_reset"), string.Empty, delegate(EvriViaUIPopup.Result popupRes)
			{
				// timeScale is set back to 1 before leaving, so the next scene does not run at the
				// battle's speed.
				Time.timeScale = 1f;
				SceneManager.NextScene(Global.prevSceneName, "Loading", null, null, GameMode.Quest);
			});
		}
		else
		{
			NetworkManager.APIError(data.Code, string.Empty, delegate()
			{
				Time.timeScale = 1f;
				SceneManager.NextScene(Global.prevSceneName, "Loading", null, null, GameMode.Quest);
			});
		}
	}
	
	private void _FailedDimensionResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		// The failure response is read as the same result type as a clear; on success it stores
		// the data and shows the fail result, with no mission check.
		NetworkManager.ClearedDimensionResult data = res.GetData<NetworkManager.ClearedDimensionResult>();
		
		if(data.Code.Equals("0"))
		{
			DataManager.instance.UdDimensionInfo = data.UdDimension;
			DataManager.instance.InitUdDimensionUnitInfo(data.UdDimensionUnit);
			
			ResultFail();
		}
		else if(data.Code.Equals("1103"))
		{
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("dimension_popup_reset"), string.Empty, delegate(EvriViaUIPopup.Result popupRes)
			{
				Time.timeScale = 1f;
				SceneManager.NextScene(Global.prevSceneName, "Loading", null, null, GameMode.Quest);
			});
		}
		else
		{
			NetworkManager.APIError(data.Code, string.Empty, delegate()
			{
				Time.timeScale = 1f;
				SceneManager.NextScene(Global.prevSceneName, "Loading", null, null, GameMode.Quest);
			});
		}
	}
	
	private void _RequestFailed(string context = null, string errorCode = null)
	{
		// An empty context falls back to the localized generic network error text.
		if(string.IsNullOrEmpty(context))
		{
			context = LocalizationManager.GT_Etc("net_9999");
		}
		
		NetworkManager.APIError(errorCode, context, delegate()
		{
			Time.timeScale = 1f;
			SceneManager.NextScene(Global.prevSceneName, "Loading", null, null, GameMode.Quest);
		});
	}
	
	
	protected override void _OnViewBattleFieldStart()
	{
		base._OnViewBattleFieldStart();
		
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UICollider);
		
		// The top HUD follows the first enemy, and only when at least one enemy exists.
		if(otherParty.Count > 0)
		{
			gameBattleUIManager.ShowUnitTopHUD(otherParty[0]);
		}
		
		gameBattleUIManager.Show();
		
		gameBattleUIManager.ShowBattleStart();
		
	}
	
	protected override void _OnViewBattleFieldEnd()
	{
		base._OnViewBattleFieldEnd();
		
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UICollider);
		
		// Combat starts only after the battlefield view has ended and the UI collider is hidden.
		BattleStart();
	}
}
