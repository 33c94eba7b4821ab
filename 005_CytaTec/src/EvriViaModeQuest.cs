/*
 * Runs a quest-mode battle of several rounds. Init reads the quest and scenario rows for the
 * stored stage id, spawns heroes on round 1 and the round's monster group, then starts an intro
 * action and a per-frame coroutine that watches for defeat or round clear. The action-end
 * overrides chain into an optional round-start scenario or tutorial script before BattleStart. A
 * cleared non-final round goes through NextRound and an optional round-end scenario, then
 * increments currentRound and resets the controller. The final round ends in Win or Lose, and each
 * posts its result to the server, whose reply updates cached user data, retries code 1053 via
 * popup, or logs out to the main scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EvriViaModeQuest : EvriViaMode
{
    /// <summary>
    /// Round-start scenario name chosen in _OnMoveToBattleFieldStart and played in
    /// _OnMoveToBattleFieldEnd; it is set to null when scenarios are off or a tutorial script is
    /// showing.
    /// </summary>
    string _roundStartScenario;

    /// <summary>
    /// Quest row for stageId; it supplies the round count, the monster group id of each round, and
    /// the sub-quest ids used in the tutorial clear result.
    /// </summary>
    public GdQuest gdQuest { get; private set; }
    public GdScenarioSetting gdScenarioSetting { get; private set; }
    /// <summary>
    /// Builds the state for the current round. It runs again each time _ResetRound fires, so the
    /// hero spawn and the onUnitDie subscription are limited to round 1 to avoid duplicates on
    /// later rounds.
    /// </summary>
    public override void Init()
    {
        base.Init();

        // A stored stage id below 1 is replaced with the default (1, 1) so that the table lookups
        // below have a key.
        if (Global.GetModeStageID(GameMode.Quest) < 1)
            Global.SetModeStageID(GameMode.Quest, 1, 1);

        stageId = Global.GetModeStageID(GameMode.Quest);
        // Both tables are read by indexer with the same stageId, so the id must exist in the quest
        // table and in the scenario-setting table.
        gdQuest = DataManager.instance.GdQuestInfo[stageId];
        gdScenarioSetting = DataManager.instance.GdScenarioSettingInfo[stageId];

        gamePlayManager.totalRound = gdQuest.round;
        // Only the last round counts as the boss round. For example, when gdQuest.round is 3,
        // round 3 sets this to true and rounds 1 and 2 set it to false. The flag changes how
        // _CreateEnemy places units. Enemies are only created for rounds 1 to 3 whose group id is
        // above 0; in any other case otherParty is not cleared here.
        gamePlayManager.isBossRound = (gamePlayManager.currentRound == gdQuest.round);

        // Hero
        if (gamePlayManager.currentRound == 1)
            _CreateHero();

        // Enemy
        if ((gamePlayManager.currentRound == 1 && gdQuest.monsterGroup1 > 0) ||
            (gamePlayManager.currentRound == 2 && gdQuest.monsterGroup2 > 0) ||
            (gamePlayManager.currentRound == 3 && gdQuest.monsterGroup3 > 0))
            _CreateEnemy(gdQuest, gamePlayManager.currentRound);

        // Starts the round and picks the intro action; the actions then end in _BattleStart
        // through the overridden callbacks below.
        _StartRound();

        // Each Init starts a new watcher coroutine. The previous watcher has already stopped,
        // because it breaks after calling NextRound, Win or Lose.
        StartRoundCheck();

        // Called after heroes and enemies have been added, so the HUD sees this round's units.
        gameBattleUIManager.InitUnitStateHUD();

        if (gamePlayManager.currentRound == 1)
        {
            // 1스테이지 시작시에만 호출
            gameController.questManager.SetSubQuest(stageId);

            // Subscribed only once per battle because Init repeats every round; OnDestroy removes
            // the handler.
            gameController.onUnitDie += _OnUnitDie;
        }
    }

    public override void StartRoundCheck()
    {
        // The coroutine runs until this round ends; see _CheckRoundState for how the outcome is
        // chosen.
        StartCoroutine(_CheckRoundState());
    }

    public override void Win()
    {
        // The base result runs before the clear request is sent to the server.
        base.Win();

        _ClearedQuestRequest();
    }

    public override void Lose()
    {
        // The base result runs before the failure request is sent to the server.
        base.Lose();

        _FailedQuestRequest();
    }

    public override void Reset()
    {
        // Reset is deferred to a coroutine so that ResetRound can settle for half a second before
        // Init rebuilds the round.
        StartCoroutine(_ResetRound());
    }

    public override void TimeOver()
    {
        // In this mode, time running out only writes a debug log; it does not end the round or
        // decide the result.
        if (Global.useDebugLog)
            Debug.Log("TimeOver");
    }
    
    public void OnDestroy()
    {
        // Unity calls this when the component is destroyed. The null check covers a controller
        // that is already gone, and removing the handler stops _OnUnitDie from firing after this
        // mode is destroyed.
        if (gameController != null)
            gameController.onUnitDie -= _OnUnitDie;
    }

    /// <summary>
    /// Spawns the heroes of the selected party slot set. Zero serial numbers mark empty slots and
    /// are skipped, and units the maker fails to build are left out. heroCount therefore comes from
    /// myParty, not from the array length. For example, a party of {12, 0, 34, 0, 56} where every
    /// unit builds gives heroCount 3.
    /// </summary>
    void _CreateHero()
    {
        long[] party = null;

        party = EvriViaUserSettings.GetParty(Global.partyNumber);

        for (int i = 0; i < party.Length; ++i)
        {
            long sNo = party[i];

            if (sNo == 0)
                continue;

            UdUnit udUnit = DataManager.instance.GetUdUnit(sNo);

            EvriViaUnit heroUnit = EvriViaObjectMaker.MakeHeroUnit(udUnit, null);

            if (heroUnit != null)
            {
                // Death and revive hooks let the base class track which heroes are alive, which
                // _CheckRoundState then reads.
                heroUnit.onDie += OnHeroUnitDie;
                heroUnit.onRevive += OnHeroUnitRevive;

                base.AddUnit(heroUnit, EvriViaParty.Type.My, true);
            }
        }

        // Formation buffs receive the raw party array, empty slots included, together with the
        // members that were actually created.
        AddFormationBuffs(party, myParty.members, 0, 0);

        gamePlayManager.heroCount = myParty.Count;
        gamePlayManager.heroDeadCount = 0;
    }

    /// <summary>
    /// Replaces the enemy party with the monster group of the given round. Regular NPCs come first
    /// and gimmicks after them in one list, and each entry gets a slot position, a scale and a
    /// facing. Only created non-gimmick units count toward enemyCount.
    /// </summary>
    void _CreateEnemy(GdQuest quest, int round)
    {
        otherParty.RemoveAllUnits();

        // Round 1, 2 or 3 selects the matching group id; any other round falls through to 0, which
        // is then used as the table key.
        int monsterGroupId = ((round == 1 ? quest.monsterGroup1 : round == 2 ? quest.monsterGroup2 : round == 3 ? quest.monsterGroup3 : 0));
        GdMonsterGroup gdMonsterGroup = DataManager.instance.GdMonsterGroupInfo[monsterGroupId];

        List<GdNpc> list = new List<GdNpc>();

        // List order matters: indices below gdNpcList.Count are regular NPCs and those above are
        // gimmicks. The gimmick formation lookup further down depends on this order.
        list.AddRange(gdMonsterGroup.gdNpcList);
        list.AddRange(gdMonsterGroup.gimmickList);

        int count = list.Count;
        int createdNPCCount = 0;

        // The position and scale buffers are reused across rounds while the group size stays the
        // same, and reallocated when the entry count changes.
        if (_enemyPositions == null || _enemyPositions.Length != count)
            _enemyPositions = new Vector3[count];

        if (_enemyScales == null || _enemyScales.Length != count)
            _enemyScales = new Vector3[count];

        // The start waypoint is the point every non-boss enemy turns to face.
        Vector3 _enemyBasePosition = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_START);

        int dropObjectIndex = -1;

        // Only the final round picks a drop carrier. Random.Range with int arguments excludes the
        // maximum, so a list of 5 entries picks an index from 0 to 4. Gimmick entries can be
        // picked too.
        if (quest.round == round)
        {
            dropObjectIndex = Random.Range(0, count);
        }

        if (gameController.waveManager != null)
        {
            // The group's level is written into the wave data before it is handed to the wave
            // manager.
            GdMonsterWave waveData = quest.GetMonsterWave(round);
            waveData.appearMonsterLevel = gdMonsterGroup.level;
            gameController.waveManager.Set(waveData);
        }

        for (int i = 0; i < count; ++i)
        {
            GdNpc npcData = list[i];

            // Entries with id 0 are not created and are logged as errors; a unit that is built as
            // null is skipped without a log.
            if (npcData.id != 0)
            {
                EvriViaUnit enemyUnit = EvriViaObjectMaker.MakeNPCUnit(npcData, gdMonsterGroup.level, null);

                if (enemyUnit != null)
                {
                    // Boss, Named and Raid units are the ones that walk out of the boss door
                    // during the boss round.
                    bool isNamedMonster = (enemyUnit.npcType == CytaTec.NPCType.Boss || enemyUnit.npcType == CytaTec.NPCType.Named || enemyUnit.npcType == CytaTec.NPCType.Raid);

                    if (dropObjectIndex == i)
                        enemyUnit.dropType = 2;    // 드랍오브젝트
                    else
                        enemyUnit.dropType = 1;

                    // Each enemy starts at full health.
                    enemyUnit.Regen(enemyUnit.totalHP);

                    // Gimmicks get no die or revive hooks, and they are not counted in enemyCount,
                    // so they take no part in the kill tracking.
                    if(enemyUnit.npcType != CytaTec.NPCType.Gimmick)
                    {
                        enemyUnit.onDie += OnEnemyUnitDie;
                        enemyUnit.onRevive += OnEnemyUnitRevive;
                    }

                    Vector3 gimmickPosition = Vector3.zero;

                    if (npcData.npcType == 4)
                    {
                        // Gimmicks are appended after the regular NPCs in the list, so their
                        // formation index is the position minus the regular NPC count; this relies on
                        // the two lists lining up as the monster group defines them.
                        int gimmickFormationId = gdMonsterGroup.GetGimmickFormationId(i - gdMonsterGroup.gdNpcList.Count);
                        gimmickPosition = gameStageManager.GetGimmickPosition(gimmickFormationId);
                    }
                    else
                    {
                        int enemyFormationId = gdMonsterGroup.npcFormation;
                        // Regular NPCs take the group's formation, and the slot is their list
                        // index i.
                        gimmickPosition = gameStageManager.GetEnemyPosition(enemyFormationId, i);
                    }

                    float objScale = npcData.objScale;
                    // Per-object overrides keyed on the object name: one exact name gets a fixed
                    // height and scale, and any name containing the other string gets a larger
                    // attack range offset.
                    if (npcData.objName.Equals("BDb31_Khan"))
                    {
                        gimmickPosition.y = -10.6f;
                        objScale = 0.7f;
                    }
                    else if (npcData.objName.Contains("Agnios"))
                    {
                        enemyUnit.attackRangeOffset = 6.5f;
                    }

                    // Each stored slot position is lifted 0.1 on y above the stage position.
                    _enemyPositions[i] = gimmickPosition + new Vector3(0f, 0.1f, 0f);
                    // A negative scale mirrors only the x axis. For example, -0.8 gives (-0.8,
                    // 0.8, 0.8), and 0.8 gives (0.8, 0.8, 0.8).
                    if (objScale < 0.0f)
                        _enemyScales[i] = new Vector3(objScale, -objScale, -objScale);
                    else
                        _enemyScales[i] = new Vector3(objScale, objScale, objScale);

                    // In the boss round, the slot positions and scales are stored but not applied
                    // here. Named units start at the boss appear point, and all others are parked
                    // far away at x = 1000.
                    if (gamePlayManager.isBossRound)
                    {
                        // Boss는 문에서 걸어나오고 일반 몹은 바로 나타나기
                        if (isNamedMonster)
                        {
                            enemyUnit.cachedTransform.position = gameStageManager.bossAppearPosition.position;
                            enemyUnit.cachedTransform.rotation = gameStageManager.bossAppearPosition.rotation;
                        }
                        else
                        {
                            enemyUnit.cachedTransform.position = new Vector3(1000.0f, 0.0f, 0.0f);

                            // Giving the target the unit's own y keeps the direction flat, so
                            // LookRotation turns the unit only around the vertical axis.
                            Vector3 basePos = new Vector3(_enemyBasePosition.x, enemyUnit.cachedTransform.position.y, _enemyBasePosition.z);

                            Vector3 dir = (basePos - enemyUnit.cachedTransform.position);
                            dir.Normalize();

                            enemyUnit.cachedTransform.rotation = Quaternion.LookRotation(dir);
                        }
                    }
                    else
                    {
                        // In non-boss rounds, each enemy is placed directly at its slot, turned
                        // flat toward the start waypoint, and given its stored scale.
                        enemyUnit.cachedTransform.position = _enemyPositions[i];

                        Vector3 basePos = new Vector3(_enemyBasePosition.x, enemyUnit.cachedTransform.position.y, _enemyBasePosition.z);

                        Vector3 dir = (basePos - enemyUnit.cachedTransform.position);
                        dir.Normalize();

                        enemyUnit.cachedTransform.rotation = Quaternion.LookRotation(dir);
                        enemyUnit.cachedTransform.localScale = _enemyScales[i];
                    }

                    // Added to the opposing party; that party is what the round checks, the HUD
                    // and the NPC-death scenario read.
                    base.AddUnit(enemyUnit, EvriViaParty.Type.Other, true);

                    if (enemyUnit.npcType != CytaTec.NPCType.Gimmick)
                        ++createdNPCCount;
                }
            }
            else
            {
                Debug.LogError(string.Format("Adventure - Failed to create NPC idx ({0}, {1})", i, npcData.id));
            }
        }

        // For example, 4 NPCs plus 2 gimmicks, one of which fails to build, gives an enemyCount of
        // 3 or 4 depending on which one failed, never 6.
        gamePlayManager.enemyCount = createdNPCCount;
        gamePlayManager.enemyDeadCount = 0;
    }

    /// <summary>
    /// Polls once per frame. Zero living heroes ends the round as a loss. A met clear condition
    /// during battle stops the heroes and kills every remaining enemy, including gimmicks. A
    /// non-final round then moves to the next round. On the final round, inBattle is cleared so
    /// that a later frame reaches the result branch. That branch waits while a slow effect runs,
    /// then ends the round with Win or Lose.
    /// </summary>
    IEnumerator _CheckRoundState()
    {
        while (true)
        {
            if (gamePlayManager.GetAliveHeroCount() == 0)
            {
                EndRound();

                Lose();

                break;
            }

            if (gamePlayManager.CheckRoundClearCondition())
            {
                if (gamePlayManager.inBattle)
                {
                    foreach (EvriViaUnit hero in myParty)
                        hero.Stop(false);

                    foreach (EvriViaUnit enemy in otherParty)
                        enemy.Die(null);

                    if (gamePlayManager.currentRound < gamePlayManager.totalRound)
                    {
                        EndRound();

                        NextRound();

                        break;
                    }
                    else // Win
                    {
                        // inBattle is turned off without a result here; the loop continues, and
                        // the else-if branch below takes over on a following frame.
                        gamePlayManager.inBattle = false;
                    }
                }
                else if (gamePlayManager.currentRound == gamePlayManager.totalRound)
                {
                    // A tutorial script still on screen is closed before the result so it does not
                    // overlap the result flow.
                    if (EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isTutorialScript)
                        EvriViaScenarioUI.current.Hide();

                    // 슬로우 이펙트 실행중이면 끝날때까지 대기
                    if (!gamePlayManager.isRunningSlowEffect)
                    {
                        EndRound();

                        // The result follows the hero count at the moment the slow effect has
                        // finished.
                        if (gamePlayManager.GetAliveHeroCount() <= 0)
                            Lose();
                        else
                            Win();
                        break;
                    }
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// The final round always opens with the boss action, even in a one-round quest. Otherwise,
    /// round 1 opens with the stage-enter action and later rounds go straight to moving onto the
    /// battlefield. Both the stage-enter and the boss action end by calling
    /// MoveToBattleFieldActionStart.
    /// </summary>
    void _StartRound()
    {
        StartRound();

        if (gamePlayManager.currentRound == gamePlayManager.totalRound)
            BossStageActionStart();
        else if (gamePlayManager.currentRound == 1)
            StageEnterActionStart();
        else
            MoveToBattleFieldActionStart();
    }

    IEnumerator _ResetRound()
    {
        // ResetRound runs first, and after 0.5 seconds Init rebuilds the state for the same
        // currentRound value.
        ResetRound();

        yield return new WaitForSeconds(0.5f);

        Init();
    }

    IEnumerator _BattleStartDelayed()
    {
        // A short 0.33-second pause after a round-start scenario finishes, before the battle
        // begins.
        yield return new WaitForSeconds(0.33f);

        _BattleStart();
    }

    /// <summary>
    /// A tutorial script for this round takes priority; without one, the battle HUD and the start
    /// banner are shown before BattleStart.
    /// </summary>
    void _BattleStart()
    {
        string scenarioName = _GetTutorialRoundScenario();
        if (!string.IsNullOrEmpty(scenarioName))
        {
            StartCoroutine(_RoundTutorial(scenarioName));
        }
        else
        {
            _ShowGameBattleUIManager();
            gameBattleUIManager.ShowBattleStart();

            BattleStart();
        }
    }

    /// <summary>
    /// Plays a tutorial script and starts the battle from its load callback. Preaction entries of
    /// the form "name(0)" hide the matching battle toggle. The "battlestart(0)" entry leaves the
    /// battle start to the script. When loading fails, the toggles are left as they were and the
    /// battle starts anyway.
    /// </summary>
    IEnumerator _RoundTutorial(string scenarioName)
    {
        // Same fallback as _BattleStart, for callers that pass no script.
        if (string.IsNullOrEmpty(scenarioName))
        {
            _ShowGameBattleUIManager();
            gameBattleUIManager.ShowBattleStart();

            BattleStart();

            yield break;
        }

        // Any script that is still playing is hidden, and the coroutine yields one frame before
        // the new script is opened.
        if (EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isPlaying)
        {
            EvriViaScenarioUI.current.Hide();
        }

        yield return null;

        EvriViaScenarioUI.Show(scenarioName, (load) =>
        {
            EvriViaScenarioUI.current.disablesSkipButton = true;

            bool battleStart = true;

            if(load)
            {
                bool pauseButton = true;
                bool autoSkill = true;
                bool autoAttack = true;
                bool speed2x = true;

                // Each preaction is matched by exact string, and entries that do not match are
                // ignored, so every toggle stays visible unless a "(0)" entry names it.
                foreach (string action in EvriViaScenarioUI.current.preactions)
                {
                    switch (action)
                    {
                        case "pausebutton(0)":
                            pauseButton = false;
                            break;
                        case "autoskill(0)":
                            autoSkill = false;
                            break;
                        case "autoattack(0)":
                            autoAttack = false;
                            break;
                        case "speed2x(0)":
                            speed2x = false;
                            break;
                        case "battlestart(0)":
                            battleStart = false;
                            break;
                    }
                }

                gameBattleUIManager.showsPauseButton = pauseButton;
                gameBattleUIManager.showsAutoToggle = autoSkill;
                gameBattleUIManager.showsAutoAttackToggle = autoAttack;
                gameBattleUIManager.showsSpeed2xToggle = speed2x;
            }

            _ShowGameBattleUIManager();

            // The battle starts when the script failed to load or did not contain
            // "battlestart(0)".
            if (!load || battleStart)
                BattleStart();
            
        }, (end) =>
        {
            
        });
    }

    /// <summary>
    /// Shows the battle UI and points the top HUD at the first enemy when there is one; a missing
    /// UI manager makes this a no-op.
    /// </summary>
    void _ShowGameBattleUIManager()
    {
        if(gameBattleUIManager != null)
        {
            if(otherParty.Count > 0)
                gameBattleUIManager.ShowUnitTopHUD(otherParty[0]);

            gameBattleUIManager.Show();
        }
    }

    /// <summary>
    /// Plays the quest's end story before the win result screen when scenarios are on and a story
    /// is set. The base ResultWin runs once, either on a load failure or when the story completes.
    /// </summary>
    protected override void ResultWin()
    {
        string scenarioName = gdScenarioSetting.endStory;
        if (Global.scenarioOn && !string.IsNullOrEmpty(scenarioName))
        {
            EvriViaScenarioUI.Show(scenarioName, (load) =>
            {
                if (!load)
                {
                    Debug.LogError(string.Format("Failed to load scenario \"{0}\".", scenarioName));

                    base.ResultWin();
                }
            }, (complete) =>
            {
                base.ResultWin();
            });
        }
        else
        {
            base.ResultWin();
        }
    }

    /// <summary>
    /// Ends play, collects the sub-quest result and works out the ClearBoss flag from the cached
    /// data, then posts the clear to the server.
    /// </summary>
    void _ClearedQuestRequest()
    {
        gamePlayManager.GameOver();
        gameController.OnGameClear(true);

        string subQuestResult = gameController.questManager.GetSubStageResultString();

        // In the total_battle_training tutorial, a quest that has never been cleared reports all
        // three sub-quest ids as achieved. For example, ids 11, 12 and 13 give "11,12,13".
        if (DataManager.instance.UdUserInfo.statusTutorial == (int)TutorialStatus.total_battle_training)
        {
            UdQuest udQuest = DataManager.instance.GetUdQuest(gdQuest.id);
            if (udQuest.clearCount == 0)
                subQuestResult = string.Format("{0},{1},{2}", gdQuest.subQuestId01, gdQuest.subQuestId02, gdQuest.subQuestId03); // 처치,회피,보너스 초기 달성 처리
        }

        GdQuest questInfo = DataManager.instance.GdQuestInfo[stageId];
        if (questInfo.id != 0)
        {
            int gdStageId = questInfo.stageId;
            int gdStageIdNext = questInfo.stageNext;
            var gdStageInfo = DataManager.instance.GdStageInfo;
            GdStage gdStage = gdStageInfo[gdStageId];
            GdStage gdStageNext = gdStageInfo[gdStageIdNext];

            // ClearBoss is reset on every clear. It is set only when the next stage lies in the
            // zone right after this one and the quest had never been cleared. For example, zone 3
            // followed by zone 4 with clearCount 0 sets it. The check reads the clear count before
            // the server reply updates it.
            Global.ClearBoss = false;

            if (gdStage.id != 0 && gdStageNext.id != 0)
            {
                if (gdStage.zoneId + 1 == gdStageNext.zoneId)
                {
                    if (DataManager.instance.UdQuestInfo[stageId].clearCount == 0)
                        Global.ClearBoss = true;
                }
            }
        }

        // The result is tied to the session's stage UUID and carries the kill counters; the reply
        // goes to _ClearedQuestResponse.
        NetworkManager.ClearedQuest(DataManager.instance.UdUserInfo.sNo, stageId, Global.stageUUID, subQuestResult, EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, _ClearedQuestResponse);
    }

    void _ClearedQuestResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        // Code "0" is success, "1053" takes the retry popup path, and any other code ends in a
        // data-sync failure and logout.
        NetworkManager.ClearedQuestResult result = res.GetData<NetworkManager.ClearedQuestResult>();

        if (result.Code.Equals("0"))
        {
            // A successful reply clears the shared 1053 retry counter.
            _error1053RetryCount = 0;

            UdMaxPlayed nextUdMaxPlayed = DataManager.instance.UdMaxPlayedInfo;
            // Computed before UdMaxPlayedInfo is replaced below, so the comparison uses the
            // previous maximum quest.
            bool isRushQuest = (nextUdMaxPlayed.questId == gdQuest.id);

            #region 결과화면 표면판단을 위해 먼저 서버 데이터 저장

            // The friendship point difference must be taken before UdUserInfo is overwritten on
            // the next line; afterwards both sides would be equal.
            Global.ResultChangedFriendPoint = (result.UdUser.friendshipPoint - DataManager.instance.UdUserInfo.friendshipPoint == 0 ? false : true);

            DataManager.instance.UdUserInfo = result.UdUser;
            // The cached stamina is replaced only when the reply reports a rank-up.
            if (result.UserRankUp.rankUp > 0)
                DataManager.instance.UdStaminaInfo = result.UdStamina;

            DataManager.instance.UpdateUdUnitInfo(result.UdUnit, false);
            DataManager.instance.UpdateUdItemInfo(result.UdItem, false);
            DataManager.instance.UpdateUdEquipInfo(result.UdEquip, false);
            DataManager.instance.UpdateUdScrollInfo(result.UdScroll);
            DataManager.instance.UpdateUdZoneInfo(result.UdZone);
            DataManager.instance.UpdateUdStageInfo(result.UdStage);
            DataManager.instance.UpdateUdQuestInfo(result.UdQuest);
            DataManager.instance.UpdateUdQuestSubInfo(result.UdQuestSub);

            DataManager.instance.UdLastPlayedInfo = result.UdLastPlayed;
            DataManager.instance.UdMaxPlayedInfo = result.UdMaxPlayed;

            // Refreshes whichever top bar variant is currently open, trying the common one first.
            EvriViaCommonTopUI commonTopUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
            if (commonTopUI == null)
                commonTopUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);

            if (commonTopUI != null)
                commonTopUI.Refresh(false);

            // 새로운 쪽지 유무 메일 조회
            if ((result.SendMail ?? "N").Equals("Y"))
                Global.NewMail = true;

            #endregion

            // 신규 난이도 시작 이후 마지막 퀘스트를 첫 클리어시 
            UdQuest udQuest = DataManager.instance.GetUdQuest(gdQuest.id);
            // Reads the quest after the update above, so a clearCount of 1 means this clear was
            // the first. On the first clear of the max-played quest, the world map difficulty and
            // zone are reset to 0.
            if(udQuest.clearCount == 1 && isRushQuest == true)
            {
                if(EvriViaWorldMapController.difficultyType == 1 && DataManager.instance.UdMaxPlayedInfo.difficultyType == 2)        // NORMAL->HARD
                {
                    EvriViaUserSettings.cbt2StageAnnounce = true;
                    EvriViaUserSettings.Save();
                }
                EvriViaWorldMapController.difficultyType = 0;
                EvriViaWorldMapController.zoneId = 0;
            }

            // 레벨업 트래킹
            if (result.UserRankUp.rankUp > 0)
                EvriViaAppTracker.TraceLevelUp(result.UserRankUp.userRank);

            // The stored clear result and the mission list are set before ResultWin, which may
            // play the end story first.
            Global.ResultCleared = result;

            // 획득 퀘스트 리스트 추가
            EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);

            ResultWin();
        }
        else if (result.Code.Equals("1053"))
        {
            _ProcessErrorCode1053(true);
        }
        else
        {
            _ProcessDataSyncFailed(result.Code);
        }
    }

    void _FailedQuestRequest()
    {
        // Ends play, then posts the failure to the server with the same stage UUID and kill
        // counters as a clear; the reply goes to _FailedQuestResponse.
        gamePlayManager.GameOver();

        NetworkManager.FailedQuest(DataManager.instance.UdUserInfo.sNo, stageId, Global.stageUUID, EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, _FailedQuestResponse);
    }

    void _FailedQuestResponse(NetworkManager.APIRequest request, NetworkManager.APIResponse response)
    {
        // Same code handling as the clear reply. On success it clears the stored clear result,
        // keeps the continue cost, and resets the monster kill count only after the server has
        // accepted the failure.
        NetworkManager.FailedQuestResult result = response.GetData<NetworkManager.FailedQuestResult>();

        if (result.Code.Equals("0"))
        {
            _error1053RetryCount = 0;

            DataManager.instance.UdUserInfo = result.UdUser;

            Global.ResultCleared = null;
            Global.ContinueDia = result.ContinueDia;

            // 획득 퀘스트 리스트 추가
            EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);

            EvriViaCommonTopUI commonTopUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
            if (commonTopUI == null)
                commonTopUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);

            if (commonTopUI != null)
                commonTopUI.Refresh(false);

            // 패배시 몬스터 킬수 초기화
            EvriViaStatisticsManager.ClearMonsterKillCount();

            // The fail result is shown directly, with no end story, unlike ResultWin.
            base.ResultFail();
        }
        else if (result.Code.Equals("1053"))
        {
            _ProcessErrorCode1053(false);
        }
        else
        {
            _ProcessDataSyncFailed(result.Code);
        }
    }

    /// <summary>
    /// Shared by the clear and fail paths, and reset to 0 by a success on either one.
    /// </summary>
    int _error1053RetryCount = 0;
    /// <summary>
    /// The first and second 1053 replies show a retry popup; the third reaches
    /// _ProcessDataSyncFailed with code "1053". A success in between resets the count.
    /// </summary>
    void _ProcessErrorCode1053(bool isWin)
    {
        _error1053RetryCount++;

        if (_error1053RetryCount < 3)
        {
            string subQuestResult = gameController.questManager.GetSubStageResultString();
            EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;
            info.message = LocalizationManager.GT_Etc("battle_error_result_data_sync", false);
            info.okTitle = LocalizationManager.GT_Etc("retry", false);
            // OK and cancel both resend the same request, so the popup cannot be closed without a
            // retry.
            info.okHandler = info.cancelHandler = delegate(EvriViaUIPopup.Result popupRes)
            {
                if(isWin)
                    NetworkManager.ClearedQuest(DataManager.instance.UdUserInfo.sNo, stageId, Global.stageUUID, subQuestResult, EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, _ClearedQuestResponse);
                else
                    NetworkManager.FailedQuest(DataManager.instance.UdUserInfo.sNo, stageId, Global.stageUUID, EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, _FailedQuestResponse);
            };
            EvriViaUIManager.Inst.ShowPopup(info);
        }
        else
        {
            _ProcessDataSyncFailed("1053");
        }
    }

    /// <summary>
    /// Shuts down chat, clears the login flags, and shows a server error. Confirming it logs out
    /// and loads the Main scene in Quest mode. The message key is built from the code, for example
    /// "error_code_1053", and when that key has no text the message falls back to "CODE:1053".
    /// </summary>
    void _ProcessDataSyncFailed(string errorCode)
    {
        EvriViaChatManager.Cleanup(true);
        Global.LoginCheck = false;
        Global.RisemaraCheck = false;

        string svrMessage = LocalizationManager.GT_Etc(string.Format("error_code_{0}", errorCode), true);
        if(string.IsNullOrEmpty(svrMessage))
            svrMessage = string.Format("CODE:{0}", errorCode);

        string message = string.Format("{0}\n\n({1})", LocalizationManager.GT_Etc("battle_error_result_data_sync2", false), svrMessage);

        NetworkManager.APIError(string.Empty, message, delegate()
        {
            EvriViaUIManager.Inst.ShowLoadingIndicator();
            EvriViaLoginManager.RENRELIALogout(false, delegate()
            {
                EvriViaUIManager.Inst.HideLoadingIndicator();
                SceneManager.NextScene("Main", "Main", null, null, GameMode.Quest);
            });
        }, null);
    }

    /// <summary>
    /// 시나리오 출력 여부를 판단
    /// </summary>
    /// <param name="infoId">들어오는 값은 1라운드, 2라운드 모두 들어온다.</param>
    void _CheckNPCDieScenario(int infoId)
    {
        // An id of 0 never matches a configured NPC, so it returns at once.
        if (infoId == 0)
            return;

        int gdNPCId = 0;
        string npcDeadScenario = null;

        if (gamePlayManager.currentRound == 1)
        {
            gdNPCId = gdScenarioSetting.r1NpcId;
            npcDeadScenario = gdScenarioSetting.r1NpcDead;
        }
        else if (gamePlayManager.currentRound == 2)
        {
            gdNPCId = gdScenarioSetting.r2NpcId;
            npcDeadScenario = gdScenarioSetting.r2NpcDead;
        }
        else if (gamePlayManager.currentRound == 3)
        {
            gdNPCId = gdScenarioSetting.r3NpcId;
            npcDeadScenario = gdScenarioSetting.r3NpcDead;
        }

        // Only the NPC configured for the current round, with a non-empty death scenario, can
        // trigger the scenario.
        if (gdNPCId == 0 || string.IsNullOrEmpty(npcDeadScenario) || gdNPCId != infoId)
            return;
        
        // The scenario plays only once the last unit with that id has died.
        int aliveCount = 0;
        for (int i = 0; i < otherParty.Count; ++i)
        {
            if (otherParty[i].infoId == infoId && otherParty[i].isAlive)
                ++aliveCount;
        }

        // When no unit with that id is alive, the battle is paused, drags are blocked and the UI
        // is hidden. The battle resumes on a load failure or when the scenario completes, and the
        // battle UI returns only while enemies are still alive.
        if (aliveCount == 0)
        {
            gamePlayManager.EndDrag(true);
            gamePlayManager.ignoresAnyDragsOnTouch = true;
            gamePlayManager.Pause();
            gamePlayManager.inBattle = false;
            gameBattleUIManager.Hide();

            EvriViaScenarioUI.Show(npcDeadScenario, (load) =>
            {
                if (!load)
                {
                    Debug.LogError(string.Format("Failed to load scenario \"{0}\".", npcDeadScenario));

                    gamePlayManager.inBattle = true;
                    gamePlayManager.Play();
                    
                    if(otherParty.isAlive)
                        gameBattleUIManager.Show();
                }
            }, (complete) =>
            {
                gamePlayManager.inBattle = true;
                gamePlayManager.Play();

                if(otherParty.isAlive)
                    gameBattleUIManager.Show();
            });
        }
    }

    void _OnUnitDie(EvriViaUnit me, EvriViaUnit from)
    {
        // Reacts only to deaths in the enemy party, and only while scenarios are enabled.
        if (Global.scenarioOn && me.GetParty(true) == otherParty)
        {
            _CheckNPCDieScenario(me.infoId);
        }
    }

    protected override void _OnStageEnterActionEnd()
    {
        base._OnStageEnterActionEnd();

        // After the stage-enter action, play continues onto the battlefield, just as after the
        // boss intro.
        MoveToBattleFieldActionStart();
    }

    protected override void _OnBossStageActionEnd(bool skip)
    {
        base._OnBossStageActionEnd(skip);

        MoveToBattleFieldActionStart();
    }

    protected override void _OnMoveToBattleFieldStart()
    {
        base._OnMoveToBattleFieldStart();

        // The UI collider stays up during the move and is hidden again in _OnMoveToBattleFieldEnd.
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UICollider, true);

        bool scenarioEnabled = Global.scenarioOn;
        if (EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isTutorialScript)
            scenarioEnabled = false;

        if (scenarioEnabled == true)
        {
            if (gamePlayManager.currentRound == 1)
                _roundStartScenario = gdScenarioSetting.r1Start;
            else if (gamePlayManager.currentRound == 2)
                _roundStartScenario = gdScenarioSetting.r2Start;
            else if (gamePlayManager.currentRound == 3)
                _roundStartScenario = gdScenarioSetting.r3Start;
            
            // Only a null name disables the start scenario here; an empty name is later treated as
            // no scenario by _OnMoveToBattleFieldEnd.
            scenarioEnabled = (_roundStartScenario != null);
        }
        else
        {
            _roundStartScenario = null;
        }

        // The HUD and start banner appear now only when there is no start scenario and no tutorial
        // script; otherwise they wait for the scenario or tutorial flow.
        if (scenarioEnabled == false && string.IsNullOrEmpty(_GetTutorialRoundScenario()))
        {
            _ShowGameBattleUIManager();
            gameBattleUIManager.ShowBattleStart();
        }
    }

    protected override void _OnMoveToBattleFieldEnd()
    {
        base._OnMoveToBattleFieldEnd();

        EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UICollider);

        // A scenario that fails to load starts the battle at once. One that finishes with true
        // starts it after the 0.33-second delay, and one that finishes with false starts it
        // immediately.
        if (!string.IsNullOrEmpty(_roundStartScenario))
        {
            EvriViaUIManager.Inst.ShowLoadingIndicator();
            
            EvriViaScenarioUI.Show(_roundStartScenario, (flag) =>
                {
                    EvriViaUIManager.Inst.HideLoadingIndicator();

                    if (!flag)
                    {
                        Debug.LogError(string.Format("Failed to open scenario \"{0}\".", _roundStartScenario));

                        _BattleStart();
                    }
                },
                (finish) =>
                {
                    if (finish)
                        StartCoroutine(_BattleStartDelayed());
                    else
                        _BattleStart();
                });
        }
        else
        {
            _BattleStart();
        }
    }

    protected override void _OnMoveToNextStart()
    {
        base._OnMoveToNextStart();

        // The battle UI is hidden while the party moves to the next round.
        gameBattleUIManager.Hide();
    }

    /// <summary>
    /// After the base wait, plays this round's end scenario, if set, and holds the coroutine until
    /// it fails to load or completes. The callbacks clear the local flag that the loop polls. The
    /// scenario is skipped while a tutorial script is showing.
    /// </summary>
    protected override IEnumerator _OnMoveToNextWait()
    {
        yield return StartCoroutine(base._OnMoveToNextWait());

        if (Global.scenarioOn)
        {
            string roundEndScenario = null;

            // 시나리오 씬 표시중인 경우에 현재 씬 교체 없도록 처리
            if (EvriViaScenarioUI.current == null || EvriViaScenarioUI.current.isTutorialScript == false)
            {
                if (gamePlayManager.currentRound == 1)
                    roundEndScenario = gdScenarioSetting.r1End;
                else if (gamePlayManager.currentRound == 2)
                    roundEndScenario = gdScenarioSetting.r2End;
                else if (gamePlayManager.currentRound == 3)
                    roundEndScenario = gdScenarioSetting.r3End;
            }

            if (!string.IsNullOrEmpty(roundEndScenario))
            {
                bool showingRoundEndScenario = true;
                EvriViaScenarioUI.Show(roundEndScenario, (load) =>
                    {
                        if (!load)
                        {
                            Debug.LogError(string.Format("Failed to load scenario \"{0}\".", roundEndScenario));

                            showingRoundEndScenario = false;
                        }
                    },
                    (complete) =>
                    {
                        showingRoundEndScenario = false;
                    });

                while (showingRoundEndScenario)
                    yield return null;
            }
        }
    }

    protected override void _OnMoveToNextEnd()
    {
        // Advances the round counter before the controller reset, so the following setup sees the
        // new round.
        gamePlayManager.currentRound++;

        gameController.Reset();
    }

    #region 튜토리얼 처리

    /// <summary>
    /// Returns the tutorial script for the current round, or null. The tutorial status cases are
    /// checked before the stage-id rule, so a status match on its round wins. For example,
    /// book_of_saturos on round 1 returns before the 10106 check.
    /// </summary>
    string _GetTutorialRoundScenario()
    {
        switch (DataManager.instance.UdUserInfo.statusTutorial)
        {
            case (int)TutorialStatus.total_battle_training:
                {
                    if (gamePlayManager.currentRound == 1)
                        return "tutorial_13_10102_r1";
                    else if (gamePlayManager.currentRound == 2)
                        return "tutorial_14_10102_r2";
                }
                break;

            case (int)TutorialStatus.book_of_saturos:
                {
                    if (gamePlayManager.currentRound == 1)
                        return "tutorial_15_10103_r1";
                }
                break;
        }

        // Applies on round 1 of that stage id while its conditional tutorial flag is still
        // incomplete.
        if (Global.GetModeStageID(GameMode.Quest) == 10106 && DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Quest1_6) == false && gamePlayManager.currentRound == 1)
            return "tutorial_16_10106_r1";

        return null;
    }

    #endregion
}
