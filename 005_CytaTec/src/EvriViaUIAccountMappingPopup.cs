/*
 * Lets the player choose between the current account and a previous one for an identity-provider
 * link. Refresh writes a message naming the provider and both accounts. Overwrite asks for
 * confirmation and then calls RENRELIAAccountMapping for the current mapping type. LoadPrevSNo
 * asks, loads the previous member number and, once the player accepts, reloads the Main scene. All
 * three read the prev* properties, so these must be set first.
 */
using UnityEngine;

using System;


using System.Security.Cryptography;

public class EvriViaUIAccountMappingPopup : EvriViaUI
{
	public UILabel msgLabel;



	public string prevMemberNo { get; set; }
	public string prevNickname { get; set; }
	public int prevUserRank { get; set; }

	public Action<bool,string> mappingHandler {	get; set;}
	//==============================================================================


	public override void Show ()
	{
		base.Show ();

		// Local z is forced to -1400 each time the popup opens, whatever position the base Show
		// left.
		SoundManager.PlaySFX("Snd_SE_Open_Popup", false, 0, float.MaxValue, float.MaxValue, new Vector3(), null, SoundDuckingSetting.DoNotDuck, 0f, 1f );
		Vector3 localPos = transform.localPosition;
		localPos.z = -1400;
		transform.localPosition = localPos;
	}

	/// <summary>
	/// Back only hides; it reports nothing through mappingHandler.
	/// </summary>
	public override void Back ()
	{
		Hide();
	}

	public void Refresh()
	{
		string idp = EvriViaLoginManager.GetIDPName(EvriViaLoginManager.mappingType);

		// Accounts are shown as "(nickname,RankN)"; e.g. a nickname Ace at rank 12 becomes
		// (Ace,Rank12).
		string sno_prev = string.Format("({0},Rank{1})", prevNickname,prevUserRank);
		string sno_curr = string.Format("({0},Rank{1})", DataManager.instance.UdUserInfo.nickname,DataManager.instance.UdUserInfo.userRank);

		string msg = string.Empty;

		// A guest login gets the message naming both accounts; any other or empty login type gets
		// the variant naming only the previous one.
		if(!string.IsNullOrEmpty(EvriViaLoginManager.loginType) && EvriViaLoginManager.loginType.Equals("GUEST")) {
			msg = string.Format(LocalizationManager.GT_Etc("login_idp_overwrite"), idp, sno_prev, sno_curr );
		} else {
			msg = string.Format(LocalizationManager.GT_Etc("login_idp_overwrite2"), idp, sno_prev);
		}
		msgLabel.text = msg;
	}

	//==============================================================================
	public void Overwrite()
	{
		SoundManager.PlaySFX("Click", false, 0, float.MaxValue, float.MaxValue, new Vector3(), null, SoundDuckingSetting.DoNotDuck, 0f, 1f );

		string sno_prev = string.Format("({0},Rank{1})", prevNickname, prevUserRank);
		string sno_curr = string.Format("({0},Rank{1})", DataManager.instance.UdUserInfo.nickname, DataManager.instance.UdUserInfo.userRank);

		EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;
		info.message = string.Format(LocalizationManager.GT_Etc("login_idp_save_confirm"),sno_curr,sno_prev);
		// One delegate serves both buttons and acts only when result is true, so choosing No just
		// closes the confirmation.
		info.okHandler = info.cancelHandler = delegate( EvriViaUIPopup.Result popupRes ) {
			if ( popupRes.result ) {


				// The popup closes only on success, but mappingHandler receives both outcomes
				// along with the error message.
				EvriViaLoginManager.RENRELIAAccountMapping( EvriViaLoginManager.mappingType, true, delegate(bool flag,string errorMsg) {
					if(flag) { Hide (); }

					if(mappingHandler != null ) { mappingHandler(flag,errorMsg); }
				});

			}
			else {
			}
		};
		EvriViaUIManager.Inst.ShowPopup( info );
	}


	public void LoadPrevSNo()
	{
		SoundManager.PlaySFX("Click", false, 0, float.MaxValue, float.MaxValue, new Vector3(), null, SoundDuckingSetting.DoNotDuck, 0f, 1f );

		string prevMember = string.Format("({0},Rank{1})", prevNickname,prevUserRank);
		string currMemeber = string.Format("({0},Rank{1})", DataManager.instance.UdUserInfo.nickname,DataManager.instance.UdUserInfo.userRank);

		EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;
		if(!string.IsNullOrEmpty(EvriViaLoginManager.loginType) && EvriViaLoginManager.loginType.Equals("GUEST"))  {	// 게스트일때
			info.message = string.Format(LocalizationManager.GT_Etc("login_idp_load_confirm"), prevMember, currMemeber);
		} else {																		// 그 이외에는 리셋하지 않기로
			info.message = string.Format(LocalizationManager.GT_Etc("login_idp_load_confirm2"),prevMember);
		}
		// As in Overwrite, one delegate handles both buttons, and only a true result starts the
		// switch.
		info.okHandler = info.cancelHandler = delegate(EvriViaUIPopup.Result popupRes) {
			if ( popupRes.result ) {

				// 지금까지 로그인 된 계정을 해제하고 (게스트는 계정 자체를 삭제한다)
				// 타이틀로 가서 로그인 처럼 하여 세션아이디를 입력해 넣고 회원 정보를 다시 불러온다.

				EvriViaChatManager.Cleanup ();
				// Chat cleanup and the reset of both global check flags happen as soon as the
				// player confirms, before the previous account starts loading.
				Global.LoginCheck = false;
				Global.RisemaraCheck = false;

				EvriViaLoginManager.RENRELIAAccountMapping_LoadPrevSno(prevMemberNo, delegate() {
					// 이전 계정으로 연동하기 전에 해당 계정을 로딩할 것이냐고 물어본다. 로딩하는 것을 선택하면 로딩하고 아니라면 로그인 전으로...

					EvriViaUIPopup.Info inf = EvriViaUIPopup.Info.OneButtonDefault;
					inf.message = string.Format(LocalizationManager.GT_Etc("login_idp_overwrite_confirm"),prevMember);
					inf.okHandler = inf.cancelHandler = delegate(EvriViaUIPopup.Result popupRes2) {
						if ( popupRes2.result ) {
							// Before Main is loaded, the UI manager is set to keep its UI and to
							// stop dismissing popups.
							EvriViaUIManager.Inst.dismissPopup = false;
							EvriViaUIManager.Inst.MakeUIPersistent();

							UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
						}
					};
					// Open popups are cleared first so that the one-button notice is the only one
					// shown.
					EvriViaUIManager.Inst.DismissAllPopups ();
					EvriViaUIManager.Inst.ShowPopup( inf );

					//	SendMessage 오류가 나서 더이상 못 찾아 들어가게 한다.
					EvriViaUIManager.Inst.dismissPopup = true;
				});
			}
			else {
			}
		};
		EvriViaUIManager.Inst.ShowPopup( info );
	}

}
