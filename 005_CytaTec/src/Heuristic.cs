using UnityEngine;
using Pathfinding;

///<summary>Used to specify what node to search from in an optimized node search</summary>
public enum Heuristic {
	///<summary>Heuristic = standard manhattan distance * 1.05 (approximately)</summary>
	Manhattan,
	///<summary>Heuristic = diagonal manhattan distance</summary>
	DiagonalManhattan,
	///<summary>Heuristic = standard euclidean distance</summary>
	Euclidean,
	///<summary>No heuristic, makes the search Dijkstra's</summary>
	None
}
