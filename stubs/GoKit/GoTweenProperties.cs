// Stand-in for GoKit (tween library): the tweened properties. Each reads its start from the target when
// the tween begins (after its delay) and sets the target at each eased progress t (0 = start, 1 = end).
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Each property looks up its member by name through reflection only when prepare runs, at the
/// tween's begin. The lookup walks from the target's own type up through its base types. A name
/// that matches neither a writable property nor a field throws MissingMemberException at that point
/// rather than when the tween is configured.
/// </summary>
public abstract class AbstractTweenProperty
{
    protected readonly bool isRelative;

    protected AbstractTweenProperty(bool isRelative) { this.isRelative = isRelative; }

    /// <summary>Reads the start from target; isFrom swaps start and end (the target jumps to the end value and comes back).</summary>
    public abstract void prepare(object target, bool isFrom);

    public abstract void apply(object target, float t);

    // each tween gets its own copy, so one config can serve several tweens
    internal AbstractTweenProperty copy() { return (AbstractTweenProperty)MemberwiseClone(); }
}

/// <summary>A property or field of a target, found by name.</summary>
public sealed class GoMember
{
    readonly object _target;
    readonly PropertyInfo _property;
    readonly FieldInfo _field;

    GoMember(object target, PropertyInfo property, FieldInfo field) { _target = target; _property = property; _field = field; }

    public static GoMember find(object target, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var property = type.GetProperty(name, flags);
            if (property != null && property.CanWrite) return new GoMember(target, property, null);
            var field = type.GetField(name, flags);
            if (field != null) return new GoMember(target, null, field);
        }
        throw new MissingMemberException(target.GetType().Name, name);
    }

    public object value
    {
        get { return _property != null ? _property.GetValue(_target, null) : _field.GetValue(_target); }
        set { if (_property != null) _property.SetValue(_target, value, null); else _field.SetValue(_target, value); }
    }
}

public class ValueTweenProperty<T> : AbstractTweenProperty
{
    readonly string _name;
    readonly T _endValue;
    readonly Func<T, T, T> _add;
    readonly Func<T, T, float, T> _lerp;
    GoMember _member;
    T _from, _to;

    public ValueTweenProperty(string name, T endValue, bool isRelative, Func<T, T, T> add, Func<T, T, float, T> lerp) : base(isRelative)
    {
        _name = name;
        _endValue = endValue;
        _add = add;
        _lerp = lerp;
    }

    public override void prepare(object target, bool isFrom)
    {
        _member = GoMember.find(target, _name);
        var current = (T)_member.value;
        var end = isRelative ? _add(current, _endValue) : _endValue;
        _from = isFrom ? end : current;
        _to = isFrom ? current : end;
    }

    public override void apply(object target, float t)
    {
        _member.value = _lerp(_from, _to, t);
    }
}

public class Vector3AxisTweenProperty : AbstractTweenProperty
{
    readonly string _name;
    readonly int _axis;
    readonly float _endValue;
    GoMember _member;
    float _from, _to;

    public Vector3AxisTweenProperty(string name, int axis, float endValue, bool isRelative) : base(isRelative)
    {
        _name = name;
        _axis = axis;
        _endValue = endValue;
    }

    public override void prepare(object target, bool isFrom)
    {
        _member = GoMember.find(target, _name);
        float current = ((Vector3)_member.value)[_axis];
        float end = isRelative ? current + _endValue : _endValue;
        _from = isFrom ? end : current;
        _to = isFrom ? current : end;
    }

    public override void apply(object target, float t)
    {
        var v = (Vector3)_member.value;
        float value = _from + (_to - _from) * t;
        if (_axis == 0) v.x = value; else if (_axis == 1) v.y = value; else v.z = value;
        _member.value = v;
    }
}

/// <summary>A Vector3 property moved along a spline; optionally the transform looks at a target or along the path.</summary>
public class PathTweenProperty : AbstractTweenProperty
{
    readonly string _name;
    readonly GoSpline _path;
    readonly GoLookAtType _lookAtType;
    readonly Transform _lookTarget;
    GoMember _member;
    Vector3 _start;

    public PathTweenProperty(string name, GoSpline path, bool isRelative, GoLookAtType lookAtType, Transform lookTarget) : base(isRelative)
    {
        _name = name;
        _path = path;
        _lookAtType = lookAtType;
        _lookTarget = lookTarget;
    }

    public override void prepare(object target, bool isFrom)
    {
        _member = GoMember.find(target, _name);
        _start = (Vector3)_member.value;
    }

    Vector3 pointAt(float t)
    {
        var p = _path.getPointOnPath(t);
        return isRelative ? _start + p : p;
    }

    public override void apply(object target, float t)
    {
        _member.value = pointAt(t);
        var transform = target as Transform;
        if (transform == null) return;
        if (_lookAtType == GoLookAtType.TargetTransform && _lookTarget != null)
            transform.LookAt(_lookTarget);
        else if (_lookAtType == GoLookAtType.NextPathNode && t < 1f)
            transform.LookAt(pointAt(Math.Min(1f, t + 0.01f)));
    }
}

/// <summary>Random offsets around the start that die down over the tween; the start is put back at the end.</summary>
public class ShakeTweenProperty : AbstractTweenProperty
{
    static readonly System.Random _random = new System.Random();
    readonly Vector3 _magnitude;
    readonly GoShakeType _type;
    readonly int _frameMod;
    readonly bool _useLocal;
    GoMember _member;
    Vector3 _start;
    int _frame;

    public ShakeTweenProperty(Vector3 magnitude, GoShakeType type, int frameMod, bool useLocal) : base(false)
    {
        _magnitude = magnitude;
        _type = type;
        _frameMod = Math.Max(1, frameMod);
        _useLocal = useLocal;
    }

    public override void prepare(object target, bool isFrom)
    {
        string name = _type == GoShakeType.Scale ? "localScale"
            : _type == GoShakeType.Eulers ? (_useLocal ? "localEulerAngles" : "eulerAngles")
            : (_useLocal ? "localPosition" : "position");
        _member = GoMember.find(target, name);
        _start = (Vector3)_member.value;
        _frame = 0;
    }

    public override void apply(object target, float t)
    {
        if (t <= 0f || t >= 1f) { _member.value = _start; return; }
        if (_frame++ % _frameMod != 0) return;
        float left = 1f - t;
        _member.value = _start + new Vector3(
            _magnitude.x * left * (float)(_random.NextDouble() * 2 - 1),
            _magnitude.y * left * (float)(_random.NextDouble() * 2 - 1),
            _magnitude.z * left * (float)(_random.NextDouble() * 2 - 1));
    }
}
