/*
 * Runs the achievement window: opening it turns off the main camera and closing it turns the
 * camera back on. InitData places the character, binds the close button and opens the achievement
 * panel.
 */
using UnityEngine;

public partial class Quest : EvriViaUI
{
	public EvriViaUI _uiAchievement;
	public UILabel _labelTitle;
	public UILabel _labelTab;

	private Camera _mainCamera;
	private Vector3 _vPosStart = new Vector3(-896, -51, 0);
	private Vector3 _vPosEnd = new Vector3(-405, -51, 0);

	void Localization()
	{
		_labelTitle.text			= LocalizationManager.GT_Etc("achievements");
		_labelTab.text				= LocalizationManager.GT_Etc("achievements");
	}

	public override void Show()
	{
		base.Show();

		// The camera is kept so Hide can re-enable the same one, which means Hide needs Show to
		// have run first.
		_mainCamera = Camera.main;
		_mainCamera.enabled = false;
	}

	public override void Hide ()
	{
		base.Hide();

		_mainCamera.enabled = true;
	}

	public override void Back()
	{
		base.Back();

		Hide();
	}

	public override void InitData()
	{
		base.InitData();

		Transform tm = null;

		// 오네상.		
		tm = gameObject.transform.FindChild("Obj_Chara/Obj_Onesang");
		tm.localPosition = _vPosStart;
		// The character is set at the start point, then localPositionTo is given 0.5f and the end
		// point.
		tm.localPositionTo(0.5f, _vPosEnd);

		// 탭영역
		tm = gameObject.transform.FindChild("Obj_Tab/Obj_CloseBtn");
		UIEventListener.Get(tm.gameObject).onClick = OnClickCloseBtn;

		_uiAchievement.InitData();
		_uiAchievement.Show();
	}

	void OnClickCloseBtn(GameObject go)
	{
		// The close button only hides the window and does not call Back.
		Hide();
	}
}
