/*
 * Drives the main menu panel. Showing it clears any inventory item selection and hides the center
 * panel, while Back and Close just hide it. Each public Menu handler plays a click sound and then
 * opens a UI kind, a short fade message or an in-game web view with a localized title. The
 * tutorial entry asks for confirmation in a popup, shows a fade asynchronously and starts a
 * coroutine that fades to black before switching to the tutorial battle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Pathfinding;

public class EvriViaMenuUI : EvriViaUI
{
    /// <summary>
    /// Selects the fade-and-scale show effect for this panel.
    /// </summary>
    public override ShowEffect showEff
    {
        get { return ShowEffect.FadeScale; }
    }

    public override void Show()
    {
        base.Show();

        // Both lookups are null-checked, so a missing inventory or center panel is simply skipped.
        Inventory ui = EvriViaUIManager.Inst.GetUI<Inventory>(EvriViaUIManager.Kind.Inventory);
        if (ui != null)
        {
            ui.ClearSelectItem();
        }

        EvriViaUI centerUI = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center);
        if (centerUI != null)
        {
            centerUI.Hide();
        }
    }

    public override void InitData()
    {
        base.InitData();

        // Moves the panel to a fixed local depth of -1400 and keeps its x and y.
        Vector3 pos = transform.localPosition;
        pos.z = -1400f;
        transform.localPosition = pos;
    }

    public override void Back()
    {
        Hide();
    }

    public void Close()
    {
        SoundManager.PlaySFX("WindowClose");

        // Routes through Back, so closing and going back end in the same hide.
        Back();
    }

	public void MenuEvent()
	{
		SoundManager.PlaySFX("Click");

        // The URL is assigned on the notice instance after Show returns it.
        EvriViaNoticeWebViewUI ui = (EvriViaNoticeWebViewUI)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Notice);
        if (ui != null)
        {
            ui.url = "http://fansite.example/index.html";
        }
	}

    public void MenuNotification()
    {
		SoundManager.PlaySFX("Click");

        // 공지사항.
        GlobalFunc.ShowRENRELIAWebView("https://game.example/bravery/wv/info/list.html",
                                  LocalizationManager.GT_Etc("menu_notification_webview"));
    }

    public void MenuFriends()
    {
        SoundManager.PlaySFX("Click");

        EvriViaUIManager.Inst.ShowFadePopup(LocalizationManager.GT_Etc("1007"));
    }

    public void MenuTutorial()
    {
        SoundManager.PlaySFX("Click");

		EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1072"), null, (resPopup) =>
		{
			// Only a confirmed popup starts the fade; a declined one does nothing.
			if (resPopup.result == true)
			{
				// 시작한다
				EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.Common_Fade, (ui) =>
				{
					EvriViaUIManager.Inst.HideLoadingIndicator();

					EvriViaUIFade fadeUI = (EvriViaUIFade)ui;
					fadeUI.color = Color.white;

					// The coroutine runs on this menu, so it stops if this component's object is
					// deactivated before it finishes.
					StartCoroutine(_GoTutorial());
				});
			}
		});
    }

    public void MenuUserInfo()
    {
        SoundManager.PlaySFX("Click");

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Option_UserOption);
    }

    public void MenuMail()
    {
        SoundManager.PlaySFX("Click");

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Post);
    }

    public void MenuOption()
    {
        SoundManager.PlaySFX("Click");

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Option);
    }

    public void MenuWalkthrough()
    {
        SoundManager.PlaySFX("Click");

		// 문의하기 웹 페이지는 RENRELIA 페이지이므로 설정된 문의 URL을 사용.
		GlobalFunc.ShowRENRELIAWebView(Global.URL_PRIVILIX_INQUIRY,
                                  LocalizationManager.GT_Etc("menu_walkthrough_webview"));
    }

    public void MenuOfficialPage()
    {
        SoundManager.PlaySFX("Click");

        GlobalFunc.ShowRENRELIAWebView("https://twitter.com/example_official",
                                  LocalizationManager.GT_Etc("menu_officialpage_webview"));
    }

    public void MenuAttention()
    {
        SoundManager.PlaySFX("Click");

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_PopupAttendanceCheck);
    }

    public void MenuGuide()
    {
        SoundManager.PlaySFX("Click");

        GlobalFunc.ShowRENRELIAWebView("http://game.example/bravery/wv/info/detail.html?docid=10067790&page=2",
                                  LocalizationManager.GT_Etc("menu_guide"));
    }

	// 계정연동
	public void MenuAccount()
	{
		SoundManager.PlaySFX("Click");

		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Login_AccountLinkage);
	}


	// 튜토리얼로 이동
	private IEnumerator _GoTutorial()
	{
		EvriViaUIFade fade = EvriViaUIManager.Inst.GetUI<EvriViaUIFade>(EvriViaUIManager.Kind.Common_Fade);
		// Overrides the white set in the show callback, and with delay set to zero the fade begins
		// at once.
		fade.color = Color.black;
		fade.delay = 0.0f;

		fade.Show();

		// Waits for the delay plus the fade's duration so the tutorial battle loads only after the
		// screen is fully black; with delay 0 this is just the duration.
		yield return new WaitForSeconds(fade.delay + fade.duration);

		GlobalFunc.GoTutorialBattle();
	}
}
