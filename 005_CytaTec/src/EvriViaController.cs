/*
 * Sets up and runs one battle scene from a single MonoBehaviour that registers itself as the
 * static shared instance. Init finds or adds the battle subsystem components on its own
 * GameObject, then loads the stage for the current round and game mode. StageLoad picks the stage
 * name from data tables by mode and round. On failure it shows a popup that returns to the World
 * scene. The On* dispatcher methods raise the matching C# event, and some of them then forward to
 * the statistics, wave, aggro and UI managers in a fixed order.
 */
using UnityEngine;

public class EvriViaController : MonoBehaviour
{
	public float	AGGRO_MAGNIFICATION	= 2.1f;
	
	/// <summary>
	/// Assigned in Init and cleared in OnDestroy, so it is null before the first Awake and after
	/// the controller is destroyed.
	/// </summary>
	private static EvriViaController _sharedInstance;
	/// <summary>
	/// Guards Init so a second call, whether explicit or from Awake, does not add subsystem or mode
	/// components twice.
	/// </summary>
	private bool _init;
	public EvriViaController() : base() {}

	/// <summary>
	/// Written only while currentRound is 1 in _InitMode, from Global.gameMode; later rounds keep
	/// the value they already have.
	/// </summary>
	public GameMode gameMode { get; private set; }
	/// <summary>
	/// Prefers the stage id of the mode component held by the play manager. When the play manager
	/// or its mode is null, it falls back to the Global lookup keyed by gameMode.
	/// </summary>
	public int stageId
	{
		get { return (playManager != null && playManager.mode != null) ? playManager.mode.stageId : Global.GetModeStageID(gameMode); }
	}

	public static EvriViaController sharedInstance { get { return _sharedInstance; } }

	public EvriViaDirector gameDirector	{ get; private set; }
	public EvriViaStageManager stageManager	{ get; private set; }
	public EvriViaPlayManager playManager	{ get; private set; }
	public TriggerManager triggerManager	{ get; private set; }
	public BuffManager buffManager		{ get; private set; }
	public EvriViaBattleUIManager battleUIManager	{ get; private set; }
	public EvriViaAggroManager aggroManager	{ get; private set; }
	public GameObject cachedGameObject	{ get; private set; }
	public EvriViaQuestManager questManager	{ get; private set; }
	public EvriViaMonsterWaveManager waveManager	{ get; private set; }
	
	public delegate void RoundEventDeleagte(int currentRound);
	public delegate void GameClearEventDelegate(bool clear);
	public delegate void AddFriendEventDelegate(EvriViaUnit friendUnit, int idx);
	public delegate void SimpleUnitEventDelegate(EvriViaUnit unit, bool skill);
	public delegate void DragEndEventDelegate(bool cancel, EvriViaUnit from, EvriViaUnit to, Vector3 toPos);
	public delegate void TapUnitEventDelegate(EvriViaUnit unit);
	public delegate void TapPosEventDelegate(Vector3 pos);
	public delegate void UnitControlEndEventDelegate(bool cancel, EvriViaUnit controlUnit, EvriViaPlayManager.ControlType controlType, EvriViaUnit[] targets, Vector3 toPos, int skillId);
	public delegate void CutInEventDelegate(EvriViaUnit unit, EvriViaSkillBase skill);

	// round event
	public event RoundEventDeleagte		onRoundStart;
	/// <summary>
	/// These events can only be invoked inside this class, and each is raised by its On* dispatcher
	/// below. The null checks there make raising an event a no-op when nothing is subscribed.
	/// </summary>
	public event RoundEventDeleagte		onRoundClear;
	public event RoundEventDeleagte		onRoundFail;
	public event RoundEventDeleagte		onRoundContinue;
	public event RoundEventDeleagte		onRoundReset;
	public event GameClearEventDelegate	onGameClear;
	public event AddFriendEventDelegate	onAddFriendUnit;
	public event SimpleUnitEventDelegate onDragStartUnit;
	public event DragEndEventDelegate	onDragEndUnit;
	public event TapUnitEventDelegate	onTapUnit;
	public event TapPosEventDelegate	onTapPos;
	public event UnitControlEndEventDelegate onEndUnitControl;
	public event CutInEventDelegate		onEndCutIn;
	public event EvriViaUnit.DieEventDelegate	onUnitDie;
	public event EvriViaUnit.DieEventDelegate	onUnitDead;
	public event EvriViaUnit.SimpleUnitEventDelegate onHPChange;
	public event EvriViaUnit.SimpleUnitEventDelegate onUnitRegen;
	public event EvriViaUnit.SimpleUnitEventDelegate onUnitRevive;
	public event EvriViaUnit.SkillEventDelegate onStartSkill;
	public event EvriViaUnit.SkillEventDelegate onEndSkill;
	public event EvriViaUnit.CrowdControlEventDelegate onStartCC;
	public event EvriViaUnit.CrowdControlEventDelegate onEndCC;

	public void Awake()
	{
		// Running Init here makes sharedInstance and every subsystem property available as soon as
		// the component is created.
		Init();
	}
	
	/// <summary>
	/// Order matters. cachedGameObject must be set before _InitSubsystems, because
	/// _GetOrAddComponent adds through it. The subsystems must exist before _InitMode reads
	/// playManager.
	/// </summary>
	public void Init()
	{
		if (!_init)
		{
			_init = true;
			_sharedInstance = this;
			cachedGameObject = base.gameObject;

			_InitSubsystems();
			_InitMode();
		}
	}
	
	public void OnDestroy()
	{
		_sharedInstance = null;
	}

	/// <summary>
	/// Unity passes false when the application resumes. Resuming in the middle of a battle opens
	/// the pause menu through Pause. This relies on Init having already set playManager.
	/// </summary>
	public void OnApplicationPause(bool flag)
	{
		if(flag == false && playManager.inBattle == true)
		{
			Pause();
		}
	}

	/// <summary>
	/// The battle UI is loaded through the UI manager rather than added as a component. The cast
	/// assumes Load returns an EvriViaBattleUIManager for Battle_Stage.
	/// </summary>
	protected void _InitSubsystems()
	{
		triggerManager = _GetOrAddComponent<TriggerManager>();
		buffManager = _GetOrAddComponent<BuffManager>();
		playManager = _GetOrAddComponent<EvriViaPlayManager>();
		gameDirector = _GetOrAddComponent<EvriViaDirector>();
		questManager = _GetOrAddComponent<EvriViaQuestManager>();
		stageManager = _GetOrAddComponent<EvriViaStageManager>();
		aggroManager = _GetOrAddComponent<EvriViaAggroManager>();
		waveManager = _GetOrAddComponent<EvriViaMonsterWaveManager>();

		EvriViaUIManager.Kind kind = EvriViaUIManager.Kind.Battle_Stage;
		battleUIManager = (EvriViaBattleUIManager)EvriViaUIManager.Inst.Load(kind);
	}

	/// <summary>
	/// Reuses a component that is already on the object, so repeated setup never stacks duplicates.
	/// GetComponent and AddComponent both act on the same GameObject.
	/// </summary>
	protected T _GetOrAddComponent<T>() where T : MonoBehaviour
	{
		T ret = GetComponent<T>();
		if (ret == null)
		{
			ret = cachedGameObject.AddComponent<T>();
		}
		return ret;
	}

	/// <summary>
	/// A round below 1 is normalised to 1, so round 0 becomes round 1. Only round 1 records
	/// gameMode, adds the mode component and initialises the play manager. If StageLoad fails, the
	/// method returns before any UI data is set, and the error popup takes over.
	/// </summary>
	protected void _InitMode()
	{
		if (playManager.currentRound < 1)
		{
			playManager.currentRound = 1;
		}
		if (playManager.currentRound == 1)
		{
			gameMode = Global.gameMode;
		}
		
		if (!StageLoad())
		{
			return;
		}

		// data
		battleUIManager.InitData();

		if (playManager.currentRound == 1)
		{
			EvriViaMode gameModeComp = null;
			// A mode with no case here is logged as an error, and playManager.Init is not called.
			switch (gameMode)
			{
				case GameMode.Quest:
					gameModeComp = gameObject.AddComponent<EvriViaModeQuest>();
					break;

				case GameMode.Raid:
					gameModeComp = gameObject.AddComponent<EvriViaModeRaid>();
					break;

				case GameMode.Daily:
					gameModeComp = gameObject.AddComponent<EvriViaModeDaily>();
					break;

				case GameMode.Dimension:
					gameModeComp = gameObject.AddComponent<EvriViaModeDimension>();
					break;

				case GameMode.Suppress:
					gameModeComp = gameObject.AddComponent<EvriViaModeSuppress>();
					break;
					
				case GameMode.Tutorial:
					gameModeComp = gameObject.AddComponent<EvriViaModeTutorial>();
					break;
					
				case GameMode.Intrusion:
					gameModeComp = gameObject.AddComponent<EvriViaModeIntrusion>();
					break;
					
				case GameMode.EventDungeon:
					gameModeComp = gameObject.AddComponent<EvriViaModeEventDungeon>();
					break;
					
				case GameMode.Arena:
					gameModeComp = gameObject.AddComponent<EvriViaModeArena>();
					break;

				default:
					Debug.LogError(gameMode);
					break;
			}

			if (gameModeComp != null)
			{
				playManager.Init(gameModeComp);
			}
		}
		
		// Runs on every round that loads, refilling the unit slots from the player's party and
		// resetting the target HUD.
		battleUIManager.InitUnitSlots(playManager.myParty.members);
		battleUIManager.unitHUD.ShowTargetHUD(false, true, true, true);
	}

	public void Play()
	{
		playManager.Play();

		// UI
		battleUIManager.HideOption();
	}

	/// <summary>
	/// Ignored outside battle, during a slow effect or cut-in, or while a scenario UI is showing.
	/// If play is already paused, only the option UI is shown again.
	/// </summary>
	public void Pause()
	{
		if(playManager.inBattle == false || playManager.isRunningSlowEffect == true || playManager.isPlayingCutIn == true)
		{
			return;
		}

		// 시나리오 UI
		if(EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isShowing == true)
		{
			return;
		}

		if(!playManager.paused)
		{
			playManager.Pause();
			
		} 
		battleUIManager.ShowOption();
	}

	public void Win()
	{
		playManager.Win();
	}
	
	public void Lose()
	{
		playManager.Lose();
	}

	/// <summary>
	/// Reloads the stage for the current round before resetting play. If the load fails, the play
	/// manager is left untouched.
	/// </summary>
	public void Reset()
	{
		if (!StageLoad())
		{
			return;
		}
		playManager.Reset();
	}

	#region stage load
	/// <summary>
	/// Quest and EventDungeon share the quest table, and Suppress and Intrusion share the boss
	/// table. Round 2 takes battleStage2, round 3 takes battleStage3, and any other round takes
	/// battleStage1. For example, round 3 in Raid reads
	/// GdRaidDungeonListInfo[stageId].battleStage3. Returns true only when stageManager.Load
	/// completes without throwing.
	/// </summary>
	public bool StageLoad()
	{
		try
		{
			string stageName = null;
			GdQuestBase questInfo = null;
			if (gameMode == GameMode.Quest || gameMode == GameMode.EventDungeon)
			{
				questInfo = DataManager.instance.GdQuestInfo[stageId];
			}
			else if (gameMode == GameMode.Raid)
			{
				questInfo = DataManager.instance.GdRaidDungeonListInfo[stageId];
			}
			else if (gameMode == GameMode.Daily)
			{
				questInfo = DataManager.instance.GdDailyDungeonInfo[stageId];
			}
			else if (gameMode == GameMode.Dimension)
			{
				questInfo = DataManager.instance.GdDimensionInfo[stageId];
			}
			else if (gameMode == GameMode.Suppress)
			{
				questInfo = DataManager.instance.GdBossDungeonListInfo[stageId];
			}
			else if (gameMode == GameMode.Intrusion)
			{
				questInfo = DataManager.instance.GdBossDungeonListInfo[stageId];
			}

			if (questInfo != null)
			{
				stageName = questInfo.battleStage1;
				if (playManager.currentRound == 2)
				{
					stageName = questInfo.battleStage2;
				}
				else if (playManager.currentRound == 3)
				{
					stageName = questInfo.battleStage3;
				}
			}
			
			// Tutorial always uses a fixed stage. Arena reads the table entry keyed 1 and uses a
			// fixed name if that entry's stage is empty. For the other modes, a null name,
			// including from a table entry with no stage for the round, falls back to the test
			// stage.
			if(gameMode == GameMode.Tutorial)
			{
				stageName = "St03_HolyGalatea02_N02e";
			}
			else if (gameMode == GameMode.Arena)
			{
				GdArena arenaInfo = DataManager.instance.GdArenaInfo[1];
				stageName = arenaInfo.battleStage1;
				if (string.IsNullOrEmpty(stageName))
				{
					stageName = "Se01_Event03_A01d";
				}
			}
			else if (stageName == null)
			{
				// dev
				stageName = "St_01_HeroTestGateway";
			}

			// The round is passed along with the name so the stage manager knows which round it is
			// loading.
			stageManager.Load(stageName, playManager.currentRound);
		}
		catch (EvriViaStageManager.StageLoadException ex)
		{
			// A StageLoadException adds its message under the localized error text. Any other
			// exception shows the same popup without that detail. Both paths return false.
			if (Global.useDebugLog)
			{
				Debug.LogError("Could not load stage.");
				Debug.LogException(ex);
			}
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine(LocalizationManager.GT_Etc("battle_error_init_data", false));
			sb.Append(ex.Message);
			EvriViaUIManager.Inst.ShowPopup(sb.ToString(), string.Empty, delegate(EvriViaUIPopup.Result res) {
				// Closing the popup sets Time.timeScale back to 1, so the World scene does not
				// inherit a paused or scaled time.
				Time.timeScale = 1;
				SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
			});
				
			return false;
		}
		catch (System.Exception ex) {
			if (Global.useDebugLog)
			{
				Debug.LogError("Could not load stage.");
				Debug.LogException(ex);
			}
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("battle_error_init_data", false), string.Empty, delegate(EvriViaUIPopup.Result res) {
				Time.timeScale = 1;
				SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
			});
			return false;
		}
		return true;
	}
	#endregion

	#region public function

	public TriggerManager GetTriggerManager()
	{
		return triggerManager;
	}
	
	/// <summary>
	/// Lookup is delegated to the static EvriViaUnit.Get; this controller keeps no unit list of its
	/// own.
	/// </summary>
	public EvriViaUnit GetUnit(int id)
	{
		return EvriViaUnit.Get(id);
	}

	#endregion

	#region dispatcher method
	public void OnRoundStart(int currentRound)
	{
		if (Global.useDebugLog) Debug.Log("OnRoundStart - " + currentRound);
		if (onRoundStart != null) onRoundStart(currentRound);

		// Listeners run first, then the wave manager starts its run, then the battle UI adds a
		// friend unit.
		if (waveManager != null)
		{
			waveManager.Run();
		}

		if (battleUIManager != null)
		{
			battleUIManager.AddFriendUnit();
		}
	}
	
	public void OnRoundClear(int currentRound)
	{
		if (Global.useDebugLog) Debug.Log("OnRoundClear - " + currentRound);

		// Rounds before the last one clear the units' statistics; the last one takes the snapshot
		// that the damage screen sums, so its shares are of the same round's damage. This happens
		// before listeners run, so handlers see the cleaned-up parties.
		if(currentRound != playManager.totalRound)
		{
			// 다음 라운드로 넘어갈 때 적 아군 중 쓰러져 있는 캐릭터 정리
			EvriViaStatisticsManager.ClearPartyUnitData(playManager.myParty);
			EvriViaStatisticsManager.ClearPartyUnitData(playManager.otherParty);
		}
		else
		{
			// 통계 스냅샷
			EvriViaStatisticsManager.MakeSnapshot(currentRound, playManager.myParty);
			EvriViaStatisticsManager.MakeSnapshot(currentRound, playManager.otherParty);
		}


		if (onRoundClear != null) onRoundClear(currentRound);

		// The wave and aggro managers are notified only after the round-clear listeners have run.
		if (waveManager != null)
		{
			waveManager.OnRoundClear(currentRound);
		}

		if(aggroManager != null)
		{
			aggroManager.OnRoundClear();
		}
	}
	
	public void OnRoundFail(int currentRound)
	{
		if (Global.useDebugLog) Debug.Log("OnRoundFail - " + currentRound);
		if (onRoundFail != null) onRoundFail(currentRound);		
	}

	public void OnRoundContinue(int currentRound)
	{
		if (Global.useDebugLog) Debug.Log("OnRoundContinue - " + currentRound);
		if (onRoundContinue != null) onRoundContinue(currentRound);
	}

	public void OnGameClear(bool clear)
	{
		if (Global.useDebugLog) Debug.Log("OnGameClear - " + clear);
		if (onGameClear != null) onGameClear(clear);
	}
	
	public void OnRoundReset(int currentRound)
	{
		if (Global.useDebugLog) Debug.Log("OnRoundReset - " + currentRound);
		if (onRoundReset != null) onRoundReset(currentRound);
	}

	public void OnAddFriendUnit(EvriViaUnit friendUnit, int idx)
	{
		// When debug logging is on, friendUnit.infoId is read, so friendUnit must not be null
		// then.
		if (Global.useDebugLog) Debug.Log("OnAddFriend - " + friendUnit.infoId);
		if (onAddFriendUnit != null) onAddFriendUnit(friendUnit, idx);
	}

	public void OnDragUnitStart(EvriViaUnit unit, bool skill)
	{
		if (Global.useDebugLog) Debug.Log(string.Format("OnDragStartUnit - {0} {1}", unit.name, skill ? "(skill)" : "(attack/move)"));
		if (onDragStartUnit != null) onDragStartUnit(unit, skill);
	}

	public void OnDragEndUnit(bool cancel, EvriViaUnit from, EvriViaUnit to, Vector3 toPos)
	{
		// from is dereferenced for the log. When to is null, the log prints toPos to one decimal
		// place instead.
		if (Global.useDebugLog) Debug.Log(string.Format("OnDragEndUnit - {0}->{1} {2}", from.name, to != null ? to.name : toPos.ToString("0.0"), cancel ? "(cancel)" : string.Empty));
		if (onDragEndUnit != null) onDragEndUnit(cancel, from, to, toPos);
	}

	public void OnTapUnit(EvriViaUnit unit)
	{
		if (Global.useDebugLog) Debug.Log(string.Format("OnTapUnit - {0}", unit.name));
		if (onTapUnit != null) onTapUnit(unit);
	}
	
	public void OnTapPos(Vector3 pos)
	{
		if (Global.useDebugLog) Debug.Log(string.Format("OnTapPos - {0}", pos.ToString("0.00")));
		if (onTapPos != null) onTapPos(pos);
	}
	
	public void OnEndUnitControl(bool cancel, EvriViaUnit controlUnit, EvriViaPlayManager.ControlType controlType, EvriViaUnit[] targets, Vector3 toPos, int skillId)
	{
		if (Global.useDebugLog) Debug.Log(string.Format("OnEndUnitControl - {0}, {1}, {2}, {3}", cancel, controlUnit.name, controlType, toPos));
		if (onEndUnitControl != null) onEndUnitControl(cancel, controlUnit, controlType, targets, toPos, skillId);
	}
	
	public void OnEndCutIn(EvriViaUnit unit, EvriViaSkillBase skill)
	{
		// A null skill is logged as id 0 and passed to listeners unchanged.
		if (Global.useDebugLog) Debug.Log(string.Format("OnEndCutIn - {0}, {1}", unit.name, skill != null ? skill.id : 0));
		if (onEndCutIn != null) onEndCutIn(unit, skill);
	}

	/// <summary>
	/// Order is listeners, then kill statistics, then the wave manager, then the UI, then aggro.
	/// The UI adds a friend unit only when the dying unit's party type is My.
	/// </summary>
	public void OnUnitDie(EvriViaUnit unit, EvriViaUnit from)
	{
		if (onUnitDie != null) onUnitDie(unit, from);

		EvriViaStatisticsManager.RecordKill(from, unit);

		if (waveManager != null)
		{
			waveManager.OnUnitDie(unit, from);
		}
		
		if (battleUIManager != null)
		{
			if (unit.GetParty(false).type == EvriViaParty.Type.My)
			{
				battleUIManager.AddFriendUnit();
			}
		}

		if(aggroManager != null)
		{
			aggroManager.OnUnitDie(unit);
		}
	}

	/// <summary>
	/// Does no bookkeeping of its own, unlike OnUnitDie; it only raises onUnitDead.
	/// </summary>
	public void OnUnitDead(EvriViaUnit unit, EvriViaUnit from)
	{
		if (onUnitDead != null) onUnitDead(unit, from);
	}

	public void OnUnitRegen(EvriViaUnit unit)
	{
		if (onUnitRegen != null) onUnitRegen(unit);
	}

	public void OnUnitRevive(EvriViaUnit unit)
	{
		if (onUnitRevive != null) onUnitRevive(unit);
	}

	/// <summary>
	/// Raises no event; the damage is only recorded in the statistics, tagged with the current
	/// round.
	/// </summary>
	public void OnUnitDamage(EvriViaUnit unit, EvriViaUnit from, CytaTec.DamageInfo damageInfo, double actualDamage)
	{
		EvriViaStatisticsManager.RecordDamage(unit, from, damageInfo, actualDamage, playManager.currentRound);
	}
	
	public void OnUnitHPChange(EvriViaUnit unit)
	{
		if (onHPChange != null) onHPChange(unit);
	}
	
	/// <summary>
	/// Forwards the skill id, target buffer info and critical flag to listeners unchanged;
	/// OnUnitEndSkill does the same for the end of the skill.
	/// </summary>
	public void OnUnitStartSkill(EvriViaUnit unit, int skillID, EvriViaUnit.SkillTargetBufferInfo info, bool isCritical)
	{
		if (onStartSkill != null) onStartSkill(unit, skillID, info, isCritical);
	}
	
	public void OnUnitEndSkill(EvriViaUnit unit, int skillID, EvriViaUnit.SkillTargetBufferInfo info, bool isCritical)
	{
		if (onEndSkill != null) onEndSkill(unit, skillID, info, isCritical);
	}
	
	/// <summary>
	/// Crowd-control start and end are relayed as they arrive, with no state kept here.
	/// </summary>
	public void OnUnitStartCC(EvriViaUnit unit, EvriViaUnit.CrowdControlType cc)
	{
		if (onStartCC != null) onStartCC(unit, cc);
	}
	
	public void OnUnitEndCC(EvriViaUnit unit, EvriViaUnit.CrowdControlType cc)
	{
		if (onEndCC != null) onEndCC(unit, cc);
	}
	#endregion
}
