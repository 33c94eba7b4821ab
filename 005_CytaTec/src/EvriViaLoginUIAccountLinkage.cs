/*
 * Shows a popup for linking the signed-in account to an external sign-in provider. Show moves the
 * panel to a fixed depth and calls Refresh, which resets the provider buttons and then marks the
 * one matching EvriViaLoginManager.loginType as already linked. Each button handler passes a
 * provider tag to _OnBtnAccount. If the login screen is showing, that call goes to the login
 * screen. Otherwise it starts the mapping, first asking for confirmation when a previous provider
 * name exists. A successful mapping calls Refresh again.
 */
using UnityEngine;

public class EvriViaLoginUIAccountLinkage : EvriViaUI
{
	public UIGrid grid;

	public UIButton facebookButton;

	public UIButton googleButton;

	public UIButton twitterButton;

	public UIButton gameCenterButton;

	public override void Show()
	{
		base.Show();
		SoundManager.PlaySFX("Snd_SE_Open_Popup");
		Vector3 pos = base.transform.localPosition;
		// The fixed z of -1400 is written on every Show, replacing whatever z the panel had
		// before.
		pos.z = -1400.0f;
		base.transform.localPosition = pos;
		Refresh();
	}

	public void Refresh()
	{
		// The Game Center entry is always hidden and Google always shown. The grid is repositioned
		// right after these visibility changes so its layout matches the buttons that are now
		// shown.
		gameCenterButton.gameObject.SetActive(false);
		googleButton.gameObject.SetActive(true);
		grid.Reposition();

		// All buttons are re-enabled and given their default captions before the mapped check
		// runs. Without this, a button disabled on an earlier Refresh would stay disabled after
		// the linked provider changes.
		facebookButton.isEnabled = true;
		googleButton.isEnabled = true;
		twitterButton.isEnabled = true;
		gameCenterButton.isEnabled = true;

		UILabel facebookLabel = facebookButton.GetComponentInChildren<UILabel>();
		if (facebookLabel != null)
		{
			facebookLabel.text = "Sign in with Facebook";
		}

		UILabel googleLabel = googleButton.GetComponentInChildren<UILabel>();
		if (googleLabel != null)
		{
			googleLabel.text = "Sign in with Google";
		}

		UILabel twitterLabel = twitterButton.GetComponentInChildren<UILabel>();
		if (twitterLabel != null)
		{
			twitterLabel.text = "Sign in with Twitter";
		}

		UILabel gameCenterLabel = gameCenterButton.GetComponentInChildren<UILabel>();
		if (gameCenterLabel != null)
		{
			gameCenterLabel.text = "Sign in with Game Center";
		}

		// Only the button whose tag equals loginType is disabled and relabelled. A value that
		// matches no case leaves every button enabled.
		if (Global.LoginCheck && !string.IsNullOrEmpty(EvriViaLoginManager.loginType))
		{
			switch (EvriViaLoginManager.loginType)
			{
				case "FACEBOOK":
					facebookButton.isEnabled = false;
					if (facebookLabel != null)
					{
						facebookLabel.text = LocalizationManager.GT_Etc("login_idp_mapped");
					}
					break;
				case "GOOGLE":
					googleButton.isEnabled = false;
					if (googleLabel != null)
					{
						googleLabel.text = LocalizationManager.GT_Etc("login_idp_mapped");
					}
					break;
				case "TWITTER":
					twitterButton.isEnabled = false;
					if (twitterLabel != null)
					{
						twitterLabel.text = LocalizationManager.GT_Etc("login_idp_mapped");
					}
					break;
				case "GAMECENTER":
					gameCenterButton.isEnabled = false;
					if (gameCenterLabel != null)
					{
						gameCenterLabel.text = LocalizationManager.GT_Etc("login_idp_mapped");
					}
					break;
			}
		}
	}

	public override void Back()
	{
		Hide();
	}

	#region OnButtonClick
	public void OnBtnGameCenter()
	{
		SoundManager.PlaySFX("Click");
		_OnBtnAccount("GAMECENTER");
	}

	public void OnBtnGoogle()
	{ 
		SoundManager.PlaySFX("Click");
		_OnBtnAccount("GOOGLE");
	}

	public void OnBtnFacebook()
	{
		SoundManager.PlaySFX("Click");
		_OnBtnAccount("FACEBOOK");
	}

	public void OnBtnTwitter()
	{
		SoundManager.PlaySFX("Click");
		_OnBtnAccount("TWITTER");
	}
	#endregion

	private void _OnBtnAccount(string loginType)
	{
		EvriViaLoginUI login = EvriViaUIManager.Inst.GetUI<EvriViaLoginUI>(EvriViaUIManager.Kind.Login);
		// While the login screen is open, linking is handed to it and the confirmation flow below
		// is skipped.
		if (login != null && login.isShowing)
		{
			login.OnAccountLinkageLogin(loginType);
		}
		else
		{
			string prevIDPName = EvriViaLoginManager.GetIDPName(EvriViaLoginManager.loginType);
			string newIDPName = EvriViaLoginManager.GetIDPName(loginType);

			if (Global.useDebugLog)
				Debug.Log(string.Format("RENRELIA IDP - prev : {0}, new : {1}", prevIDPName, newIDPName));

			// Confirmation is asked only when the current loginType resolves to a provider name.
			// The message is formatted with the previous name first and the new name second.
			if (string.IsNullOrEmpty(prevIDPName) == false)
			{
				EvriViaUIPopup.Info popupInfo = EvriViaUIPopup.Info.TwoButtonDefault;
				popupInfo.title = LocalizationManager.GT_Etc("login_idp_caution");
				popupInfo.message = string.Format(LocalizationManager.GT_Etc("login_idp_connection_text"), prevIDPName, newIDPName);
				popupInfo.okTitle = LocalizationManager.GT_Etc("login_idp_do_connect");
				popupInfo.cancelTitle = LocalizationManager.GT_Etc("Cancel");
				// OK and cancel share one delegate, which tells them apart by obj.result and maps
				// only when it is true.
				popupInfo.okHandler = popupInfo.cancelHandler = delegate(EvriViaUIPopup.Result obj)
				{
					if (obj.result == true)
					{
						_RENRELIAAccountMapping(loginType);
					}
				};
				EvriViaUIManager.Inst.ShowPopup(popupInfo);
			}
			else
			{
				if (Global.useDebugLog)
					Debug.Log("No prev IDP found. Start mapping...");

				_RENRELIAAccountMapping(loginType);
			}
		}
	}

	private void _RENRELIAAccountMapping(string loginType)
	{
		// On success Refresh is run again so the buttons reflect loginType. On failure a popup
		// appears only for a non-empty message; otherwise the failure is silent.
		EvriViaLoginManager.RENRELIAAccountMapping(loginType, false, (flag, errorMsg) =>
			{
				if (flag == true)
				{
					// successed, refresh account tool menu list
					Refresh();
				}
				else
				{
					// failed, if has error message need to show
					if (string.IsNullOrEmpty(errorMsg) == false)
					{
						EvriViaUIManager.Inst.ShowPopup(errorMsg);
					}
				}
			});
	}

	/// <summary>
	/// Unlike Back, Close also plays the window-close sound.
	/// </summary>
	public void Close()
	{
		SoundManager.PlaySFX("WindowClose");
		Hide();
	}
}
