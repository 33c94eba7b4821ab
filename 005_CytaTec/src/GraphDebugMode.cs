using UnityEngine;

/** Graph Debug Mode.
 * Defines what is displayed when looking at graphs in the scene view.
 * An alternative to displaying the graph info in the scene view is to use the debugger (see in_game_debugging).\n
 * During runtime the mode can be changed via settings in the optimizations tab or from scripts (AstarPath.debugMode an others).
 */
public enum GraphDebugMode {
	///< Paths will be rendered with the color at which the area corresponding to the path is mapped in the startup settings
	Areas,
	///< Display the length of the path which has been calculated to get to each node.
	G,
	///< Display the heuristic length (not multiplied by the heuristic weight) which has been calculated to get from each node to the end point.
	H,
	///< Length of the path plus heuristic length (multiplied by the heuristic scale) which has been calculated to get to each node.
	F,
	///< Display how much extra penalty the nodes have anywhere from 0 to 1000 mapped as 0=white to 1=black (see AstarPath.FloodFill)
	Penalty,
	///< Show the connections between the nodes.
	Connections,
	///< Show the graph that the node is in (a number 0 - 32
	Tags
}
