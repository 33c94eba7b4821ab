/*
 * Hero-management menu that opens other screens through EvriViaUIManager and turns off its own
 * first layer whenever a sub-screen opens; Show turns that layer back on. InitData makes taps on
 * the back background and on the top and bottom strips of the black layer call Back, and picks
 * which of the open/close buttons appears from the user's rank. Hide plays a close sound, marks
 * every unit in UdUnitInfo as checked and then shows the mission-clear screen.
 */
using UnityEngine;
using System.Collections.Generic;


public class EvriViaHeroMgr_UIMenu : EvriViaUI
{
	public override ShowEffect showEff { get { return ShowEffect.FadeScale; } }
	public GameObject _gofirstLayer;

	public GameObject goButtonOpen;
	public GameObject goButtonClose;
	public GameObject buttonHeroDic;

	/// <summary>
	/// Back ends in Hide, so leaving by Back also marks the units as checked and opens the
	/// mission-clear screen.
	/// </summary>
	public override void Back()
	{
		base.Back();
		Hide();
	}

	public override void Hide()
	{
		base.Hide();

		SoundManager.PlaySFX("WindowClose", false, 0f, float.MaxValue, float.MaxValue, Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);

		// Writing to the dictionary while enumerating its Keys would throw, so the keys are copied
		// to a list first and each changed value is stored back under its own key.
		List<long> list = new List<long>(DataManager.instance.UdUnitInfo.Keys);
		for (int i = 0, count = list.Count; i < count; ++i)
		{
			long key = list[i];
			UdUnit value = DataManager.instance.UdUnitInfo[key];
			if (!value.check)
			{
				value.check = true;
				DataManager.instance.UdUnitInfo[key] = value;
			}
		}

		// This runs on every Hide, not only when a unit changed.
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionClear);
	}

	public override void Show()
	{
		base.Show();
		ActiveBlackLayer();
	}

	public override void InitData()
	{
		base.InitData();

		UIEventListener.Get (gameObject.transform.FindChild ("Sprite_BackBG").gameObject).onClick = (GameObject go) => { Back(); };
		UIEventListener.Get (gameObject.transform.FindChild ("BlackLayer/Sprite_Top").gameObject).onClick = (GameObject go) => { Back(); };
		UIEventListener.Get (gameObject.transform.FindChild ("BlackLayer/Sprite_Bot").gameObject).onClick = (GameObject go) => { Back(); };

		// The threshold is inclusive: rank 4 shows goButtonClose, and rank 5 or more shows
		// goButtonOpen.
		bool rank5 = DataManager.instance.UdUserInfo.userRank >= 5;
		goButtonOpen.SetActive(rank5);
		goButtonClose.SetActive(!rank5);

		// The hero-dictionary button is hidden whenever it is assigned, even though
		// OnBtnEventHeroDic can still open that screen.
		if(buttonHeroDic != null)
			buttonHeroDic.SetActive(false);
	}

	/// <summary>
	/// Sub-screen buttons pass false after opening their screen; Show passes the default true.
	/// </summary>
	public void ActiveBlackLayer(bool isActive = true)
	{
		_gofirstLayer.SetActive(isActive);
	}

	/// <summary>
	/// 요정 관리 리스트
	/// </summary>
	public void OnBtnUnitList()
	{
		SoundManager.PlaySFX("Snd_UI_Button_Click");

		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroManagementList);
		ActiveBlackLayer(false);
	}

	/// <summary>
	/// 장비 관리
	/// </summary>
	public void OnBtnWear()
	{
		SoundManager.PlaySFX("Snd_UI_Button_Click");

		EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_EquipItem);
		ActiveBlackLayer(false);
	}

	/// <summary>
	/// 스킬 강화
	/// </summary>
	public void OnBtnSkillUpgrade()
	{
		SoundManager.PlaySFX("Snd_UI_Button_Click");

		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroSkill);
		ActiveBlackLayer(false);
	}

	/// <summary>
	/// 각성
	/// </summary>
	public void OnBtnBreakthrough()
	{
		SoundManager.PlaySFX("Snd_UI_Button_Click");

		EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroUpgrade);
		ActiveBlackLayer(false);
	}

	/// <summary>
	/// 진화
	/// </summary>
	public void OnBtnEvolution()
	{
		SoundManager.PlaySFX("Snd_UI_Button_Click");

		// Evolution opens no screen: it shows the "undeveloped" popup and leaves the first layer
		// on.
		EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("undeveloped"));
	}


	/// <summary>
	/// The cast assumes this kind always yields an EvriViaPartyManagementUI; a different type would
	/// throw here.
	/// </summary>
	public void On_BtnEvent_PartyEdit()
	{
		SoundManager.PlaySFX("Click");

		EvriViaPartyManagementUI ui = (EvriViaPartyManagementUI)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.PartyManager_PartyManagerEdit);
		// A null result only skips Set; the layer is turned off either way.
		if (ui != null)
			ui.Set(1);
		ActiveBlackLayer(false);
	}

	public void OnBtnEvnetUnitEnchant()
	{
		SoundManager.PlaySFX("Click");

		EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroEnhanced);
		ActiveBlackLayer(false);
	}

	public void OnBtnEventUnitSell()
	{
		SoundManager.PlaySFX("Click");

		EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroSell);
		ActiveBlackLayer(false);
	}

	public void OnBtnEventHeroDic()
	{
		SoundManager.PlaySFX("Click");

		EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroDic_HeroInformation);
		ActiveBlackLayer(false);
	}
}
