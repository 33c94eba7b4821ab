/*
 * Opens a text tooltip once a press has lasted half a second and hides it on release, placed at
 * the first touch or at zero without one.
 */
using UnityEngine;
using System.Collections;

public class EvriViaUIToolTipButton : MonoBehaviour
{
	public GameObject button;
	public string text;

	private EvriViaUIToolTip _toolTip;
	private bool _show = false;

	private void Start()
	{ }

	void _OnPressEvent(bool press)
	{
		if (press && _show == false)
		{
			_show = press;
			Vector2 screen = Vector2.zero;
			if (Input.touchCount > 0)
				screen = Input.GetTouch(0).position;
			StartCoroutine(_ShowToolTip(screen));
		}
		else
		{
			_show = press;
			if (_toolTip != null)
			{
				_toolTip.Hide();
			}
			_toolTip = null;
		}
	}

	private float _delay = 0.5f;
	private IEnumerator _ShowToolTip(Vector3 position)
	{
		yield return new WaitForSeconds(_delay);

		// A release during the delay clears _show, so nothing opens.
		if (_show)
		{
			_toolTip = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.ToolTip).GetComponent<EvriViaUIToolTip>();
			if (_toolTip != null)
			{
				_toolTip.Set(text, position, EvriViaUIToolTip.Anchor.Auto);
			}
		}
	}
}
