using UnityEngine;
using System.Collections.Generic;

public class EvriViaStageMapSettings
{
	public enum MapType
	{
		Default,
		Sequential,
	}

	public string name = string.Empty;
	//웨이포인트 1 - 몬스터가 나올 위치(맵) , 2 - 몬스터가 여러마리일때 첫번째 - 몬스터가 죽는 시작 포인트
	public List<Vec3> wayPoints = new List<Vec3>();
	//몬스터 시작 포인트
	public List<Vec3> startPoints = new List<Vec3>();
	//정적 몬스터 위치
	public List<Vec3> enemyPositions = new List<Vec3>();

	//몬스터가 등장하면 초기화할 카메라
	public CamSettings battleCam;

	/// <summary>
	/// Plain float triple kept in the lists. It is only built by implicit conversion from Vector3,
	/// and zero is the default value.
	/// </summary>
	public struct Vec3
	{
		public float x, y, z;

		private Vec3(Vector3 v)
		{
			x = v.x;
			y = v.y;
			z = v.z;
		}

		private Vec3(float newX, float newY, float newZ)
		{
			x = newX;
			y = newY;
			z = newZ;
		}

		static public Vec3 zero
		{
			get { return new Vec3(); }
		}

		public override string ToString()
		{
			return string.Format("({0:0.0},{1:0.0},{2:0.0})", x, y, z);
		}

		public static implicit operator Vec3 (Vector3 v)
		{
			return new Vec3(v);
		}

		public static implicit operator Vector3 (Vec3 v)
		{
			return new Vector3(v.x, v.y, v.z);
		}
	}

	//카메라 위치,회전
	public struct CamSettings
	{
		public Vec3 pos;
		public Vec3 rot;
		public float dist;
		public float fov;

		/// <summary>
		/// Argument order is fov before dist, unlike the field order.
		/// </summary>
		public CamSettings(Vec3 newPos, Vec3 newRot, float newFov, float newDist)
		{
			pos = newPos;
			rot = newRot;
			fov = newFov;
			dist = newDist;
		}

		public void Resolve()
		{
			// 현 시점에서는 필요하지 않
		}
	}

	//웨이포인트 반환
	public Vector3 GetWayPoint(STAGE_WAYPOINT waypoint)
	{
		Vector3 result = Vector3.zero;
		// An index at or past the end gives Vector3.zero, which callers cannot tell apart from a
		// stored origin.
		if(wayPoints.Count > (int)waypoint)
		{
			result = wayPoints[(int)waypoint];
		}
		return result;
	}

	//스타트 포인트 반환
	public Vector3 GetStartPoint(int idx)
	{
		Vector3 result = Vector3.zero;
		if(startPoints.Count > idx)
		{
			result = startPoints[idx];
		}
		return result;
	}

	//정적 몬스터 위치 반환
	public Vector3 GetEnemyPosition(int idx)
	{
		Vector3 result = Vector3.zero;
		if(enemyPositions.Count > idx)
		{
			result = enemyPositions[idx];
		}
		return result;
	}
}
