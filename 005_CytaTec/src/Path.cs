using UnityEngine;

/** Delegate which receives Vector3 arrays */
public delegate UnityEngine.Vector3[] GetNextTargetDelegate (Pathfinding.Path p, Vector3 currentPosition);
