/*
 * Ticket confirmation popup that shows the count as "x<n>" and runs the handler stored by Set when
 * confirmed. Hiding by any path clears that handler.
 */
using UnityEngine;
using System;

public class EvriViaTicketPopUp : EvriViaUI
{
	public UILabel labelTicketCnt;

	private Action _handler;

	public void Set(Action handler)
	{
		_handler = handler;
	}

	public void Init(int ticketCnt)
	{
		labelTicketCnt.text = string.Format("x{0}", ticketCnt);
	}

	public void OnClick()
	{
		if (_handler != null)
			_handler();

		Hide();
	}

	public override void Back ()
	{
		base.Back ();
		Hide();
	}

	public override void Hide()
	{
		base.Hide();
		
		_handler = null;

		SoundManager.PlaySFX("WindowClose", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3));
	}
}
