/*
 * Plays sounds and camera shake for a battle unit by hooking its animator and combat events. Start
 * finds the EvriViaUnit and subscribes the handlers. It then picks a weapon sound-set name from
 * the unit's infoId or from its job's main weapon type, deserializes that JSON set into sfxData,
 * and appends battle voice clips to the attack lists. When an animation clip starts, _OnStartPlay
 * cancels pending sounds and schedules that clip's entries. Crowd control, revive, death and hit
 * events play fixed sounds or voices, and OnDestroy removes the same six handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Sound set read from JSON; clips maps an animation clip name to the sounds scheduled when that
/// clip starts playing.
/// </summary>
public class EvriViaUnitSFXData
{
    /// <summary>
    /// delay is in seconds; time is a factor applied to the smaller of attack speed and clip length
    /// (see _PlayClipSFX).
    /// </summary>
    public struct ClipData
    {
        public string sfx;
        public float delay;
        public float time;
        public ClipData(string sfxName, float delay = 0f, float time = 0f) {
            this.sfx = sfxName;
            this.delay = delay;
            this.time = time;
        }
    }

    public int id { get; set; }

    public string attackSfx { get; set; }
    public bool attackShake { get; set; }
    public string skill { get; set; }
    public Dictionary<string, List<ClipData>> clips = new Dictionary<string, List<ClipData>>();
}

public class EvriViaUnitSFX : MonoBehaviour
{
    public EvriViaUnitSFXData sfxData { get; set; }
    public EvriViaEnemySFXManager sfxManager { get; set; }
    private string _attackSfx;
    private bool _attackShake;

    public EvriViaUnit gameUnit { get; private set; }
    long _prevBuffStatUpBitFlags;
    long _prevBuffStatDownBitFlags;

    // Use this for initialization
    void Start () {
        if (gameUnit == null) {
            gameUnit = gameObject.GetComponent<EvriViaUnit>();
        }
        if (gameUnit != null) {
            gameUnit.animator.ResetEventDelegate();
            gameUnit.animator.onStartPlay += _OnStartPlay;
            gameUnit.onStartCC += _OnStartCC;
            gameUnit.onRevive += _OnRevive;
            gameUnit.onDie += _OnDie;
            gameUnit.onHit += _OnHit;
            gameUnit.onHitEnd += _OnHitEnd;
            
            // 보스용 SFX Manager 생성
            if (gameUnit.npcType == CytaTec.NPCType.Boss || gameUnit.npcType == CytaTec.NPCType.Named || gameUnit.npcType == CytaTec.NPCType.Raid) {
                gameUnit.gameObject.AddComponent<EvriViaEnemySFXManager>();
            }
            
            string weaponSfxName = null;
            if (gameUnit.infoId == 5) {
                //레이드 몬스터 공격 Sfx 같게
                weaponSfxName = "CHSFX_00005_Racid";
            } else {
                // The job, cast to byte, indexes the class equip table. Weapon types 101 to 106
                // each map to a set name. Any other type leaves the name null, so no set loads and
                // sfxData stays null, which turns off clip sounds, the attack sound and the shake.
                GdClassEquip gd = DataManager.instance.GdClassEquipInfo[(byte)gameUnit.job];

                // 무기별 SFX 선택
                switch (gd.mainWeaponType)
                {
                // sword
                case 101:
                    weaponSfxName = "CHSFX_Sword";
                    break;
                // Hammer
                case 102:
                    weaponSfxName = "CHSFX_Hammer";
                    break;
                // 블레이드
                case 103:
                    weaponSfxName = "CHSFX_Blade";
                    break;
                // 대거
                case 104:
                    weaponSfxName = "CHSFX_Dagger";
                    break;
                // 지팡이
                case 105:
                    weaponSfxName = "CHSFX_Staff";
                    break;
                // 석궁
                case 106:
                    weaponSfxName = "CHSFX_Arrow";
                    break;
                }
            }
            if (weaponSfxName != null) {
                // For weapon type 101 this loads the resource "Sound/CHSFXSet:CHSFX_Sword".
                var textAsset = EvriViaResourceManager.Load<TextAsset>(string.Format("Sound/CHSFXSet:{0}", weaponSfxName));
                if (textAsset != null) {
                    sfxData = Newtonsoft.Json.JsonConvert.DeserializeObject<EvriViaUnitSFXData>(textAsset.text);
                }
            }

            // The voice name comes from the unit info table and is used only if a sound set was
            // loaded.
            var voiceFile = DataManager.instance.GdUnitInfo[gameUnit.infoId].sfxName;
            if (sfxData != null) {
                _attackSfx = sfxData.attackSfx;
                _attackShake = sfxData.attackShake;
                if (!string.IsNullOrEmpty(voiceFile)) {
                    string prefix = string.Format("Voice_{0}_Battle_", voiceFile);
                    // The loaded set must contain the keys attack_01, attack_02 and attack_03,
                    // since the dictionary indexer throws otherwise. attack_03 reuses the
                    // Attack_00 voice. Each set is freshly deserialized for this unit, so these
                    // additions do not pile up across units.
                    sfxData.clips["attack_01"].Add(new EvriViaUnitSFXData.ClipData(prefix + "Attack_00", 0f, 0.5f));
                    sfxData.clips["attack_02"].Add(new EvriViaUnitSFXData.ClipData(prefix + "Attack_01", 0f, 0.5f));
                    sfxData.clips["attack_03"].Add(new EvriViaUnitSFXData.ClipData(prefix + "Attack_00", 0f, 0.5f));
                }
            }
        }
    }

    /// <summary>
    /// Unsubscribes the six handlers added in Start and nulls gameUnit, which also makes a pending
    /// _PlayClipSFX skip its sound.
    /// </summary>
    void OnDestroy() {
        if (gameUnit != null) {
            gameUnit.animator.onStartPlay -= _OnStartPlay;
            gameUnit.onStartCC -= _OnStartCC;
            gameUnit.onRevive -= _OnRevive;
            gameUnit.onDie -= _OnDie;
            gameUnit.onHit -= _OnHit;
            gameUnit.onHitEnd -= _OnHitEnd;
            gameUnit = null;
        }
    }

    /// <summary>
    /// Example: delay 0, time 0.5, attackSpeed 1.2 and clip length 0.8 give 0 + 0.5 * 0.8 = 0.4
    /// seconds of waiting. After the wait the sound plays only if the same clip is still current.
    /// </summary>
    IEnumerator _PlayClipSFX(string clipName, EvriViaUnitSFXData.ClipData sfxData) {
        var delay = sfxData.delay + sfxData.time * Mathf.Min(gameUnit.attackSpeed, gameUnit.animator.GetAnimationLength(clipName));
        if (delay > 0f) {
            yield return new WaitForSeconds(delay);
        }
        // 경과 시간 이후에 해당 클립이 재생중이어야 함
        if (gameUnit != null && gameUnit.animator.currentClip.name.Equals(clipName)) {
            _PlaySFX(sfxData.sfx);
        }
    }

    void _OnStartPlay(string clipName) {
        if (sfxData != null) {
            List<EvriViaUnitSFXData.ClipData> clipList = null;
            if (sfxData.clips != null && sfxData.clips.TryGetValue(clipName, out clipList)) {
                // This runs only when the new clip has a list. For a clip without one, earlier
                // scheduled sounds stay pending, and they then skip themselves because the current
                // clip name no longer matches.
                StopAllCoroutines();    // 예약되어 있는 코루틴 죄다 날림
                foreach (var clipData in clipList) {
                    // Entries with an empty sfx name are skipped instead of scheduled.
                    if (!string.IsNullOrEmpty(clipData.sfx)) {
                        StartCoroutine(_PlayClipSFX(clipName, clipData));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays only while the unit's reference count for this crowd control type is above zero. Stun
    /// is muted while Frozen applies, and Snare is muted while Stunned or Frozen applies.
    /// Invincible and Durable share one sound, and the other types play nothing.
    /// </summary>
    void _OnStartCC(EvriViaUnit me, EvriViaUnit.CrowdControlType cc) {
        int refCount = me.GetCrowdControlReferenceCount(cc);
        if (refCount > 0) {
            switch (cc) {
            case EvriViaUnit.CrowdControlType.Stunned:
                {
                    if (!me.IsAffectedByCrowdControl(EvriViaUnit.CrowdControlType.Frozen))  // Frozen의 CC를 제일 우선시한다
                    {
                        _PlaySFX("SND_Battle_Skill_Stun_001_01");
                    }
                }
                break;
            case EvriViaUnit.CrowdControlType.Frozen:
                {
                    _PlaySFX("SND_Battle_Skill_Freeze_001");
                }
                break;
            case EvriViaUnit.CrowdControlType.Bleed:
                {
                    _PlaySFX("SND_Battle_Skill_Bleed_001");
                }
                break;
            case EvriViaUnit.CrowdControlType.Burned:
                {
                    _PlaySFX("SND_Battle_Skill_Burn_001");
                }
                break;
            case EvriViaUnit.CrowdControlType.Poisoned:
                {
                    _PlaySFX("SND_Battle_Skill_Poison_001");
                }
                break;
            case EvriViaUnit.CrowdControlType.Snared:
                {
                // Frozen의 CC를 제일 우선시한다
                if (!me.IsAffectedByCrowdControl(EvriViaUnit.CrowdControlType.Stunned) && !me.IsAffectedByCrowdControl(EvriViaUnit.CrowdControlType.Frozen))
                    {
                        _PlaySFX("SND_Battle_Skill_Snared_001");
                    }
                }
                break;
            case EvriViaUnit.CrowdControlType.Silenced:
                {
                    _PlaySFX("SND_Battle_Skill_Silence_001");
                }
                break;
            case EvriViaUnit.CrowdControlType.Invincible:
                { 
                    _PlaySFX("SND_Battle_Skill_Divine_001");
                }
                break;
            case EvriViaUnit.CrowdControlType.Durable:
                {
                    _PlaySFX("SND_Battle_Skill_Divine_001");
                }
                break;
            default: 
                break;
            }
        }
    }

    void _OnRevive(EvriViaUnit me) {
        _PlaySFX("SND_Battle_Skill_Resurrection_001");
    }
    
    void _OnDie(EvriViaUnit me, EvriViaUnit from) {
        // Falls back to the stun voice when the damage voice call returns null.
        if (GlobalFunc.PlayVoice(gameUnit.infoId, "Battle_Damage_02") == null) {
            GlobalFunc.PlayVoice(gameUnit.infoId, "Battle_Stun_00");
        }
    }
    
    void _OnHit() {
        // Shakes only when the loaded set enables attackShake and both the controller instance and
        // its game director exist.
        if (_attackShake && EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.gameDirector != null) {
            EvriViaController.sharedInstance.gameDirector.Shake(0.5f, 0.75f);
        }
    }

    void _OnHitEnd(float actualDamage, bool isCritical, EvriViaUnit.TracingReason tracingReason) {
        // _attackSfx is null when no sound set was loaded, so no hit sound plays in that case.
        if (_attackSfx != null) {
            this._PlaySFX(_attackSfx);
        }
    }

    private void _PlaySFX(string clipName) {
        // Names containing "voice" in any letter case, such as the Voice_..._Battle_Attack_00
        // entries added in Start, go to the voice player. All other names play at the unit's
        // position with linear rolloff from 5 to 100 and a spatialBlend of 0.6, between 2D and 3D.
        if (clipName.ToLower().Contains("voice")) {
            GlobalFunc.PlayVoice(clipName);
        } else {
            var au = SoundManager.PlaySFX(clipName, position:gameUnit.cachedTransform.position);
            if (au != null) {
                au.rolloffMode  = AudioRolloffMode.Linear;
                au.minDistance  = 5f;
                au.maxDistance  = 100f;
                au.spatialBlend = 0.6f;
            }
        }
    }
}
