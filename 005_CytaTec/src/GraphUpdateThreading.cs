using UnityEngine;

/** Describes how graph updates are to be handled during a scan.
 *
 * \since Prior to 3.2, if graph scans were spread out over several frames, graph update objects would be scheduled and executed
 * when the astar work items were executed.
 * However at that time some pathfinding stuff was assumed to run from the main unity thread, so the threading for graph updates
 * had to be selected to be either executed at the end of every frame (Unity thread, locking the graphs only when updating them)
 * or at the start of a work item (legacy). Both these cause large lags when a huge update coincides with the graphs actually being updated and an
 * A* calculation is running.
 *
 * From 3.2 onwards almost everything happens on a separate thread. Now the threading mainly specifies whether some callbacks are to be called
 * from the Unity thread or from the A* thread. The recommended option in almost all situations is 'Use work items'.
 */
public enum GraphUpdateThreading {
	///< Updates are executed at the end of every frame on the unity thread. This might be more performant for some graph types for small updates
	UnityThread,
	///< Updates are executed at the start of work items
	SeparateThread,
	///< Updates are executed at the start of work items. Additionally graphs can be locked on the Unity thread, for capabilities of updating graphs manually, but also for some Unity node functions (such as granularity)
	SeparateAndUnityInit
}
