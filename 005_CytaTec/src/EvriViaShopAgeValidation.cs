/*
 * Gates the store behind a one-time age agreement. Show skips the popup once the user's record
 * says they agreed, and the toggle state decides which of the two accept buttons is visible.
 * Accept sends the agreement to the server. On a "0" result the local flag becomes "Y", so later
 * Show calls return early without asking again.
 */
using UnityEngine;

public class EvriViaShopAgeValidation : EvriViaUI 
{
	public UIButton acceptButton;
	public UIButton acceptButtonDisable;

	public override void Show()
	{
		// Returning before base.Show leaves the popup hidden and plays no sound.
		if (DataManager.instance.UdUserInfo.IsAgreeStore() == true)
		{
			return;
		}
		
		base.Show();
		
		// The buttons are synced here as well as in OnValueChange, so they match the toggle state
		// the popup opens with.
		var selected = _ToogleSelected();
		if(acceptButton != null)
		{
			acceptButton.gameObject.SetActive(selected);
		}
		if(acceptButtonDisable != null)
		{
			acceptButtonDisable.gameObject.SetActive(!selected);
		}
		
		// Play FX Sound
		SoundManager.PlaySFX("Snd_SE_Open_Popup");
	}

	public override void Hide()
	{
		base.Hide();
	}

	public override void Back()
	{
		this.Hide();
	}

	public void Close()
	{
		// Play FX Sound
		SoundManager.PlaySFX("WindowClose");
		
		Back();
	}

	public void OnValueChange()
	{
		var selected = _ToogleSelected();
		if(acceptButton != null)
		{
			acceptButton.gameObject.SetActive(selected);
		}
		if(acceptButtonDisable != null)
		{
			acceptButtonDisable.gameObject.SetActive(!selected);
		}
	}

	public void Accept()
	{
		// Without a selected toggle no request is sent, and the user only sees the error popup.
		if(_ToogleSelected() == true)
		{
			NetworkManager.AgreeStore(DataManager.instance.UdUserInfo.sNo, (NetworkManager.APIRequest req, NetworkManager.APIResponse res) => {
				var result = res.GetData<NetworkManager.AgreeStoreResult>();
				if(result.Code.Equals("0") == true)
				{
					DataManager.instance.UdUserInfo.isAgreeStore = "Y";

					var info = EvriViaUIPopup.Info.OneButtonDefault;
					info.message = LocalizationManager.GT_Etc("age_validation_success");
					// Both handlers hide this window, so dismissing the success message in either
					// way also closes the age check.
					info.okHandler = info.cancelHandler = 
						(EvriViaUIPopup.Result ok) => {
							Hide();
						};
					
					EvriViaUIManager.Inst.ShowPopup(info);
				}
				else
				{
					// Any code other than "0" leaves isAgreeStore unchanged, so the popup appears
					// again on the next Show.
					NetworkManager.APIError(result.Code, string.Empty, null, null);
				}
			});
		}
		else
		{
			var info = EvriViaUIPopup.Info.OneButtonDefault;
			info.message = LocalizationManager.GT_Etc("age_validation_error");
			
			EvriViaUIManager.Inst.ShowPopup(info);
		}
	}

	private bool _ToogleSelected()
	{
		// True when NGUI reports an active toggle in group 78; any checked toggle in that group
		// counts.
		var toggle = UIToggle.GetActiveToggle(78);
		return toggle != null ? true : false;
	}
}
