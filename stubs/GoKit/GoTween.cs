// Stand-in for GoKit (tween library): GoTween (one target, the properties of its config), its ease
// functions, and GoTweenConfig. Properties are found on the target by name through reflection.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GoTween copies its config's properties when it is constructed, so later changes to the config do
/// not reach it. It has each property read its start in onBegin. On each apply it turns the local
/// time into progress from 0 to 1, which is 1 at once when the duration is zero or less. It eases
/// that progress with the config's AnimationCurve when one is set, otherwise with GoEase, and hands
/// the eased value to every property.
/// </summary>
public enum GoEaseType
{
    Linear,
    SineIn, SineOut, SineInOut,
    QuadIn, QuadOut, QuadInOut,
    CubicIn, CubicOut, CubicInOut,
    QuartIn, QuartOut, QuartInOut,
    ExpoIn, ExpoOut, ExpoInOut,
    CircIn, CircOut, CircInOut,
    BackIn, BackOut, BackInOut,
}

public static class GoEase
{
    const float Back = 1.70158f;

    /// <summary>Progress 0..1 shaped by the ease (Back goes a little past the ends).</summary>
    public static float apply(GoEaseType type, float t)
    {
        const float halfPi = (float)(Math.PI / 2);
        switch (type)
        {
            case GoEaseType.SineIn: return 1f - (float)Math.Cos(t * halfPi);
            case GoEaseType.SineOut: return (float)Math.Sin(t * halfPi);
            case GoEaseType.SineInOut: return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
            case GoEaseType.QuadIn: return t * t;
            case GoEaseType.QuadOut: return 1f - (1f - t) * (1f - t);
            case GoEaseType.QuadInOut: return inOut(t, x => x * x);
            case GoEaseType.CubicIn: return t * t * t;
            case GoEaseType.CubicOut: return 1f - (float)Math.Pow(1f - t, 3);
            case GoEaseType.CubicInOut: return inOut(t, x => x * x * x);
            case GoEaseType.QuartIn: return (float)Math.Pow(t, 4);
            case GoEaseType.QuartOut: return 1f - (float)Math.Pow(1f - t, 4);
            case GoEaseType.QuartInOut: return inOut(t, x => (float)Math.Pow(x, 4));
            case GoEaseType.ExpoIn: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
            case GoEaseType.ExpoOut: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
            case GoEaseType.ExpoInOut: return inOut(t, x => x <= 0f ? 0f : (float)Math.Pow(2, 10 * (x - 1)));
            case GoEaseType.CircIn: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
            case GoEaseType.CircOut: return (float)Math.Sqrt(Math.Max(0f, 1f - (t - 1f) * (t - 1f)));
            case GoEaseType.CircInOut: return inOut(t, x => 1f - (float)Math.Sqrt(Math.Max(0f, 1f - x * x)));
            case GoEaseType.BackIn: return t * t * ((Back + 1f) * t - Back);
            case GoEaseType.BackOut: return 1f - apply(GoEaseType.BackIn, 1f - t);
            case GoEaseType.BackInOut: return inOut(t, x => x * x * ((Back * 1.525f + 1f) * x - Back * 1.525f));
            default: return t;
        }
    }

    // an "in" curve for the first half, mirrored for the second
    static float inOut(float t, Func<float, float> easeIn)
    {
        return t < 0.5f ? easeIn(t * 2f) / 2f : 1f - easeIn((1f - t) * 2f) / 2f;
    }
}

public class GoTween : AbstractGoTween
{
    public object target { get; private set; }
    readonly List<AbstractTweenProperty> _properties;
    readonly GoEaseType _easeType;
    readonly AnimationCurve _easeCurve;
    readonly bool _isFrom;

    public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
    {
        this.target = target;
        this.duration = duration;
        config = config ?? new GoTweenConfig();
        _properties = config.tweenProperties.ConvertAll(p => p.copy());
        delay = config.delay;
        iterations = config.iterations;
        loopType = config.loopType;
        updateType = config.propertyUpdateType;
        timeScale = config.timeScale;
        _easeType = config.easeType;
        _easeCurve = config.easeCurve;
        _isFrom = config.isFrom;
        _onBegin = config.onBeginHandler;
        _onIterationStart = config.onIterationStartHandler;
        _onComplete = onComplete ?? config.onCompleteHandler;
    }

    /// <summary>False once the target is gone (null or a destroyed engine object).</summary>
    public override bool isValid()
    {
        if (target is UnityEngine.Object) return (UnityEngine.Object)target != null;
        return target != null;
    }

    public void clearTweenProperties() { _properties.Clear(); }

    public void addTweenProperty(AbstractTweenProperty property) { _properties.Add(property); }

    protected override void onBegin()
    {
        foreach (var p in _properties) p.prepare(target, _isFrom);
    }

    protected override void apply(float local)
    {
        float t = duration <= 0f ? 1f : local / duration;
        float eased = _easeCurve != null ? _easeCurve.Evaluate(t) : GoEase.apply(_easeType, t);
        foreach (var p in _properties) p.apply(target, eased);
    }
}

public partial class GoTweenConfig
{
    public readonly List<AbstractTweenProperty> tweenProperties = new List<AbstractTweenProperty>();
    public float delay;
    public int iterations = 1;
    public GoLoopType loopType;
    public GoUpdateType propertyUpdateType;
    public float timeScale = 1f;
    public GoEaseType easeType = GoEaseType.Linear;
    public AnimationCurve easeCurve;
    public bool isFrom;
    public Action<AbstractGoTween> onCompleteHandler;
    public Action<AbstractGoTween> onBeginHandler;
    public Action<AbstractGoTween> onIterationStartHandler;

    public GoTweenConfig addTweenProperty(AbstractTweenProperty property)
    {
        tweenProperties.Add(property);
        return this;
    }

    // properties found by name on the target
    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        return addTweenProperty(new ValueTweenProperty<float>(propertyName, endValue, isRelative, (a, b) => a + b, (a, b, t) => a + (b - a) * t));
    }

    public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
    {
        return addTweenProperty(new ValueTweenProperty<Color>(propertyName, endValue, isRelative, (a, b) => a + b, Color.LerpUnclamped));
    }

    public GoTweenConfig vector3Prop(string propertyName, Vector3 endValue, bool isRelative = false)
    {
        return addTweenProperty(new ValueTweenProperty<Vector3>(propertyName, endValue, isRelative, (a, b) => a + b, Vector3.LerpUnclamped));
    }

    public GoTweenConfig vector3XProp(string propertyName, float endValue, bool isRelative = false)
    {
        return addTweenProperty(new Vector3AxisTweenProperty(propertyName, 0, endValue, isRelative));
    }

    public GoTweenConfig vector3YProp(string propertyName, float endValue, bool isRelative = false)
    {
        return addTweenProperty(new Vector3AxisTweenProperty(propertyName, 1, endValue, isRelative));
    }

    public GoTweenConfig vector3ZProp(string propertyName, float endValue, bool isRelative = false)
    {
        return addTweenProperty(new Vector3AxisTweenProperty(propertyName, 2, endValue, isRelative));
    }

    public GoTweenConfig vector3PathProp(string propertyName, GoSpline path, bool isRelative = false)
    {
        return addTweenProperty(new PathTweenProperty(propertyName, path, isRelative, GoLookAtType.None, null));
    }

    // transform properties
    public GoTweenConfig position(Vector3 endValue, bool isRelative = false) { return vector3Prop("position", endValue, isRelative); }

    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) { return vector3Prop("localPosition", endValue, isRelative); }

    public GoTweenConfig localEulerAngles(Vector3 endValue, bool isRelative = false) { return vector3Prop("localEulerAngles", endValue, isRelative); }

    public GoTweenConfig scale(float endValue, bool isRelative = false) { return vector3Prop("localScale", new Vector3(endValue, endValue, endValue), isRelative); }

    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) { return vector3Prop("localScale", endValue, isRelative); }

    public GoTweenConfig rotation(Quaternion endValue, bool isRelative = false) { return quaternionProp("rotation", endValue, isRelative); }

    public GoTweenConfig rotation(Vector3 endEulers, bool isRelative = false) { return eulerProp("rotation", endEulers, isRelative); }

    public GoTweenConfig localRotation(Quaternion endValue, bool isRelative = false) { return quaternionProp("localRotation", endValue, isRelative); }

    public GoTweenConfig localRotation(Vector3 endEulers, bool isRelative = false) { return eulerProp("localRotation", endEulers, isRelative); }

    GoTweenConfig quaternionProp(string propertyName, Quaternion endValue, bool isRelative)
    {
        return addTweenProperty(new ValueTweenProperty<Quaternion>(propertyName, endValue, isRelative, (a, b) => a * b, Quaternion.SlerpUnclamped));
    }

    // relative: turn by the given eulers (a full turn stays a full turn); absolute: the shortest way there
    GoTweenConfig eulerProp(string propertyName, Vector3 endEulers, bool isRelative)
    {
        if (!isRelative) return quaternionProp(propertyName, Quaternion.Euler(endEulers), false);
        return vector3Prop(propertyName == "rotation" ? "eulerAngles" : "localEulerAngles", endEulers, true);
    }

    public GoTweenConfig positionPath(GoSpline path, bool isRelative = false, GoLookAtType lookAtType = GoLookAtType.None, Transform lookTarget = null)
    {
        return addTweenProperty(new PathTweenProperty("position", path, isRelative, lookAtType, lookTarget));
    }

    public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position, int frameMod = 1, bool useLocalProperties = false)
    {
        return addTweenProperty(new ShakeTweenProperty(shakeMagnitude, shakeType, frameMod, useLocalProperties));
    }

    // settings
    public GoTweenConfig setDelay(float seconds) { delay = seconds; return this; }

    public GoTweenConfig setIterations(int iterations, GoLoopType loopType = GoLoopType.RestartFromBeginning)
    {
        this.iterations = iterations;
        this.loopType = loopType;
        return this;
    }

    public GoTweenConfig setEaseType(GoEaseType easeType) { this.easeType = easeType; return this; }

    public GoTweenConfig setEaseCurve(AnimationCurve curve) { easeCurve = curve; return this; }

    public GoTweenConfig setIsFrom() { isFrom = true; return this; }

    public GoTweenConfig setUpdateType(GoUpdateType updateType) { propertyUpdateType = updateType; return this; }

    public GoTweenConfig setTimeScale(float timeScale) { this.timeScale = timeScale; return this; }

    public GoTweenConfig onComplete(Action<AbstractGoTween> handler) { onCompleteHandler = handler; return this; }

    public GoTweenConfig onBegin(Action<AbstractGoTween> handler) { onBeginHandler = handler; return this; }

    /// <summary>Called as each iteration starts (the first one after the delay).</summary>
    public GoTweenConfig onIterationStart(Action<AbstractGoTween> handler) { onIterationStartHandler = handler; return this; }
}
