/*
 * Stores a stage's camera, waypoint, start point and enemy position data in a form suited to JSON.
 * Vec3 converts implicitly to and from Unity's Vector3, and the index lookups return the zero
 * vector past the end of a list.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class EvriViaStageMapSettings {

	public string name;

	public class Vec3 {
		public float x = 0;
		public float y = 0;
		public float z = 0;
		public override string ToString () {
			// Prints two decimals per axis, e.g. (1, 2.5, -3) gives (1.00,2.50,-3.00).
			return string.Format( "({0},{1},{2})", x.ToString( "F2" ), y.ToString( "F2" ), z.ToString( "F2" ) );
		}

		public static implicit operator Vector3( Vec3 v ) {
			// A null Vec3 converts to the zero vector instead of throwing.
			return v != null ? new Vector3( v.x, v.y, v.z ) : Vector3.zero;
		}

		public static implicit operator Vec3( Vector3 v ) {
			Vec3 result = new Vec3();
			result.x = v.x;
			result.y = v.y;
			result.z = v.z;
			return result;
		}
	}

	public class CamSettings {
		public Vec3 pos = new Vec3();
		public Vec3 rot = new Vec3();
		public float dist;
		public float fov;

		public Vector3 pos_v = Vector3.zero;
		public Vector3 rot_v = Vector3.zero;

		/// <summary>
		/// Copies pos and rot into the Vector3 fields once; later changes to pos or rot are not
		/// reflected until it runs again.
		/// </summary>
		public void Resolve() {
			pos_v.Set( pos.x, pos.y, pos.z );
			rot_v.Set( rot.x, rot.y, rot.z );
		}
	}

	public CamSettings battleCam;
	public List<Vec3> wayPoints = new List<Vec3>();
	public List<Vec3> startPoints = new List<Vec3>();
	public List<Vec3> enemyPositions = new List<Vec3>();

	public Vector3 GetWayPoint(STAGE_WAYPOINT idx){
		if(wayPoints.Count > (int)idx) {
			Vec3 v3 = wayPoints[(int)idx];
			return new Vector3(v3.x, v3.y, v3.z);
		} else {
			return Vector3.zero;
		}
	}

	public Vector3 GetStartPoint(int idx){
		// Start points keep the order in which the loader appended them; an index at or past Count
		// gives zero.
		if(startPoints.Count > idx) {
			Vec3 v3 = startPoints[idx];
			return new Vector3(v3.x, v3.y, v3.z);
		} else {
			return Vector3.zero;
		}
	}

	public Vector3 GetEnemyPosition(int idx) {
		if(enemyPositions.Count > idx) {
			Vec3 v3 = enemyPositions[idx];
			return new Vector3(v3.x, v3.y, v3.z);
		} else {
			return Vector3.zero;
		}
	}
}
