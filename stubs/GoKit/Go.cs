// Stand-in for GoKit (tween library): the Go manager. Runs every playing tween on the engine's frame
// loop (Update, LateUpdate, or Update on unscaled time) and drops tweens that end or lose their target.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GoUpdateType { Update, LateUpdate, FixedUpdate, TimeScaleIndependentUpdate }

public enum GoTweenState { Running, Paused, Complete, Destroyed }

public enum GoLoopType { RestartFromBeginning, PingPong }

public enum GoShakeType { Position, Scale, Eulers }

public enum GoLookAtType { None, NextPathNode, TargetTransform }

public class Go : MonoBehaviour
{
    static Go _instance;
    static readonly List<AbstractGoTween> _tweens = new List<AbstractGoTween>();

    static void ensureInstance()
    {
        if (_instance != null) return;
        _tweens.Clear(); // the old manager went with the engine's objects (EngineLoop.Reset)
        var go = new GameObject("GoKit");
        DontDestroyOnLoad(go);
        _instance = go.AddComponent<Go>();
    }

    /// <summary>Tweens the named properties of target over duration seconds, starting now.</summary>
    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        addTween(tween);
        return tween;
    }

    /// <summary>Tweens along path at speed units per second (duration = path length / speed).</summary>
    public static GoTween to(object target, GoSpline path, float speed, GoTweenConfig config)
    {
        return to(target, speed > 0f ? path.pathLength / speed : 0f, config);
    }

    public static void addTween(AbstractGoTween tween)
    {
        ensureInstance();
        if (!_tweens.Contains(tween)) _tweens.Add(tween);
        if (tween.state != GoTweenState.Complete) tween.state = GoTweenState.Running;
    }

    /// <summary>Stops the tween where it is and forgets it.</summary>
    public static bool removeTween(AbstractGoTween tween)
    {
        if (tween == null) return false;
        tween.state = GoTweenState.Destroyed;
        return _tweens.Remove(tween);
    }

    // a tween handed to a chain or flow is run by it, not by Go
    internal static void detach(AbstractGoTween tween)
    {
        _tweens.Remove(tween);
    }

    static void run(GoUpdateType kind, float deltaTime)
    {
        foreach (var tween in _tweens.ToArray())
        {
            var type = tween.updateType == GoUpdateType.FixedUpdate ? GoUpdateType.Update : tween.updateType;
            if (type != kind && !(kind == GoUpdateType.Update && type == GoUpdateType.TimeScaleIndependentUpdate))
                continue;
            if (tween.state == GoTweenState.Destroyed) { _tweens.Remove(tween); continue; }
            if (tween.state != GoTweenState.Running) continue;
            if (!tween.isValid()) { removeTween(tween); continue; }
            float dt = type == GoUpdateType.TimeScaleIndependentUpdate ? Time.unscaledDeltaTime : deltaTime;
            try
            {
                tween.update(dt * tween.timeScale);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                removeTween(tween);
                continue;
            }
            if (tween.state == GoTweenState.Complete && tween.autoRemoveOnComplete)
                _tweens.Remove(tween);
        }
    }

    void Update() { run(GoUpdateType.Update, Time.deltaTime); }

    void LateUpdate() { run(GoUpdateType.LateUpdate, Time.deltaTime); }
}
