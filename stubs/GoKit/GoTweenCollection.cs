// Stand-in for GoKit (tween library): chains (tweens one after another, with pauses) and flows (tweens
// at given start times), which run their tweens themselves, and the extension methods on Transform.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A collection hands each of its tweens to Go.detach, marks it ownedByCollection and Running, and
/// then drives it itself. In apply, each tween is sent by goTo to the collection's local time minus
/// its own start, capped at its total duration. A chain starts each appended tween where the
/// collection's duration currently ends, and a pause only pushes that end out. For example, a 2 s
/// tween, then appendDelay(1), then a 1.5 s tween gives starts at 0 and 3 and a duration of 4.5.
/// </summary>
public class GoTweenCollectionConfig
{
    public int iterations = 1;
    public GoLoopType loopType;
    public GoUpdateType propertyUpdateType;
    public float timeScale = 1f;
    public Action<AbstractGoTween> onCompleteHandler;

    public GoTweenCollectionConfig setIterations(int iterations, GoLoopType loopType = GoLoopType.RestartFromBeginning)
    {
        this.iterations = iterations;
        this.loopType = loopType;
        return this;
    }

    public GoTweenCollectionConfig setUpdateType(GoUpdateType updateType) { propertyUpdateType = updateType; return this; }

    public GoTweenCollectionConfig onComplete(Action<AbstractGoTween> handler) { onCompleteHandler = handler; return this; }
}

public abstract class AbstractGoTweenCollection : AbstractGoTween
{
    struct Item
    {
        public float start;
        public AbstractGoTween tween; // null for a pause
    }

    readonly List<Item> _items = new List<Item>();

    protected AbstractGoTweenCollection(GoTweenCollectionConfig config)
    {
        config = config ?? new GoTweenCollectionConfig();
        iterations = config.iterations;
        loopType = config.loopType;
        updateType = config.propertyUpdateType;
        timeScale = config.timeScale;
        _onComplete = config.onCompleteHandler;
    }

    protected void add(float start, AbstractGoTween tween)
    {
        if (tween != null)
        {
            Go.detach(tween);
            tween.ownedByCollection = true;
            tween.state = GoTweenState.Running;
        }
        _items.Add(new Item { start = start, tween = tween });
        float end = start + (tween != null ? tween.totalDuration : 0f);
        if (end > duration) duration = end;
    }

    protected void addPause(float start, float seconds)
    {
        if (start + seconds > duration) duration = start + seconds;
    }

    public override bool isValid()
    {
        foreach (var item in _items)
            if (item.tween != null && !item.tween.isValid()) return false;
        return true;
    }

    // the last iteration's tweens are finished, then made ready to run again
    protected override void onNewIteration()
    {
        foreach (var item in _items)
        {
            if (item.tween == null || item.tween.state == GoTweenState.Destroyed) continue;
            item.tween.goTo(item.tween.totalDuration);
            item.tween.resetFlags();
            item.tween.state = GoTweenState.Running;
        }
    }

    protected override void apply(float local)
    {
        foreach (var item in _items)
        {
            var tween = item.tween;
            if (tween == null || tween.state == GoTweenState.Destroyed) continue;
            // at the collection's end every step completes, whatever float rounding leaves of local - start
            if (local >= item.start)
                tween.goTo(local >= duration ? tween.totalDuration : Math.Min(local - item.start, tween.totalDuration));
        }
    }
}

public class GoTweenChain : AbstractGoTweenCollection
{
    public GoTweenChain(GoTweenCollectionConfig config = null) : base(config) { }

    public GoTweenChain append(AbstractGoTween tween)
    {
        add(duration, tween);
        return this;
    }

    public GoTweenChain appendDelay(float seconds)
    {
        addPause(duration, seconds);
        return this;
    }
}

public class GoTweenFlow : AbstractGoTweenCollection
{
    public GoTweenFlow(GoTweenCollectionConfig config = null) : base(config) { }

    public GoTweenFlow insert(float startTime, AbstractGoTween tween)
    {
        add(startTime, tween);
        return this;
    }
}

public static class GoKitTweenExtensions
{
    public static GoTween shake(this Transform self, float duration, Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position, int frameMod = 1, bool useLocalProperties = false)
    {
        return Go.to(self, duration, new GoTweenConfig().shake(shakeMagnitude, shakeType, frameMod, useLocalProperties));
    }

    public static GoTween localPositionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().localPosition(endValue, isRelative));
    }
}
