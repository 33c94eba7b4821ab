/*
 * Shows a notice popup with a title, body text, an OK button and an optional second shortcut
 * button. Set fills the labels, shows the right button only when its caption is given, and stores
 * the callbacks that the click methods run before hiding. Hide plays the close sound, so back and
 * both buttons all play it.
 */
using UnityEngine;
using System;

public class EvriViaOpenContents : EvriViaUI {

	public UILabel labelTitle;
	public UILabel labelText;
	public UILabel labelLeftText;
	public UILabel labelRightText;
	public GameObject goLeftBtn;
	public GameObject goRightBtn;

	public UIGrid grid;

	private Action okHandler;
	private Action shortcutHandler;

	public override void Back ()
	{
		base.Back ();
		Hide ();
	}

	public override void Hide ()
	{
		base.Hide ();
		SoundManager.PlaySFX( "WindowClose");
	}

	public void Set(string title, string text, string okText, Action okHandler = null, string enterText = null, Action shortcutHandler = null)
	{
		labelTitle.text = title;
		labelText.text = text;
		labelLeftText.text = okText;
		goRightBtn.SetActive(enterText != null);
		labelRightText.text = enterText;

		// The grid is laid out again after the right button is toggled, so the remaining buttons
		// are rearranged.
		grid.repositionNow = true;
		grid.Reposition();

		this.okHandler = okHandler;
		this.shortcutHandler = shortcutHandler;
	}

	public void OnClickOk()
	{
		if(okHandler != null){
			okHandler();
		}

		Hide();
	}

	public void OnClickShortcut()
	{
		if(shortcutHandler != null){
			shortcutHandler();
		}

		Hide();
	}
}
