/*
 * Full-screen hero information view with a stats panel and a hero list. Show hides the common top
 * bar, user info, town buttons, hero management list, hero side panel and the scene object named
 * ObjResource, recording which of them were showing, and then InitData resets the stats popup and
 * the list. Hide restores only what Show recorded. Back closes the stats popup first and hides the
 * screen only when no popup is open.
 */
using UnityEngine;

public class EvriViaHeroInformation : EvriViaUI 
{	
	public EvriViaHeroStats heroStats;
	public EvriViaHeroList heroList;

	//Hide()시 각각 UI 숨김을 해제 할 것인지를 체크하기 위한 플래그 변수들
	private bool _isCommonTop = false;
	private bool _isUserInfo = false;
	private bool _isTownMainBtn = false;
	private bool _isHeroSide = false;
	private bool _isHeroManagementList = false;

	private GameObject _goObjResourceTemp = null;
	
	public override void Show()
	{
		base.Show();

		_isCommonTop = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Common_CommonTop);
		_isUserInfo = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Common_UserInfo);
		_isTownMainBtn = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.TownMainBtn);
		_isHeroManagementList = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.HeroManagementList);
		
		EvriViaUI heroSideGameObj = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroSide);
		// The hero side panel is recorded by existence rather than by being active, and is hidden
		// through its own Hide.
		_isHeroSide = heroSideGameObj != null;
		if(_isHeroSide)
		{
			heroSideGameObj.Hide();
		}

		// GameObject.Find returns only active objects, so an ObjResource that is already hidden is
		// left alone and not restored later.
		_goObjResourceTemp = GameObject.Find("ObjResource");
		if(_goObjResourceTemp != null)
		{
			_goObjResourceTemp.SetActive(false);
		}

		this.InitData();
	}

	public override void InitData()
	{
		base.InitData();

		if(this.heroStats != null) 
		{
			this.heroStats.gameObject.SetActive(true);
			// The stats panel is made active but starts with its popup closed.
			this.heroStats.HidePopup();
		}
		
		if(this.heroList != null) 
		{
			this.heroList.gameObject.SetActive(true);
			this.heroList.Init();
		}
	}
	
	public override void Hide()
	{
		base.Hide();
		
		SoundManager.PlaySFX("WindowClose");

		if(_isCommonTop)
		{
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop).gameObject.SetActive(true);
		}

		if(_isUserInfo)
		{
			EvriViaUIManager.Inst.GetUI<EvriViaUserInfoUI>(EvriViaUIManager.Kind.Common_UserInfo).gameObject.SetActive(true);
		}

		if(_isTownMainBtn)
		{
			EvriViaUIManager.Inst.GetUI<EvriViaUI>(EvriViaUIManager.Kind.TownMainBtn).gameObject.SetActive(true);
		}

		if(_isHeroSide)
		{
			// The hero side panel comes back through the manager's Show rather than through
			// SetActive.
			EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroSide, true);
		}
		
		if(_isHeroManagementList)
		{
			EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroManagementList).gameObject.SetActive(true);
		}

		if(_goObjResourceTemp != null)
		{
			_goObjResourceTemp.SetActive(true);
		}
	}
	
	public override void Back()
	{
		base.Back();
		
		// Back first closes an open stats popup; a second Back then hides the screen.
		if(this.heroStats != null && heroStats.isShowingPopup)
		{
			this.heroStats.HidePopup();
		}
		else
		{
			this.Hide();
		}
	}

	/// <summary>
	/// Returns whether the UI was active before hiding it; a missing UI gives false and is left out
	/// of Hide's restore.
	/// </summary>
	private bool _CheckUIActiveAndDisable(EvriViaUIManager.Kind kind)
	{
		bool result = false;
		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(kind);
		if(ui != null)
		{
			result = ui.gameObject.activeSelf;
			ui.gameObject.SetActive(false);
		}
		return result;
	}
}
