/*
 * Pops up a skill name over the caster's slot, for units of the player's own party only. Effect
 * instances are pooled so that repeated casts reuse hidden ones. Awake pre-creates one hidden
 * instance in _unusedEffects. Show takes an instance from that pool or creates one from the
 * prefab, moves it to _currentEffects, and starts a hold-then-fade alpha chain whose last callback
 * returns it to the pool. OnDisable sends every on-screen effect back to the pool at once, so the
 * two lists together hold every instance created here.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaSkillNameEffectHUD : MonoBehaviour
{
    public const float ANIM_TIME = 0.2f;
    public EvriViaSkillNameEffect skillNameEffectPrefab;

    public AnimationCurve animCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public AnimationCurve scalePopCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    /// <summary>
    /// Effects currently on screen, oldest first. Show always appends the newest one at the end.
    /// </summary>
    List<EvriViaSkillNameEffect> _currentEffects = new List<EvriViaSkillNameEffect>();
    List<EvriViaSkillNameEffect> _unusedEffects = new List<EvriViaSkillNameEffect>();

    public void Awake()
    {
        EvriViaSkillNameEffect effect =
                NGUITools.AddChild(gameObject,
                                   skillNameEffectPrefab.gameObject).GetComponent<EvriViaSkillNameEffect>();
        effect.cachedGameObject.SetActive(false);
        _unusedEffects.Add(effect);
    }

    public void OnDisable()
    {
        for (int i = 0; i < _currentEffects.Count; ++i)
        {
            EvriViaSkillNameEffect effect = _currentEffects[i];

            _unusedEffects.Add(effect);
            effect.cachedGameObject.SetActive(false);
        }

        _currentEffects.Clear();
    }

    public void Show(EvriViaUnit unit, string skillName)
    {
        // Nothing is shown for a null unit or for units outside the player's party. Tutorial mode
        // and the cut-in setting also suppress it.
        if (unit == null || unit.GetParty(true).type != EvriViaParty.Type.My)
            return;
        // 튜토리얼 모드일 때는 SkillName이 나오지 않도록 수정
        if (Global.gameMode == GameMode.Tutorial || EvriViaUserSettings.cutIn == true) // 스킬연출 옵션 확인
            return;

        UIRoot root = UIRoot.list[0];
        float height = root.activeHeight;
        float width = height * 1.7777f;
        float x = -width * 0.5f;
        float y = height * 0.3f;

        EvriViaSkillNameEffect newEffect = null;
        if (_unusedEffects.Count > 0)
        {
            // Takes the last pooled instance, so removing it shifts no other element.
            int lastIdx = _unusedEffects.Count - 1;
            newEffect = _unusedEffects[lastIdx];
            _unusedEffects.RemoveAt(lastIdx);
        }
        else
        {
            newEffect = NGUITools.AddChild(gameObject,
                                           skillNameEffectPrefab.gameObject).GetComponent<EvriViaSkillNameEffect>();
        }
        newEffect.Set(skillName);
        _currentEffects.Add(newEffect);

        for (int i = 0; i < _currentEffects.Count; ++i)
        {
            // The loop visits effects from newest (i == 0) to oldest. linkIdx is the effect's
            // position in _currentEffects, so the newest effect has the highest index.
            int linkIdx = (_currentEffects.Count - 1) - i;
            EvriViaSkillNameEffect effect = _currentEffects[linkIdx];
            TweenAlpha alpha = effect.GetComponent<TweenAlpha>();
            TweenPosition position = effect.GetComponent<TweenPosition>();

            // Only the newest effect loses leftover position-tween callbacks, because it may be a
            // reused pooled instance.
            if (i == 0 && position != null)
                position.onFinished.Clear();

            UIWidget[] widgets = effect.GetComponentsInChildren<UIWidget>();
            for (int j = 0; j < widgets.Length; ++j)
                widgets[j].depth = (widgets[j].depth % 10) + ((linkIdx) * 10);

            Vector3 unitWorldPos = unit.GetSlot().transform.position;
            // Each effect is placed on this unit's slot and then shifted 50 local units to the
            // left.
            effect.transform.position = unit.GetSlot().transform.position;
            effect.transform.localPosition -= Vector3.right * 50f;

            // Critical skills show at scale 1.2 and other skills at 0.8.
            effect.transform.localScale = Vector3.one * (unit.isSkillCritical ? 1.2f : 0.8f);

            if (i == 0)
            {
                // A one-second tween from 1 to 1 holds the name fully visible. Its finish starts a
                // fade to 0 over ANIM_TIME, and that fade's finish moves this effect back to the
                // pool and deactivates it.
                TweenAlpha newAlpha = TweenAlpha.Begin(newEffect.container.cachedGameObject, 1f, 1f);
                newAlpha.ResetToBeginning();
                newAlpha.SetOnFinished(() => {
                    TweenAlpha endAlpha = TweenAlpha.Begin(newEffect.container.cachedGameObject, ANIM_TIME, 0f);
                    endAlpha.from = 1f;
                    endAlpha.ResetToBeginning();
                    endAlpha.SetOnFinished(() => {
                        _currentEffects.Remove(newEffect);
                        _unusedEffects.Add(newEffect);
                        newEffect.cachedGameObject.SetActive(false);
                    });

                    endAlpha.PlayForward();
                });
            }
        }
    }
}
