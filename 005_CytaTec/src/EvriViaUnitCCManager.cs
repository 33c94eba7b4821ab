/*
 * Tracks timed crowd-control effects for the unit on the same GameObject by mapping each active
 * effect type to its remaining seconds. Stun, Snare, Invincible and Airborne start an effect on
 * the unit when it is not yet tracked, then set its timer through _ApplyCCTime. Knockback turns a
 * source into a landing point and hands it to Airborne, which also drives the flight with a tween
 * flow. While the unit is alive, Update counts every timer down each frame and calls StopCC when
 * one runs out; once the unit is dead, every tracked effect is stopped at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(EvriViaUnit))]
public class EvriViaUnitCCManager : MonoBehaviour
{
	private EvriViaUnit _gameUnit;
	
	/// <summary>
	/// Remaining seconds per active effect, keyed with the unit's own comparer. A key being present
	/// is what lets the start methods skip StartCrowdControl on a repeat application.
	/// </summary>
	private Dictionary<EvriViaUnit.CrowdControlType, float> _crowdControlTimeDict = new Dictionary<EvriViaUnit.CrowdControlType, float>(new EvriViaUnit.CrowdControlTypeComparator());
	/// <summary>
	/// Reused snapshot of the dictionary keys, so entries can be removed by StopCC while looping
	/// without allocating a new list each frame.
	/// </summary>
	private List<EvriViaUnit.CrowdControlType> _ccKeys = new List<EvriViaUnit.CrowdControlType>();
	
	/// <summary>
	/// The flow started by Airborne; it is null when no flight is running.
	/// </summary>
	private AbstractGoTween _tween;
	
	/// <summary>
	/// Looks up the required EvriViaUnit component on first access and caches it.
	/// </summary>
	public EvriViaUnit gameUnit
	{
		get {
			if (_gameUnit == null) {
				_gameUnit = GetComponent<EvriViaUnit>();
			}
			return _gameUnit;
		}
	}
	
	public void Update() {
		if (gameUnit.isAlive) {
			_ProcessCCManagement();
		} else if (_crowdControlTimeDict.Count > 0) {
			StopAllCC();
		}
	}
	
	private void _ProcessCCManagement()
	{
		// Process time
		_ccKeys.Clear();
		_ccKeys.AddRange(_crowdControlTimeDict.Keys);
		
		// The ContainsKey check skips a key already removed earlier in the same pass. Example: 0.3
		// s left with a deltaTime of 0.5 gives -0.2, so the effect is stopped rather than stored.
		for (int i = 0, count = _ccKeys.Count; i < count; i++) {
			EvriViaUnit.CrowdControlType cc = _ccKeys[i];
			
			if (_crowdControlTimeDict.ContainsKey(cc)) {
				float time = _crowdControlTimeDict[cc];
			
				time -= Time.deltaTime;
				
				if (time <= 0.0f) {
					StopCC(cc);
				} else {
					_crowdControlTimeDict[cc] = time;
				}
			}
		}
	}
	
	/// <summary>
	/// Does nothing for an untracked type, so repeated calls are harmless. The entry is removed
	/// before the unit is told the effect ended; Knockback and Knockup also stop the flight tween.
	/// </summary>
	public void StopCC(EvriViaUnit.CrowdControlType cc)
	{
		if (_crowdControlTimeDict.ContainsKey(cc)) {
			// End
			_crowdControlTimeDict.Remove(cc);
			
			gameUnit.EndCrowdControl(cc, false);
			
			if (cc == EvriViaUnit.CrowdControlType.Knockback || cc == EvriViaUnit.CrowdControlType.Knockup) {
				_StopTween();
			}
		}
	}
	
	public void StopAllCC()
	{
		// StopCC removes entries, so this loop runs over a key snapshot instead of the dictionary
		// itself.
		_ccKeys.Clear();
		_ccKeys.AddRange(_crowdControlTimeDict.Keys);
		
		for (int i = 0, count = _ccKeys.Count; i < count; i++) {
			StopCC(_ccKeys[i]);
		}
	}
	
	/// <summary>
	/// Returns true only when the duration is positive and the unit does not resist, with a null
	/// source treated as the unit itself. Snaring an already snared unit keeps the longer of the
	/// remaining and new times.
	/// </summary>
	public bool Snare(EvriViaUnit from, float duration)
	{
		bool ccApplied = false;
		
		if (duration > 0) {
			if (from == null) {
				from = gameUnit;
			}
			
			EvriViaUnit to = gameUnit;
			
			// Resist check
			if (!to.CheckCrowdControlResistance(from, EvriViaUnit.CrowdControlType.Snared)) {
				// Begin
				if (!_crowdControlTimeDict.ContainsKey(EvriViaUnit.CrowdControlType.Snared)) {
					gameUnit.StartCrowdControl(EvriViaUnit.CrowdControlType.Snared);
				}
				
				_ApplyCCTime(EvriViaUnit.CrowdControlType.Snared, duration);
				
				ccApplied = true;
			}
		}
		
		return ccApplied;
	}
	
	public bool Stun(EvriViaUnit from, float duration)
	{
		bool ccApplied = false;
		
		if (duration > 0) {
			if (from == null) {
				from = gameUnit;
			}
			
			EvriViaUnit to = gameUnit;
			
			// Resist check
			if (!to.CheckCrowdControlResistance(from, EvriViaUnit.CrowdControlType.Stunned)) {
				// Because a null source was replaced by the unit above, this is true for a stun
				// the unit puts on itself, and such a stun does not cancel the unit's skill.
				bool selfInflicted = from == null || from == to;
				
				// Begin
				if (!_crowdControlTimeDict.ContainsKey(EvriViaUnit.CrowdControlType.Stunned)) {
					gameUnit.StartCrowdControl(EvriViaUnit.CrowdControlType.Stunned);
				}
				
				// Skill cancel
				if (!selfInflicted) {
					to.SkillCancel();
				}
				
				_ApplyCCTime(EvriViaUnit.CrowdControlType.Stunned, duration);
				
				// Snared after stun
				Snare(from, duration);
				
				ccApplied = true;
			}
		}
		
		return ccApplied;
	}
	
	/// <summary>
	/// Runs no resistance check, and a new duration never shortens a longer timer that is already
	/// running.
	/// </summary>
	public void Invincible(float duration)
	{
		// Begin
		if (!_crowdControlTimeDict.ContainsKey(EvriViaUnit.CrowdControlType.Invincible)) {
			gameUnit.StartCrowdControl(EvriViaUnit.CrowdControlType.Invincible);
		}
		
		_ApplyCCTime(EvriViaUnit.CrowdControlType.Invincible, duration);
	}
	
	/// <summary>
	/// Moves the unit by distance along the direction from the source to the unit, with any
	/// downward part of that direction removed, or straight back from its facing when from is null.
	/// A negative distance pulls toward the source but stops 1.25 units short: with the source 5
	/// away and distance -8, distance becomes -3.75.
	/// </summary>
	public void Knockback(EvriViaUnit from, float distance, float height, float duration, float flight = -1.0f, bool layBack = false)
	{
		EvriViaUnit to = gameUnit;
		
		Vector3 targetPos = to.cachedTransform.position;
		Vector3 unitDir = to.cachedTransform.forward * -1; // back
			
		if (from != null) {
			Vector3 delta = to.cachedTransform.position - from.cachedTransform.position;
			if (delta.y < 0) {
				delta.y = 0;
			}
			
			float ownDist = delta.magnitude;
			if (distance < 0 && -distance > ownDist - 1.25f) {
				distance = -ownDist + 1.25f;
			}
			
			unitDir = delta.normalized;
		}
		
		targetPos = to.cachedTransform.position + unitDir * distance;
		
		Airborne(from, targetPos, height, duration, flight, layBack);
	}
	
	/// <summary>
	/// Same calculation measured from a given position, so from only feeds the resistance check and
	/// stun, and there is no facing fallback.
	/// </summary>
	public void Knockback(EvriViaUnit from, Vector3 fromPos, float distance, float height, float duration, float flight = -1.0f, bool layBack = false)
	{
		EvriViaUnit to = gameUnit;
		
		Vector3 targetPos = to.cachedTransform.position;
		Vector3 unitDir = to.cachedTransform.forward * -1; // back
		
		Vector3 delta = to.cachedTransform.position - fromPos;
		if (delta.y < 0) {
			delta.y = 0;
		}
		
		float ownDist = delta.magnitude;
		if (distance < 0 && -distance > ownDist - 1.25f) {
			distance = -ownDist + 1.25f;
		}
		
		unitDir = delta.normalized;
		
		targetPos = to.cachedTransform.position + unitDir * distance;
		
		Airborne(from, targetPos, height, duration, flight, layBack);
	}
	
	/// <summary>
	/// A negative flight time means the flight lasts airborneDuration. A landing point within a
	/// squared distance of 0.1 (about 0.32 units) counts as Knockup, otherwise the effect is
	/// Knockback.
	/// </summary>
	public void Airborne(EvriViaUnit from, Vector3 targetPos, float airborneHeight, float airborneDuration, float airborneFlightTime = -1.0f, bool layBack = false)
	{
		if (airborneFlightTime < 0) {
			airborneFlightTime = airborneDuration;
		}
		
		EvriViaUnit to = gameUnit;
		
		EvriViaUnit.CrowdControlType cc = EvriViaUnit.CrowdControlType.Knockup;
		if ((to.cachedTransform.position - targetPos).sqrMagnitude > 0.1f) {
			cc = EvriViaUnit.CrowdControlType.Knockback;
		}
		
		// Resist check
		if (to.CheckCrowdControlResistance(from, cc)) {
			to.SendResistCCEvent(cc);
			return;
		}
		
		// Apply stun
		Stun(from, airborneDuration);
		
		// Ensure target position is on walkable point
		if (AstarPath.active != null && AstarPath.active.graphs.Length > 0) {
			Pathfinding.NavGraph graph = AstarPath.active.graphs[0];
			
			// Confine within bounds
			if (graph.GetType().Equals( typeof(Pathfinding.RecastGraph) )) {
				Pathfinding.RecastGraph castGraph = (Pathfinding.RecastGraph)graph;
				Bounds forcedBounds = castGraph.forcedBounds;
				
				if (!forcedBounds.Contains(targetPos)) {
					float scale = 0.05f;
					targetPos.x = Mathf.Clamp(targetPos.x, forcedBounds.min.x + forcedBounds.size.x * scale, forcedBounds.max.x - forcedBounds.size.x * scale);
					targetPos.y = Mathf.Clamp(targetPos.y, forcedBounds.min.y + forcedBounds.size.y * scale, forcedBounds.max.y - forcedBounds.size.y * scale);
					targetPos.z = Mathf.Clamp(targetPos.z, forcedBounds.min.z + forcedBounds.size.z * scale, forcedBounds.max.z - forcedBounds.size.z * scale);
				}
			}
			
			// Nearest with only x,z coords
			Pathfinding.NNConstraint nnConstraint = Pathfinding.NNConstraint.Default;
			nnConstraint.constrainDistance = true;
			nnConstraint.distanceXZ = true;
			
			Pathfinding.NNInfo nnInfo = AstarPath.active.GetNearest(targetPos, nnConstraint);
			
			targetPos = nnInfo.clampedPosition;
		}
		
		Vector3 posFrom = to.cachedTransform.position;
		
		// Airborne buffs, any running flight and any earlier Knockback or Knockup are cleared
		// first, so a new knock replaces the old one instead of stacking.
		to.RemoveAllBuffComponents(typeof(EvriViaBuffAirborne));
		
		// Stop previous tween
		_StopTween();
		
		// CC Knockback, Knockup
		if (to.IsAffectedByCrowdControl(EvriViaUnit.CrowdControlType.Knockback)) {
			_crowdControlTimeDict.Remove(EvriViaUnit.CrowdControlType.Knockback);
			to.EndCrowdControl(EvriViaUnit.CrowdControlType.Knockback, true);
		}
		if (to.IsAffectedByCrowdControl(EvriViaUnit.CrowdControlType.Knockup)) {
			_crowdControlTimeDict.Remove(EvriViaUnit.CrowdControlType.Knockup);
			to.EndCrowdControl(EvriViaUnit.CrowdControlType.Knockup, true);
		}
		
		// Stop unit action
		to.Stop(false);
		
		// Begin
		to.StartCrowdControl(cc);
	
		// Register cc to manager
		_ApplyCCTime(cc, airborneDuration, true);
		
		// Animation
		if (layBack) {
			to.animator.PlayKnockBackAnimation(airborneFlightTime);
		} else {
			to.animator.PlayIdleAnimation();
		}
		
		// Make airborne
		if (!to.ignoresMovementObstruction && !to.isInvincible) {
			Vector3 aPos = posFrom;
			Vector3 zPos = targetPos;
			
			// Worked example: starting at y 0, landing at y 2, with height 3, the midpoint is at y
			// 1 and adds 3-(0-2)=5, so the apex is at y 6.
			Vector3 apexPos = (aPos + zPos) * 0.5f + Vector3.up * (airborneHeight - (aPos.y - zPos.y));
			
			GoTweenConfig config = null;
			
			GoTween tweenX = null;
			GoTween tweenZ = null;
			
			// X and Z tween linearly over the whole flight, and only on axes that change. Y rises
			// with BackOut and falls with BackIn, each taking half the flight; with no horizontal
			// change those steps tween the full position instead.
			if (aPos.x != zPos.x) {
				config = new GoTweenConfig();
				config.vector3XProp("position", zPos.x);
				config.setEaseType(GoEaseType.Linear);
				
				tweenX = new GoTween(to.cachedTransform, airborneFlightTime, config);
			}
			
			if (aPos.z != zPos.z) {
				config = new GoTweenConfig();
				config.vector3ZProp("position", zPos.z);
				config.setEaseType(GoEaseType.Linear);
				
				tweenZ = new GoTween(to.cachedTransform, airborneFlightTime, config);
			}
			
			GoTweenChain chainY = new GoTweenChain();
			
			// Rise to apex
			config = new GoTweenConfig();
			if (aPos.x == zPos.x && aPos.z == zPos.z) {
				config.vector3Prop("position", apexPos);
			} else {
				config.vector3YProp("position", apexPos.y);
			}
			config.setEaseType(GoEaseType.BackOut);
			chainY.append(new GoTween(to.cachedTransform, airborneFlightTime * 0.5f, config));
			
			// Land
			config = new GoTweenConfig();
			if (aPos.x == zPos.x && aPos.z == zPos.z) {
				config.vector3Prop("position", zPos);
			} else {
				config.vector3YProp("position", zPos.y);
			}
			config.setEaseType(GoEaseType.BackIn);
			config.onComplete(delegate(AbstractGoTween tw) {
			});
			chainY.append(new GoTween(to.cachedTransform, airborneFlightTime * 0.5f, config));
			
			
			// All parts start at time 0 in one flow; when it finishes, _StopTween clears _tween.
			GoTweenFlow flow = new GoTweenFlow();
			
			if (tweenX != null) {
				flow.insert(0, tweenX);
			}
			if (tweenZ != null) {
				flow.insert(0, tweenZ);
			}
			flow.insert(0, chainY);
			
			flow.setOnCompleteHandler(delegate(AbstractGoTween tw) {
				_StopTween();
			});
			
			flow.play();
			
			_tween = flow;
			
			// The flow is also handed to a GoTweenStop component, which is looked up here or added
			// to the unit's GameObject.
			GoTweenStop ts = GetComponent<GoTweenStop>();
			if (ts == null) {
				ts = to.cachedGameObject.AddComponent<GoTweenStop>();
			}
			ts.isEvriViaMode = true;
			ts.Init();
			ts.gto = _tween;
		}
	}
													   
	/// <summary>
	/// Only a running tween is removed from Go. In that case, a unit cut off mid-fall below y 0.05
	/// is raised to 0.05.
	/// </summary>
	private void _StopTween()
	{
		if (_tween != null) {
			if (_tween.state == GoTweenState.Running) {
				Go.removeTween(_tween);
				
				Vector3 posTo = gameUnit.cachedTransform.position;
				if (posTo.y < 0.05f) { // Fix surface
					posTo.y = 0.05f;
				}
				gameUnit.cachedTransform.position = posTo;
			}
			
			_tween = null;
		}
	}
	
	/// <summary>
	/// A non-positive duration changes nothing. Otherwise the default keeps the larger time (2 s
	/// left with a new 1.5 gives 2), while replace sets the new time outright (1.5).
	/// </summary>
	private void _ApplyCCTime(EvriViaUnit.CrowdControlType cc, float duration, bool replace = false)
	{
		if (duration > 0) {
			float time = 0.0f;
			if (_crowdControlTimeDict.ContainsKey(cc)) {
				time = _crowdControlTimeDict[cc];
			}
			
			if (replace) {
				time = duration;
			} else {
				time = Mathf.Max(time, duration);
			}
			
			_crowdControlTimeDict[cc] = time;
		}
	}
}
