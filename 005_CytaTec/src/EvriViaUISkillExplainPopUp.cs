/*
 * Runs a skill tooltip. Show activates the object and fills its name, explanation and comment
 * labels through Set, and Hide deactivates it. SetPosition turns a screen point into local
 * coordinates and shifts the tooltip by half its size according to the anchor.
 */
using UnityEngine;

public class EvriViaUISkillExplainPopUp : MonoBehaviour 
{
	public enum Anchor
	{
		Auto,
		Left,
		Center,
		Right,
		TopLeft,
		TopCenter,
		TopRight,
		BottomLeft,
		BottomCenter,
		BottomRight,
	}

	public UILabel name;
	public UILabel explain;
	public UILabel comment;

	#region myMethod

	public void Show(string name, string explain, string comment = "")
	{
		gameObject.SetActive(true);

		Set(name, explain, comment);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Set(string name, string explain, string comment = "")
	{
		// Labels that are not assigned are skipped.
		if(this.name != null)
		{
			this.name.text = name;
		}
		
		if(this.explain != null)
		{
			this.explain.text = explain;;
		}
		
		if(this.comment != null)
		{
			this.comment.text = comment;
		}
	}

	/// <summary>
	/// screen position 설정함.
	/// grid으로 부터 숫자 차이를 보정함.
	/// </summary>
	public void SetPosition(Vector3 position, Anchor anchor = Anchor.Auto)
	{
		// Converts a screen point to local units by subtracting the screen center and dividing by
		// width/1280, then shifts by half the size according to the anchor. For example, width
		// 1920, height 1080 and point (1600, 900) give (426.7, 240); Auto sees both values
		// positive and adds (-200, -101). Center leaves both offsets at zero.
		Vector3 size = new Vector3(400f, 202f);
		Vector3 addPos = Vector3.zero;
		Vector3 center = new Vector3(ResolutionManager.width, ResolutionManager.height) * 0.5f;
		float grid = (float) ResolutionManager.width / 1280f;

		transform.localPosition = (position - center) / grid;

		switch(anchor)
		{
		case Anchor.Auto:
			if(transform.localPosition.x > 0f)
			{
				addPos.x = size.x * -0.5f;
			}
			else
			{
				addPos.x = size.x * 0.5f;
			}
			break;
		case Anchor.Left:
		case Anchor.TopLeft:
		case Anchor.BottomLeft:
			addPos.x = size.x * 0.5f;
			break;
		case Anchor.Right:
		case Anchor.TopRight:
		case Anchor.BottomRight:
			addPos.x = size.x * -0.5f;
			break;
		}

		switch(anchor)
		{
		case Anchor.Auto:
			if(transform.localPosition.y > 0f)
			{
				addPos.y = size.y * -0.5f;
			}
			else
			{
				addPos.y = size.y * 0.5f;
			}
			break;
		case Anchor.BottomLeft:
		case Anchor.BottomCenter:
		case Anchor.BottomRight:
			addPos.y = size.y * 0.5f;
			break;
		case Anchor.TopLeft:
		case Anchor.TopCenter:
		case Anchor.TopRight:
			addPos.y = size.y * -0.5f;
			break;
		}

		transform.localPosition += addPos;
	}
	#endregion myMethod
}
