// Stand-in for GoKit (tween library): paths. GoSpline runs through its nodes (straight segments, or a
// Catmull-Rom curve), walked at an even pace by length; GoSplineCatmullRomSolver is the bare curve
// whose first and last nodes are only control points.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoSplineCatmullRomSolver
{
    public List<Vector3> nodes;

    public GoSplineCatmullRomSolver(List<Vector3> nodes) { this.nodes = nodes; }

    /// <summary>Point at t (0..1) on the curve through nodes[1] .. nodes[Count - 2].</summary>
    public Vector3 getPoint(float t)
    {
        int sections = nodes.Count - 3;
        if (sections < 1) return nodes.Count > 1 ? nodes[1] : nodes[0];
        float scaled = Mathf.Clamp01(t) * sections;
        int i = Math.Min((int)scaled, sections - 1);
        return segment(nodes[i], nodes[i + 1], nodes[i + 2], nodes[i + 3], scaled - i);
    }

    internal static Vector3 segment(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float u)
    {
        float u2 = u * u, u3 = u2 * u;
        return 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
    }
}

public class GoSpline
{
    readonly List<Vector3> _nodes;
    readonly bool _straight;
    float[] _lengths;

    public GoSpline(List<Vector3> nodes, bool useStraightLines = false)
    {
        _nodes = new List<Vector3>(nodes);
        _straight = useStraightLines || _nodes.Count < 3;
        measure();
    }

    public GoSpline(Vector3[] nodes, bool useStraightLines = false) : this(new List<Vector3>(nodes), useStraightLines) { }

    public float pathLength { get; private set; }

    /// <summary>Adds the first node again at the end so the path comes back to its start.</summary>
    public void closePath()
    {
        if (_nodes.Count > 1 && _nodes[0] != _nodes[_nodes.Count - 1]) _nodes.Add(_nodes[0]);
        measure();
    }

    Vector3 onSegment(int i, float u)
    {
        if (_straight) return Vector3.LerpUnclamped(_nodes[i], _nodes[i + 1], u);
        var p0 = i > 0 ? _nodes[i - 1] : _nodes[i];
        var p3 = i + 2 < _nodes.Count ? _nodes[i + 2] : _nodes[i + 1];
        return GoSplineCatmullRomSolver.segment(p0, _nodes[i], _nodes[i + 1], p3, u);
    }

    void measure()
    {
        int segments = Math.Max(0, _nodes.Count - 1);
        _lengths = new float[segments];
        pathLength = 0f;
        for (int i = 0; i < segments; i++)
        {
            var previous = _nodes[i];
            for (int step = 1; step <= 10; step++)
            {
                var point = onSegment(i, step / 10f);
                _lengths[i] += (point - previous).magnitude;
                previous = point;
            }
            pathLength += _lengths[i];
        }
    }

    /// <summary>Point at t (0..1) of the way along the path by length.</summary>
    public Vector3 getPointOnPath(float t)
    {
        if (_lengths.Length == 0) return _nodes.Count > 0 ? _nodes[0] : Vector3.zero;
        if (pathLength <= 0f) return _nodes[0];
        float distance = t * pathLength;
        int i = 0;
        while (i < _lengths.Length - 1 && distance > _lengths[i]) { distance -= _lengths[i]; i++; }
        return onSegment(i, _lengths[i] > 0f ? distance / _lengths[i] : 0f);
    }
}
