/*
 * Links a button press to the skill tooltip. Set caches the skill for the given id and shows or
 * hides this object. Holding the button shows the tooltip at the touch point, and releasing it
 * hides the tooltip.
 */
using UnityEngine;

public class EvriViaUISkillExplainPopUpHandler : MonoBehaviour 
{
	public GameObject button;

	public EvriViaUISkillExplainPopUp popUp;
	
	public int id;
	public int skillLv;
	
	private EvriViaSkill skill;

	
	#region unity
	void Start () 
	{
		if(button == null)
		{
			button = gameObject;
		}

		// A press handler that is already on the button is kept.
		if(UIEventListener.Get(button).onPress == null)
		{
			UIEventListener.Get(button).onPress = (go, press)=>
			{
				_OnSkillExplainPress(press);
			};
		}
	}
	#endregion unity

	#region myMethod
	public void Set(int id, int skillLv = 1)
	{
		this.id = id;
		this.skillLv = skillLv;

		if(id == 0)
		{
			gameObject.SetActive(false);
			return;
		}

		// The found skill is cached for the press handler. An id of 0, or one missing from
		// Global.skillTriggerData, hides this object.
		if(Global.skillTriggerData.TryGetValue(id, out skill))
		{
			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}


	private void _OnSkillExplainPress(bool isPress)
	{
		if(popUp != null && gameObject.activeSelf)
		{
			if(isPress)
			{
				Vector2 position = Vector2.zero;
				// With no touches, the position stays at (0, 0).
				if(Input.touchCount > 0)
				{
					position = Input.GetTouch(0).position;
				}

				if(skill != null)
				{
					popUp.Show(skill.GetName(), skill.GetSkillExplanation(skillLv), string.Empty);
					popUp.SetPosition(position, EvriViaUISkillExplainPopUp.Anchor.Auto);
				}
			}
			else
			{
				popUp.Hide();
			}
		}
	}

	#endregion myMethod
}
