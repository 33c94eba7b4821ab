/*
 * Builds a range-indicator component on a new GameObject named "_indicator" from a skill's
 * target-area data. The area kind picks the component class, and some kinds override the sizes.
 * The final sizes are then passed to Set. A positive duration starts a coroutine on the indicator
 * itself, which removes the whole object once enough time has built up.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 사정거리 영역표시기 만들어주기 
/// </summary>
public static class EvriViaAreaIndicatorMaker {

	/// <summary>
	/// Only the skill's targetArea is used; the rest of the attack info is ignored.
	/// </summary>
	public static EvriViaAreaIndicator Make(EvriViaUnit.SkillAttackInfo info, float duration = 0f) {
		return Make( info.targetArea, duration );
	}

	/// 타겟 범위 영역 정보로 인디케이터 오브젝트 만들기 
	public static EvriViaAreaIndicator Make(EvriViaUnit.TargetAreaInfo info, float duration = 0f) {
		GameObject go = new GameObject( "_indicator" );
		
		EvriViaAreaIndicator indicator = null;

		// An area kind not listed below leaves indicator null, so Set is skipped while the empty
		// "_indicator" object still exists.
		switch( info.area ) {
		case EvriViaUnit.TargetAreaInfo.Area.Circle:
			indicator = go.AddComponent<EvriViaCircleIndicator2>();
			
			((EvriViaCircleIndicator2)indicator).showsAxis = true;
			((EvriViaCircleIndicator2)indicator).rotateAxis = true;
			break;
		case EvriViaUnit.TargetAreaInfo.Area.Rectangle:
			indicator = go.AddComponent<EvriViaRectangleIndicator>();
			break;
		case EvriViaUnit.TargetAreaInfo.Area.Single:
			indicator = go.AddComponent<EvriViaCircleIndicator>() as EvriViaCircleIndicator;
			
			((EvriViaCircleIndicator)indicator).type = EvriViaCircleIndicator.Type.Single;
			((EvriViaCircleIndicator)indicator).showsAxis = false;
			
			// Single ignores the sizes it was given and always uses radius 1.25 with no inner
			// radius.
			info.sizeValue1 = 1.25f;
			info.sizeValue2 = 0f;
			break;
		case EvriViaUnit.TargetAreaInfo.Area.Arc:
			indicator = go.AddComponent<EvriViaArcIndicator2>() as EvriViaArcIndicator2;
			break;
		case EvriViaUnit.TargetAreaInfo.Area.All:
			indicator = go.AddComponent<EvriViaCircleIndicator>() as EvriViaCircleIndicator;

			((EvriViaCircleIndicator)indicator).type = EvriViaCircleIndicator.Type.All;
			((EvriViaCircleIndicator)indicator).showsAxis = false;

			// All uses a fixed radius of 80. EvriViaCircleIndicator.GenerateMesh forces the same
			// value again.
			info.sizeValue1 = 80f;
			break;
		}

		if( indicator != null ) {
			// Set receives the sizes after any override above, so for Single it gets 1.25 and 0.
			indicator.Set( info.sizeValue1, info.sizeValue2 );
		}

		if( duration > 0f ) {
			// The coroutine is owned by the indicator, so destroying go ends it too. With a
			// duration of 0 or less, the object lives until the caller removes it.
			indicator.StartCoroutine( _DestroyDelayed( go, duration ) );
		}

		return indicator;
	}

	/// <summary>
	/// Adds one frame's delta per step until the total reaches time. For example, time 2 with
	/// steady 0.5 deltas yields four times and then destroys go.
	/// </summary>
	static IEnumerator _DestroyDelayed(GameObject go, float time) {
		float t = 0f;
		while( t < time ) {
			// Uses the play manager's delta when the controller and play manager both exist, so
			// the lifetime follows that clock; otherwise it uses Unity's frame delta.
			if( EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.playManager != null ) {
				t += EvriViaController.sharedInstance.playManager.deltaTime;
			}
			else {
				t += Time.deltaTime;
			}
			yield return null;
		}
		GameObject.Destroy( go );
	}

}
