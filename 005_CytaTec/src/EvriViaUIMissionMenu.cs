/*
 * Lets the player choose between the general and period mission screens. Show dims the background
 * and lights each category's new marker when Global holds new tabs for it. InitData wires the two
 * black-layer strips and the back background to Back, which hides the menu and then opens the
 * mission-cleared window.
 */
using UnityEngine;

public class EvriViaUIMissionMenu : EvriViaUI {
	
	public GameObject _gofirstLayer;

	public override EvriViaUI.ShowEffect showEff
	{
		get { return ShowEffect.FadeScale; }
	}

	public GameObject generalNew;
	public GameObject periodNew;

	public override void Back ()
	{
		base.Back ();
		Hide ();
		SoundManager.PlaySFX ("WindowClose");
		EvriViaUIManager.Inst.Show( EvriViaUIManager.Kind.Mission_MissionClear );
	}

	public override void Show ()
	{
		base.Show ();

		ActiveBlackLayer(true);

		generalNew.SetActive(Global.newGenerlaMission.Count > 0);
		periodNew.SetActive(Global.newPeriodMission.Count > 0);
	}
	public override void Hide ()
	{
		base.Hide ();
	}
	public override void InitData ()
	{
		base.InitData ();

		Transform t = null;
		
		// These child paths must exist, because the click handler is attached to whatever
		// FindChild returns.
		t = this.gameObject.transform.FindChild("BlackLayer/Sprite_Top");
		UIEventListener.Get(t.gameObject).onClick = delegate (GameObject go) 
		{
			Back();
		};
		
		t = this.gameObject.transform.FindChild("BlackLayer/Sprite_Bot");
		UIEventListener.Get(t.gameObject).onClick = delegate (GameObject go) 
		{
			Back();
		};
		
		t = this.gameObject.transform.FindChild("Sprite_BackBG");
		UIEventListener.Get(t.gameObject).onClick = delegate (GameObject go) 
		{
			Back();
		};
	}

	public void ActiveBlackLayer(bool isActive = true)
	{
		if(isActive) _gofirstLayer.SetActive(true);
		else _gofirstLayer.SetActive(false);
	}

	public void OpenMissionGeneral()
	{
		SoundManager.PlaySFX ("Click");

		// The menu hides before the mission UI opens, and ChangeState then selects the general
		// list.
		Hide();

		EvriViaUIMission ui = (EvriViaUIMission)EvriViaUIManager.Inst.Show( EvriViaUIManager.Kind.Mission );
		ui.ChangeState(EvriViaUIMission.State.General);
	}

	public void OpenMissionPeriod()
	{
		SoundManager.PlaySFX ("Click");

		Hide();

		EvriViaUIMission ui = (EvriViaUIMission)EvriViaUIManager.Inst.Show( EvriViaUIManager.Kind.Mission );
		ui.ChangeState(EvriViaUIMission.State.Period);
	}

	public void OnCloseButton()
	{
		Back();
	}
}
