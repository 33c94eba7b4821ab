/*
 * Shows an effect object and, 3.5 seconds after a Start request, hides it again and runs the
 * callback given with that request. InitActiveEffect ignores a request for the state already held;
 * for Start it shows the effect and schedules StrengthEnd through Invoke, and for End it calls
 * AllOff.
 */
using UnityEngine;

public class EvriViaStrength_Ani : EvriViaUI {

	public GameObject _effMakeEnd;

	private float _aniLength;
	public float Anilength
	{
		get { return _aniLength; }
		set { _aniLength = value; }
	}

	public float fTime = 3.5f;

	// Use this for initialization
	public override void InitData()
	{
		base.InitData();
		_aniLength = _effMakeEnd.GetComponent<Animation>().clip.length;
	}

	private System.Action _action;
	
	public enum ANI_TYPE 
	{
		Ready,
		Start,
		End,
	};
	private ANI_TYPE _nowType;
	public void AllOff()
	{
		if (_effMakeEnd.activeSelf)
		{
			_effMakeEnd.SetActive(false);
		}
		
		CancelInvoke();
		// Returning to Ready lets the next Start or End pass the same-state check in
		// InitActiveEffect.
		_nowType = ANI_TYPE.Ready;
	}
	
	public void InitActiveEffect(ANI_TYPE type, bool isActive, System.Action action)
	{
		if (_nowType == type)
		{
			return ;
		}
		_nowType = type;
		_action = action;

		switch(type)
		{
			case ANI_TYPE.End:
				AllOff();
				break;
			case ANI_TYPE.Start:
				OutputEffMakeEnd();
				break;
			default:
				Debug.LogError("Error!!!");
				break;
		}
	}

	void OutputEffMakeEnd()
	{
		_effMakeEnd.SetActive(true);
		float lenth = _effMakeEnd.GetComponent<Animation>().clip.length;
		Invoke("StrengthEnd", 3.5f);	
	}

	void StrengthEnd()
	{
		AllOff();
		if (_action != null)
		{
			_action();
		}
	}
}
