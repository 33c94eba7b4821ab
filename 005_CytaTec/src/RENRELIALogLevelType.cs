using UnityEngine;
using Pathfinding;

/** Log level for RENRELIALogger
 */
public enum RENRELIALogLevelType {
	/// <summary>
	/// Ordered levels, so NONE = 0 can be compared against higher values as a threshold.
	/// </summary>
	NONE = 0,
	LOW = 1,
	MIDDLE = 2,
	HIGH = 3,
}
