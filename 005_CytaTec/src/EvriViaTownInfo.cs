/*
 * Shows a town information window with a tab toggle for each panel in _uiPanel and a row of class
 * toggles that feed the Stat panel. InitData shows the current tab, binds each toggle's click and
 * selects the first class toggle without sound. _toggle and _uiPanel are matched by index, and the
 * TAB values follow that order.
 */
using UnityEngine;

public class EvriViaTownInfo : EvriViaUI
{
	public UIToggle[]		_toggle;
	public EvriViaUI[]		_uiPanel;
	public UIToggle[]		toggleClassBtn;

	private TAB				_nowTab;
	private bool			_isInit;
	private UIToggle selectToggle;

	public enum TAB
	{
		Stat,
		Resource
	}

	public override void InitData()
	{
		base.InitData();
		
		Init ();

		for (int i = 0; i < _toggle.Length; i++)
		{
			UIToggle toggle = _toggle[i];
			// Copying the element into toggle gives each closure its own toggle; assigning onClick
			// replaces any earlier handler, so repeated InitData calls do not stack them.
			UIEventListener.Get(toggle.gameObject).onClick = delegate(GameObject go) 
			{
				OnChangeValue(toggle);
			};
		}

		for (int i = 0; i < toggleClassBtn.Length; i++)
		{
			UIToggle toggle = toggleClassBtn[i];
			UIEventListener.Get(toggle.gameObject).onClick = delegate(GameObject go)
			{
				OnChangeValueClass(toggle);
			};
		}

		//기본 클래스 정보
		OnChangeValueClass(toggleClassBtn[0], false);
	}

	public override void Back()
	{
		// Hide also plays the close sound.
		base.Back();

		Hide();
	}

	public override void Hide()
	{
		base.Hide();
		SoundManager.PlaySFX("WindowClose");
	}

	#region - Init -

	void Init()
	{
		InitAddEvent();

		// _nowTab starts at Stat and keeps the last chosen tab across openings.
		ShowTab(_nowTab);
	}

	//이벤트 추가
	void InitAddEvent()
	{
		if (_isInit == true)
			return;

		_isInit = true;
		
		Transform tm = null;

		tm = gameObject.transform.FindChild("Obj_CloseBtn");
		UIEventListener.Get(tm.gameObject).onClick = OnClickClose;
	}

	//탭 보이기
	void ShowTab(TAB tab)
	{
		for (int i = 0; i < _uiPanel.Length; i++)
		{
			if (i == (int)tab)
				continue;

			_uiPanel[i].Hide();
			_toggle[i].value = false;
		}

		_nowTab = tab;
		_toggle[(int)tab].value = true;
		_uiPanel[(int)tab].InitData();
		_uiPanel[(int)tab].Show();
	}
	#endregion

	#region - On Click -

	void OnClickClose(GameObject go)
	{
		Back();
	}

	#endregion

	public void OnChangeValue(UIToggle toggle)
	{
		// An unknown toggle falls back to index 0, the Stat tab.
		int index = 0;
		for (int i = 0; i < _toggle.Length; i++)
		{
			if (_toggle[i] == toggle)
			{
				index = i;
				break;
			}
		}
		SoundManager.PlaySFX("Snd_UI_Button_Click");
		ShowTab((TAB)index);
	}

	void OnChangeValueClass(UIToggle toggle, bool isSfx = true)
	{
		// Reselecting the current toggle does nothing, so the Stat panel is not refreshed either.
		if (selectToggle == toggle)
			return;

		if (selectToggle != null)
		{
			selectToggle.Set(false);
			selectToggle = null;
		}

		toggle.Set(true);

		if (isSfx)
		{
			SoundManager.PlaySFX("Snd_UI_Button_Click");
		}

		// The Stat panel must be an EvriViaTownInfo_Stat, which reads the class index from the
		// toggle's name.
		selectToggle = toggle;
		((EvriViaTownInfo_Stat)_uiPanel[(int)TAB.Stat]).OnChangeValue(toggle);
	}
}
