/*
 * Runs an arena match between the player's saved party and an opponent party built from the match
 * data, with both sides taking halved damage. Init creates the units, starts the time limit and
 * opens the round. The view-battlefield intro's end hook then calls BattleStart, while
 * _CheckRoundState polls every frame for a wipe-out or a clear. When the timer runs out, the side
 * whose HP gauge is fuller wins. Win and Lose both end with _EndArenaRequest, and its server
 * responses write ranking, score, arena and stamina data back into DataManager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EvriViaModeArena : EvriViaMode
{
    public EvriViaModeArena() : base()
    {
    }

    public override void Init()
    {
        base.Init();

        // The camera reset and hero creation run only in round 1, so any later round reuses the
        // heroes already in myParty and builds only a fresh enemy side.
        if (gamePlayManager.currentRound == 1)
            EvriViaController.sharedInstance.gameDirector.SetCameraDefault();

        EvriViaController.sharedInstance.gameDirector.SetCameraMoveEnable(false);
        GlobalFunc.GetInstance().CameraFadeInit(1f);

        if (gamePlayManager.currentRound == 1)
            _CreateHero();

        _CreateEnemy();
                
        // The time limit comes from the arena table entry with key 1, converted from a TimeSpan to
        // seconds.
        gamePlayManager.timerLeftTime = (float)DataManager.instance.GdArenaInfo[1].playTimeLimit.TotalSeconds;
        gamePlayManager.ignoresTouchEvent = true;

        // _StartRound has to come before StartRoundCheck, so that the round is open before the
        // polling coroutine first checks alive counts and clear conditions.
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
        _EndArenaRequest();
    }

    public override void Lose()
    {
        base.Lose();

        // Every living unit on both sides is made invincible, has its skill cancelled, is stopped,
        // and is given Attack(null), so the battle freezes in place before the result request goes
        // out.
        for (int i = 0; i < myParty.Count; i++)
        {
            EvriViaUnit unit = myParty[i];
            if (unit.isAlive)
            {
                unit.isInvincible = true;
                unit.SkillCancel();
                unit.Stop(true);
                unit.Attack(null);
            }
        }

        for (int i = 0; i < otherParty.Count; i++)
        {
            EvriViaUnit unit = otherParty[i];
            if (unit.isAlive)
            {
                unit.isInvincible = true;
                unit.SkillCancel();
                unit.Stop(true);
                unit.Attack(null);
            }
        }

        _EndArenaRequest();
    }

    public override void TimeOver()
    {
        if (Global.useDebugLog)
            Debug.Log("TimeOver");

        // The coroutine runs on gameController rather than on this mode's own StartCoroutine.
        gameController.StartCoroutine(_ArenaTimeOver());        
    }

    IEnumerator _ArenaTimeOver()
    {
        // EndRound runs before the units are frozen and before the time-up notice is shown.
        EndRound();

        for (int i = 0; i < myParty.Count; i++)
        {
            EvriViaUnit unit = myParty[i];
            if (unit.isAlive)
            {
                unit.isInvincible = true;
                unit.SkillCancel();
                unit.Stop(true);
                unit.Attack(null);
            }
        }

        for (int i = 0; i < otherParty.Count; i++)
        {
            EvriViaUnit unit = otherParty[i];
            if (unit.isAlive)
            {
                unit.isInvincible = true;
                unit.SkillCancel();
                unit.Stop(true);
                unit.Attack(null);
            }
        }

        gameBattleUIManager.ShowBattleTimeUp();

        // The shared UI collider is shown for one second while the time-up notice plays, then
        // hidden before the result is decided.
        EvriViaUIManager.Inst.Show( EvriViaUIManager.Kind.Common_UICollider, true );
        yield return new WaitForSeconds(1.0f);
        EvriViaUIManager.Inst.Hide( EvriViaUIManager.Kind.Common_UICollider );

        // The winner comes from the two HUD gauge fill amounts, not from unit HP. The comparison
        // is strict, so a tie such as 0.4 against 0.4 goes to Lose.
        float arenaMyHP = gameBattleUIManager.arenaMyHP.spriteGauge.fillAmount;
        float arenaOtherHP = gameBattleUIManager.arenaEnemyHP.spriteGauge.fillAmount;

        if (arenaMyHP > arenaOtherHP )
            Win();
        else
            Lose();
    }

    /// <summary>
    /// Builds the player's heroes from the saved party, keeping each unit in its party slot index
    /// so formation positions line up with the slots.
    /// </summary>
    void _CreateHero()
    {
        long[] party = EvriViaUserSettings.GetParty(Global.partyNumber);

        Vector3 startPoint = gameStageManager.GetStartPoint(0);
        Vector3 endPoint = gameStageManager.GetStartPoint(1);

        for (int i = 0; i < party.Length; i++)
        {
            long unitSeq = party[i];

            // A seq of 0 marks an empty slot. Index i still advances, so the next unit keeps its
            // own formation slot.
            if (unitSeq == 0)
                continue;

            UdUnit udUnit = DataManager.instance.GetUdUnit(unitSeq);
            EvriViaUnit unit = EvriViaObjectMaker.MakeHeroUnit(udUnit);

            if (unit != null)
            {
                // 아레나는 받는 데미지 50% 감소.
                unit.statInfo.inputs[CytaTec.StatType.DamageReductionRate] = 0.5;
                unit.statInfo.inputs[CytaTec.StatType.SpellReductionRate] = 0.5;                
                // Totals are recomputed after both reduction inputs are set, so the halved damage
                // is part of the unit's live stats.
                unit.CalculateTotalStats();

                // 유닛의 방향과 위치 설정
                Vector3 direction = (endPoint - startPoint).normalized;
                // Heroes are placed from start point 0 toward start point 1, using the player's
                // formation id and slot i. The value is written as a local position.
                unit.cachedTransform.localPosition = gameStageManager.GetPlayerPosition(startPoint, direction, Global.partyFormationId, i);
                unit.cachedTransform.rotation = Quaternion.LookRotation(direction);

                // 이벤트 연결
                unit.onDie += OnHeroUnitDie;
                unit.onRevive += OnHeroUnitRevive;

                AddUnit(unit, EvriViaParty.Type.My, true);
            }
        }

        // Formation buffs for the heroes are applied with formation id 0 and level 0.
        AddFormationBuffs(party, myParty.members, 0, 0);

        gamePlayManager.heroCount = myParty.Count;
        gamePlayManager.heroDeadCount = 0;
    }

    /// <summary>
    /// Builds the opponent party from the arena match data: unit data, equipment, town stats,
    /// leader skill and formation.
    /// </summary>
    void _CreateEnemy()
    {
        long[] party = DataManager.instance.arenaMatchInfo.party.GetUnitIds();

        // 컬렉션을 생성해둔다.
        Dictionary<long, UdUnit> dicUnitList = new Dictionary<long, UdUnit>();
        // Units are indexed by seq so that party slots can be resolved. Entries with seq 0 are
        // dropped, and a repeated seq keeps the last entry.
        foreach (UdUnit unit in DataManager.instance.arenaMatchInfo.unitList)
        {
            if( unit.unitSeq != 0 )
                dicUnitList[unit.unitSeq] = unit;
        }

        // 상대가 리스트로 주질 않고 Party만 주기 때문에, null 구간을 제외하고 출현할 숫자를 계산한다.
        int cntEnemy = 0;
        long lealderSeq = 0L;
        // Counts the filled slots and takes the first filled one as lealderSeq. For example, party
        // {0, 12, 0, 34} gives cntEnemy 2 and lealderSeq 12.
        for( int i = 0; i < party.Length; ++i )
        {
            if( party[i] != 0L )
            {
                if (lealderSeq == 0)
                    lealderSeq = party[i];
                ++cntEnemy;
            }
        }

        // The position and scale arrays are reallocated only when the enemy count changes, so they
        // are reused across rounds of the same size.
        if (_enemyPositions == null || _enemyPositions.Length != cntEnemy)
        {
            _enemyPositions = new Vector3[cntEnemy];
        }

        if (_enemyScales == null || _enemyScales.Length != cntEnemy)
        {
            _enemyScales = new Vector3[cntEnemy];
        }

        Vector3 startPoint = gameStageManager.GetStartPoint(0);
        Vector3 endPoint = gameStageManager.GetStartPoint(1);

        // i walks the raw party slots and drives the formation position. j compacts the living
        // entries into the position and scale arrays. A seq that is missing from unitList is
        // skipped without advancing j, which leaves the tail slots at their default value.
        for ( int i = 0, j = 0; i < party.Length; i++ )
        {
            long unitSeq = party[i];

            if (unitSeq == 0)
                continue;

            UdUnit udUnit;
            if( ! dicUnitList.TryGetValue( unitSeq, out udUnit ) )
                continue;

            EvriViaUnit unit = EvriViaObjectMaker.MakeHeroUnit(udUnit);
            if (unit != null)
            {
                // 유저 장비가 보여줄 장비와 무기일 경우 캐릭에 착용한다.
                List<UdEquip> equips = new List<UdEquip>();
                // equipList may be null, in which case the unit gets no equipment stats or
                // visuals.
                if (DataManager.instance.arenaMatchInfo.equipList != null)
                {
                    foreach (UdEquip equip in DataManager.instance.arenaMatchInfo.equipList)
                    {
                        if (equip.unitSeq == unit.seq)
                            equips.Add(equip);
                    }
                }

                // 상대 정보를 여기서 만든다.
                CytaTec.StatInfo opInfo = udUnit.GetStatInfo( false, false );

                // 마을 기수련을 계산한다.
                CytaTec.StatCalculator.CalculateTownEquipStats( opInfo, equips.ToArray(), DataManager.instance.arenaMatchInfo.townStat );

                // 상대 장비를 새롭게 계산한다.
                unit.statInfo = opInfo;

                // Only equipment with showType 1 is drawn. dummyType 1 goes to the "Right" child
                // when the unit shows a main weapon, and dummyType 2 goes to the "Left" child when
                // it shows a sub weapon. Whatever is already on that child is cleared first.
                if( equips.Count > 0 )
                {
                    GdUnit gdUnit = udUnit.gdUnit;
                    foreach( var each in equips )
                    {
                        if( each.equipId != 0 )
                        {
                            if( each.CallItemEquipData.showType == 1 )
                            {
                                if( gdUnit.isShowMainWeapon && each.dummyType == 1 )
                                {
                                    Transform dummy_weapon = unit.cachedTransform.Find("Right");
                                    EvriViaObjectMaker.CleanEquipment(dummy_weapon);
                                    EvriViaObjectMaker.MakeEquipment(each, dummy_weapon);
                                    
                                } else if (gdUnit.isShowSubWeapon && each.dummyType == 2)
                                {
                                    Transform dummy_shield = unit.cachedTransform.Find("Left");
                                    EvriViaObjectMaker.CleanEquipment(dummy_shield);
                                    EvriViaObjectMaker.MakeEquipment(each, dummy_shield);
                                }
                            }
                        }
                    }
                }

                // 아레나는 받는 데미지 50% 감소.
                unit.statInfo.inputs[CytaTec.StatType.DamageReductionRate] = 0.5;
                // The reductions are set again here because statInfo was replaced by opInfo above,
                // which would otherwise leave them out.
                unit.statInfo.inputs[CytaTec.StatType.SpellReductionRate] = 0.5;
                unit.CalculateTotalStats();

                // 상대 리더 스킬 세팅
                if (lealderSeq == unit.seq)
                {
                    // Only the unit matching lealderSeq gets the match's leader skill, entered in
                    // skillDict at level 1.
                    unit.skillDict[DataManager.instance.arenaMatchInfo.leaderUnit.GetLeaderSkillId()] = 1;
                }

                // 캐릭 포지션.
                Vector3 direction = (startPoint - endPoint).normalized;

                // The opponent's direction is the hero direction reversed, so the two sides face
                // each other. Units are placed from start point 1 with the opponent's formation id
                // and slot i, as world positions.
                Vector3 pos = gameStageManager.GetPlayerPosition(endPoint, direction, DataManager.instance.arenaMatchInfo.formation.formationId, i);
                unit.cachedTransform.position = pos;
                unit.cachedTransform.rotation = Quaternion.LookRotation(direction);

                _enemyPositions[j] = pos;
                _enemyScales[j] = unit.cachedTransform.localScale;

                // 이벤트 연결
                unit.onDie += OnEnemyUnitDie;
                unit.onRevive += OnEnemyUnitRevive;

                AddUnit(unit, EvriViaParty.Type.Other, true);

                ++j;
            }
        }

        // Unlike the heroes, the opponent's formation buffs use the match's real formation id and
        // level.
        AddFormationBuffs(party, otherParty.members, DataManager.instance.arenaMatchInfo.formation.formationId, DataManager.instance.arenaMatchInfo.formation.formationLevel);

        gamePlayManager.enemyCount = otherParty.Count;
        gamePlayManager.enemyDeadCount = 0;
    }

    /// <summary>
    /// Checks the round once per frame. If no hero is alive, the match is lost at once. On a clear
    /// during battle, heroes stop, every enemy dies and inBattle is cleared. The result then waits
    /// on later frames until no slow effect is running, after which Win or Lose is chosen by the
    /// alive hero count.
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
                    foreach (EvriViaUnit hero in myParty)
                        hero.Stop(false);

                    foreach (EvriViaUnit enemy in otherParty)
                        enemy.Die();

                    gamePlayManager.inBattle = false;
                }
                else if (!gamePlayManager.isRunningSlowEffect)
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
        ViewBattleFieldActionStart();
    }

    void _EndArenaRequest()
    {
        // GameOver runs first, and isWin, set by the base Win or Lose, then picks which server
        // request is sent.
        gamePlayManager.GameOver();

        if (isWin)
        {
            NetworkManager.ClearedArena(DataManager.instance.UdUserInfo.sNo, DataManager.instance.UdArenaInfo.uuid, _ClearedArenaResponse);
        }
        else
        {
            NetworkManager.FailedArena(DataManager.instance.UdUserInfo.sNo, DataManager.instance.UdArenaInfo.uuid, _FailedArenaResponse);
        }
    }

    /// <summary>
    /// A code of "0" means success: the new ranking, score and appended score are stored along with
    /// the refreshed arena and stamina data. Any other code shows an error whose callback restores
    /// timeScale to 1 and loads the previous scene through "Loading".
    /// </summary>
    void _ClearedArenaResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.ClearedArenaResult result = res.GetData<NetworkManager.ClearedArenaResult>();

        if (result.Code.Equals("0"))
        {
            DataManager.instance.userArenaRanking = result.userArenaRanking;
			DataManager.instance.userArenaScore = result.userArenaScore;
			DataManager.instance.userArenaAddScore = result.appendArenaScore;

            DataManager.instance.UdArenaInfo = result.UdArena;
            DataManager.instance.UdStaminaInfo = result.UdStamina;

            base.ResultFail();
            EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);
        }
        else
        {
            NetworkManager.APIError(result.Code, string.Empty, delegate () {
                Time.timeScale = 1.0f;
                SceneManager.NextScene(Global.prevSceneName, "Loading");
            });
        }        
    }

    void _FailedArenaResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.FailedArenaResult result = res.GetData<NetworkManager.FailedArenaResult>();

        if (result.Code.Equals("0"))
        {
			DataManager.instance.userArenaRanking = result.userArenaRanking;
			DataManager.instance.userArenaScore = result.userArenaScore;
			// On a loss, userArenaAddScore takes the spent score, where a win stores the appended
			// score.
			DataManager.instance.userArenaAddScore = result.spendArenaScore;

            DataManager.instance.UdArenaInfo = result.UdArena;
            DataManager.instance.UdStaminaInfo = result.UdStamina;

            base.ResultFail();
            EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);
        }
        else
        {
            NetworkManager.APIError(result.Code, string.Empty, delegate () {
                Time.timeScale = 1.0f;
                SceneManager.NextScene(Global.prevSceneName, "Loading");
            });
        }        
    }

    /// <summary>
    /// When no context text is given, the localized "net_9999" string is used. The error callback
    /// leaves the scene the same way the arena responses do.
    /// </summary>
    void _RequestFailed(string context = null, string errorCode = null)
    {
        if (string.IsNullOrEmpty(context))
            context = LocalizationManager.GT_Etc("net_9999");

        NetworkManager.APIError(errorCode, context, delegate () {
            Time.timeScale = 1.0f;
            SceneManager.NextScene(Global.prevSceneName, "Loading");
        });
    }

    protected override void _OnViewBattleFieldStart()
    {
        base._OnViewBattleFieldStart();

        // The collider stays up for the whole intro view and is hidden only in
        // _OnViewBattleFieldEnd.
        EvriViaUIManager.Inst.Show( EvriViaUIManager.Kind.Common_UICollider, true );

        // The top HUD follows the first opponent unit and is skipped when the opponent party is
        // empty.
        if (otherParty.Count > 0)
            gameBattleUIManager.ShowUnitTopHUD(otherParty[0]);

        gameBattleUIManager.Show();
        gameBattleUIManager.ShowBattleStart();
    }

    protected override void _OnViewBattleFieldEnd()
    {
        base._OnViewBattleFieldEnd();

        EvriViaUIManager.Inst.Hide( EvriViaUIManager.Kind.Common_UICollider );

        // BattleStart is the point where fighting actually begins, after the intro started by
        // _StartRound finishes.
        BattleStart();
    }
}
