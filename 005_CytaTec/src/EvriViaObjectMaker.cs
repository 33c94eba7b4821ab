/*
 * Builds playable units from game data. It spawns a character model from a SpawnPool or by
 * instantiation, hangs weapon and armor models on the model's "Right" and "Left" joints, then adds
 * and configures the EvriViaUnit (or EvriViaBoss), AI, sound, HUD anchor, attack effects and aggro
 * indicator. Heroes go UdUnit -> MakeHero -> MakeObject -> _SpawnObject -> _SetupHeroUnit, and
 * NPCs go GdNpc -> MakeEnemy -> MakeObject -> _SpawnObject -> _SetupNPCUnit. Most steps have a
 * synchronous form and an Async form that delivers its result through an Action callback, and the
 * async setup paths pass a flag down so effect prefabs also load asynchronously. All game data is
 * read through DataManager.instance, so its tables must be filled before any maker is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.Text;
using Pathfinding;
using PathologicalGames;

///
/// 게임 내 모델 오브젝트를 생성하는 함수들을 모아둔 클래스
/// 
public static class EvriViaObjectMaker
{
    #region EvriViaUnit 객체 생성 및 설정

    /// <summary>게임에 참여할 EvriViaUnit 객체를 생성한다(영웅, 동료 등).</summary>
    public static EvriViaUnit MakeHeroUnit(UdUnit udUnit, SpawnPool pool = null)
    {
        // Returns null when unitId is 0 or when no model could be spawned. Otherwise the model is
        // built with both equipment slots enabled, and every effect is loaded synchronously during
        // setup.
        EvriViaUnit evriviaUnit = null;

        if (udUnit.unitId != 0)
        {
            GameObject go = MakeHero(udUnit, pool, true, true);

            evriviaUnit = _SetupHeroUnit(go, udUnit, false);
        }

        return evriviaUnit;
    }

    public static void MakeHeroUnitAsync(UdUnit udUnit, Action<EvriViaUnit> handler, SpawnPool pool = null)
    {
        // The handler gets the unit once the model is spawned and set up. Equipment, attack motion
        // effects and LD_Attack effects are requested asynchronously, so they may still arrive
        // after the handler has run.
        if (udUnit.unitId != 0)
        {
            MakeHeroAsync(udUnit, (go) =>
            {
                EvriViaUnit unit = _SetupHeroUnit(go, udUnit, true);

                if (handler != null)
                    handler(unit);
            },
            pool);
        }
        else
        {
            // When unitId is 0, the error is logged and the handler is still called, with null, so
            // the caller always gets an answer on this path.
            Debug.LogError("ObjectMaker.MakeHeroUnitAsync() : user hero data is null.");

            if (handler != null)
                handler(null);
        }
    }

    private static EvriViaUnit _SetupHeroUnit(GameObject go, UdUnit udUnit, bool async)
    {
        // Stays null if the spawn failed. Otherwise the object is activated and three rows are
        // read: the unit, its evolution, and the class-equipment row keyed by the unit's classType
        // cast to int.
        EvriViaUnit unit = null;

        if (go != null)
        {
            go.SetActive(true);

            // Wherever its id is nonzero, the evolution row replaces the base unit row for the
            // model name and the attack effect names. Evolution id 0 therefore means the base form
            // is used.
            GdUnit gdUnit = DataManager.instance.GdUnitInfo[udUnit.unitId];
            GdUnitEvolution gdUnitEvolution = DataManager.instance.GdUnitEvolutionInfo[udUnit.evolutionId];
            GdClassEquip gdClassEquip = DataManager.instance.GdClassEquipInfo[(int)gdUnit.classType];

            // An EvriViaUnit already on the prefab or pooled object is reused, and a new one is
            // added only when none is present.
            unit = go.GetComponent<EvriViaUnit>();

            if (unit == null)
                unit = go.AddComponent<EvriViaUnit>();

            // 유닛 정보
            DataManager.instance.BindUnitAndUdUnitInfo(unit, udUnit);

            // Tutorial mode builds the stat block without upgrade and set-item bonuses, and every
            // other mode applies both.
            bool applyUpgradeBonus = Global.gameMode != GameMode.Tutorial;
            bool applySetItemBonus = Global.gameMode != GameMode.Tutorial;

            unit.statInfo = udUnit.GetStatInfo(applyUpgradeBonus, applySetItemBonus);
            unit.animationSpeed = gdUnit.animationSpeed;

            // The hero is registered with the play manager only when a controller instance exists.
            // attackType 2 puts it in the ranged list, and any other value puts it in the melee
            // list.
            if (EvriViaController.sharedInstance != null)
            {
                if (gdClassEquip.attackType == 2)
                    EvriViaController.sharedInstance.playManager.AddRangeHero(unit);
                else
                    EvriViaController.sharedInstance.playManager.AddMeleeHero(unit);
            }

            // Only priests get canAttackMyParty, and that flag decides below whether heal
            // projectile info is built.
            unit.canAttackMyParty = unit.job == CytaTec.JobType.Priest;

            // If the model has no child named HudPoint, one is created at twice objRadius above
            // the root and then raised to 1.05 times the top of the first skinned mesh's bounds
            // when such a mesh exists. For example, objRadius 0.8 gives y 1.6, but a bounds max y
            // of 2.0 replaces that with 2.1. Renderer.bounds is a world-space box, so this height
            // comes from the model's current world placement.
            Transform hudPoint = go.transform.Find("HudPoint");

            if (hudPoint == null)
            {
                hudPoint = new GameObject("HudPoint").transform;
                hudPoint.parent = go.transform;
                hudPoint.localPosition = new Vector3(0, gdUnit.objRadius * 2, 0);
                SkinnedMeshRenderer meshRenderer = go.GetComponentInChildren<SkinnedMeshRenderer>();

                if (meshRenderer != null)
                    hudPoint.localPosition = new Vector3(0, meshRenderer.bounds.max.y * 1.05f, 0);

                hudPoint.localRotation = Quaternion.identity;
                hudPoint.localScale = Vector3.one;
            }
            else
                hudPoint.localPosition = new Vector3(0, hudPoint.localPosition.y, 0);
    
            // 유닛 스킬
            EvriViaUnitExtension.SetSkillInfoUsingUdUnitData(unit, udUnit, false);

            // 유닛 attack effect
            EvriViaUnit.ProjectileInfo attackEffect = new EvriViaUnit.ProjectileInfo();

            // Launcher and burst names come from the evolution row when one applies, and from the
            // base unit otherwise. The launch effect is looked up under the launcher name plus
            // "_Start", so launcher "Fx_Arrow" loads "Fx_Arrow_Start".
            string effectLancher = gdUnitEvolution.id != 0 ? gdUnitEvolution.effectLancher : gdUnit.effectLancher;
            string effectBurst = gdUnitEvolution.id != 0 ? gdUnitEvolution.effecAttack : gdUnit.effecAttack;
            string objLaunch = string.Format("{0}_Start", effectLancher);

            if (!string.IsNullOrEmpty(effectLancher))
                attackEffect.shotEffectPrefab = EvriViaResourceManager.Load<GameObject>(effectLancher);

            if (!string.IsNullOrEmpty(effectBurst))
                attackEffect.burstEffectPrefab = EvriViaResourceManager.Load<GameObject>(effectBurst);

            if (!string.IsNullOrEmpty(objLaunch))
                attackEffect.launchEffectPrefab = EvriViaResourceManager.Load<GameObject>(objLaunch);

            // The projectile info is assigned as a whole, and any slot whose name was empty stays
            // unset.
            unit.attackProjectileInfo = attackEffect;

            // 유닛 heal effect
            if (unit.canAttackMyParty == true)
            {
                // Empty heal fields fall back to the base unit row's attack launcher and burst
                // names, not the evolution row's names. Hero heal projectiles get a fixed speed of
                // 10.
                string healEffectLancher = string.IsNullOrEmpty(gdUnit.effectHeal) ? gdUnit.effectLancher : gdUnit.effectHeal;
                string healEffectBurst = string.IsNullOrEmpty(gdUnit.effectHealBurst) ? gdUnit.effecAttack : gdUnit.effectHealBurst;
                EvriViaUnit.ProjectileInfo healEffect = new EvriViaUnit.ProjectileInfo();

                if (!string.IsNullOrEmpty(healEffectLancher))
                    healEffect.shotEffectPrefab = EvriViaResourceManager.Load<GameObject>(healEffectLancher);

                if (!string.IsNullOrEmpty(healEffectBurst))
                    healEffect.burstEffectPrefab = EvriViaResourceManager.Load<GameObject>(healEffectBurst);

                healEffect.speed = 10;

                unit.healProjectileInfo = healEffect;
            }

            // AI 컴포넌트 설정
            go.AddComponent<EvriViaUnitSFX>();

            // EvriViaUnitSFX is added every time, while EvriViaAI is reused if present. StartAI is
            // hooked to onRegen only when the AI component is added here, so an object that
            // already carried an EvriViaAI gets no new subscription in this method.
            EvriViaAI ai = go.GetComponent<EvriViaAI>();

            if (ai == null)
            {
                ai = go.AddComponent<EvriViaAI>();
                unit.onRegen += ai.StartAI;
            }

            // Attack motion effects are keyed by the evolution's model name when an evolution
            // applies. The name is reduced to a character name inside
            // _SetUnitAttackMotionEffectInfos.
            string objName = gdUnit.objName;

            if (gdUnitEvolution.id != 0)
                objName = gdUnitEvolution.objName;

            // The async flag is passed through, so with async true both effect lookups return
            // before their prefabs are attached.
            _SetUnitAttackMotionEffectInfos(unit, objName, async);
            SetUnitLDAttackEffects(unit, async);    //  캐릭터가 메이지나 프리스트일 경우 스킬 이펙트를 처리하기 위해 LD_Attack 오브젝트를 찾아 관련 이펙트를 추가해준다

            // 공격 범위 표시기 붙여준다
            var aggroIndicator = go.AddComponent<EvriViaAggroIndicator>();
            // The indicator is bound to the unit component found or added above.
            aggroIndicator.from = unit;
        }

        return unit;
    }

    /// 일반/보스 토벌 Npc EvriViaUnit 객체를 생성한다.
    public static EvriViaUnit MakeNPCUnit(GdNpc gdNpc, int level, SpawnPool pool = null)
    {
        // Works like MakeHeroUnit: id 0 or a failed spawn yields null. The level selects the NPC's
        // stat and skill values.
        EvriViaUnit evriviaUnit = null;

        if (gdNpc.id != 0)
        {
            GameObject go = MakeEnemy(gdNpc, pool, true, true);

            evriviaUnit = _SetupNPCUnit(go, gdNpc, level, false);
        }

        return evriviaUnit;
    }

    /// 일반/보스 Npc EvriViaUnit 객체를 비동기로 생성한다.
    public static void MakeNPCUnitAsync(GdNpc gdNpc, int level, Action<EvriViaUnit> handler, SpawnPool pool = null)
    {
        // When the id is 0, the error is logged and the handler receives null.
        if (gdNpc.id != 0)
        {
            MakeEnemyAsync(gdNpc, (go) => 
            {
                EvriViaUnit unit = _SetupNPCUnit(go, gdNpc, level, true);

                if (handler != null)
                    handler(unit);
            }, 
            pool);
        }
        else
        {
            Debug.LogError("ObjectMaker.MakeNPCUnitAsync() : NPC data is invalid.");

            if (handler != null)
                handler(null);
        }
    }

    private static EvriViaUnit _SetupNPCUnit(GameObject go, GdNpc gdNpc, int level, bool async)
    {
        // NPC setup differs from the hero path in three ways. The component type depends on
        // npcType, the heal branch depends on canAttackMyParty as it already stands on the
        // component, and StartAI is subscribed on every setup.
        EvriViaUnit unit = null;

        if (go != null)
        {
            go.SetActive(true);

            // Effect and model names come only from the GdNpc row, because NPCs have no evolution
            // override.
            string effectAttack = gdNpc.effectAttack;
            string effectLancher = gdNpc.effectLancher;
            string objName = gdNpc.objName;
            string objLaunch = string.Format("{0}_Start", effectLancher);

            // The HudPoint rule is the same as for heroes, with the NPC's own objRadius as the
            // fallback height.
            Transform hudPoint = go.transform.Find("HudPoint");

            if (hudPoint == null)
            {
                hudPoint = new GameObject("HudPoint").transform;
                hudPoint.parent = go.transform;
                hudPoint.localPosition = new Vector3(0, gdNpc.objRadius * 2, 0);
                SkinnedMeshRenderer meshRenderer = go.GetComponentInChildren<SkinnedMeshRenderer>();

                if (meshRenderer != null)
                    hudPoint.localPosition = new Vector3(0, meshRenderer.bounds.max.y * 1.05f, 0);

                hudPoint.localRotation = Quaternion.identity;
                hudPoint.localScale = Vector3.one;
            }
            else
                hudPoint.localPosition = new Vector3(0, hudPoint.localPosition.y, 0);

            // Boss and Raid NPCs use EvriViaBoss, reusing one that is already on the object.
            if (gdNpc.npcType == (int)CytaTec.NPCType.Boss ||
                gdNpc.npcType == (int)CytaTec.NPCType.Raid)
            {
                // 보스일 경우에는 EvriViaBoss 컴포넌트를 사용한다
                unit = go.GetComponent<EvriViaBoss>();

                if (unit == null)
                {
                    // The plain EvriViaUnit is looked up before EvriViaBoss is added so it can be
                    // destroyed afterwards; DestroyImmediate removes it at once, so later
                    // GetComponent calls on this object do not return it.
                    EvriViaUnit dup = go.GetComponent<EvriViaUnit>();

                    unit = go.AddComponent<EvriViaBoss>();

                    if (dup != null)
                        UnityEngine.Object.DestroyImmediate(dup);
                }

                // 보스 페이즈별 hp 설정
                StringBuilder sb = new StringBuilder();

                // Phase values are divided by 100 and joined with commas, and zeros are skipped.
                // For example, bossPhase01 7000 and bossPhase02 3000 produce "70,30", and both
                // zero pass an empty string to SetPhaseConditions.
                if (gdNpc.bossPhase01 != 0)
                    sb.Append(gdNpc.bossPhase01 / 100);

                if (gdNpc.bossPhase02 != 0)
                    sb.AppendFormat(",{0}", gdNpc.bossPhase02 / 100);

                (unit as EvriViaBoss).SetPhaseConditions(sb.ToString());
            }
            else
            {
                // Every other NPC type reuses or adds a plain EvriViaUnit.
                unit = go.GetComponent<EvriViaUnit>();

                if (unit == null)
                    unit = go.AddComponent<EvriViaUnit>();
            }

            // The unit is bound to its NPC row before stats and type fields are copied. Skills are
            // set afterwards from the same row and level.
            DataManager.instance.BindUnitAndGdNpcInfo(unit, gdNpc);
            unit.statInfo = gdNpc.GetStatInfo(level);
            unit.animationSpeed = gdNpc.animationSpeed;
            // npcType and npcResistType store the row's int codes as enums, and the checks below
            // read the unit's copy.
            unit.npcType = (CytaTec.NPCType)gdNpc.npcType;
            unit.npcResistType = (CytaTec.NPCResistType)gdNpc.npcResistType;

            // Boss and Named NPCs extend their attack range by objRadius, and every other type,
            // Raid included, extends it by a flat 1.0. For example, objRadius 3 gives an offset of
            // 3.
            if (unit.npcType == CytaTec.NPCType.Boss || unit.npcType == CytaTec.NPCType.Named)
                unit.attackRangeOffset = gdNpc.objRadius;
            else
                unit.attackRangeOffset = 1.0f;

            // Object and Summon NPCs do not turn to face their target when attacking.
            if (unit.npcType == CytaTec.NPCType.Object || unit.npcType == CytaTec.NPCType.Summon)
                unit.rotatesToAttackTarget = false;

            EvriViaUnitExtension.SetSkillInfoUsingGdNpcData(unit, gdNpc, level, false);

            EvriViaUnit.ProjectileInfo attackEffect = new EvriViaUnit.ProjectileInfo();

            if (!string.IsNullOrEmpty(effectLancher))
                attackEffect.shotEffectPrefab = EvriViaResourceManager.Load<GameObject>(effectLancher);

            if (!string.IsNullOrEmpty(effectAttack))
                attackEffect.burstEffectPrefab = EvriViaResourceManager.Load<GameObject>(effectAttack);

            if (!string.IsNullOrEmpty(objLaunch))
                attackEffect.launchEffectPrefab = EvriViaResourceManager.Load<GameObject>(objLaunch);

            unit.attackProjectileInfo = attackEffect;

            // 유닛 heal effect
            if (unit.canAttackMyParty == true)
            {
                // As with heroes, empty heal fields fall back to the attack names. No projectile
                // speed is set here, so the ProjectileInfo default applies.
                string healEffectLancher = string.IsNullOrEmpty(gdNpc.effectHeal) ? gdNpc.effectLancher : gdNpc.effectHeal;
                string healEffectBurst = string.IsNullOrEmpty(gdNpc.effectHealBurst) ? gdNpc.effectAttack : gdNpc.effectHealBurst;
                EvriViaUnit.ProjectileInfo healEffect = new EvriViaUnit.ProjectileInfo();

                if (!string.IsNullOrEmpty(healEffectLancher))
                    healEffect.shotEffectPrefab = EvriViaResourceManager.Load<GameObject>(healEffectLancher);

                if (!string.IsNullOrEmpty(healEffectBurst))
                    healEffect.burstEffectPrefab = EvriViaResourceManager.Load<GameObject>(healEffectBurst);

                unit.healProjectileInfo = healEffect;
            }

            // NPC motion effects are found from gdNpc.objName, and NPCs get no LD_Attack pass.
            _SetUnitAttackMotionEffectInfos(unit, objName, async);

            // AI 컴포넌트 설정
            go.AddComponent<EvriViaUnitSFX>();

            // Unlike the hero path, StartAI is added to onRegen on every setup, even when the
            // EvriViaAI was already present.
            EvriViaAI ai = unit.GetComponent<EvriViaAI>();

            if (ai == null)
                ai = go.AddComponent<EvriViaAI>();

            unit.onRegen += ai.StartAI;

            // 공격 범위 표시기 붙여준다
            var aggroIndicator = go.AddComponent<EvriViaAggroIndicator>();
            aggroIndicator.from = unit;

            // RAID Boss의 초기 MovementSpeed는 0이다.
            if (unit.npcType == CytaTec.NPCType.Raid && unit.movementSpeed == 0.0f)
            {
                // A raid boss like this, with zero movement speed, skips the AI's basement height
                // adjustment and has its NavMesh component disabled.
                ai.adjustsBasementHeight = false;
                unit.enablesNavMeshComponent = false;
            }
        }

        return unit;
    }

    /// <summary>공격 모션 이펙트 오브젝트 정보 생성</summary>
    private static void _SetUnitAttackMotionEffectInfos(EvriViaUnit unit, string objName, bool async)
    {
        // A null unit or null objName does nothing. If GlobalFunc.GetUnitName cannot produce a
        // character name, the error is logged and attackMotionEffectInfos is left untouched.
        if (unit != null && objName != null)
        {
            string charName = GlobalFunc.GetUnitName(objName);

            if (!string.IsNullOrEmpty(charName))
            {
                List<EvriViaUnit.AttackMotionEffectInfo> infos = new List<EvriViaUnit.AttackMotionEffectInfo>();

                // In async mode, the loads are chained starting from clip 1, and the array is
                // assigned only when the chain finishes.
                if (async == true)
                {
                    _SetUnitAttackMotionEffectInfosAsyncInternal(unit, infos, charName, 1);
                }
                else
                {
                    //  공격모션은 3개로 고정시킨다
                    for (int i = 0; i < 3; i++)
                    {
                        // Clip numbers are zero-padded to two digits, so i = 0 gives "attack_01"
                        // and the path "Gameplay/EffectAttack:Eff_<char>_attack_01". Missing
                        // prefabs are simply left out, so the array holds from 0 to 3 entries.
                        string clipName = string.Format("attack_{0:00}", i + 1);
                        GameObject prefab = EvriViaResourceManager.Load<GameObject>(string.Format("Gameplay/EffectAttack:Eff_{0}_{1}", charName, clipName));

                        if (prefab != null)
                        {
                            var effInfo = new EvriViaUnit.AttackMotionEffectInfo();
                            effInfo.clipName = clipName;
                            effInfo.prefab = prefab;

                            infos.Add(effInfo);
                        }
                    }

                    unit.attackMotionEffectInfos = infos.ToArray();
                }
            }
            else
            {
                Debug.LogError(string.Format("ObjectMaker._GetUnitAttackMotionEffectInfos({0}) : Couldn't identify character name.", objName));
            }
        }
    }

    /// <summary>_SetUnitAttackMotionEffectInfos 함수의 비동기 버전의 보조 함수</summary>
    private static void _SetUnitAttackMotionEffectInfosAsyncInternal(EvriViaUnit unit, List<EvriViaUnit.AttackMotionEffectInfo> list, string charName, int num)
    {
        // Each call loads one clip's effect and starts the next load from its callback. The loads
        // therefore run one after another, and the list stays ordered attack_01, attack_02,
        // attack_03. Once num passes 3, the list is stored on the unit as an array, and a null
        // prefab only skips its own entry.
        if (num > 3)
        {
            unit.attackMotionEffectInfos = list.ToArray();
        }
        else
        {
            string clipName = string.Format("attack_{0:00}", num);
            string path = string.Format("Gameplay/EffectAttack:Eff_{0}_{1}", charName, clipName);

            EvriViaResourceManager.LoadAsync<GameObject>(path, delegate(GameObject prefab)
                {
                    if (prefab != null)
                    {
                        var effInfo = new EvriViaUnit.AttackMotionEffectInfo();
                        effInfo.clipName = clipName;
                        effInfo.prefab = prefab;

                        list.Add(effInfo);
                    }

                    _SetUnitAttackMotionEffectInfosAsyncInternal(unit, list, charName, num + 1);
                }
            );
        }
    }

    public static void SetUnitLDAttackEffects(EvriViaUnit unit, bool async)
    {
        // A null unit returns at once, and only Mage and Priest units are changed.
        if (unit == null)
            return;

        if (unit.job == CytaTec.JobType.Mage || unit.job == CytaTec.JobType.Priest)
        {
            // GetComponentsInChildren includes the root and, by default, only active objects.
            // Every matching LD_Attack node gets its own copy of the effect.
            Transform[] childList = unit.cachedTransform.GetComponentsInChildren<Transform>();

            for (int i = 0; i < childList.Length; i++)
            {
                Transform tf = childList[i];

                // The childCount 0 test skips LD_Attack nodes that already have children, so
                // calling this again on the same unit does not add a second effect.
                if (tf.name.Equals("LD_Attack") && tf.childCount == 0)
                {
                    // The callback captures tf from this iteration, so each async load lands on
                    // its own node.
                    Action<GameObject> loadFinished = delegate(GameObject ldAttackPrefab)
                    {
                        if (ldAttackPrefab != null)
                        {
                            // After parenting, the local transform is reset so the effect sits
                            // exactly on the node. animator.FindAttackTrailEffects then runs after
                            // each attachment, once the new effect is in the hierarchy.
                            GameObject effect = GameObject.Instantiate(ldAttackPrefab) as GameObject;

                            effect.transform.parent = tf;
                            effect.transform.localPosition = Vector3.zero;
                            effect.transform.localRotation = Quaternion.identity;
                            effect.transform.localScale = Vector3.one;

                            effect.SetActive(true);

                            unit.animator.FindAttackTrailEffects();
                        }
                    };

                    string objLDAttack = "Gameplay/EffectAttack:Eff_LD_Attack";

                    if (async)
                        EvriViaResourceManager.LoadAsync<GameObject>(objLDAttack, loadFinished);
                    else
                        loadFinished(EvriViaResourceManager.Load<GameObject>("Gameplay/EffectAttack:Eff_LD_Attack"));
                }
            }
        }
    }
    #endregion

    #region 캐릭터(영웅, 동료, 몬스터) 오브젝트 생성 및 설정

    /// <summary>GdUnit 유닛 모델을 생성하여 리턴</summary>
    public static GameObject MakeHero(GdUnit gdUnit, SpawnPool pool = null, bool equipMain = true, bool equipSub = true)
    {
        // Builds a hero model from base unit data only. A weapon id is passed only when the
        // default weapon name is empty and the weapon is shown, and a name is passed only when the
        // weapon is shown. For example, an empty defaultMainWeapon with isShowMainWeapon true and
        // defaultMainWeaponId 12 passes id 12 and an empty name, and _SetEquipment then uses the
        // objName of GdEquipInfo[12].
        GameObject result = null;

        if (gdUnit.id != 0)
        {
            result = EvriViaObjectMaker.MakeObject(gdUnit.objName, pool, gdUnit.objScale, 
                                               string.IsNullOrEmpty(gdUnit.defaultMainWeapon) ? (gdUnit.isShowMainWeapon ? gdUnit.defaultMainWeaponId : 0) : 0, 0, 
                                               string.IsNullOrEmpty(gdUnit.defaultSubWeapon) ? (gdUnit.isShowSubWeapon ? gdUnit.defaultSubWeaponId : 0) : 0, 0, 
                                               gdUnit.isShowMainWeapon ? gdUnit.defaultMainWeapon : string.Empty, gdUnit.isShowSubWeapon ? gdUnit.defaultSubWeapon : string.Empty);
        }

        return result;
    }

    /// <summary>UdUnit 유닛 모델을 생성하여 리턴</summary>
    public static GameObject MakeHero(UdUnit udUnit, SpawnPool pool = null, bool equipMain = true, bool equipSub = true)
    {
        // Model name and scale come from the evolution row when its id is nonzero. Equipment ids,
        // sequences and fallback names come from _GetHeroEquipDatas.
        GameObject result = null;

        if (udUnit.unitId != 0)
        {
            GdUnit gdUnit = DataManager.instance.GdUnitInfo[udUnit.unitId];
            GdUnitEvolution gdUnitEvolution = DataManager.instance.GdUnitEvolutionInfo[udUnit.evolutionId];

            string objName = gdUnit.objName;
            float objScale = gdUnit.objScale;

            if (gdUnitEvolution.id != 0)
            {
                objName = gdUnitEvolution.objName;
                objScale = gdUnitEvolution.objScale;
            }

            int weaponIndex = 0;
            int armorIndex = 0;
            long wSeq = 0;
            long aSeq = 0;
            string wDummyName = string.Empty;
            string aDummyName = string.Empty;

            _GetHeroEquipDatas(udUnit, equipMain, equipSub, out weaponIndex, out wSeq, out armorIndex, out aSeq, out wDummyName, out aDummyName);

            result = EvriViaObjectMaker.MakeObject(objName, pool, objScale, weaponIndex, wSeq, armorIndex, aSeq, wDummyName, aDummyName);
        }

        return result;
    }

    /// <summary>GdUnit 유닛 모델을 생성하여 리턴</summary>
    public static void MakeHeroAsync(GdUnit gdUnit, Action<GameObject> handler, int tierLevel = 1, SpawnPool pool = null)
    {
        // This is the async form of MakeHero(GdUnit) with the same weapon rules. Equipment is also
        // loaded asynchronously.
        MakeObjectAsync(gdUnit.objName, handler, pool, gdUnit.objScale,
                        string.IsNullOrEmpty(gdUnit.defaultMainWeapon) ? (gdUnit.isShowMainWeapon ? gdUnit.defaultMainWeaponId : 0) : 0, 0,
                        string.IsNullOrEmpty(gdUnit.defaultSubWeapon) ? (gdUnit.isShowSubWeapon ? gdUnit.defaultSubWeaponId : 0) : 0, 0,
                        gdUnit.isShowMainWeapon ? gdUnit.defaultMainWeapon : string.Empty, gdUnit.isShowSubWeapon ? gdUnit.defaultSubWeapon : string.Empty,
                        true);
    }

    /// <summary>UdUnit 유닛 모델을 생성하여 리턴</summary>
    public static void MakeHeroAsync(UdUnit udUnit, Action<GameObject> handler, SpawnPool pool = null, bool equipMain = true, bool equipSub = true)
    {
        // Follows the same rules as the synchronous UdUnit overload. When unitId is 0, the handler
        // receives null, and the warning is printed only when Global.useDebugLog is true.
        if (udUnit.unitId != 0)
        {
            GdUnit gdUnit = DataManager.instance.GdUnitInfo[udUnit.unitId];
            GdUnitEvolution gdUnitEvolution = DataManager.instance.GdUnitEvolutionInfo[udUnit.evolutionId];

            string objName = gdUnit.objName;
            float objScale = gdUnit.objScale;

            if (gdUnitEvolution.id != 0)
            {
                objName = gdUnitEvolution.objName;
                objScale = gdUnitEvolution.objScale;
            }

            int weaponIndex = 0;
            int armorIndex = 0;
            long wSeq = 0;
            long aSeq = 0;
            string wDummyName = string.Empty;
            string aDummyName = string.Empty;

            _GetHeroEquipDatas(udUnit, equipMain, equipSub, out weaponIndex, out wSeq, out armorIndex, out aSeq, out wDummyName, out aDummyName);

            MakeObjectAsync(objName, handler, pool, objScale, weaponIndex, wSeq, armorIndex, aSeq, wDummyName, aDummyName, true);
        }
        else
        {
            if (Global.useDebugLog == true)
                Debug.LogWarning("ObjectMaker.MakeHeroAsync() : user unit data is invalid.");

            if (handler != null)
                handler(null);
        }
    }

    private static void _GetHeroEquipDatas(UdUnit udUnit, bool equipMain, bool equipSub,
                                          out int weaponIndex, out long weaponSeq, out int armorIndex, out long armorSeq, out string weaponDummyName, out string armorDummyName)
    {
        // All outputs start at 0 or empty, so a disabled or hidden slot yields no equipment.
        weaponIndex = armorIndex = 0;
        weaponSeq = armorSeq = 0;
        weaponDummyName = armorDummyName = string.Empty;

        DataManager manager = DataManager.instance;
        GdUnit gdUnit = manager.GdUnitInfo[udUnit.unitId];

        //  Main Weapon
        if (equipMain == true && gdUnit.isShowMainWeapon == true)
        {
            // The default weapon name is the starting value. If the unit's equipped main weapon is
            // shown, its sequence is recorded and its equipId is used, or the unit's default
            // weapon id when nothing is equipped (seq 0), and a nonzero id swaps the name for that
            // equipment's objName. If the weapon is not shown, the default name stays and the id
            // stays 0.
            weaponDummyName = gdUnit.defaultMainWeapon;

            UdEquip udEquip = DataManager.instance.GetUdEquipOfUnit(udUnit.unitSeq, UdEquipDummyType.MainWeapon);

            if (udEquip.CallItemEquipData.showType == (int)UdEquipShowType.Show)
            {
                weaponSeq = udEquip.equipSeq;

                if (udEquip.equipSeq != 0)
                    weaponIndex = udEquip.equipId;
                else
                    weaponIndex = gdUnit.defaultMainWeaponId;

                if (weaponIndex != 0)
                    weaponDummyName = manager.GdEquipInfo[weaponIndex].objName;
            }
        }

        //  Armor
        if (equipSub == true && gdUnit.isShowSubWeapon == true)
        {
            // The SubWeapon slot follows the same rule, and its result feeds the armor outputs.
            armorDummyName = gdUnit.defaultSubWeapon;

            UdEquip udEquip = DataManager.instance.GetUdEquipOfUnit(udUnit.unitSeq, UdEquipDummyType.SubWeapon);

            if (udEquip.CallItemEquipData.showType == (int)UdEquipShowType.Show)
            {
                armorSeq = udEquip.equipSeq;

                if (udEquip.equipSeq != 0)
                    armorIndex = udEquip.equipId;
                else
                    armorIndex = gdUnit.defaultSubWeaponId;

                if (armorIndex != 0)
                    armorDummyName = manager.GdEquipInfo[armorIndex].objName;
            }
        }
    }

    /// NPC 유닛 모델 생성 및 리턴
    public static GameObject MakeEnemy(GdNpc gdNpc, SpawnPool pool = null, bool equipMain = true, bool equipSub = true)
    {
        // NPC models take their name and scale straight from GdNpc and pass sequence 0 for both
        // slots. Id 0 returns null.
        GameObject result = null;

        if (gdNpc.id != 0)
        {
            GdUnit gdUnit = DataManager.instance.GdUnitInfo[gdNpc.unitId];
            string objName = gdNpc.objName;
            float objScale = gdNpc.objScale;

            int weaponIndex = 0;
            int armorIndex = 0;
            string wDummyName = string.Empty;
            string aDummyName = string.Empty;

            _GetNPCEquipDatas(gdNpc, equipMain, equipSub, out weaponIndex, out armorIndex, out wDummyName, out aDummyName);

            result = EvriViaObjectMaker.MakeObject(objName, pool, objScale, weaponIndex, 0, armorIndex, 0, wDummyName, aDummyName);
        }

        return result;
    }

    /// NPC 유닛 모델 생성 및 리턴
    public static void MakeEnemyAsync(GdNpc gdNpc, Action<GameObject> handler, SpawnPool pool = null, bool equipMain = true, bool equipSub = true)
    {
        // Async form of MakeEnemy. Equipment is loaded asynchronously, and the handler receives
        // the spawned object or null when the prefab is missing.
        if (gdNpc.id != 0)
        {
            GdUnit gdUnit = DataManager.instance.GdUnitInfo[gdNpc.unitId];
            string objName = gdNpc.objName;
            float objScale = gdNpc.objScale;

            int weaponIndex = 0;
            int armorIndex = 0;
            string wDummyName = string.Empty;
            string aDummyName = string.Empty;

            _GetNPCEquipDatas(gdNpc, equipMain, equipSub, out weaponIndex, out armorIndex, out wDummyName, out aDummyName);

            MakeObjectAsync(objName, handler, pool, objScale, weaponIndex, 0, armorIndex, 0, wDummyName, aDummyName, true);
        }
    }

    private static void _GetNPCEquipDatas(GdNpc gdNpc, bool equipMain, bool equipSub,
                                          out int mainWeaponId, out int subWeaponId, out string weaponDummyName, out string armorDummyName)
    {
        // For each enabled slot, an explicit name wins, and the id is used only when the name is
        // empty; that id is then resolved to its equipment's objName. For example, an empty
        // mainWeapon with mainWeaponId 30 gives id 30 and the name GdEquipInfo[30].objName, while
        // a set mainWeapon gives that name and id 0.
        mainWeaponId = subWeaponId = 0;
        weaponDummyName = armorDummyName = string.Empty;

        DataManager manager = DataManager.instance;

        //  Main Weapon
        if (equipMain == true)
        {
            weaponDummyName = gdNpc.mainWeapon;

            if (string.IsNullOrEmpty(weaponDummyName) == true)
            {
                // Turns a null name into an empty string, so the name outputs are never null.
                weaponDummyName = string.Empty;
                mainWeaponId = gdNpc.mainWeaponId;
            }
        }

        //  Sub Weapon
        if (equipSub == true)
        {
            armorDummyName = gdNpc.subWeapon;

            if (string.IsNullOrEmpty(armorDummyName) == true)
            {
                armorDummyName = string.Empty;
                subWeaponId = gdNpc.subWeaponId;
            }
        }

        if (equipMain == true && mainWeaponId != 0)
            weaponDummyName = manager.GdEquipInfo[mainWeaponId].objName;

        if (equipSub == true && subWeaponId != 0)
            armorDummyName = manager.GdEquipInfo[subWeaponId].objName;
    }

    /// <summary>주어진 이름의 모델 오브젝트 하나를 생성하여 리턴한다.</summary>
    public static GameObject MakeObject(string modelName, SpawnPool pool = null, float scale = 1.0f, 
                                        int weaponIndex = 0, long weaponSeq = 0, int armorIndex = 0, long armorSeq = 0, 
                                        string weaponDummyName = "", string armorDummyName = "")
    {
        // Returns null for an empty name or when LoadCharacter finds no prefab. The warning is
        // printed only when Global.useDebugLog is true, and equipment is loaded synchronously
        // here.
        GameObject obj = null;

        if (string.IsNullOrEmpty(modelName) == false)
        {
            // 프리팹을 찾는다.
            GameObject prefab = EvriViaResourceManager.LoadCharacter(modelName);

            if (prefab != null)
            {
                obj = _SpawnObject(modelName, prefab, pool, scale, weaponIndex, weaponSeq, armorIndex, armorSeq, weaponDummyName, armorDummyName, false);
            }
            else
            {
                if (Global.useDebugLog == true)
                    Debug.LogWarning(string.Format("ObjectMaker.MakeObject({0}) : Couldn't find model object.", modelName));
            }
        }

        return obj;
    }

    /// <summary>주어진 이름의 모델 오브젝트 하나를 비동기로 로드하여 생성한다.</summary>
    public static void MakeObjectAsync(string modelName, Action<GameObject> handler, SpawnPool pool = null, float scale = 1.0f,
                                       int weaponIndex = 0, long weaponSeq = 0, int armorIndex = 0, long armorSeq = 0,
                                       string weaponDummyName = "", string armorDummyName = "", bool loadEquipAsync = true)
    {
        // The handler receives null for an empty name or a missing prefab, and otherwise the
        // spawned object after equipment setup has started.
        if (string.IsNullOrEmpty(modelName) == false)
        {
            EvriViaResourceManager.LoadCharacterAsync(modelName, delegate(GameObject prefab)
                {
                    GameObject obj = null;

                    if (prefab != null)
                    {
                        obj = _SpawnObject(modelName, prefab, pool, scale, weaponIndex, weaponSeq, armorIndex, armorSeq, weaponDummyName, armorDummyName, loadEquipAsync);
                    }
                    else
                    {
                        if (Global.useDebugLog == true)
                            Debug.LogWarning(string.Format("ObjectMaker.MakeObjectAsync({0}) : Couldn't find model object.", modelName));
                    }

                    if (handler != null)
                        handler(obj);
                }
            );
        }
        else
        {
            if (handler != null)
                handler(null);
        }
    }

    /// <summary>주어진 프리팹을 생성하는 보조 함수</summary>
    private static GameObject _SpawnObject(string modelName, GameObject prefab, SpawnPool pool = null, float scale = 1.0f,
                                           int weaponIndex = 0, long weaponSeq = 0, int armorIndex = 0, long armorSeq = 0,
                                           string weaponDummyName = "", string armorDummyName = "", bool loadEquipAsync = false)
    {
        // Pooled spawns go through SpawnPool.Spawn with the prefab's Transform, and without a pool
        // the prefab is instantiated directly.
        GameObject obj = null;

        if (pool != null)
        {
            obj = pool.Spawn(prefab.transform).gameObject;
        }
        else
        {
            obj = GameObject.Instantiate(prefab) as GameObject;
        }

        if (obj != null)
        {
            // Equipment is attached before the root is scaled, and each piece gets a localScale
            // equal to scale under its joint. A negative scale then mirrors the model on x only:
            // -1.5 becomes (-1.5, 1.5, 1.5). Positive values scale uniformly.
            SetMainEquipment(obj, weaponIndex, weaponSeq, weaponDummyName, scale, loadEquipAsync);
            SetSubEquipment(obj, armorIndex, armorSeq, armorDummyName, scale, loadEquipAsync);

            // 오브젝트 크기 조정
            if (scale < 0)
                obj.transform.localScale = new Vector3(scale, -scale, -scale);
            else
                obj.transform.localScale = Vector3.one * scale;
            
            // Idle Animation
            Animation anim = obj.GetComponent<Animation>();

            // On a legacy Animation component, idle_01 becomes the default clip and starts playing
            // when it exists. Autoplay is then turned on, and the shared clips are added.
            if (anim != null)
            {
                if (anim.GetClip("idle_01") != null)
                {
                    anim.clip = anim.GetClip("idle_01");
                    anim.Play("idle_01");
                }

                anim.playAutomatically = true;

                _AddCommonAnimation(anim);
            }
        }

        return obj;
    }

    /// <summary> common 에니메이션 적용 </summary>
    private static void _AddCommonAnimation(Animation animation)
    {
        // Copies every clip of the CommonAnimationClips character prefab into the given Animation
        // under the same names. Nothing happens if that prefab or its Animation component is
        // missing.
        if (animation == null)
            return;

        GameObject commonAni = EvriViaResourceManager.LoadCharacter("CommonAnimationClips");

        if (commonAni != null)
        {
            Animation com_animation = commonAni.GetComponent<Animation>();

            if (com_animation == null)
                return;

            int clipCount = com_animation.GetClipCount();

            if (clipCount > 0)
            {
                // Enumerating an Animation yields its AnimationState objects, and their names are
                // used to fetch and re-add each clip.
                foreach (AnimationState state in com_animation)
                    animation.AddClip(com_animation.GetClip(state.name), state.name);
            }
        }
    }
    #endregion

    #region 장착 아이템 오브젝트 생성 및 장착 관련 함수

    /// <summary>GdEquip 아이템의 모델 오브젝트를 생성하여 주어진 부모에 리턴한다.</summary>
    public static GameObject MakeEquipment(GdEquip gdEquip, Transform parent = null, float scale = 1.0f)
    {
        // Uses the row's objName, which the string overload turns into a prefab load.
        return MakeEquipment(gdEquip.objName, parent, scale);
    }

    /// <summary>UdEquip 아이템의 모델 오브젝트를 생성하여 주어진 부모에 리턴한다.</summary>
    public static GameObject MakeEquipment(UdEquip udEquip, Transform parent = null, float scale = 1.0f)
    {
        return MakeEquipment(udEquip.CallItemEquipData.objName, parent, scale);
    }

    /// <summary>장착물 오브젝트를 생성하여 주어진 부모에 리턴한다.</summary>
    public static GameObject MakeEquipment(string objName, Transform parent = null, float scale = 1.0f)
    {
        GameObject obj = null;

        // Returns null for an empty name or a missing prefab. The load is synchronous through
        // EvriViaResourceManager.Load.
        if (string.IsNullOrEmpty(objName) == false)
        {
            GameObject prefab = EvriViaResourceManager.Load<GameObject>(objName);

            if (prefab != null)
            {
                obj = _SpawnEquipment(objName, prefab, parent, scale);
            }
        }

        return obj;
    }

    public static void MakeEquipmentAsync(GdEquip gdEquip, Action<GameObject> handler, Transform parent = null, float scale = 1.0f)
    {
        MakeEquipmentAsync(gdEquip.objName, handler, parent, scale);
    }

    public static void MakeEquipmentAsync(UdEquip udEquip, Action<GameObject> handler, Transform parent = null, float scale = 1.0f)
    {
        MakeEquipmentAsync(udEquip.CallItemEquipData.objName, handler, parent, scale);
    }

    public static void MakeEquipmentAsync(string objName, Action<GameObject> handler, Transform parent = null, float scale = 1.0f)
    {
        // The handler receives null for an empty name or a missing prefab, and otherwise the
        // spawned equipment.
        if (string.IsNullOrEmpty(objName) == false)
        {
            EvriViaResourceManager.LoadAsync<GameObject>(objName, delegate(GameObject prefab)
                {
                    GameObject obj = null;

                    if (prefab != null)
                    {
                        obj = _SpawnEquipment(objName, prefab, parent, scale);
                    }

                    if (handler != null)
                        handler(obj);
                }
            );
        }
        else
        {
            if (handler != null)
                handler(null);
        }
    }

    /// <summary>주어진 캐릭터 오브젝트에 기존 장착물을 제거하고 새로운 장착물을 장착시킨다.</summary>
    public static void SetMainEquipment(GameObject go, int weaponIndex, long weaponSeq, string weaponDummyName = "", float weaponScale = 1.0f, bool loadEquipAsync = false)
    {
        // isMain true attaches the piece to the "Right" joint.
        _SetEquipment(go, weaponIndex, weaponSeq, weaponDummyName, weaponScale, true, loadEquipAsync);
    }

    public static void SetSubEquipment(GameObject go, int armorIndex, long armorSeq, string armorDummyName = "", float armorScale = 1.0f, bool loadEquipAsync = false)
    {
        // isMain false attaches the piece to the "Left" joint.
        _SetEquipment(go, armorIndex, armorSeq, armorDummyName, armorScale, false, loadEquipAsync);
    }

    /// <summary>주어진 캐릭터 오브젝트에 MainWeapon이나 Armor 설정</summary>
    private static void _SetEquipment(GameObject go, int equipmentIndex, long equipSeq, string dummyName, float equipScale, bool isMain, bool loadEquipAsync = false)
    {
        if (go != null)
        {
            // The dummy name is the fallback model. A valid GdEquip row, one with a nonzero id,
            // replaces it with the row's objName.
            string obj = dummyName;
            string objEffName = null;  //  장착 무기 등급에 따른 effect 표시 (현재는 레전더리와 에픽만 적용됩니다)
            bool isAttachWeaponToJoint = true;

            GdEquip gdEquip = DataManager.instance.GdEquipInfo[equipmentIndex];
            UdEquip udEquip = DataManager.instance.GetUdEquip(equipSeq);

            if (gdEquip.id != 0)
            {
                obj = gdEquip.objName;

                // Grade effects are chosen only in the scene named "LevelScene" and only for
                // equipType below 200. Grade 5 selects Eff_Legendary_Weapon, grade 4 selects
                // Eff_Epic_Weapon, and any other grade selects none. The grade is read from the
                // UdEquip found by equipSeq.
                string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

                // 레벨씬에서만 특정 무기 등급 장착후 effect 표시
                if (sceneName.Equals("LevelScene") == true)
                {
                    if (gdEquip.equipType < 200)
                    {
                        if (udEquip.grade == 5) // 레전더리
                        {
                            objEffName = "Eff_Legendary_Weapon";
                        }
                        else if (udEquip.grade == 4) // 에픽
                        {
                            objEffName = "Eff_Epic_Weapon";
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(obj))
            {
                // isAttachWeaponToJoint is set true above, so the parent is the direct child named
                // "Right" or "Left". Transform.Find with a plain name searches only direct
                // children, so a model without that joint gets no equipment.
                Transform parent = isAttachWeaponToJoint == true ? go.transform.Find(isMain ? "Right" : "Left") : go.transform;

                if (parent != null)
                {
                    // In async mode, the grade effect is requested from the equipment's load
                    // callback, after the equipment object exists.
                    if (loadEquipAsync == true)
                    {
                        EvriViaObjectMaker.MakeEquipmentAsync(obj, delegate(GameObject equipObj)
                            {
                                _AttackEquipmentEffectAsync(equipObj, objEffName);
                            }, parent, equipScale
                        );
                    }
                    else
                    {
                        var equipObj = EvriViaObjectMaker.MakeEquipment(obj, parent, equipScale);
                        _AttachEquipmentEffect(equipObj, objEffName);
                    }
                }
            }
        }
    }

    private static GameObject _SpawnEquipment(string equipName, GameObject prefab, Transform parent, float equipScale)
    {
        GameObject result = null;

        if (prefab != null)
        {
            // The copy is activated and then parented. Assigning Transform.parent keeps the world
            // pose, so the local position, rotation and scale are reset afterwards to seat the
            // piece on the joint at equipScale. The root then takes the parent's layer.
            result = GameObject.Instantiate(prefab) as GameObject;
            result.SetActive(true);

            Transform gameTransform = result.transform;

            if (parent != null)
            {
                gameTransform.parent = parent.transform;
            }

            gameTransform.localPosition = Vector3.zero;
            gameTransform.localRotation = Quaternion.identity;
            gameTransform.localScale = Vector3.one * equipScale;

            if (parent != null)
                result.layer = parent.gameObject.layer;
        }

        return result;
    }

    /// <summary>주어진 Transform 오브젝트에 장착된 MainWeapon이나 Armor 제거</summary>
    public static void CleanEquipment(Transform target, GameObject except = null)
    {
        _CleanEquipment(target, except);
    }

    private static void _CleanEquipment(Transform target, GameObject except)
    {
        // Children with "_" in their name are destroyed. Other children are shown when except is
        // null and hidden when an except object is given, and except itself is left alone.
        // Object.Destroy is deferred to the end of the frame, so the child count and indices stay
        // stable through the loop.
        if (target != null && target.childCount != 0)
        {
            for (int i = 0, count = target.childCount; i < count; i++)
            {
                Transform child = target.GetChild(i);

                if (child.gameObject != except)
                {
                    if (child.name.Contains("_") == true)
                        GameObject.Destroy(child.gameObject);
                    else
                        child.gameObject.SetActive(except == null);
                }
            }
        }
    }

    //  장착하는 장비 등급에 따른 effect를 표시해 준다
    private static void _AttachEquipmentEffect(GameObject equipObj, string objEffName)
    {
        // Loads the grade effect by name and instantiates it under the equipment with a zeroed
        // local transform and the equipment's layer. A null object or an empty name does nothing.
        if (equipObj != null)
        {
            if (!string.IsNullOrEmpty(objEffName))
            {
                GameObject effect = EvriViaResourceManager.Load<GameObject>(objEffName);

                if (effect != null)
                {
                    GameObject eff = GameObject.Instantiate(effect) as GameObject;

                    eff.transform.parent = equipObj.transform;
                    eff.layer = equipObj.layer;
                    eff.transform.localPosition = Vector3.zero;
                    eff.transform.localRotation = Quaternion.identity;
                    eff.transform.localScale = Vector3.one;
                }
            }
        }
    }

    //  장비의 등급에 따른 effect를 표시하는데 비동기 방식으로 변경
    private static void _AttackEquipmentEffectAsync(GameObject equipObj, string objEffName)
    {
        // The effect is placed the same way as in the synchronous version. equipObj is captured,
        // so the effect goes onto that piece when the load completes.
        if (equipObj != null && !string.IsNullOrEmpty(objEffName))
        {
            EvriViaResourceManager.LoadAsync<GameObject>(objEffName, delegate(GameObject effect)
            {
                if (effect != null)
                {
                    GameObject eff = GameObject.Instantiate(effect) as GameObject;

                    eff.transform.parent = equipObj.transform;
                    eff.layer = equipObj.layer;
                    eff.transform.localPosition = Vector3.zero;
                    eff.transform.localRotation = Quaternion.identity;
                    eff.transform.localScale = Vector3.one;
                }
            });
        }
    }
    #endregion

    #region 차원 모드의 보스 소환 함수

    public static EvriViaUnit MakeDimensionNPCUnit(UdDimension.UnitInfo npc, SpawnPool pool = null)
    {
        // Builds the NPC from its GdNpc row at the given level, then applies dimension skill data
        // after MakeNPCUnit's own skill setup, so these values are set last. Id 0 logs an error
        // and returns null.
        if (npc.id != 0)
        {
            GdNpc gdData = DataManager.instance.GdNpcInfo[npc.id];
            EvriViaUnit unit = MakeNPCUnit(gdData, npc.level, pool);

            if (unit != null)
            {
                EvriViaUnitExtension.SetSkillInfoUsingDimensionNPCData(unit, npc, false);
            }

            return unit;
        }
        else
        {
            Debug.LogError("ObjectMaker.MakeDimensionNPCUnit() : Invalid parameter. npc id is zero.");

            return null;
        }
    }

    #endregion
}
