/*
 * Runs a daily dungeon stage of up to three rounds, each drawing its enemies from the monster
 * group the stage lists for that round. Init reads the stored stage id, falling back to 1, creates
 * heroes only in round 1, builds that round's enemies and starts the round's intro action.
 * _CheckRoundState polls every frame: clearing a non-final round calls NextRound, and the
 * move-to-next hook raises currentRound and resets the controller. Clearing the final round ends
 * in Win or Lose, each sending a server request whose response fills the result data before the
 * base result step runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EvriViaModeDaily : EvriViaMode
{
    public GdDailyDungeon gdDaily { get; private set; }

    public EvriViaModeDaily() : base()
    {
    }

    public override void Init()
    {
        base.Init();

        // A stored stage id below 1 is replaced with 1 before it is read back and used as the
        // table key.
        if (Global.GetModeStageID(GameMode.Daily) < 1)
            Global.SetModeStageID(GameMode.Daily, 1, 1);

        stageId = Global.GetModeStageID(GameMode.Daily);
        gdDaily = DataManager.instance.GdDailyDungeonInfo[this.stageId];

        // isBossRound is set to false, so every NPC is placed through the normal formation branch
        // of _CreateEnemy.
        gamePlayManager.totalRound = (int)gdDaily.round;
        gamePlayManager.isBossRound = false;

        if (gamePlayManager.currentRound == 1)
            _CreateHero();

        // The monster group is picked by round. A group id of 0 or less, or any round past 3,
        // skips enemy creation, and otherParty is left as it was.
        if (gamePlayManager.currentRound == 1 && gdDaily.monsterGroup1 > 0)
            _CreateEnemy(gdDaily, gamePlayManager.currentRound);
        else if (gamePlayManager.currentRound == 2 && gdDaily.monsterGroup2 > 0)
            _CreateEnemy(gdDaily, gamePlayManager.currentRound);
        else if (gamePlayManager.currentRound == 3 && gdDaily.monsterGroup3 > 0)
            _CreateEnemy(gdDaily, gamePlayManager.currentRound);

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
        _ClearedDungeonRequest();
    }

    public override void Lose()
    {
        base.Lose();
        _FailedDungeonRequest();
    }

    public override void Reset()
    {
        // The reset runs as a coroutine so that a delay can separate ResetRound from the fresh
        // Init.
        StartCoroutine(_ResetRound());
    }

    public override void TimeOver()
    {
        // A time-over here only logs. It decides neither win nor loss.
        if (Global.useDebugLog)
            Debug.Log("TimeOver");
    }

    /// <summary>
    /// Builds the heroes from the saved party. Unlike the arena, it sets neither position nor
    /// rotation here.
    /// </summary>
    void _CreateHero()
    {
        long[] party = EvriViaUserSettings.GetParty(Global.partyNumber);

        for (int i = 0; i < party.Length; i++)
        {
            long unitSeq = party[i];

            if (unitSeq == 0)
                continue;

            UdUnit udUnit = DataManager.instance.GetUdUnit(unitSeq);
            EvriViaUnit unit = EvriViaObjectMaker.MakeHeroUnit(udUnit);

            if (unit != null)
            {
                // 이벤트 연결
                unit.onDie += OnHeroUnitDie;
                unit.onRevive += OnHeroUnitRevive;

                AddUnit(unit, EvriViaParty.Type.My, true);
            }
        }

        AddFormationBuffs(party, myParty.members, 0, 0);

        // The hero count is taken from gamePlayManager's party list after all units are added.
        gamePlayManager.heroCount = gamePlayManager.myParty.members.Count;
        gamePlayManager.heroDeadCount = 0;
    }

    void _CreateEnemy(GdDailyDungeon daily, int round)
    {
        // Clears the previous round's enemies before building the new set.
        otherParty.RemoveAllUnits();

        // For example, round 2 selects monsterGroup2, and any round other than 1 to 3 looks up
        // group key 0.
        int monsterGroupId = round == 1 ? daily.monsterGroup1 : (round == 2 ? daily.monsterGroup2 : (round == 3 ? daily.monsterGroup3 : 0));
        GdMonsterGroup groupInfo = DataManager.instance.GdMonsterGroupInfo[monsterGroupId];

        List<GdNpc> npcList = new List<GdNpc>();
        npcList.AddRange(groupInfo.gdNpcList);
        // NPCs come first and gimmicks after them. The gimmick index math below depends on this
        // order.
        npcList.AddRange(groupInfo.gimmickList);

        int npcListCount = npcList.Count;
        int monsterCount = 0;

        // Both arrays are sized to the whole list, gimmicks included, and are indexed by i.
        // Entries that are skipped keep their default value.
        if (_enemyPositions == null || _enemyPositions.Length != npcListCount)
        {
            _enemyPositions = new Vector3[npcListCount];
        }

        if (_enemyScales == null || _enemyScales.Length != npcListCount)
        {
            _enemyScales = new Vector3[npcListCount];
        }

        Vector3 startPoint = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_START);

        for (int i = 0; i < npcListCount; i++)
        {
            GdNpc npc = npcList[i];
            if (npc.id != 0)
            {
                EvriViaUnit newUnit = EvriViaObjectMaker.MakeNPCUnit(npc, groupInfo.level);
                if (newUnit != null)
                {
                    // Boss, Named and Raid units count as bosses, but this only affects placement
                    // when isBossRound is true.
                    bool isBossMonster = newUnit.npcType == CytaTec.NPCType.Boss
                        || newUnit.npcType == CytaTec.NPCType.Named
                        || newUnit.npcType == CytaTec.NPCType.Raid;

                    // Regen with totalHP starts each enemy at full health.
                    newUnit.Regen(newUnit.totalHP);

                    // Gimmicks get no die or revive handlers and are left out of monsterCount, so
                    // enemyCount covers only real monsters.
                    if (newUnit.npcType != CytaTec.NPCType.Gimmick)
                    {
                        newUnit.onDie += OnEnemyUnitDie;
                        newUnit.onRevive += OnEnemyUnitRevive;
                    }

                    Vector3 worldPosition = (Vector3.zero);

                    if (npc.npcType == 4)
                    {
                        // Gimmicks sit after the NPCs in the list. The offset i minus the NPC
                        // count is the gimmick's own index.
                        int gimmickFormationId = groupInfo.GetGimmickFormationId(i - groupInfo.gdNpcList.Count);
                        worldPosition = (gameStageManager.GetGimmickPosition(gimmickFormationId));
                    }
                    else
                    {
                        // Regular NPCs use the group's formation id with slot i.
                        int formationId = groupInfo.npcFormation;
                        worldPosition = (gameStageManager.GetEnemyPosition(formationId, i));
                    }

                    float scale = npc.objScale;

                    // 사자의 탑 흑집사 스케일조절, 지하에서 오는거라 좌표보정.
                    if (npc.objName.Equals("BDb31_Khan"))
                    {
                        worldPosition.y = -10.6f;
                        scale = 0.7f;
                    }
                    else if (npc.objName.Contains("Agnios"))
                    {
                        // 아그니오스 5-10 씹계단으로 물리공격 버그 수정
                        newUnit.attackRangeOffset = 6.5f;
                    }

                    // The stored position is raised 0.1 on y above the formation point.
                    _enemyPositions[i] = (worldPosition + new Vector3(0.0f, 0.1f, 0.0f));

                    // A negative scale keeps its sign on x and flips y and z to positive,
                    // mirroring the model. For example, -1.2 gives (-1.2, 1.2, 1.2).
                    if( scale < 0 )
                    {
                        _enemyScales[i] = new Vector3(scale, -scale, -scale);
                    } else
                    {
                        _enemyScales[i] = new Vector3(scale, scale, scale);
                    }

                    if (gamePlayManager.isBossRound)
                    {
                        if (isBossMonster)
                        {
                            newUnit.cachedTransform.position = gameStageManager.bossAppearPosition.position;
                            newUnit.cachedTransform.rotation = gameStageManager.bossAppearPosition.rotation;
                        }
                        else
                        {
                            // In a boss round, non-boss units are parked at x = 1000 and turned
                            // toward the start point. This branch applies no scale.
                            newUnit.cachedTransform.position = new Vector3(1000.0f, 0.0f, 0.0f);
                            Vector3 pos = new Vector3(startPoint.x, newUnit.cachedTransform.position.y, startPoint.z);
                            Vector3 dir = pos - newUnit.cachedTransform.position;
                            dir.Normalize();
                            newUnit.cachedTransform.rotation = Quaternion.LookRotation(dir);
                        }
                        
                    }
                    else
                    {
                        newUnit.cachedTransform.position = _enemyPositions[i];
                        // The look target takes the start point's x and z with the unit's own y,
                        // so the facing stays horizontal. For example, a unit at (5, 0.1, 5) with
                        // start (0, 0, 0) gets the direction (-0.707, 0, -0.707).
                        Vector3 pos = new Vector3(startPoint.x, newUnit.cachedTransform.position.y, startPoint.z);
                        Vector3 dir = pos - newUnit.cachedTransform.position;
                        dir.Normalize();
                        newUnit.cachedTransform.rotation = Quaternion.LookRotation(dir);
                        newUnit.cachedTransform.localScale = _enemyScales[i];
                    }

                    AddUnit(newUnit, EvriViaParty.Type.Other, true);

                    if (newUnit.npcType != CytaTec.NPCType.Gimmick)
                        ++monsterCount;
                }
            }
            else
            {
                // NPC entries with id 0 are only logged. The loop continues with the next entry.
                Debug.LogError(String.Format("Adventure - Failed to create NPC idx ({0}, {1})", i, npc.id));
            }
        }

        gamePlayManager.enemyCount = monsterCount;
        gamePlayManager.enemyDeadCount = 0;
    }

    /// <summary>
    /// Checks the round once per frame. For a non-final round, a clear during battle stops the
    /// heroes, kills the enemies and moves on through NextRound. For the final round it only clears
    /// inBattle, then waits on later frames until no slow effect runs before choosing Win or Lose.
    /// With totalRound 3, rounds 1 and 2 lead to NextRound and round 3 ends the dungeon.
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
            else if (gamePlayManager.CheckRoundClearCondition())
            {
                if (gamePlayManager.inBattle)
                {
                    foreach (EvriViaUnit hero in gamePlayManager.myParty)
                        hero.Stop(false);

                    foreach (EvriViaUnit enemy in gamePlayManager.otherParty)
                        enemy.Die();

                    if (gamePlayManager.currentRound < gamePlayManager.totalRound)
                    {
                        EndRound();
                        NextRound();

                        break;
                    }
                    else
                        gamePlayManager.inBattle = false;
                }
                else if ((gamePlayManager.currentRound == gamePlayManager.totalRound) && !gamePlayManager.isRunningSlowEffect)
                {
                    EndRound();

                    if (gamePlayManager.GetAliveHeroCount() <= 0)
                        Lose();
                    else
                        Win();

                    break;
                }
            }

            yield return null;
        }
    }

    void _StartRound()
    {
        StartRound();

        // Suppress mode and the final round both play the boss intro, and these checks come first,
        // so a one-round stage uses the boss intro rather than stage entry. Otherwise round 1
        // plays stage entry and any middle round moves straight to the battlefield.
        if(Global.gameMode.Equals( GameMode.Suppress ))
        {
            BossStageActionStart();
        }
        else if( gamePlayManager.currentRound == gamePlayManager.totalRound )
        {
            BossStageActionStart();
        }
        else if (gamePlayManager.currentRound == 1)
        {
            StageEnterActionStart();
        }
        else
        {
            MoveToBattleFieldActionStart();
        }
    }

    IEnumerator _ResetRound()
    {
        // After the half-second wait, Init runs again with the already-raised currentRound, so it
        // builds only the new round's enemies.
        ResetRound();

        yield return new WaitForSeconds(0.5f);

        Init();

        yield break;
    }

    void _ClearedDungeonRequest()
    {
        gamePlayManager.GameOver();
        // The clear is reported to gameController before the server request goes out.
        gameController.OnGameClear(true);

        NetworkManager.ClearedDailyDungeon(DataManager.instance.UdUserInfo.sNo, stageId, Global.stageUUID, _ClearedDailyDungeonResponse);
    }

    void _ClearedDailyDungeonResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.ClearDailyDungeonResult result = res.GetData<NetworkManager.ClearDailyDungeonResult>();

        if (result.Code.Equals("0"))
        {
            DataManager.instance.UdUserInfo = result.UdUser;
            DataManager.instance.UpdateUdItemInfo(result.UdItem);
            DataManager.instance.UpdateUdEquipInfo(result.UdEquip);

            // A null SendMail is treated as "N"; only "Y" raises the new-mail flag.
            if ((result.SendMail ?? "N").Equals("Y"))
                Global.NewMail = true;

            // The whole clear result is kept in Global for the result screen, and then ResultWin
            // runs.
            Global.ResultCleared = result;

            EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);

            base.ResultWin();
        }
        else
        {
            NetworkManager.APIError(result.Code);
        }
    }

    void _FailedDungeonRequest()
    {
        gamePlayManager.GameOver();
        NetworkManager.FailedDailyDungeon(DataManager.instance.UdUserInfo.sNo, stageId, Global.stageUUID, _FailedDailyDungeonResponse);
    }

    void _FailedDailyDungeonResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.FailedDailyDungeonnResult result = res.GetData<NetworkManager.FailedDailyDungeonnResult>();

        if (result.Code.Equals("0"))
        {
            // A failed run sets Global.ResultCleared to null rather than leaving an earlier clear
            // result in place.
            Global.ResultCleared = null;

            EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);

            base.ResultFail();
        }
        else
        {
            NetworkManager.APIError(result.Code);
        }
    }

    protected override void _OnStageEnterActionEnd()
    {
        base._OnStageEnterActionEnd();
        // Stage entry and the boss intro both chain into the battlefield move, so all three paths
        // from _StartRound reach BattleStart through _OnMoveToBattleFieldEnd.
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
        EvriViaUIManager.Inst.Show( EvriViaUIManager.Kind.Common_UICollider, true );

        if (otherParty.Count > 0)
            gameBattleUIManager.ShowUnitTopHUD(otherParty[0]);

        gameBattleUIManager.Show();
        gameBattleUIManager.ShowBattleStart();
    }

    protected override void _OnMoveToBattleFieldEnd()
    {        
        base._OnMoveToBattleFieldEnd();

        EvriViaUIManager.Inst.Hide( EvriViaUIManager.Kind.Common_UICollider );
        BattleStart();
    }

    protected override void _OnMoveToNextStart()
    {
        base._OnMoveToNextStart();
        gameBattleUIManager.Hide();
    }

    protected override void _OnMoveToNextEnd()
    {
        // Raising the round here is what makes the next Init pick the following monster group and
        // intro. This override does not call the base method.
        gamePlayManager.currentRound += 1;
        gameController.Reset();
    }
}
