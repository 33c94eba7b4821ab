/*
 * A stepper widget: plus and minus buttons move an integer by one within a range, show it on a
 * label and report each change to a callback. Init sets the range and callback, shows the minimum
 * and hooks the buttons. SetValue only updates the stored value and the label without calling
 * back, so owners can re-sync it from inside their callback without looping.
 */
using UnityEngine;
using System;

public class EvriViaHeroStatsRegulator : MonoBehaviour
{

	

	#region SELF VARIABLES
	public UIButton				buttonIncrease;
	public UIButton				buttonDecrease;
	public UILabel				labelValue;

	private int					_currentValue				= 0;
	
	private int					_min						= 0;
	private int					_max						= 1;
	
	private System.Action<int>	_action						= null;
	#endregion



	#region BASE METHODS
	public void Init(int min, int max, System.Action<int> action)
	{
		_min		= min;
		_max		= max;
		_action		= action;

		// Init shows the minimum without invoking the callback, so the owner must set its own
		// starting value afterwards.
		SetValue(_min);

		if (buttonIncrease != null)
			UIEventListener.Get(buttonIncrease.gameObject).onClick = OnIncrease;
		if (buttonDecrease != null)
			UIEventListener.Get(buttonDecrease.gameObject).onClick = OnDecrease;
	}
	#endregion



	#region SELF METHODS
	public void SetValue(int value)
	{
		// No clamping is done here, so a direct caller can set a value outside the range.
		_currentValue = value;
		if (labelValue != null)
		{
			labelValue.text = value.ToString();
		}
	}

	public void OnIncrease(GameObject go)
	{
		_Add(1);
	}

	public void OnDecrease(GameObject go)
	{
		_Add(-1);
	}

	private void _Add(int value)
	{
		int newValue = _currentValue + value;

		// The step is clamped to the range. For example, at a maximum of 60, pressing plus keeps
		// 60 and fires no callback.
		if (newValue < _min)
		{
			newValue = _min;
		}
		else if (newValue > _max)
		{
			newValue = _max;
		}

		if (newValue != _currentValue)
		{
			SetValue(newValue);
			if (_action != null)
			{
				_action(_currentValue);
			}
		}
	}
	#endregion
}
