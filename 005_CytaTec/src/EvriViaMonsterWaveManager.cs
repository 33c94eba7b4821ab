/*
 * Spawns waves of one NPC type during a round, according to a configured trigger condition. Set
 * stores the wave settings, clears the counters, stops the manager and reloads spawn points from
 * the stage map; Run must follow to arm it. TimeLimit waves are polled in LateUpdate against the
 * round clock, Substitution waves fire from OnUnitDie, and Complex uses both. Each wave requests
 * _appearCount units, which are built asynchronously, placed on the pathfinding graph and counted
 * toward IsFinish.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

public class EvriViaMonsterWaveManager : MonoBehaviour {
	public enum Condition {
		TimeLimit = 1,
		Substitution = 2,
		Complex = 3
	}

	private EvriViaController _controller;
	private int _npcID;
	private int _level;
	private float _waitingTime;
	private int _appearCount;
	private int _totalCount;
	private bool _clearCondition;
	private int _currentRound;
	
	private List<Vector3> _genPoints;
	private int _appearedCount;
	private int _requestedCount;
	private Condition _condition = Condition.TimeLimit;
	private int _wave;
	private float _nextTime;
	private bool _run;
	private bool _update;
	/// <summary>
	/// Fallback spawn positions, used only when no GenPoints list could be built from the map.
	/// </summary>
	private Vector3[] _defaultGenPoint = new Vector3[]{
		new Vector3(-12.8f, 0, -12.2f),
		new Vector3(-14, 0, 3.7f),
		new Vector3(14.5f, 0, 11),
		new Vector3(15.6f, 0, 0),
		new Vector3(0, 0, 18.2f),
		new Vector3(0, 0, -16.1f),
		new Vector3(13.5f, 0, -8.2f)
	};

	public EvriViaController controller {
		get {
			if (_controller == null)
				_controller = EvriViaController.sharedInstance;
			return _controller;
		}
	}

	/// <summary>
	/// Builds the spawn list lazily from the children of StageSettings/GenPoints on the map object.
	/// It stays null, and is retried on the next read, while the map or that node is missing. A
	/// GenPoints node with no children yields a single point at the origin.
	/// </summary>
	public List<Vector3> getPoints {
		get {
			if (_genPoints == null) {
				var o = controller.playManager.gameStageManager.mapObject;
				if (o != null) {
					var spawnpoints = o.transform.Find("StageSettings/GenPoints");
					if (spawnpoints != null) {
						_genPoints = new List<Vector3>();
						for(int i = 0, c = spawnpoints.childCount; i < c ; i++)
							_genPoints.Add(spawnpoints.GetChild(i).transform.position);
						if( _genPoints.Count == 0 )
							_genPoints.Add(Vector3.zero);
					}
				}
			}
			return _genPoints;
		}
	}

	public void Set(GdMonsterWave data) {
		// The integer appearCondition is cast straight to Condition, so values 1 to 3 select
		// TimeLimit, Substitution and Complex.
		Set(data.appearRound, data.appearMonsterId, data.appearMonsterLevel, (Condition)data.appearCondition, (float)data.waitingTime, data.appearCount, data.totalAppearCount, data.isClearCondition);
	}

	public void Set (int round, int npcID, int level, Condition condition, float waitingTime, int appearCount, int totalCount = -1, bool clearCondition = false) {
		_currentRound = round;
		_npcID = npcID;
		_level = level;
		_condition = condition;
		_waitingTime = waitingTime;
		_appearCount = appearCount;
		_totalCount = totalCount;
		_clearCondition = clearCondition;
		_appearedCount = 0;
		_requestedCount = 0;
		
		// Set always leaves the manager stopped; nothing spawns until Run is called.
		_Reset();

		var o = controller.playManager.gameStageManager.mapObject;
		if (o != null) {
			var spawnpoints = o.transform.Find("StageSettings/GenPoints");
			if (spawnpoints != null) {
				_genPoints = new List<Vector3>();
				for(int i = 0, c = spawnpoints.childCount; i < c ; i++)
					_genPoints.Add (spawnpoints.GetChild(i).transform.position);
				if( _genPoints.Count == 0 )
					_genPoints.Add (Vector3.zero );
			}
		}
	}

	public void OnRoundClear(int currentRound) {
		if (_currentRound == currentRound) {
			_Reset();
		}
	}

	public void OnUnitDie(EvriViaUnit me, EvriViaUnit from) {
		if (me.IsOtherParty()) {
			if (_condition.Equals(Condition.Substitution) || _condition.Equals(Condition.Complex)) {
				_Wave();
			}
		}
	}
	
	public void Run(bool run = true) {
		_run = run;
		_update = _condition.Equals(Condition.TimeLimit) || _condition.Equals(Condition.Complex);
		// The first timed wave waits until the round clock reaches waitingTime itself. Every later
		// wave, including one fired by a unit death, restarts a waitingTime gap from when it
		// fired.
		_nextTime = _waitingTime;
	}

	public void LateUpdate() {
		if (!_update) return;

		// A totalCount of -1 means no limit here; a positive total also ends polling through
		// _Reset in _GenMonster once enough spawns have been requested.
		if (_totalCount == -1 || _appearedCount < _totalCount) {
			var roundTime = controller.playManager.roundTime;
			// 지정된 시간과 비교하여 몬스터를 소환한다.
			if( roundTime >= _nextTime ) {
				_Wave();
			}
		}
	}

	void _Wave() {
		if (!_run) return;

		_wave++;
				
		// 출현 대기 시간 설정
		_nextTime = controller.playManager.roundTime + _waitingTime;

		// 몬스터 소환!
		for (int i = 0; i < _appearCount; ++i) {
			_GenMonster(_npcID, _level);
		}
	}
	void _GenMonster(int id, int level) {		
		// 랜덤한 위치를 선정
		Vector3 position = Vector3.zero;
		if (getPoints != null && getPoints.Count > 0) {
			var rand = Random.Range(0, getPoints.Count);
			position = getPoints[rand];
		} else {
			var rand = Random.Range(0, _defaultGenPoint.Length);
			position = _defaultGenPoint[rand];
		}

		GdNpc data = DataManager.instance.GdNpcInfo[id];
		// An NPC entry whose id is not positive is not requested and does not count toward the
		// total.
		if (data.id > 0) {
			_requestedCount++;
			EvriViaObjectMaker.MakeNPCUnitAsync(data, level, (unit) => {
				controller.playManager.mode.AddUnit(unit, EvriViaParty.Type.Other, _clearCondition);
				controller.battleUIManager.InitUnitStateHUD();
				unit.cachedTransform.position = position;
				controller.playManager.enemyCount++;
				controller.playManager.mode.SetEnemyUnitEvent(unit);
				
				if (controller.playManager.inBattle) {
					controller.playManager.mode.ShowUnitRunes(unit, EvriViaParty.Type.Other);
				}

				// 몬스터의 위치를 에이스타에서 최대한 가까운 곳으로.
				if (AstarPath.active != null && AstarPath.active.graphs.Length > 0) {
					NavGraph graph = AstarPath.active.graphs[0];

					if (graph.GetType().Equals(typeof(RecastGraph))) {
						Bounds b = ((RecastGraph)graph).forcedBounds;

						if (!b.Contains(position)) {
							// 범위를 선정한다.
							float size = 0.05f;
							// Pulls the point inside the graph bounds with a 5% margin per axis;
							// for bounds starting at x = -20 with size 40, x is clamped to -18
							// through 18.
							position.x = Mathf.Clamp(position.x, (b.min.x + b.size.x * size), (b.max.x - b.size.x * size));
							position.y = Mathf.Clamp(position.y, (b.min.y + b.size.y * size), (b.max.y - b.size.y * size));
							position.z = Mathf.Clamp(position.z, (b.min.z + b.size.z * size), (b.max.z - b.size.z * size));
						}
					}

					NNConstraint constraint = NNConstraint.Default;
					constraint.constrainDistance = true;
					constraint.distanceXZ = true;
					NNInfo info = AstarPath.active.GetNearest(position, constraint);
					position = info.clampedPosition;

					unit.Move(position, false);
				}

				// Counted only once the async unit exists, so IsFinish lags behind _requestedCount
				// until every requested spawn completes.
				_appearedCount ++;
			}, null);
		}

		// Because spawning is async, this check counts requested spawns so the reset happens as
		// soon as the total has been requested.
		if (_totalCount > 0 && _requestedCount >= _totalCount)
			_Reset();
		
	}
	void _Reset() {
		_update = false;
		_run = false;
		_wave = 0;
		_nextTime = 0;
	}
	
	public bool IsFinish() {
		// Waves that are not a clear condition, or that have no positive total, never hold back
		// finishing.
		if (_clearCondition && _totalCount > 0) {
			return _appearedCount >= _totalCount;
		}
		return true;
	}
}
