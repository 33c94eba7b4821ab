/*
 * Declares callback signatures for node, graph, path and scan events in the Pathfinding library,
 * with enums for a path's completion outcome, log verbosity and processing stage.
 */
using System;
using Pathfinding;

public delegate void NodeDelegate(GraphNode node);

public delegate void OnGraphDelegate(NavGraph graph);

public delegate void OnPathDelegate(Path p);

public delegate void OnScanDelegate(AstarPath script);

public delegate void OnScanStatus(Progress progress);

public enum PathCompleteState
{
    NotCalculated = 0,
    Error = 1,
    Complete = 2,
    Partial = 3,
}

public enum PathLog
{
    None = 0,
    Normal = 1,
    Heavy = 2,
    InGame = 3,
    OnlyErrors = 4,
}

public enum PathState
{
    Created = 0,
    PathQueue = 1,
    Processing = 2,
    ReturnQueue = 3,
    Returned = 4,
}
