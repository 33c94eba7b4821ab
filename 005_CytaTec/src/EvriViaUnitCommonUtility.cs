/*
 * Keeps one hidden shared instance that holds the stage's GraphUpdateScene shapes. These are found
 * under the stage map when a controller exists, or across the whole scene otherwise, and are found
 * again at each round start. FindPositionInsideGUO intersects the from→to line with every shape
 * edge in the x-z plane, then uses the count and order of the hits ahead of the origin to pick a
 * boundary point or fall back to from. Hits are collected in two static lists that are reused
 * across calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Singleton holding the stage's graph update scene shapes
public class EvriViaUnitCommonUtility : MonoBehaviour
{
	/// <summary>
	/// t is the position along the from→to line (0 at from, 1 at to), s is the position along the
	/// edge (0 at a, 1 at b), and pos is the hit point on the edge.
	/// </summary>
	public struct _GUOIntersectionPointInfo {
		public float t;
		public float s;
		public Vector3 pos;
		
		public _GUOIntersectionPointInfo(float t, float s, Vector3 pos) {
			this.t = t;
			this.s = s;
			this.pos = pos;
		}
	}
	
	private static EvriViaUnitCommonUtility _sharedInstance = null;
	/// <summary>
	/// Created on first access on a hidden GameObject, and loads the shapes at once.
	/// </summary>
	protected static EvriViaUnitCommonUtility sharedInstance
	{
		get {
			if (_sharedInstance == null) {
				_sharedInstance = new GameObject("_unit_common") { hideFlags = HideFlags.HideInInspector }.AddComponent<EvriViaUnitCommonUtility>();
				
				_sharedInstance._FindGUO();
			}
			return _sharedInstance;
		}
	}
	
	private Pathfinding.GraphUpdateScene[] _guos;
	
	private static List<_GUOIntersectionPointInfo> _forwardPoints = new List<_GUOIntersectionPointInfo>();
	private static List<_GUOIntersectionPointInfo> _backPoints = new List<_GUOIntersectionPointInfo>();
	
	/// <summary>
	/// Any other copy is destroyed: only the component if it shares the shared instance's
	/// GameObject, otherwise its whole GameObject. The shared instance subscribes to round starts.
	/// </summary>
	public void Start()
	{
		if (_sharedInstance != this) {
			if (_sharedInstance != null && _sharedInstance.gameObject == gameObject) {
				Destroy(this);
			} else {
				Destroy(gameObject);
			}
		} else {
			if (EvriViaController.sharedInstance != null) {
				EvriViaController.sharedInstance.onRoundStart += OnRoundStart;
			}
		}
	}
	
	public void OnDestroy()
	{
		if (_sharedInstance == this) {
			_guos = null;	
		
			if (EvriViaController.sharedInstance != null) {
				EvriViaController.sharedInstance.onRoundStart -= OnRoundStart;
			}
		}
	}
	
	public void OnRoundStart(int currentRound)
	{
		_FindGUO();
	}
	
	private void _FindGUO()
	{
		_guos = null;
		
		if (EvriViaController.sharedInstance != null) {
			EvriViaStageManager stgManager = EvriViaController.sharedInstance.stageManager;
			if (stgManager != null) {
				_guos = stgManager.mapObject.GetComponentsInChildren<Pathfinding.GraphUpdateScene>();
			}
		} else {
			_guos = FindObjectsOfType<Pathfinding.GraphUpdateScene>();
		}
	}
	
	// Check if to position is inside any Guos by finding inside-est point on from~to
	public static Vector3 FindPositionInsideGUO(Vector3 from, Vector3 to, bool fallback = true)
	{
		// Points closer than 0.2 units (a squared distance of 0.04) return from unchanged.
		if ((from-to).sqrMagnitude < 0.04f) {
			return from; // too small distance
		}
		
		Pathfinding.GraphUpdateScene[] guos = sharedInstance._guos;
		
		if (guos == null) {
			return to;
		}
			
		_forwardPoints.Clear();
		_backPoints.Clear();
			
		Vector3 ret = to;
		
		Vector3 p = from; // line origin
		Vector3 r = to - from; // line direction
		
		float t = 0;
		float s = 0;
		
		for (int i = 0; i < guos.Length; i++) {
			Pathfinding.GraphUpdateScene guo = guos[i];
			
			for (int j = 0; j < guo.points.Length; j++) {
				Vector3 a = guo.points[j]; // edge start
				// Each shape is treated as a closed polygon, so the last point connects back to
				// the first.
				Vector3 b = guo.points[(j + 1) % guo.points.Length]; // edge end
				Vector3 ab = b - a; // edge direction
				
				// Solves p + t·r = a + s·ab with 2D cross products. Example: from (0,0,0) to
				// (10,0,0) against the edge (5,0,-1)→(5,0,1) gives den 20 and t = s = 0.5, a hit
				// at (5,0,0).
				float den = r.x * ab.z - r.z * ab.x;
				
				if (Mathf.Abs(den) < 0.01f) { continue; } // parallel
				
				t = (a.x - p.x) * ab.z - ab.x * (a.z - p.z);
				s = (a.x - p.x) * r.z - r.x * (a.z - p.z);
				
				t /= den; // position on line
				s /= den; // position on edge
				
				// Intersection lies on the edge
				if (s >= -0.01f && s <= 1.01f) {
					Vector3 ipos = a * (1.0f - s) + b * s;
					
					_GUOIntersectionPointInfo info = new _GUOIntersectionPointInfo(t, s, ipos);
					if (t >= -0.01f) {
						_forwardPoints.Add(info);
					} else {
						_backPoints.Add(info);
					}
				}
			}
		}
		
		
		// Forward hits are sorted nearest first by t ascending; back hits by t descending, so the
		// nearest behind the origin comes first.
		_forwardPoints.Sort(delegate(_GUOIntersectionPointInfo a, _GUOIntersectionPointInfo b){ return a.t.CompareTo(b.t); });
		_backPoints.Sort(delegate(_GUOIntersectionPointInfo a, _GUOIntersectionPointInfo b){ return b.t.CompareTo(a.t); });
		
		// With an odd number of forward hits and fallback on, the result is the nearest forward
		// hit when there are three or more, otherwise the nearest back hit; with fallback off it
		// is from.
		if (_forwardPoints.Count % 2 > 0) {
			if (fallback) {
				if (_forwardPoints.Count < 2) {
					ret = _backPoints[0].pos;
				} else {
					ret = _forwardPoints[0].pos;
				}
			} else {
				ret = from;
			}
		} else if (_forwardPoints.Count > 0) {
			_GUOIntersectionPointInfo top = _forwardPoints[0];
			float ft = top.t;
			
			// Snap overlap points
			if (ft < 0.99f && fallback) {
				for (int k = 1; k < _forwardPoints.Count; k++) {
					_GUOIntersectionPointInfo point = _forwardPoints[k];
					
					if (Mathf.Abs(point.t-ft) >= 0.01f) {
						ft = point.t;
						break;
					}
				}
				
				if (Mathf.Abs(top.t-ft) < 0.01f && _backPoints.Count > 0) {
					top = _backPoints[0];
				}
			
				ret = top.pos;
			}
		} else {
			// With no forward hits the result is from. With fallback on, the first back hit whose
			// t differs by 0.01 or more from the nearest is used, or the nearest back hit if none
			// differ.
			ret = from;
			
			// Fall back to intersections behind the origin
			if (_backPoints.Count > 0 && fallback) {
				_GUOIntersectionPointInfo back = _backPoints[0];
				float bt = back.t;
			
				ret = back.pos;
				
				// Closest
				for (int k = 1; k < _backPoints.Count; k++) {
					_GUOIntersectionPointInfo point = _backPoints[k];
					
					if (Mathf.Abs(point.t-bt) >= 0.01f) {
						ret = point.pos;
						bt = point.t;
						break;
					}
				}
			}
		}
		
		return ret;
	}
}
