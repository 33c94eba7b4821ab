/*
 * Slides the panel along x between -450 and the origin with a BackOut ease. ShowEffect slides it
 * in and HideEffect slides it out, then hides it when the tween completes.
 */
using UnityEngine;

public class EvriViaRaidNew_BossExplanation : EvriViaUI {
	
	//	Set
	public UILabel			labelName;
	public UILabel			labelExplanation;

	//	Element
	private GoTween			_tween;
	private int				_rotationScheduleID;
	private Vector3			_vStartPos = new Vector3(-450f, 0f, 0f);
	private Vector3			_vEndPos = Vector3.zero;

	public int RotationScheduleID
	{
		get
		{
			return _rotationScheduleID;
		}
		
		set
		{
			_rotationScheduleID = value;
		}
	}

	public override void InitData()
	{
		base.InitData();
	}
	
	public void ShowEffect(float duration = 0.3f)
	{
		// Any running tween is destroyed first, so two tweens never move the same object at once.
		if(_tween != null)
		{
			_tween.destroy();
		}
		
		_tween = GlobalFunc.GetInstance().AtoZ(gameObject, _vStartPos, _vEndPos, duration, null, GoEaseType.BackOut);
	}
	
	public void HideEffect()
	{
		// An inactive panel is already hidden, so no slide-out is started.
		if(!gameObject.activeSelf)
			return;
		
		if(_tween != null)
		{
			_tween.destroy();
		}
		

		_tween = GlobalFunc.GetInstance().AtoZ(gameObject, _vEndPos, _vStartPos, 0.3f, delegate(AbstractGoTween complate) {
			Hide();
		}, GoEaseType.BackOut);
	}
}
