/*
 * Shows a tooltip-like info popup at a given object, with a title and an optional explanation and
 * comment. The background grows taller for each optional text that is given. The popup is shifted
 * sideways toward the half of the screen away from the pointer or first touch.
 */
using UnityEngine;

public class EvriViaInfoPopup : EvriViaUI
{
	public UILabel			_labelTitle;
	public UILabel			_labelExplan;
	public UILabel			_labelComment;
	public UISprite			_spriteBG;

	public override EvriViaUI.Layer layer	{ get { return EvriViaUI.Layer.Common; } }

	public void ShowUI( GameObject go, string title, string explan = null, string comment = null )
	{
		Show();

		_labelTitle.text = title;
		_labelExplan.text = explan;
		_labelComment.text = comment;

		// Background height starts at 60 and adds each present optional label's height plus 15;
		// e.g. an explanation label 40 high with no comment gives 60 + 55 = 115.
		int bgH = 60;
		if(explan != null)
			bgH += _labelExplan.height+15;
		if(comment != null)
			bgH += _labelComment.height+15;

		_spriteBG.height = bgH;

		// Placement starts at the target object's world position, and the offsets below are added
		// to localPosition on top of it.
		gameObject.transform.position = go.transform.position;

		Vector3	mousePos = Input.mousePosition;
		// When any touch exists, the first touch replaces the mouse position.
		if (Input.touchCount > 0)
		{
			mousePos = (Vector3)Input.GetTouch(0).position;
		}

		// The screen midpoint picks the side. With the pointer right of centre the popup moves
		// left by half its background width plus 160; otherwise it moves right by the same amount.
		float halfWidth = Screen.width/2f;
		float halfHeight = Screen.height/2f;

		//  일단 조언 알림 창 느낌표만 되기 때문에 스프라이트 사이즈로 넘지 않도록 한다.
		if (halfWidth < mousePos.x)
			gameObject.transform.localPosition +=  Vector3.left*_spriteBG.width*0.5f +  Vector3.left*160f;
		else
			gameObject.transform.localPosition +=  Vector3.right*_spriteBG.width*0.5f +  Vector3.right*160f;


		if ( halfHeight > mousePos.y)
			gameObject.transform.localPosition += Vector3.up*_spriteBG.height*0.5f;
		else
			gameObject.transform.localPosition += Vector3.up*_spriteBG.height*0.5f;

		// 가끔 팝업창이 눈에 보임. 뒤에 가도록.
		gameObject.transform.localPosition += Vector3.back*1500;
	}
}
