/*
 * Sets up a test battle and drives it from the keyboard and touch. Start gives one immovable enemy
 * and every unit in myUnits their stats, damage effects and log callbacks. Update maps single keys
 * to buffs, crowd control, projectiles, indicators and target queries, with myUnits[0] acting as
 * the hero. Each frame it also refreshes the enemy HP bar and, when the enemy has no tracing
 * target, orders it to attack the first living active unit. A touch with the first finger becomes
 * an attack, stop or move order for the active player units.
 */
using UnityEngine;

public class EvriViaUnitTest : MonoBehaviour
{
    /// <summary>
    /// Index 0 is the hero: it gets the HP bar hook, the queries and the projectile info. The code
    /// reads myUnits[0] directly, so the array must hold at least one unit.
    /// </summary>
    public EvriViaUnit[] myUnits;
    /// <summary>
    /// The one opposing unit; it is the source passed to AddBuff and Knockback, and the shooter for
    /// projectiles.
    /// </summary>
    public EvriViaUnit enemyUnit;
    public UISlider enemyHPSlider;
    public UISlider heroHPSlider;
    public GameObject[] attackMotionEffectPrefabs;

    /// <summary>
    /// Assigned as the party of every unit in myUnits during Start.
    /// </summary>
    public EvriViaParty myParty = new EvriViaParty("MyParty");
    public EvriViaParty otherParty = new EvriViaParty("OtherParty");

    /// <summary>
    /// Read into ProjectileInfo.isGM and then flipped. It starts false, so the call from Start sets
    /// isGM false and the first P press sets it true.
    /// </summary>
    private bool _toggleProjectile;

    public void Start()
    {
        //캐릭터 셋팅/
        var desc = new CytaTec.StatInfoDescriptor()
        {
            id = -100,
            job = CytaTec.JobType.Warrior,
        };
        // StatBuffer is indexed by StatType, and each slot below is written before the buffer is
        // wrapped into a StatInfo.
        var buf = new CytaTec.StatBuffer();

        buf[CytaTec.StatType.Strength] = 100;
        buf[CytaTec.StatType.Dexterity] = 100;
        buf[CytaTec.StatType.Intelligence] = 100;
        // The enemy gets ten times the allies' HP (10000 against 1000), so it outlasts many hits
        // while the keys are being tried.
        buf[CytaTec.StatType.HP] = 10000;
        buf[CytaTec.StatType.AttackPower] = 50;
        // The chained assignment sets CorrectionMax and CorrectionMin to the same value of 1.
        buf[CytaTec.StatType.CorrectionMax] = buf[CytaTec.StatType.CorrectionMin] = 1f;
        buf[CytaTec.StatType.AttackRange] = 12.0f;
        buf[CytaTec.StatType.AttackSpeed] = 4.0f;
        buf[CytaTec.StatType.CriticalDamage] = 2f;
        buf[CytaTec.StatType.StunnedResist] = 0.5f;
        buf[CytaTec.StatType.FearResist] = 0.5f;
        enemyUnit.statInfo = new CytaTec.StatInfo(desc, buf);
        // With isHoldMove also set and isMovable cleared further down, the enemy stays in place
        // and fights from where it stands.
        enemyUnit.continuesAttackingEvenIfTargetOutside = true;
        enemyUnit.isHoldMove = true;

        desc = new CytaTec.StatInfoDescriptor()
        {
            id = 100,
            job = CytaTec.JobType.Warrior,
        };
        // A new buffer is needed here, so the ally stats never write into the buffer already
        // handed to the enemy's StatInfo.
        buf = new CytaTec.StatBuffer();

        buf[CytaTec.StatType.Strength] = 50;
        buf[CytaTec.StatType.Dexterity] = 50;
        buf[CytaTec.StatType.Intelligence] = 50;
        buf[CytaTec.StatType.HP] = 1000;
        buf[CytaTec.StatType.AttackPower] = 20;
        buf[CytaTec.StatType.CorrectionMax] = buf[CytaTec.StatType.CorrectionMin] = 1f;
        buf[CytaTec.StatType.AttackRange] = 12.0f;
        buf[CytaTec.StatType.AttackSpeed] = 2.0f;
        buf[CytaTec.StatType.MovementSpeed] = 8.0f;
        buf[CytaTec.StatType.CriticalDamage] = 2f;
        buf[CytaTec.StatType.StunnedResist] = 0.5f;
        buf[CytaTec.StatType.FearResist] = 0.5f;
        // A single StatInfo is built here and the same value is assigned to each unit in the loop
        // below.
        var stat = new CytaTec.StatInfo(desc, buf);
        
        {
            foreach (var myUnit in myUnits)
            {
                // The copy gives each onDamage lambda its own captured unit. With pre-C# 5
                // compilers the foreach variable is shared across iterations, so closures
                // capturing it would all see the last unit.
                EvriViaUnit unit = myUnit;

                unit.statInfo = stat;
                unit.party = myParty;

                // A new damage-effect component is added to each unit every time Start runs.
                unit.cachedGameObject.AddComponent<EvriViaUnitDamageEffect>();
                unit.buryOnDead = false;

                // Only the first array entry gets the HP bar and damage logging; the other units
                // get stats, party and effects only.
                if (unit == myUnits[0])
                {
                    // Hero
                    unit.onDamage += (EvriViaUnit from, CytaTec.DamageInfo dmg) =>
                        {
                            // Refreshes the hero bar on every hit, so it tracks currentHP without
                            // polling in Update.
                            heroHPSlider.GetComponent<EvriViaUnitHPBarHUD>().Show(unit);
                            Debug.Log(string.Format("Damage({0}->{1}) - {2}", from.name, unit.name, dmg.damage.ToString("0.0") + (dmg.isCritical ? " (critical)" : string.Empty)));
                        };
                    // Shows the bar once up front, so it is visible before the first damage event.
                    heroHPSlider.GetComponent<EvriViaUnitHPBarHUD>().Show(unit);
                }
            }
        }

        enemyUnit.isMovable = false;
        enemyUnit.buryOnDead = false;
        // The enemy gets a collider here, which lets touch raycasts hit it and select it as a
        // target.
        enemyUnit.MakeDefaultCollider(6f, 2f);
        enemyUnit.cachedGameObject.AddComponent<EvriViaUnitDamageEffect>();
        enemyUnit.onDamage += (EvriViaUnit from, CytaTec.DamageInfo dmg) =>
            {
                Debug.Log(string.Format("Damage({0}->{1}) - {2}", from.name, enemyUnit.name, dmg.damage.ToString("0.0") + (dmg.isCritical ? " (critical)" : string.Empty)));
            };
        // Gives the enemy and the hero their initial auto-attack projectile.
        _ToggleProjectile();
    }

    /// <summary>
    /// Each key is tested on its own, so several keys pressed in one frame all run, in the order
    /// written here.
    /// </summary>
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Z))
        {
            // Logs true or false for whether the hero currently has a Bleed debuff.
            Debug.Log(myUnits[0].HasDebuff(EvriViaUnit.DebuffType.Bleed));
        }
        if (Input.GetKeyDown(KeyCode.X))
        {
            Debug.Log("예쁘게!");
            myUnits[0].Polymorph("MailCrow", 10f, 3f);
        }
        if (Input.GetKeyDown(KeyCode.C))
        {
            Debug.Log("나의 공격을 받아랏");

            // Self-centred, enemy-party targeting over Area.All, used as the shot's target area.
            var info = new EvriViaUnit.TargetAreaInfo
            {
                party = EvriViaUnit.TargetAreaInfo.Party.Enemy,
                target = EvriViaUnit.TargetAreaInfo.Target.Self,
                area = EvriViaUnit.TargetAreaInfo.Area.All,
                sizeValue1 = 5f,
            };
            var attack = new EvriViaUnit.SkillAttackInfo
            {
                targetArea = info,
                damage = 0.5f,
                attackType = CytaTec.AttackType.Physical,
            };
            // Up to 5 chain hops within range 50 that never revisit a unit, at speed 8.
            var projectile = new EvriViaUnit.ProjectileInfo();

            projectile.shotEffectPrefab = Resources.Load<GameObject>("Eff1_FireBall_Shot");
            projectile.burstEffectPrefab = Resources.Load<GameObject>("Eff1_FireBall_Burst");
            projectile.chainCount = 5;
            projectile.chainRange = 50;
            projectile.chainAcceptsDuplicate = false;
            projectile.chainAdditiveDamage = 1.0f;
            projectile.speed = 8f;

            // Fired from the enemy, so the hero side takes this chained shot.
            enemyUnit.Shoot(attack, projectile);
        }
        if (Input.GetKeyDown(KeyCode.V))
        {
            Debug.Log("홀드");

            foreach (var myUnit in myUnits)
            {
                // Flips each unit separately, so units that started in different states stay
                // different.
                myUnit.isHoldMove = !myUnit.isHoldMove;
            }
        }
        if (Input.GetKeyDown(KeyCode.B))
        {
            // Logs the inverse of the hero's current flag, which is the state it gets after the
            // loop unless the hero is dead and skipped.
            Debug.Log("RVO 컴포넌트 활성화 여부 : " + !myUnits[0].enablesNavMeshComponent);
            foreach (var myUnit in myUnits)
            {
                // Dead units are skipped, so their flag is not flipped and can drift out of step
                // with the living ones.
                if(myUnit.isAlive)
                    myUnit.enablesNavMeshComponent = !myUnit.enablesNavMeshComponent;
            }
        }

        // Holding either Shift sends D and R to the enemy; without Shift they go to every player
        // unit.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {            
            if (Input.GetKeyDown(KeyCode.D))
            {
                enemyUnit.Die();
            }
            else if (Input.GetKeyDown(KeyCode.R))
            {
                enemyUnit.Regen();
            }
        }
        else
        {
            if (Input.GetKeyDown(KeyCode.D))
            {
                foreach (var myUnit in myUnits)
                {
                    myUnit.Die();
                }
            }
            else if (Input.GetKeyDown(KeyCode.R))
            {
                foreach (var myUnit in myUnits)
                {
                    myUnit.Regen();
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            for(int i=0;i<myUnits.Length;i++)
            {
                var myUnit = myUnits[i];
                // Starts the same looping "win" animation on every player unit, living or not.
                myUnit.animator.PlayAnimation("win", WrapMode.Loop, true, true, 5f, false);
            }
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
            foreach(var unit in myUnits)
            {
				// Toggles each unit's attack permission on its own.
				unit.canAttack = !unit.canAttack;
			}
		}

        if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            Debug.Log("이펙트");
            // Only LeftShift and LeftControl are checked here; RightShift or RightControl falls
            // through to the instant burn effect.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                enemyUnit.HideAllEffects();
            }
            else if (Input.GetKey(KeyCode.LeftControl))
            {
                enemyUnit.ShowEffect("Eff1_FireStorm", null);
            }
            else
            {
                enemyUnit.ShowInstantEffect("Eff1_Debuff_Burn");
            }
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                Debug.Log("공포");
                // The same constructor number 6 is used for the fear, stun, slow and speed buffs
                // in this method.
                EvriViaBuff buff = new EvriViaBuff(6);
                EvriViaBuffFear fear = new EvriViaBuffFear();

                buff.duration = .5f;
                // from stays null on the template, while AddBuff is handed enemyUnit as its second
                // argument.
                buff.from = null;

                buff.AddComponent(fear);

                for (int i = 0, j = myUnits.Length; i < j; i++)
                {
                    // Each unit gets its own Clone, and the template itself is never added.
                    myUnits[i].AddBuff(buff.Clone(), enemyUnit);
                }
            }
            else
            {
                Debug.Log("스턴");
                EvriViaBuff buff = new EvriViaBuff(6);
                EvriViaBuffStun stun = new EvriViaBuffStun();

                buff.duration = .5f;
                buff.from = null;

                buff.AddComponent(stun);
                foreach (var myUnit in myUnits)
                {
                    myUnit.AddBuff(buff.Clone(), enemyUnit);
                }
            }
        }
        // R is also tested in the non-Shift branch above, so one plain R press both regenerates
        // the player units and puts the enemy to sleep.
        if (Input.GetKeyDown(KeyCode.R))
        {
            Debug.Log("수면");
            EvriViaBuff buff = new EvriViaBuff(7);
            EvriViaBuffSleep sleep = new EvriViaBuffSleep();

            buff.duration = 5.0f;
            buff.from = null;

            buff.AddComponent(sleep);

            // The sleep clone goes onto the enemy, with the hero passed as the second argument.
            enemyUnit.AddBuff(buff.Clone(), myUnits[0]);
        }
        if (Input.GetKeyDown(KeyCode.Y))
        {
            Debug.Log("다리우스!");
            var info = new EvriViaUnit.TargetAreaInfo
            {
                target = EvriViaUnit.TargetAreaInfo.Target.Self,
                party = EvriViaUnit.TargetAreaInfo.Party.Enemy,
                area = EvriViaUnit.TargetAreaInfo.Area.Arc,
                sizeValue1 = 20,
                sizeValue2 = 90,
            };

            // Passes a self-centred arc on the enemy party with sizes 20 and 90, and the value 1,
            // to Apprehend.
            enemyUnit.Apprehend(info, 1f);
        }

        if (Input.GetKeyDown(KeyCode.Q))
        {
            Debug.Log("아우라!");
            // Number 39 is the one the W and E keys later pass to EnableBuff and DisableBuff on
            // the hero.
            EvriViaAura aura = new EvriViaAura(39);
            
            aura.duration = 10;
            aura.delay = 0;

            var message = new EvriViaBuffStat();
            // The coefficient buffer gets 1.0 for MovementSpeed, whereas the attack buff further
            // down writes to constantBuffer instead.
            message.coefficientBuffer[CytaTec.StatType.MovementSpeed] = 1.0f;
            aura.AddComponent(message);

            var info = new EvriViaUnit.TargetAreaInfo
            {
                party = EvriViaUnit.TargetAreaInfo.Party.Ally,
                target = EvriViaUnit.TargetAreaInfo.Target.Ally,
                area = EvriViaUnit.TargetAreaInfo.Area.All,
            };
            // The aura carries an ally-targeting area over Area.All with no size values.
            aura.targetArea = info;
            foreach (var myUnit in myUnits)
            {
                // Every player unit gets its own aura clone, whether active or not.
                myUnit.AddBuff(aura.Clone(), enemyUnit);
            }
        }

        if (Input.GetKeyDown(KeyCode.W))
        {
            Debug.Log("아우라 키기");
            // Uses the same id 39 as the aura added with Q.
            myUnits[0].EnableBuff(39);
        }
        if (Input.GetKeyDown(KeyCode.E))
        {
            Debug.Log("아우라 끄기");
            myUnits[0].DisableBuff(39);
        }

        if (Input.GetKeyDown(KeyCode.Alpha1))
        { 
            Debug.Log("몬스터 <- 데미지 버프!");
            EvriViaBuff buff = new EvriViaBuff(5);
            EvriViaBuffDamageHeal dot = new EvriViaBuffDamageHeal();

            buff.duration = 10;
            buff.delay = 0;

            dot.tickTime = 1f;
            dot.tickDamage = 0.1f;
            dot.proportional = true;
            buff.AddComponent(dot);
            // With Overlap and overlappedCount 10, the count that AddBuff returns is logged as the
            // stack count after each press.
            buff.duplicateOption = EvriViaBuff.DuplicateOption.Overlap;
            buff.overlappedCount = 10;

            // The buff goes onto the enemy with the enemy itself as the source, and a new uncloned
            // instance is built on each press.
            int count = enemyUnit.AddBuff(buff, enemyUnit);
            Debug.Log("buff 중첩 : " + count);
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        { 
            Debug.Log("슬로우!");
            for (int i = 0, j = myUnits.Length; i < j; i++)
            {
                // Only active units get the buff; a new buff instance is built for each of them.
                if (myUnits[i].isActiveAndEnabled)
                {
                    EvriViaBuff buff = new EvriViaBuff(6);
                    EvriViaBuffStat stat = new EvriViaBuffStat();

                    buff.duration = 5;
                    // The MovementSpeed coefficient is -0.75, the opposite sign of the +1 used by
                    // the Alpha5 and Q speed effects.
                    stat.coefficientBuffer[CytaTec.StatType.MovementSpeed] = -.75f;
                    buff.AddComponent(stat);
                    buff.duplicateOption = EvriViaBuff.DuplicateOption.Overwrite;

                    myUnits[i].AddBuff(buff, enemyUnit);
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.Alpha3))
        { 
            Debug.Log("공격 범위 증가!");
            for (int i = 0, j = myUnits.Length; i < j; i++)
            {
                EvriViaBuff buff = new EvriViaBuff(7);
                EvriViaBuffStat stat = new EvriViaBuffStat();

                buff.duration = 5;
                stat.coefficientBuffer[CytaTec.StatType.AttackRange] = 2f;
                buff.AddComponent(stat);
                buff.duplicateOption = EvriViaBuff.DuplicateOption.Overwrite;
                
                // Here the buff is built before the activity check, so inactive units cause a buff
                // to be built that is then thrown away.
                if (myUnits[i].isActiveAndEnabled)
                {
                    myUnits[i].AddBuff(buff, enemyUnit);
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.Alpha4))
        { 
            Debug.Log("공격력 증가!");
            for (int i = 0, j = myUnits.Length; i < j; i++)
            {
                EvriViaBuff buff = new EvriViaBuff(8);
                EvriViaBuffStat stat = new EvriViaBuffStat();

                buff.duration = 5;
                // The chained assignment writes 1000 to both AttackPower and SpellPower as
                // constant values.
                stat.constantBuffer[CytaTec.StatType.AttackPower] = stat.constantBuffer[CytaTec.StatType.SpellPower] = 1000;
                buff.AddComponent(stat);
                buff.duplicateOption = EvriViaBuff.DuplicateOption.Overwrite;

                if (myUnits[i].isActiveAndEnabled)
                {
                    myUnits[i].AddBuff(buff, enemyUnit);
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.Alpha5))
        { 
            Debug.Log("이속 증가!");
            for (int i = 0, j = myUnits.Length; i < j; i++)
            {
                if (myUnits[i].isActiveAndEnabled)
                {
                    EvriViaBuff buff = new EvriViaBuff(6);
                    EvriViaBuffStat stat = new EvriViaBuffStat();

                    buff.duration = 5;
                    stat.coefficientBuffer[CytaTec.StatType.MovementSpeed] = 1f;
                    // One stat component raises both MovementSpeed and AttackSpeed coefficients by
                    // 1.
                    stat.coefficientBuffer[CytaTec.StatType.AttackSpeed] = 1f;
                    buff.AddComponent(stat);
                    buff.duplicateOption = EvriViaBuff.DuplicateOption.Overwrite;

                    myUnits[i].AddBuff(buff, enemyUnit);
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.Alpha9))
        {
            var info = new EvriViaUnit.TargetAreaInfo
            {
                target = EvriViaUnit.TargetAreaInfo.Target.Self,
                party = EvriViaUnit.TargetAreaInfo.Party.Enemy,
                area = EvriViaUnit.TargetAreaInfo.Area.Rectangle,
                sizeValue1 = 3f,
                sizeValue2 = 12f,
            };

            // Alpha9, Alpha0 and Minus each show a 5-unit-duration indicator, with the Rectangle,
            // Circle and Single areas in turn.
            enemyUnit.ShowIndicator(info, 5f);
        }
        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            var info = new EvriViaUnit.TargetAreaInfo
            {
                target = EvriViaUnit.TargetAreaInfo.Target.Enemy,
                party = EvriViaUnit.TargetAreaInfo.Party.Enemy,
                area = EvriViaUnit.TargetAreaInfo.Area.Circle,
                sizeValue1 = 6f,
            };

            enemyUnit.ShowIndicator(info, 5f);
        }
        if (Input.GetKeyDown(KeyCode.Minus))
        {
            var info = new EvriViaUnit.TargetAreaInfo
            {
                target = EvriViaUnit.TargetAreaInfo.Target.Enemy,
                party = EvriViaUnit.TargetAreaInfo.Party.Enemy,
                area = EvriViaUnit.TargetAreaInfo.Area.Single,
            };

            enemyUnit.ShowIndicator(info, 5f);
        }

        if (Input.GetKeyDown(KeyCode.F))
        {
            // No party is set, so the TargetAreaInfo default for party applies to this query and
            // to the G, H, J, K and L queries below.
            var info = new EvriViaUnit.TargetAreaInfo
            {
                target = EvriViaUnit.TargetAreaInfo.Target.Self,
                area = EvriViaUnit.TargetAreaInfo.Area.All,
            };

            // FindTargets returns an array; its Length and each unit name are logged.
            var results = myUnits[0].FindTargets(info);
            Debug.Log(string.Format("Filter result ({0}, {1}) : {2}", info.target, info.area, results.Length));
            foreach (var r in results)
            {
                Debug.Log("Unit - " + r.name);
            }
        }
        if (Input.GetKeyDown(KeyCode.G))
        {
            var info = new EvriViaUnit.TargetAreaInfo
            {
                target = EvriViaUnit.TargetAreaInfo.Target.Ally,
                area = EvriViaUnit.TargetAreaInfo.Area.All,
            };

            var results = myUnits[0].FindTargets(info);
            Debug.Log(string.Format("Filter result ({0}, {1}) : {2}", info.target, info.area, results.Length));
            foreach (var r in results)
            {
                Debug.Log("Unit - " + r.name);
            }
        }
        if (Input.GetKeyDown(KeyCode.H))
        {
            var info = new EvriViaUnit.TargetAreaInfo
            {
                target = EvriViaUnit.TargetAreaInfo.Target.Enemy,
                area = EvriViaUnit.TargetAreaInfo.Area.All,
            };

            var results = myUnits[0].FindTargets(info);
            Debug.Log(string.Format("Filter result ({0}, {1}) : {2}", info.target, info.area, results.Length));
            foreach (var r in results)
            {
                Debug.Log("Unit - " + r.name);
            }
        }
        if (Input.GetKeyDown(KeyCode.J))
        {
            var info = new EvriViaUnit.TargetAreaInfo
            {
                target = EvriViaUnit.TargetAreaInfo.Target.Enemy,
                area = EvriViaUnit.TargetAreaInfo.Area.Circle,
                sizeValue1 = 5f,
            };

            var results = myUnits[0].FindTargets(info);
            Debug.Log(string.Format("Filter result ({0}, {1}) : {2}", info.target, info.area, results.Length));
            foreach (var r in results)
            {
                Debug.Log("Unit - " + r.name);
            }
        }
        if (Input.GetKeyDown(KeyCode.K))
        {
            var info = new EvriViaUnit.TargetAreaInfo
            {
                target = EvriViaUnit.TargetAreaInfo.Target.Enemy,
                area = EvriViaUnit.TargetAreaInfo.Area.Arc,
                sizeValue1 = 30f,
                sizeValue2 = 60f,
            };

            // The arc query uses sizes 30 and 60, from the hero's position.
            var results = myUnits[0].FindTargets(info);
            Debug.Log(string.Format("Filter result ({0}, {1}) : {2}", info.target, info.area, results.Length));
            foreach (var r in results)
            {
                Debug.Log("Unit - " + r.name);
            }
        }
        if (Input.GetKeyDown(KeyCode.L))
        {
            var info = new EvriViaUnit.TargetAreaInfo
            {
                target = EvriViaUnit.TargetAreaInfo.Target.Enemy,
                area = EvriViaUnit.TargetAreaInfo.Area.Rectangle,
                sizeValue1 = 5f,
                sizeValue2 = 20f,
            };

            var results = myUnits[0].FindTargets(info);
            Debug.Log(string.Format("Filter result ({0}, {1}) : {2}", info.target, info.area, results.Length));
            foreach (var r in results)
            {
                Debug.Log("Unit - " + r.name);
            }
        }

        if (Input.GetKeyDown(KeyCode.N))
        {
            Debug.Log("넉백");
            foreach (var myUnit in myUnits)
            {
                if (myUnit.isActiveAndEnabled)
                {
                    // N, M and Comma differ only in the second Knockback argument: 5, -5 and 0.
                    myUnit.ccManager.Knockback(enemyUnit, 5f, 4f, 0.75f);
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.M))
        {
            Debug.Log("넉업");
            foreach (var myUnit in myUnits)
            {
                if (myUnit.isActiveAndEnabled)
                {
                    myUnit.ccManager.Knockback(enemyUnit, -5f, 4f, 0.75f);
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.Comma))
        {
            Debug.Log("에어본");
            foreach (var myUnit in myUnits)
            {
                if (myUnit.isActiveAndEnabled)
                {
                    myUnit.ccManager.Knockback(enemyUnit, 0f, 4f, 0.75f);
                }
            }
        }
		else if (Input.GetKeyDown(KeyCode.P))
		{
            _ToggleProjectile();
		}

        //HPBAR 표시
        enemyHPSlider.value = enemyUnit.currentHP / enemyUnit.totalHP;
        // The {0:0} format rounds to whole numbers, so 2500.4 and 10000 show as "2500/10000".
        enemyHPSlider.GetComponentInChildren<UILabel>().text = string.Format("{0:0}/{1:0}", enemyUnit.currentHP, enemyUnit.totalHP);


        // When the enemy has no tracing target, it attacks the first living, active unit in array
        // order, and break stops after one pick.
        if (enemyUnit.tracingTarget == null)
        {
            for (int i = 0, j = myUnits.Length; i < j; i++)
            {
                var unit = myUnits[i];

                if (unit.isAlive && unit.isActiveAndEnabled)
                {
                    enemyUnit.Attack(unit);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Each call builds a new ProjectileInfo and assigns it to both the enemy and the hero.
    /// </summary>
    private void _ToggleProjectile()
    {
        var projectile = new EvriViaUnit.ProjectileInfo();

        projectile.shotEffectPrefab = EvriViaResourceManager.Load<GameObject>("Eff4_MagicArrow");
        projectile.burstEffectPrefab = EvriViaResourceManager.Load<GameObject>("Eff1_FireBall_Burst");
        projectile.launchEffectPrefab = EvriViaResourceManager.Load<GameObject>("Eff4_MagicArrowStart");
        projectile.chainCount = 1;
        projectile.chainAdditiveDamage = 1.0f;
        projectile.speed = 60f;
        // isGM takes the field's value before the flip, so successive calls give false, true,
        // false and so on.
        projectile.isGM = _toggleProjectile;
        _toggleProjectile = !_toggleProjectile;

		enemyUnit.attackProjectileInfo = projectile;
		myUnits[0].attackProjectileInfo = projectile;
    }

	public void OnEnable()
	{
		// The subscription lives only while the component is enabled; OnDisable removes the same
		// handler, so it is never added twice.
		EasyTouch.On_TouchDown += On_TouchDown;
	}

	public void OnDisable()
	{
		EasyTouch.On_TouchDown -= On_TouchDown;
	}

	public void On_TouchDown(Gesture gesture)
    {
		// Touches from fingers other than the first are ignored.
		if (gesture.fingerIndex != 0)
		{
			return;
		}

		var ray = Camera.main.ScreenPointToRay(gesture.position);
		
		RaycastHit hit;

		// The mask ~(1 << 11), that is ~2048, lets the ray hit every layer except layer 11.
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, ~(1 << 11)))
        {
			GameObject hitObj = hit.collider.gameObject;
			
            if (hitObj != null)
            {
                var targetUnit = hitObj.GetComponent<EvriViaUnit>();

                if (targetUnit != null)
                {
                    for (int i = 0, j = myUnits.Length; i < j; i++)
                    {
                        var myUnit = myUnits[i];

                        // Filters by activeSelf rather than isAlive, so dead but active units
                        // still get orders.
                        if (myUnit.cachedGameObject.activeSelf)
						{
							if (targetUnit == myUnit)
							{
								// When the tapped unit is one of myUnits, that unit stops while
								// every other active unit is ordered to Attack it.
								myUnit.Stop();		// 같은 유닛 타겟팅하면 정지
							}
							else
							{
								// 타게팅 :)
								myUnit.Attack(targetUnit);
							}
						}
                    }
                    // Returns after a unit tap, so no move order is issued for the same touch.
                    return;
                }
            }

            // A hit on something with no unit becomes a move destination at the exact hit point.
            Vector3 point = hit.point;

            for (int i = 0, j = myUnits.Length; i < j; i++)
            {
                var myUnit = myUnits[i];

                if (myUnit.cachedGameObject.activeSelf)
                {
                    // The second argument is true unless LeftAlt is held.
                    myUnit.Move(point, !Input.GetKey(KeyCode.LeftAlt));
                }
            }
        }
    }
}
