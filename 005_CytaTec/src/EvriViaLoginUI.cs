/*
 * Runs the login screen and the whole startup sequence after it. A button press initializes the
 * RENRELIA service, signs in, and checks the app version. It then logs in to the game server,
 * connects to chat, and pulls user data through a chain of API calls in which each success
 * callback starts the next request and each failure shows an error popup. After that it downloads
 * game data tables, compares and downloads asset bundles (possibly playing a prologue scene
 * meanwhile), loads the required bundles, and hands off to EvriViaMain.LoadingEnd. Private
 * counters feed the loading slider, and the flags _downloadingAssetBundles and
 * _loadingAssetBundles keep the coroutines from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BravelyChronicle;
using MiniJSON;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Login panel on the common UI layer; InitData must run before it is shown, because Init resets
/// the game mode, hides the buttons and picks the background.
/// </summary>
public class EvriViaLoginUI : EvriViaUI
{
	/// <summary>
	/// Seconds between slideshow changes in Update; with 4 loaded textures the full cycle repeats
	/// every 30 seconds.
	/// </summary>
	private const float BACK_CHANGE_TIME = 7.5f;
	
	/// <summary>
	/// Static, so the chosen name outlives this instance; Init loads the default image only while
	/// it is null or empty, so a name set earlier stops a later Init from reloading it.
	/// </summary>
	public static string backgroundImage = null;
	
	public UIPanel _panelMain;
	public GameObject objGameStart;
	public GameObject objLogIcon;
	public GameObject objNotice;
	public UITable buttonTable;
	public GameObject objLoading;
	public UISlider loadingSlider;
	public UILabel loadingSliderText;
	public UILabel loadingText;
	public UITexture backGroundTexture;
	public GameObject fireFlake;
	public Camera mainCam;
	
	/// <summary>
	/// Fade-out tween created by Hide; InitData disables it so a fade still running does not keep
	/// lowering the panel alpha after it is set back to 1.
	/// </summary>
	private TweenAlpha _tween;
	
	/// <summary>
	/// Slideshow textures, null until the "UI/LoadingImage" bundle callback fills them; Update only
	/// cycles while this is non-null and non-empty, and _LoadAssetsHandler sets it back to null on
	/// a failed load.
	/// </summary>
	private Texture2D[] _backTexs = null;
	private int _backTexsIdx = 0;
	private float _backTexChangeTime = 0.0f;
	
	/// <summary>
	/// Current/total pairs for the download, save and load phases of game data; _UpdateLoadingBar
	/// weights and sums them into one slider value.
	/// </summary>
	private int _gameDataDownloadCurrent = 0;
	private int _gameDataDownloadTotal;
	private int _gameDataSaveCurrent = 0;
	private int _gameDataSaveTotal;
	private int _gameDataLoadCurrent = 0;
	private int _gameDataLoadTotal;
	
	/// <summary>
	/// Version lists kept between _CheckAssetBundleVersions and _DownloadAssetBundles, because a
	/// retry after a failed download reuses both without asking the server again.
	/// </summary>
	private EvriViaAssetBundleVersionInfo _infoLocal = null;
	private EvriViaAssetBundleVersionInfo _infoServer = null;
	
	/// <summary>
	/// True from the start of _DownloadAssetBundles until _OnDownloadAssetBundlesComplete; the
	/// remaining-time coroutine loops only while it is set, and _StartLoadingResources waits for it
	/// to clear.
	/// </summary>
	private bool _downloadingAssetBundles = false;
	/// <summary>
	/// One-based index of the bundle being downloaded, shown as "current/total"; it starts at 1 and
	/// is capped at the total so the final success does not read 6/5.
	/// </summary>
	private int _downloadAbsCurrent = 0;
	private int _downloadAbsTotal = 0;
	/// <summary>
	/// Estimated seconds left; -1 means no estimate yet, and the progress text then leaves out the
	/// time.
	/// </summary>
	private double _downloadAbsLeftTimeSec = -1.0d;
	/// <summary>
	/// Names still to download; on retry, the names in the completed set are removed from it before
	/// the download restarts.
	/// </summary>
	private HashSet<string> _downloadAbsList = new HashSet<string>();
	private HashSet<string> _downloadAbsComletedList = new HashSet<string>();
	/// <summary>
	/// Bytes received for the bundle in flight, as reported by the progress callback; added to
	/// _downloadAbsCompleteSize to get the total bytes done.
	/// </summary>
	private long _downloadAbsCurrentDownloadedSize = 0;
	private long _downloadAbsCurrentSize = 0;
	/// <summary>
	/// Total bytes to download, filled by CheckAssetBundleVersions and reduced by the sizes of
	/// completed bundles on retry.
	/// </summary>
	private long _downloadAbsSize = 0;
	private long _downloadAbsCompleteSize = 0;
	private DateTime _downloadAbsStartDt;
	
	/// <summary>
	/// Set for as long as _StartLoadingResources runs, so the download-complete path and
	/// PrologueEnd never start a second load.
	/// </summary>
	private bool _loadingAssetBundles = false;
	/// <summary>
	/// Bundle-load progress: scaled into 0..0.95 while loading and set to 1 once everything is
	/// initialized.
	/// </summary>
	private float _assetBundleLoadValue = 0.0f;
	
	/// <summary>
	/// Polling flags for _ConnectChatServer; the chat callbacks or the static WaitChatLoginEnd
	/// clear them to end the waits.
	/// </summary>
	private bool _chatInitWait = false;
	private bool _chatLoginWait = false;
	
	/// <summary>
	/// Keeps the title voice to one play per InitData.
	/// </summary>
	private bool _titleSFX = false;
	
	public override EvriViaUI.Layer layer
	{
		get
		{
			return Layer.Common;
		}
	}
	
	/// <summary>
	/// Read from the current UdUserInfo on every access, so these are meaningful only after Login2
	/// has stored the user record.
	/// </summary>
	public bool completedGacha
	{
		get
		{
			return DataManager.instance.UdUserInfo.IsCompletedGacha();
		}
	}
	
	public bool completedRisemara
	{
		get
		{
			return DataManager.instance.UdUserInfo.IsCompletedRisemara();
		}
	}
	
	public bool completedTutorial
	{
		get
		{
			return DataManager.instance.UdUserInfo.IsCompletedTutorial();
		}
	}
	
	/// <summary>
	/// Cancels a pending fade, restores full alpha and plays the title voice again next time, then
	/// runs the base setup before Init hides the login widgets.
	/// </summary>
	public override void InitData()
	{
		if (_tween != null)
			_tween.enabled = false;

		_panelMain.alpha = 1;
		_titleSFX = false;
		if (mainCam == null)
			mainCam = Camera.main;

		base.InitData();
		
		Init();
	}
	
	/// <summary>
	/// Fades the whole panel to 0 over 0.5 s and calls the base Hide only when the fade finishes,
	/// so the panel stays active during the fade.
	/// </summary>
	public override void Hide()
	{
		_tween = TweenAlpha.Begin(_panelMain.cachedGameObject, 0.5f, 0);
		_tween.SetOnFinished(delegate() {
			base.Hide();
		});
		// Restarting from the beginning makes a reused tween play the fade again instead of
		// staying at its end.
		_tween.ResetToBeginning();
		_tween.PlayForward();
	}
	
	/// <summary>
	/// Colliders are enabled before the fade-in so buttons respond right away. With animate false,
	/// Sample(1, true) jumps each tween to its end and the tween is disabled, so the widgets appear
	/// at once.
	/// </summary>
	public void ShowLogin(bool animate = true)
	{
		Collider[] colls = objGameStart.GetComponentsInChildren<Collider>();
		foreach (Collider coll in colls)
			coll.enabled = true;
		
		TweenAlpha tween = TweenAlpha.Begin(objGameStart, 0.166f, 1.0f);
		if (!animate)
		{
			tween.Sample(1.0f, true);
			tween.enabled = false;
		}
		
		// An empty stored "LoginType" shows the icon object with its colliders; any stored value
		// hides it.
		string loginType = PlayerPrefs.GetString("LoginType");
		if (string.IsNullOrEmpty(loginType))
		{
			objLogIcon.gameObject.SetActive(true);
			colls = objLogIcon.GetComponentsInChildren<Collider>();
			foreach (Collider coll in colls)
				coll.enabled = true;
			
			tween = TweenAlpha.Begin(objLogIcon, 0.166f, 1.0f);
			if (!animate)
			{
				tween.Sample(1.0f, true);
				tween.enabled = false;
			}
		}
		else
		{
			objLogIcon.gameObject.SetActive(false);
		}
		
		objNotice.gameObject.SetActive(true);
		colls = objNotice.GetComponentsInChildren<Collider>();
		foreach (Collider coll in colls)
			coll.enabled = true;
		
		tween = TweenAlpha.Begin(objNotice, 0.166f, 1.0f);
		if (!animate)
		{
			tween.Sample(1.0f, true);
			tween.enabled = false;
		}
		
		// The table is laid out again because the icon's active state may have changed above.
		buttonTable.Reposition();
		
		HideLoading();

		// The voice name is built from Global.titleVoice; a value "X" loads
		// "Sound/Voice/X_Title_01". SaveSFX registers the clip first so PlaySFX can find it by
		// that name.
		if (!_titleSFX)
		{
			_titleSFX = true;
			string voice = string.Format("{0}_Title_01", Global.titleVoice);
			AudioClip clip =  Resources.Load<AudioClip>("Sound/Voice/" + voice);
			SoundManager.SaveSFX(new AudioClip[] { clip } );
			AudioSource source = SoundManager.PlaySFX(voice, false, 0, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck);
		}
	}
	
	/// <summary>
	/// Colliders are disabled before fading out so taps during the fade do nothing. The icon and
	/// notice are touched only when active, because ShowLogin may have left the icon inactive.
	/// </summary>
	public void HideLogin(bool animate = true)
	{
		Collider[] colls = objGameStart.GetComponentsInChildren<Collider>();
		foreach (Collider coll in colls)
			coll.enabled = false;
		
		TweenAlpha tween = TweenAlpha.Begin(objGameStart, 0.166f, 0);
		if (!animate)
		{
			tween.Sample(1.0f, true);
			tween.enabled = false;
		}
		
		if (objLogIcon.activeSelf)
		{
			colls = objLogIcon.GetComponentsInChildren<Collider>();
			foreach (Collider coll in colls)
				coll.enabled = false;
			
			tween = TweenAlpha.Begin(objLogIcon, 0.166f, 0);
			if (!animate)
			{
				tween.Sample(1.0f, true);
				tween.enabled = false;
			}
		}
		
		if (objNotice.activeSelf)
		{
			colls = objNotice.GetComponentsInChildren<Collider>();
			foreach (Collider coll in colls)
				coll.enabled = false;
			
			tween = TweenAlpha.Begin(objNotice, 0.166f, 0);
			if (!animate)
			{
				tween.Sample(1.0f, true);
				tween.enabled = false;
			}
		}
	}
	
	/// <summary>
	/// The slider is shown only for phases with measurable progress; loadingText is always shown.
	/// </summary>
	public void ShowLoading(bool showsProgressBar)
	{
		objLoading.SetActive(true);
		loadingSlider.gameObject.SetActive(showsProgressBar);
		loadingText.cachedGameObject.SetActive(true);
	}
	
	public void HideLoading()
	{
		objLoading.SetActive(false);
	}
	
	/// <summary>
	/// With networkError the code goes to NetworkManager.APIError; otherwise context is shown as a
	/// plain popup. Either way the login buttons come back so the user can retry.
	/// </summary>
	public void LoginFailed(string code = "", string context = "", bool networkError = true)
	{
		if (networkError)
			NetworkManager.APIError(code, context);
		else
			EvriViaUIManager.Inst.ShowPopup(context);
		
		ShowLogin(true);
	}
	
	/// <summary>
	/// Hides loading and login without animation, so the widgets start invisible for ShowLogin's
	/// fade-in.
	/// </summary>
	private void Init()
	{
		Global.SetGameMode(GameMode.Quest);
		
		HideLoading();
		HideLogin(false);
		
		if (backGroundTexture != null)
		{
			// With RisemaraCheck the bundle slideshow is used; otherwise index 0 gives
			// "login_background_00", loaded only if no name was stored earlier.
			if(Global.RisemaraCheck)
			{
				_SetBackgroundLoadingImage();
			}
			else
			{
				if(string.IsNullOrEmpty(backgroundImage))
				{
					int index = 0;
					backgroundImage = string.Format("login_background_{0:00}", index);
					backGroundTexture.mainTexture = Resources.Load<Texture2D>(backgroundImage);
				}
			}
		}
	}
	
	/// <summary>
	/// Sets the fallback name, then loads the bundle asynchronously. The callback reads the
	/// textures only once and starts at a random index (0 to 4 for 5 textures), or uses the
	/// Resources fallback when the bundle holds none.
	/// </summary>
	private void _SetBackgroundLoadingImage()
	{
		backgroundImage = "Loading_background";
		EvriViaResourceManager.LoadAssetBundleAsync("UI/LoadingImage", null, delegate (bool ab)
		{
			if(_backTexs == null)
			{
				_backTexs = EvriViaResourceManager.LoadAllAssetsFromAssetBundle<Texture2D>("UI/LoadingImage");
			}
			
			if(_backTexs != null && _backTexs.Length > 0)
			{
				_backTexsIdx = UnityEngine.Random.Range(0, _backTexs.Length);
				backGroundTexture.mainTexture = _backTexs[_backTexsIdx];
			}
			else
			{
				backGroundTexture.mainTexture = Resources.Load<Texture2D>(backgroundImage);
			}
		});
	}
	
	/// <summary>
	/// Adds the frame time and, once 7.5 s have passed, resets the timer to zero and shows the next
	/// texture. Any overshoot is dropped, and the index wraps: index 4 of 5 goes to 0.
	/// </summary>
	public void Update()
	{
		if(_backTexs != null && _backTexs.Length > 0)
		{
			_backTexChangeTime += Time.deltaTime;
			if (_backTexChangeTime >= BACK_CHANGE_TIME)
			{
				_backTexChangeTime = 0.0f;
				
				_backTexsIdx = (_backTexsIdx + 1) % _backTexs.Length;
				backGroundTexture.mainTexture = _backTexs[_backTexsIdx];
			}
		}
	}
	
	/// <summary>
	/// Click handler. It initializes the RENRELIA service under a loading indicator, switches to
	/// the loading view, and signs in with the stored login type, or "GUEST" when none is stored.
	/// Success continues to the app version check.
	/// </summary>
	public void OnBtnLogin()
	{
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck);
		
		EvriViaUIManager.Inst.ShowLoadingIndicator();
		EvriViaLoginManager.InitRENRELIAService(delegate {
			EvriViaUIManager.Inst.HideLoadingIndicator();
			
			HideLogin();
			ShowLoading(false);	
			loadingText.text = LocalizationManager.GT_Etc("loading_login_server");
			
			string loginType = PlayerPrefs.GetString("LoginType", "GUEST");
			EvriViaLoginManager.RENRELIALogin(loginType, delegate (bool success, string errorCode, string errorMsg) {
				if (success)
				{
					_CheckAppVersion();
					return;
				}
				else
				{
					// Three codes are grouped. For "GAMECENTER" each one shows the API error; for
					// "FACEBOOK" only the third does; every other login type returns to the login
					// buttons without a popup. Other non-empty codes show the API error, a message
					// alone shows a plain popup, and an empty result just restores the login
					// buttons.
					if ( !string.IsNullOrEmpty(errorCode) && (errorCode.Equals("16385") || errorCode.Equals("16389") || errorCode.Equals("61448")))
					{
						if(loginType.Equals("GAMECENTER"))
						{
							LoginFailed(errorCode, errorMsg, true);
						}
						else if(loginType.Equals("FACEBOOK") && errorCode.Equals("61448"))
						{
							LoginFailed(errorCode, errorMsg, true);
						}
						else
						{
							ShowLogin();
						}
					}
					else if(!string.IsNullOrEmpty(errorCode))
					{
						LoginFailed(errorCode, errorMsg, true);
					}
					else if(!string.IsNullOrEmpty(errorMsg))
					{
						LoginFailed(errorCode, errorMsg, false);
					}
					else
					{
						ShowLogin();
					}
				}
			});
		});
	}
	
	/// <summary>
	/// Sign-in from the account-linkage screen. Unlike OnBtnLogin, the login panel is hidden only
	/// after success. Success closes the linkage UI and stores ChangeDevice "Y", which
	/// _OnCheckAppVersionComplete passes to Login2; Login resets it to "N" after the game server
	/// accepts it.
	/// </summary>
	public void OnAccountLinkageLogin(string loginType)
	{
		EvriViaUIManager.Inst.ShowLoadingIndicator();
		EvriViaLoginManager.InitRENRELIAService(delegate {
			EvriViaUIManager.Inst.HideLoadingIndicator();
			
			loadingText.text = LocalizationManager.GT_Etc("loading_login_server");
			EvriViaLoginManager.RENRELIALogin(loginType, delegate (bool success, string errorCode, string errorMsg) {
				if (success)
				{
					EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Login_AccountLinkage);
					
					HideLogin();
					ShowLoading(false);
					
					loadingText.text = LocalizationManager.GT_Etc("loading_login_server");
					
					PlayerPrefs.SetString("ChangeDevice", "Y");
					PlayerPrefs.Save();
					
					_CheckAppVersion();
				}
				else if(!string.IsNullOrEmpty(errorCode) && (errorCode.Equals("16385") || errorCode.Equals("16389") || errorCode.Equals("61448")))
				{
					// For "GAMECENTER" each grouped code shows the API error; for "FACEBOOK" only
					// the third code does.
					if(loginType.Equals("GAMECENTER"))
					{
						LoginFailed(errorCode, errorMsg, true);
					}
					else if(loginType.Equals("FACEBOOK") && errorCode.Equals("61448"))
					{
						LoginFailed(errorCode, errorMsg, true);
					}
				}
				else if(!string.IsNullOrEmpty(errorCode))
				{
					LoginFailed(errorCode, errorMsg, true);
				}
				else if(!string.IsNullOrEmpty(errorMsg))
				{
					LoginFailed(errorCode, errorMsg, false);
				}
			});
		});
	}
	
	/// <summary>
	/// Shows a one-button confirmation, and its OK opens the account-linkage UI.
	/// </summary>
	public void OnBtnAccountLinkage()
	{
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck);
		EvriViaUIPopup.Info popupInfo = EvriViaUIPopup.Info.OneButtonDefault;
		popupInfo.title = LocalizationManager.GT_Etc("login_connect_linkage_title");
		popupInfo.message = LocalizationManager.GT_Etc("login_connect_log_2");
		popupInfo.okHandler = delegate(EvriViaUIPopup.Result resPopup) {
			EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Login_AccountLinkage);
		};
		EvriViaUIManager.Inst.ShowPopup(popupInfo);
	}
	
	/// <summary>
	/// The service is initialized before opening the web view, and the loading indicator covers the
	/// wait.
	/// </summary>
	public void OnBtnNotice()
	{
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck);
		EvriViaUIManager.Inst.ShowLoadingIndicator();
		EvriViaLoginManager.InitRENRELIAService(delegate {
			EvriViaUIManager.Inst.HideLoadingIndicator();
			GlobalFunc.ShowRENRELIAWebView("https://notice.example/game/info/list", LocalizationManager.GT_Etc("login_notification"));
		});
	}
	
	/// <summary>
	/// The beta flag is cleared before the normal request and set before the beta one; each routes
	/// to its own response wrapper so the shared handler knows which variant it is processing.
	/// </summary>
	private void _CheckAppVersion()
	{
		EvriViaConfiguration.beta = false;
		NetworkManager.GetVersion(_GetVersionResponse);
	}
	
	private void _CheckAppVersionBeta()
	{
		EvriViaConfiguration.beta = true;
		NetworkManager.GetVersion(_GetVersionBetaResponse);
	}
	      

    private void _GetVersionResponse(NetworkManager.APIRequest request, NetworkManager.APIResponse response)
    {
        _CheckAppVersionInternal(request, response, false);
    }

    private void _GetVersionBetaResponse(NetworkManager.APIRequest request, NetworkManager.APIResponse response)
    {
        _CheckAppVersionInternal(request, response, true);
    }

    /// <summary>
    /// Code "0" means the reply is usable: the entry for the current revision is looked up, and its
    /// Check result selects one of four paths. Any other code offers a retry of the same variant or
    /// a return to login.
    /// </summary>
    private void _CheckAppVersionInternal(NetworkManager.APIRequest request, NetworkManager.APIResponse response, bool betaAccess)
    {
        NetworkManager.GetVersionResult resVersion = (NetworkManager.GetVersionResult)response.GetData<NetworkManager.GetVersionResult>();
        		
		if (resVersion.Code.Equals("0"))
        {
			NetworkManager.GetVersionResult.Info resVersionInfo = resVersion.Get(EvriViaConfiguration.revision);
            string versionCheckMsg = string.Empty;
            NetworkManager.GetVersionResult.VersionCheck versionCheck = resVersionInfo.Check(EvriViaConfiguration.revision, out versionCheckMsg);
			Debug.Log("App Revision : " + EvriViaConfiguration.revision);
			Debug.Log("App Version State : " + versionCheck);
			Debug.Log("App Version Message : " + versionCheckMsg);
			
            switch (versionCheck)
            {
                case NetworkManager.GetVersionResult.VersionCheck.Open:
					// The same index 2 is sent to Login2 in Login.
					const int dbIndex = 2;
					int revision = 0;
					// Returns the revision to use and gives the required bundle revision through
					// the out parameter; a returned 0 means no revision could be chosen, and the
					// app quits after the popup.
					int abRevision = resVersionInfo.GetAbRev(dbIndex, out revision);
					if (abRevision != 0)
					{
						// EvriViaConfiguration.beta is set to false just before the request, so this
						// check passes only if the version reply has set it; the check is then
						// repeated once with beta access.
						if (betaAccess == false && EvriViaConfiguration.beta)
						{
							_CheckAppVersionBeta();
						}
						else
						{
							// The returned revision and the out revision become abRev and
							// requiredAbRevision in _OnCheckAppVersionComplete.
							_OnCheckAppVersionComplete(abRevision, revision);
						}
					}
					else
					{
						EvriViaUIPopup.Info infoPopup = EvriViaUIPopup.Info.OneButtonDefault;
						infoPopup.message = "Internal Error\n\nCouldn't specify data revision.";
						infoPopup.okHandler = infoPopup.cancelHandler = delegate(EvriViaUIPopup.Result popupRes) {
							Application.Quit();
						};
						EvriViaUIManager.Inst.ShowPopup(infoPopup);
					}
                    break;

                // Uses the server message when it has one, else the localized maintenance text;
                // closing the popup returns to the login buttons.
                case NetworkManager.GetVersionResult.VersionCheck.Maintenance:
					if(string.IsNullOrEmpty(versionCheckMsg))
					{
						versionCheckMsg = LocalizationManager.GT_Etc("appcheck_maint");
					}
					EvriViaUIPopup.Info infoMaint = EvriViaUIPopup.Info.OneButtonDefault;
					infoMaint.message = versionCheckMsg;
					infoMaint.okHandler = infoMaint.cancelHandler = delegate(EvriViaUIPopup.Result popupRes) {
						HideLoading();
						ShowLogin();
					};
					EvriViaUIManager.Inst.ShowPopup(infoMaint);
                    break;

                // Both popup buttons lead to _GetNewClient.
                case NetworkManager.GetVersionResult.VersionCheck.Update:
					EvriViaUIPopup.Info infoUpdate = EvriViaUIPopup.Info.OneButtonDefault;
					infoUpdate.message = LocalizationManager.GT_Etc("appcheck_newupdate");
					infoUpdate.okHandler = infoUpdate.cancelHandler = delegate(EvriViaUIPopup.Result popupRes) {
						this._GetNewClient();
					};
					EvriViaUIManager.Inst.ShowPopup(infoUpdate);
                    break;

                // Uses the server message when present and offers only Quit; this path never
                // continues.
                case NetworkManager.GetVersionResult.VersionCheck.Obsolete:
					if(string.IsNullOrEmpty(versionCheckMsg))
					{
						versionCheckMsg = LocalizationManager.GT_Etc("appcheck_outdate");
					}
                	EvriViaUIPopup.Info infoObsolete = EvriViaUIPopup.Info.OneButtonDefault;
					infoObsolete.message = versionCheckMsg;
					infoObsolete.okTitle = LocalizationManager.GT_Etc("Quit");
					infoObsolete.okHandler = infoObsolete.cancelHandler = delegate(EvriViaUIPopup.Result popupRes) {
						Application.Quit();
					};
					EvriViaUIManager.Inst.ShowPopup(infoObsolete);
                    break;
            }
		}
		else
		{
			EvriViaUIPopup.Info popupInfo = EvriViaUIPopup.Info.TwoButtonDefault;
			popupInfo.cancelTitle = LocalizationManager.GT_Etc("Cancel");
			popupInfo.message = LocalizationManager.GT_Etc("download_failed_msg");
			popupInfo.okTitle = LocalizationManager.GT_Etc("Retry");
			// betaAccess is captured by the delegate, so Retry repeats the same variant that
			// failed.
			popupInfo.okHandler = popupInfo.cancelHandler = delegate(EvriViaUIPopup.Result popupRes) {
				if (popupRes.result)
				{
					if (betaAccess)
					{
						_CheckAppVersionBeta();
					}
					else
					{
						_CheckAppVersion();
					}
				}
				else
				{
					HideLoading();
					ShowLogin();
				}
			};
			EvriViaUIManager.Inst.ShowPopup(popupInfo);
		}
    }
		
	/// <summary>
	/// Opens the client download page, keeps the UI manager objects across the scene change, and
	/// reloads "Splash" so startup begins again.
	/// </summary>
	private void _GetNewClient()
	{
		EvriViaUIManager.Inst.ShowLoadingIndicator();
		
		string url = "https://play.google.com/store/apps/details?id=com.example.app";
		Application.OpenURL(url);

		EvriViaUIManager.Inst.MakeUIPersistent();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Splash");
	}
	
	/// <summary>
	/// abRev is the selected CDN revision and abRevision the required bundle revision. Both go into
	/// static resource-manager fields, which _CheckAssetBundleVersions and _LoadAssets read later;
	/// a zero abRev leaves the earlier values in place.
	/// </summary>
	private void _OnCheckAppVersionComplete(int abRev, int abRevision)
	{
        if (abRev != 0)
        {
            EvriViaResourceManager.abRev = abRev;
            EvriViaResourceManager.requiredAbRevision = abRevision;
			Debug.Log("Selected CDN revision : " + EvriViaResourceManager.abRev);
			Debug.Log("Required AB revision : " + EvriViaResourceManager.requiredAbRevision);
			NetworkManager.Log(null, 0, "Selected CDN revision : " + EvriViaResourceManager.abRev + "\n");
		}
		
		// "N" unless an account-linkage sign-in stored "Y".
		string changeDevice = PlayerPrefs.GetString("ChangeDevice", "N");
		
		Login(EvriViaLoginManager.sNo, EvriViaLoginManager.authTicket, DataManager.instance.deviceUuid, changeDevice);
	}
	
	/// <summary>
	/// Authenticates with the game server. On code "0" it stores the user and stamina records,
	/// starts the point manager with the server's current date, and starts the chat coroutine; the
	/// user-data chain continues from there.
	/// </summary>
	public void Login(string sNo, string authTicket, string deviceUuid, string changeDevice)
	{
		ShowLoading(false);
		loadingText.text = LocalizationManager.GT_Etc("loading_game_server_auth");

		int dbIndex = 2;
		
		NetworkManager.Login2(sNo, authTicket, deviceUuid, changeDevice, dbIndex, delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.Login2Result resLogin = res.GetData<NetworkManager.Login2Result>();
			// The chat coroutine is started on EvriViaMain.instance, so its lifetime follows that
			// object rather than this panel.
			if (resLogin.Code.Equals("0"))
			{
				DataManager dataManager = DataManager.instance;
				dataManager.UdUserInfo = resLogin.UdUser;
				dataManager.UdStaminaInfo = resLogin.UdStamina;
				
				EvriViaUserPointManager.Init(resLogin.CurrentDate);
				
				// Reset only when it was not already "N", to avoid a needless save.
				if (changeDevice.Equals("N") == false)
				{
					PlayerPrefs.SetString("ChangeDevice", "N");
					PlayerPrefs.Save();
				}

				// Connect to chat service
				EvriViaMain.instance.StartCoroutine(_ConnectChatServer());
			}
			else if(resLogin.Code.Equals("8002"))
			{
				// This code ends the session: the error popup's single button, titled Quit, closes
				// the app.
				NetworkManager.APIError(resLogin.Code, "", delegate() {
					Application.Quit();
				}, LocalizationManager.GT_Etc("Quit"));
			}
			else
			{
				LoginFailed(resLogin.Code, "", true);
			}
		});
	}
	
	/// <summary>
	/// Attention data and the flag are reset before the request, so a non-fatal reply leaves them
	/// at their defaults. The steps that follow run in a fixed order: CountMail, ListUnit,
	/// ListEquip, ListItem, ListScroll, InfoBooster, InfoQuest, the town and formation lists,
	/// missions, friends, parties, content data and finally ProjectData.
	/// </summary>
	private void CheckAttention (string sNo)
	{
		DataManager.instance.UdAttentionInfo = default(UdAttention);
		Global.showAttention = false;
		
		NetworkManager.CheckAttention(sNo, delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.CheckAttentionResult resCheckAttention = res.GetData<NetworkManager.CheckAttentionResult>();
			if (resCheckAttention.Code.Equals("0"))
			{
				DataManager.instance.UdAttentionInfo = resCheckAttention.UdAttention;
				
				// isAttention may be null; only the exact string "Y" turns the flag on.
				if (resCheckAttention.isAttention != null && resCheckAttention.isAttention.Equals("Y"))
				{
					Global.showAttention = true;
				}
				else
				{
					Global.showAttention = false;
				}
				
				CountMail();
			}
			else if (resCheckAttention.Code.Equals("1198"))
			{
				// Codes "1198" and "1199" are logged as warnings and treated as non-fatal, so the
				// chain still moves on to CountMail.
				Debug.LogWarning("code:1198, 출석 정보가 존재하지 않음");
				CountMail();
			}
			else if (resCheckAttention.Code.Equals("1199"))
			{
				Debug.LogWarning("code:1199, 다음날 출석 정보가 존재하지 않음");
				CountMail();
			}
			else
			{
				LoginFailed(resCheckAttention.Code, "", true);
			}
		});
	}
	
	private void CountMail()
	{
		NetworkManager.CountMail(DataManager.instance.UdUserInfo.sNo, delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.CountMailResult resCountMail = res.GetData<NetworkManager.CountMailResult>();
			if (resCountMail.Code.Equals("0"))
			{
				// Any count above zero marks new mail.
				Global.NewMail = resCountMail.count > 0 ? true : false;
				
				ListUnit();
			}
			else
			{
				LoginFailed(resCountMail.Code, "", true);
			}
		});
	}
	
	private void ListUnit()
	{
		NetworkManager.ListUnit(DataManager.instance.UdUserInfo.sNo, delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.ListUnitResult resListUnit = res.GetData<NetworkManager.ListUnitResult>();
			if (resListUnit.Code.Equals("0"))
			{
				DataManager.instance.InitUdUnitInfo(resListUnit.UdUnit);
				
				ListEquip();
			}
			else
			{
				LoginFailed(resListUnit.Code, "", true);
			}
		});
	}
	
	private void ListEquip ()
	{
		NetworkManager.ListEquip(
			DataManager.instance.UdUserInfo.sNo, 
			delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
				NetworkManager.ListEquipResult resListEquip = res.GetData<NetworkManager.ListEquipResult>();
				if (resListEquip.Code.Equals("0"))
				{
					DataManager.instance.InitUdEquipInfo(resListEquip.UdEquip);
					
					ListItem();
				}
				else
				{
					LoginFailed(resListEquip.Code, "", true);
				}
		});
	}
	
	private void ListItem ()
	{
		// Cleared before the request, so the table is empty while the request is pending.
		DataManager.instance.UdItemInfo.Clear();
		
		NetworkManager.ListItem(
			DataManager.instance.UdUserInfo.sNo, 
			delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
				NetworkManager.ListItemResult resListItem = res.GetData<NetworkManager.ListItemResult>();
				if (resListItem.Code.Equals("0"))
				{
					DataManager.instance.InitUdItemInfo(resListItem.UdItem);
					
					ListScroll();
				}
				else
				{
					LoginFailed(resListItem.Code, "", true);
				}
		});
	}
	
	private void ListScroll ()
	{
		NetworkManager.ListScroll(
			DataManager.instance.UdUserInfo.sNo, 
			delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
				NetworkManager.ListScrollResult resListScroll = res.GetData<NetworkManager.ListScrollResult>();
				if (resListScroll.Code.Equals("0"))
				{
					DataManager.instance.InitUdScrollInfo(resListScroll.UdScroll);
					
					InfoBooster();
				}
				else
				{
					LoginFailed(resListScroll.Code, "", true);
				}
		});
	}
	
	private void InfoBooster()
	{
		DataManager.instance.UdBoosterInfo = default(UdBooster);
		
		NetworkManager.ListBoosterItem(DataManager.instance.UdUserInfo.sNo, delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.ListBoosterItemResult resListBooster = res.GetData<NetworkManager.ListBoosterItemResult>();
			if (resListBooster.Code.Equals("0"))
			{
				DataManager.instance.UdBoosterInfo = resListBooster.UdBooster;
			
				InfoQuest();
			}
			else
			{
				LoginFailed(resListBooster.Code, "", true);
			}
		});
	}
	
	private void InfoQuest ()
	{
		// Quest tables and played records are cleared before the request. On success the world map
		// selection is reset to difficulty 0 and zone 0, so no earlier session's choice carries
		// over.
		DataManager.instance.UdZoneInfo.Clear();
		DataManager.instance.UdStageInfo.Clear();
		DataManager.instance.UdQuestInfo.Clear();
		DataManager.instance.UdQuestSubInfo.Clear();
		
		DataManager.instance.UdLastPlayedInfo = default(UdLastPlayed);
		DataManager.instance.UdMaxPlayedInfo = default(UdMaxPlayed);
		
		NetworkManager.InfoQuest(
			DataManager.instance.UdUserInfo.sNo, 
			delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
				NetworkManager.InfoQuestResult resInfoQuest = res.GetData<NetworkManager.InfoQuestResult>();
				if (resInfoQuest.Code.Equals("0"))
				{
					DataManager.instance.InitUdZoneInfo(resInfoQuest.UdZone);
					DataManager.instance.InitUdStageInfo(resInfoQuest.UdStage);
					DataManager.instance.InitUdQuestInfo(resInfoQuest.UdQuest);
					DataManager.instance.InitUdQuestSubInfo(resInfoQuest.UdQuestSub);
					
					DataManager.instance.UdLastPlayedInfo = resInfoQuest.UdLastPlayed;
					DataManager.instance.UdMaxPlayedInfo = resInfoQuest.UdMaxPlayed;
					
					EvriViaWorldMapController.difficultyType = 0;
					EvriViaWorldMapController.zoneId = 0;
					
					ListTownStructure();
				}
				else
				{
					LoginFailed(resInfoQuest.Code, "", true);
				}
			});
	}
	
	private void ListTownStructure()
	{
		// From this step on, a failed reply goes only to APIError and does not bring the login
		// buttons back.
		DataManager.instance.udTownStructureInfo.Clear();
		NetworkManager.ListTownStructure(DataManager.instance.UdUserInfo.sNo, delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.ListTownStructureResult resListTownStructure = res.GetData<NetworkManager.ListTownStructureResult>();
			if (resListTownStructure.Code.Equals("0"))
			{
				DataManager.instance.udTownStructureInfo.Clear();
				for(int i = 0; i < resListTownStructure.udTownStructure.Length; i++)
				{
					UdTownStructure ud = resListTownStructure.udTownStructure[i];
					// Keyed by structureSeq, so a later entry with the same key replaces an
					// earlier one.
					DataManager.instance.udTownStructureInfo[ud.structureSeq] = ud;
				}
				
				ListTown();
			}
			else
			{
				NetworkManager.APIError(resListTownStructure.Code, "", null, null);
			}
		});
	}
	
	private void ListTown()
	{
		DataManager.instance.UdTownInfo.Clear();
		NetworkManager.ListTown(DataManager.instance.UdUserInfo.sNo, delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.ListTownResult resListTown = res.GetData<NetworkManager.ListTownResult>();
			if (resListTown.Code.Equals("0"))
			{
				for(int i = 0; i < resListTown.UdTown.Length; i ++)
				{
					UdTown ud = resListTown.UdTown[i];
					DataManager.instance.UdTownInfo[ud.structureSeq] = ud;
				}
				ListFormation();
			}
			else
			{
				NetworkManager.APIError(resListTown.Code, "", null, null);
			}
		});
	}
	
	private void ListFormation()
	{
		DataManager.instance.UdFormationInfo.Clear();
		NetworkManager.ListFormation(DataManager.instance.UdUserInfo.sNo, delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.ListFormationResult resListList = res.GetData<NetworkManager.ListFormationResult>();
			if (resListList.Code.Equals("0"))
			{
				for(int i = 0; i < resListList.UdFormation.Length; i ++)
				{
					UdFormation ud = resListList.UdFormation[i];
					// Unlike the town tables, the first entry for a formationId is kept and later
					// duplicates are skipped.
					if(DataManager.instance.UdFormationInfo.ContainsKey(ud.formationId) == false)
					{
						DataManager.instance.UdFormationInfo[ud.formationId] = ud;
					}
				}
				_ListMissionGeneral();
			}
			else
			{
				NetworkManager.APIError(resListList.Code, "", null, null);
			}
		});
	}
	
	private void _ListMissionGeneral()
	{
		DataManager.instance.UdMissionGeneralInfo = null;
		Global.newGenerlaMission.Clear();
		
		NetworkManager.ListMissionGeneral(DataManager.instance.UdUserInfo.sNo, 
			delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
				NetworkManager.ListMissionGeneralResult resList = res.GetData<NetworkManager.ListMissionGeneralResult>();
				if (resList.Code.Equals("0"))
				{
					var udGenerals = resList.UdMissionGeneral;
					DataManager.instance.UdMissionGeneralInfo = udGenerals;

					var gdGenerals = DataManager.instance.GdMissionGeneralInfo;

					// Collects the distinct tabType of every cleared mission; cleared missions in
					// tabs 1, 1 and 2 give the set {1, 2}.
					foreach (var udGeneral in udGenerals)
					{
						if (udGeneral.isClear == 1)
						{
							int tab = udGeneral.tabType;
							if (!Global.newGenerlaMission.Contains(tab))
								Global.newGenerlaMission.Add(tab);
						}
					}
					
					_ListMissionPeriod();
				}
				else
				{
					NetworkManager.APIError(resList.Code, "", null, null);
				}
			});
	}
	
	private void _ListMissionPeriod()
	{
		DataManager.instance.UdMissionPeriodInfo = null;
		Global.newPeriodMission.Clear();
		
		NetworkManager.ListMissionPeriod(DataManager.instance.UdUserInfo.sNo, 
			delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
				NetworkManager.ListMissionPeriodResult resList = res.GetData<NetworkManager.ListMissionPeriodResult>();
				if (resList.Code.Equals("0"))
				{
					var udPeriods = resList.UdMissionPeriod;
					DataManager.instance.UdMissionPeriodInfo = udPeriods;

					var gdPeriods = DataManager.instance.GdMissionPeriodInfo;

					foreach (var udPeriod in udPeriods)
					{
						// Only missions that are cleared but not yet rewarded mark their tab.
						if (udPeriod.isClear == 1 && udPeriod.isReward.Equals("N"))
						{
							if (udPeriod.tabType == 3 && udPeriod.missionType == 999)
							{
								// 로그인 보상
							}
							else
							{
								int tab = udPeriod.tabType;
								if (!Global.newPeriodMission.Contains(tab))
									Global.newPeriodMission.Add(tab);
							}
						}
					}

					// The party step runs whether or not the friend request completes; the friend
					// count is traced only when it does.
					EvriViaFriendsManagement.RequestFriendList(delegate(bool complete) {
						if (complete)
						{
							EvriViaAppTracker.TraceFriendCount(DataManager.instance.UdFriendInfo.Count);
						}
						
						UserPartyList();
					});
				}
				else
				{
					NetworkManager.APIError(resList.Code, "", null, null);
				}
			});
	}

	/// <summary>
	/// Copies each server party with a non-zero id into user settings, then clears members and
	/// formation for every slot from 1 to 5 that the reply did not fill. With parties 1 and 3
	/// returned, slots 2, 4 and 5 are cleared. The settings are saved once at the end.
	/// </summary>
	private void UserPartyList()
	{
		NetworkManager.ListParty(DataManager.instance.UdUserInfo.sNo, delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.UserPartyListResult resList = res.GetData<NetworkManager.UserPartyListResult>();
			if (resList.Code.Equals("0"))
			{

				HashSet<int> completedPartyIds = new HashSet<int>();
				if (resList.UdParty != null)
				{
					for (int i = 0; i < resList.UdParty.Length; ++i)
					{
						UdParty party = resList.UdParty[i];
						if (party.partyId == 0)
							continue;

						EvriViaUserSettings.SetPartyMembers(party.partyId, party.GetUnitIds());
						EvriViaUserSettings.SetPartyFormation(party.partyId, party.formationId);
						completedPartyIds.Add(party.partyId);
					}
				}

				for (int i = 0; i < 5; ++i)
				{
					int partyId = i + 1;
					if (completedPartyIds.Contains(partyId))
						continue;

					EvriViaUserSettings.SetPartyMembers(partyId, null);
					EvriViaUserSettings.SetPartyFormation(partyId, 0);
				}

				EvriViaUserSettings.Save();
				
				ContentOpenData();
			}
			else
			{
				NetworkManager.APIError(resList.Code, "", null, null);
			}
		});
	}
	
	/// <summary>
	/// Stores the toggle list from the event-dungeon reply, then moves on to the game data step.
	/// </summary>
	private void ContentOpenData()
	{
		NetworkManager.ContentEventDungeon(DataManager.instance.UdUserInfo.sNo, delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.ContentEventDungeonResult resContentEvent = res.GetData<NetworkManager.ContentEventDungeonResult>();
			if (resContentEvent.Code.Equals("0"))
			{
				DataManager.instance.openContentButton = resContentEvent.ToggleButtonList;
				ProjectData();
			}
			else
			{
				NetworkManager.APIError(resContentEvent.Code, "", null, null);
			}
		});
	}

	/// <summary>
	/// Starts the game data step by asking for the "RevGameData" list; _OnGameDataFailed uses it as
	/// the retry point.
	/// </summary>
	private void ProjectData()
	{
		ShowLoading(false);
		loadingText.text = LocalizationManager.GT_Etc("loading_game_data_load");
		
		NetworkManager.ListGameData("RevGameData", _RevGameDataResponse);
	}
	
	/// <summary>
	/// Shortened path for players in tutorial status 3 or higher who have not finished the gacha:
	/// it reloads units and goes straight to game data, skipping the rest of the user-data chain.
	/// </summary>
	public void Tutorial_ListUnit()
	{
		DataManager.instance.UdUnitInfo.Clear();
		
		NetworkManager.ListUnit(DataManager.instance.UdUserInfo.sNo, delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.ListUnitResult resListUnit = res.GetData<NetworkManager.ListUnitResult>();
			if (resListUnit.Code.Equals("0"))
			{
				DataManager.instance.InitUdUnitInfo(resListUnit.UdUnit);
				
				ProjectData();
			}
			else
			{
				LoginFailed(resListUnit.Code, "", true);
			}
		});
	}
	
	/// <summary>
	/// Hides loading, then after 0.5 s restarts the user-data chain: at CheckAttention once the
	/// tutorial is complete, otherwise at ListEquip.
	/// </summary>
	public void Risemara()
	{
		HideLoading();
		StartCoroutine(_Risemara());
	}
	
	private IEnumerator _Risemara()
	{
		yield return new WaitForSeconds(0.5f);
		
		ShowLoading(false);
		loadingText.text = LocalizationManager.GT_Etc("loading_user_data");
		if (completedTutorial)
		{
			CheckAttention(DataManager.instance.UdUserInfo.sNo);
		}
		else
		{
			ListEquip();
		}
	}
	
	/// <summary>
	/// On code "0" the slider is shown and the phase callbacks are wired to the loader. If the
	/// gacha is not complete, only the seven listed tables are requested. The load total is the
	/// size of that subset, or else the full list length; the download and save totals are set
	/// later by _GameDataDownloadStart.
	/// </summary>
	private void _RevGameDataResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ListGameDataResult<NetworkManager.RevGameDataInfo> resList;
		resList = res.GetData<NetworkManager.ListGameDataResult<NetworkManager.RevGameDataInfo>>();
		if (resList.Code.Equals("0"))
		{
			ShowLoading(true);
			loadingSlider.value = 0.0f;
			loadingText.text = LocalizationManager.GT_Etc("loading_game_data_load");
			
			GameDataLoader.HandlerInfo handler = new GameDataLoader.HandlerInfo();
			handler.downloadStart = _GameDataDownloadStart;
			handler.downloadProgress = _GameDataDownloadProgress;
			handler.saveProgress = _GameDataSaveProgress;
			handler.loadProgress = _GameDataLoadProgress;
			handler.complete = _GameDataComplete;
			
			HashSet<string> tutorialTableNames = null;
			if (!completedGacha)
			{
				tutorialTableNames = new HashSet<string>();
				tutorialTableNames.Add("GdUnit");
				tutorialTableNames.Add("GdNpc");
				tutorialTableNames.Add("GdClassEquip");
				tutorialTableNames.Add("GdUnitStatusValue");
				tutorialTableNames.Add("GdEquip");
				tutorialTableNames.Add("GdMessageFilter");
				tutorialTableNames.Add("GdUnitGroup");
			}
			GameDataLoader.GameDataRequest(resList.list, tutorialTableNames, handler);
			
			_gameDataDownloadCurrent = 0;
			_gameDataSaveCurrent = 0;
			_gameDataLoadCurrent = 0;
			_gameDataLoadTotal = (tutorialTableNames != null) ? tutorialTableNames.Count : resList.list.Length;
			
			_UpdateLoadingBar();
		}
		else
		{
			_OnGameDataFailed(resList.Code);
		}
	}
	
	/// <summary>
	/// Both the download and save totals come from the list the loader reports, and the table names
	/// are logged under code 101.
	/// </summary>
	private void _GameDataDownloadStart(NetworkManager.RevGameDataInfo[] list)
	{
		_gameDataDownloadTotal = list.Length;
		_gameDataSaveTotal = list.Length;

		StringBuilder sb = new StringBuilder();
		sb.Append("Downloading game datas...\n");
		sb.AppendFormat("Count : {0}\n", _gameDataDownloadTotal);
		sb.Append("List : \n");
		foreach (var item in list)
			sb.AppendFormat("- {0}\n", item.tableName);
		sb.AppendLine();
		NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 101, sb.ToString());
	}
	
	private void _GameDataDownloadProgress(int current, int total)
	{
		loadingText.text = LocalizationManager.GT_Etc("loading_game_data_load");
		_gameDataDownloadCurrent = current;
		_UpdateLoadingBar();
	}
	
	private void _GameDataSaveProgress(int current, int total)
	{
		loadingText.text = LocalizationManager.GT_Etc("loading_game_data_save");
		_gameDataSaveCurrent = current;
		_UpdateLoadingBar();
	}
	
	private void _GameDataLoadProgress(int current, int total)
	{
		loadingText.text = LocalizationManager.GT_Etc("loading_game_data_init");
		_gameDataLoadCurrent = current;
		_UpdateLoadingBar();
	}
	
	/// <summary>
	/// Clears the status text and logs the result under code 201; failure shows the same retry
	/// popup as a failed list request.
	/// </summary>
	private void _GameDataComplete(bool success, string code, Exception e)
	{
		loadingText.text = string.Empty;
		
		if (success)
		{
			NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 201, "Complete downloading game datas...");
			_OnGameDataComplete();
		}
		else
		{
			NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 201, string.Format("Failed downloading game datas... ({0})\n\n{1}", code, e));
			_OnGameDataFailed(code);
		}
	}
	
	/// <summary>
	/// Weights are 2 for a downloaded table, 0.5 for a saved one and 1 for a loaded one. With 10
	/// tables in each phase, all downloaded, 4 saved and none loaded: cur = 20 + 2 + 0 = 22 and
	/// total = 20 + 5 + 10 = 35, giving about 0.63. Raising a total of 1 or less to 1 avoids
	/// dividing by zero before the totals are known.
	/// </summary>
	private void _UpdateLoadingBar()
	{
		float cur = _gameDataDownloadCurrent*2.0f + _gameDataSaveCurrent*0.5f + _gameDataLoadCurrent*1.0f;
		float total = _gameDataDownloadTotal*2.0f + _gameDataSaveTotal*0.5f + _gameDataLoadTotal*1.0f;
		if (total <= 1.0f)
			total = 1.0f;

		loadingSlider.value = cur/total;
	}
	
	/// <summary>
	/// A tutorial status below 1 needs a nickname first; its popup continues to the bundle check
	/// when it hides.
	/// </summary>
	private void _OnGameDataComplete()
	{
		HideLoading();
		
		UdUser udUser = DataManager.instance.UdUserInfo;
		if (udUser.statusTutorial < 1)
		{
			_ShowNicknamePopup();
		}
		else
		{
			_CheckAssetBundleVersions();
		}
	}
	
	/// <summary>
	/// Looks up "error_code_" plus the code; when that gives null, it uses the "net_9999" text with
	/// the code appended, for example "... (CODE:500)". Retry starts again at ProjectData and Quit
	/// closes the app.
	/// </summary>
	private void _OnGameDataFailed(string errorCode)
	{
		EvriViaUIPopup.Info popupInfo = EvriViaUIPopup.Info.TwoButtonDefault;
		popupInfo.cancelTitle = LocalizationManager.GT_Etc("Quit");
		popupInfo.okTitle = LocalizationManager.GT_Etc("Retry");
		popupInfo.message = LocalizationManager.GT_Etc(string.Format("error_code_{0}", errorCode), true);
		if (popupInfo.message == null)
		{
			popupInfo.message = LocalizationManager.GT_Etc("net_9999");
			if (!string.IsNullOrEmpty(errorCode))
				popupInfo.message = string.Format("{0} (CODE:{1})", popupInfo.message, errorCode);
		}
		popupInfo.okHandler = popupInfo.cancelHandler = delegate(EvriViaUIPopup.Result resPopup) {
			if (resPopup.result)
			{
				ProjectData();
			}
			else
			{
				Application.Quit();
			}
		};
		EvriViaUIManager.Inst.ShowPopup(popupInfo);
	}
	
	/// <summary>
	/// The popup's onHide continues startup, so closing it by any path leads on to the bundle
	/// check.
	/// </summary>
	private void _ShowNicknamePopup()
	{
		EvriViaUINicknamePopup ui = EvriViaUIManager.Inst.Show<EvriViaUINicknamePopup>(EvriViaUIManager.Kind.Popup_NickName);
		ui.onHide = delegate() {
			_OnCreateNicknameComplete();
		};
	}
	
	private void _OnCreateNicknameComplete()
	{
		_CheckAssetBundleVersions();
	}
	
	/// <summary>
	/// A null server info offers retry or quit. A required revision of 0 means no requirement;
	/// otherwise the server revision must be at least the required one. With 40 required and 39 on
	/// the server, the error reads "expected r40 but r39". Players who have not finished the gacha
	/// compare only the tutorial bundles. A non-empty difference asks before downloading and quits
	/// on Close; an empty one goes straight to loading.
	/// </summary>
	private void _CheckAssetBundleVersions()
	{
		EvriViaUIManager.Inst.ShowLoadingIndicator();
		EvriViaResourceManager.GetLatestAssetBundleVersionInfo(delegate(EvriViaAssetBundleVersionInfo infoServer) {
			EvriViaUIManager.Inst.HideLoadingIndicator();
			
			_infoServer = infoServer;
			if (_infoServer != null)
			{
                if (EvriViaResourceManager.requiredAbRevision == 0 || EvriViaResourceManager.requiredAbRevision <= _infoServer.revision)
                {
					_infoLocal = EvriViaResourceManager.GetLocalAssetBundleVersionInfo();
					
					HashSet<string> tutorialAssetBundleNames = null;
					if(!completedGacha)
					{
						tutorialAssetBundleNames = EvriViaResourceManager.GetTutorialAssetBundleNames(_infoServer);
					}
					
                    _downloadAbsList = EvriViaResourceManager.CheckAssetBundleVersions(_infoServer, _infoLocal, tutorialAssetBundleNames, out _downloadAbsSize);
                    if (_downloadAbsList.Count > 0)
                    {
                        string desc = string.Format(LocalizationManager.GT_Etc("download_popup_msg"), GlobalFunc.GetInstance().GetFileSizeText(_downloadAbsSize));
                        EvriViaUIPopup.Info popupInfo = EvriViaUIPopup.Info.TwoButtonDefault;
                        popupInfo.cancelTitle = LocalizationManager.GT_Etc("close");
                        popupInfo.message = desc;
                        popupInfo.okTitle = LocalizationManager.GT_Etc("download");
                        popupInfo.okHandler = popupInfo.cancelHandler = delegate (EvriViaUIPopup.Result resPopup) {
                            if (resPopup.result)
                            {
                                StartCoroutine(_DownloadAssetBundles());
                            }
                            else
                            {
                                Application.Quit();
                            }
                        };
                        EvriViaUIManager.Inst.ShowPopup(popupInfo);
                    }
                    else
                    {
						StartCoroutine(_StartLoadingResources());
                    }
                }
                else
                {
                    EvriViaUIPopup.Info popupInfo = EvriViaUIPopup.Info.TwoButtonDefault;
                    popupInfo.cancelTitle = LocalizationManager.GT_Etc("Quit");
                    popupInfo.message = string.Format("Internal Error\n\nInvalid data version\n(expected r{0} but r{1})", EvriViaResourceManager.requiredAbRevision, _infoServer.revision);
                    popupInfo.okTitle = LocalizationManager.GT_Etc("Retry");
                    popupInfo.okHandler = popupInfo.cancelHandler = delegate (EvriViaUIPopup.Result resPopup) {
						if (resPopup.result)
						{
                            _CheckAssetBundleVersions();
						}
                        else
                        {
                            Application.Quit();
                        }
                    };
                    EvriViaUIManager.Inst.ShowPopup(popupInfo);
                }
			}
			else
			{
				EvriViaUIPopup.Info popupInfo = EvriViaUIPopup.Info.TwoButtonDefault;
				popupInfo.cancelTitle = LocalizationManager.GT_Etc("Quit");
				popupInfo.message = LocalizationManager.GT_Etc("download_failed_msg");
				popupInfo.okTitle = LocalizationManager.GT_Etc("Retry");
				popupInfo.okHandler = popupInfo.cancelHandler = delegate (EvriViaUIPopup.Result resPopup) {
					if (resPopup.result)
					{
						_CheckAssetBundleVersions();
					}
					else
					{
						Application.Quit();
					}
				};
				EvriViaUIManager.Inst.ShowPopup(popupInfo);
			}
		});
	}
	
	/// <summary>
	/// Ticks once per second while downloading. The estimate assumes a constant rate: remaining
	/// bytes times elapsed seconds divided by bytes done. With 100 MB total and 25 MB done after 10
	/// s, that is 75 × 10 / 25 = 30 s. Nothing downloaded yet gives -1.
	/// </summary>
	private IEnumerator _UpdateDownloadAbsLeftTime()
	{
		while (_downloadingAssetBundles)
		{
			DateTime dt = DateTime.UtcNow;
			double sec = (dt - _downloadAbsStartDt).TotalSeconds;

			long downloadedSize = _downloadAbsCompleteSize + _downloadAbsCurrentDownloadedSize;
			if (downloadedSize <= 0)
			{
				_downloadAbsLeftTimeSec = -1.0d;
			}
			else
			{
				_downloadAbsLeftTimeSec = (_downloadAbsSize - downloadedSize) * sec / downloadedSize;
			}

			yield return new WaitForSeconds(1.0f);
		}
	}
	
	/// <summary>
	/// Times of 3600 s or more use the hour format, 0 to 3599 s the shorter one, and negatives show
	/// no time. The slider and byte label both use completed plus in-flight bytes against the full
	/// size.
	/// </summary>
	private void _UpdateDownloadAssetBundlesProgressUI()
	{
		string time = null;
		if (_downloadAbsLeftTimeSec >= 3600.0d)
		{
			time = GlobalFunc.GetInstance().getHourTime((int)_downloadAbsLeftTimeSec);
		}
		else if (_downloadAbsLeftTimeSec >= 0.0d)
		{
			time = GlobalFunc.GetInstance().getTime((int)_downloadAbsLeftTimeSec);
		}

		long sz = _downloadAbsCompleteSize+_downloadAbsCurrentDownloadedSize;
		long total = _downloadAbsSize;
		if(string.IsNullOrEmpty(time))
		{
			loadingText.text = string.Format("Downloading ({0}/{1})", _downloadAbsCurrent, _downloadAbsTotal);
		}
		else
		{
			loadingText.text = string.Format("Downloading ({0}/{1}) ({2})", _downloadAbsCurrent, _downloadAbsTotal, time);
		}
		
		loadingSlider.value = (float)((double)sz / (double)total);
		loadingSliderText.text = string.Format("{0:#,##0}/{1:#,##0} bytes", sz, total);
	}
	
	/// <summary>
	/// Plays the prologue first when it has not been shown; only the scene load is awaited, so the
	/// download runs while it plays. The counters are reset and the timer is started by name so a
	/// failed bundle can stop it with StopCoroutine by name. Retries re-enter here with a shorter
	/// list.
	/// </summary>
	private IEnumerator _DownloadAssetBundles()
	{
		_downloadingAssetBundles = true;
		ShowLoading(true);
		loadingSlider.value = 0.0f;
		loadingText.text = string.Empty;

		yield return StartCoroutine(_PrologueStart());
		
		// Players past the Risemara step get the bundle slideshow here if it was not loaded
		// earlier.
		if (DataManager.instance.UdUserInfo.IsCompletedRisemara() && _backTexs == null)
		{
			_SetBackgroundLoadingImage();
		}
		
		_downloadAbsCurrent = 1;
		_downloadAbsTotal = _downloadAbsList.Count;
		_downloadAbsComletedList.Clear();
		
		_downloadAbsCompleteSize = 0;
		_downloadAbsLeftTimeSec = -1.0d;
		_downloadAbsCurrentDownloadedSize = 0;
		_downloadAbsCurrentSize = 0;
		_downloadAbsStartDt = DateTime.UtcNow;
		
		_UpdateDownloadAssetBundlesProgressUI();
		StartCoroutine("_UpdateDownloadAbsLeftTime");
		
		EvriViaResourceManager.DownloadLatestAssetBundles(_infoServer, _infoLocal, _downloadAbsList, _OnDownloadAssetBundlesProgress, _OnDownloadAssetBundle, _OnDownloadAssetBundlesComplete);

		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("Start downloading AssetBundles...\n");
		sb.AppendFormat("Size : {0}\n", GlobalFunc.GetInstance().GetFileSizeText(_downloadAbsSize));
		sb.AppendFormat("Date : {0}\n", _downloadAbsStartDt.ToString("yyyy-MM-dd HH:mm:ss"));
		sb.AppendFormat("List : \n");
		foreach (string abName in _downloadAbsList)
			sb.AppendFormat("- {0}", abName);
		NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 1001, sb.ToString());
	}
	
	/// <summary>
	/// Records the bytes of the bundle in flight; completed bundles are added through
	/// _OnDownloadAssetBundle.
	/// </summary>
	private void _OnDownloadAssetBundlesProgress(string abName, float progress, long downloadedSize, long size)
	{
		_downloadAbsCurrentDownloadedSize = downloadedSize;
		_downloadAbsCurrentSize = size;
		
		_UpdateDownloadAssetBundlesProgressUI();
	}
	
	/// <summary>
	/// On success the count advances and the bundle's size from the server list is added to the
	/// completed bytes. On failure the timer stops and a popup offers retry or quit.
	/// </summary>
	private void _OnDownloadAssetBundle(EvriViaResourceManager._AssetBundleDownloadCompleteInfo abInfo)
	{
		string abName = abInfo.abName;
		bool success = abInfo.success;
		if (success)
		{
			_downloadAbsCurrent = Mathf.Min(_downloadAbsCurrent+1, _downloadAbsTotal);
			_downloadAbsCompleteSize += _infoServer.dict[abName].size;
			_downloadAbsComletedList.Add(abName);
			_UpdateDownloadAssetBundlesProgressUI();
		}
		else
		{
			StopCoroutine("_UpdateDownloadAbsLeftTime");
			
			EvriViaUIPopup.Info popupInfo = EvriViaUIPopup.Info.TwoButtonDefault;
			popupInfo.cancelTitle = LocalizationManager.GT_Etc("Quit");
			popupInfo.message = LocalizationManager.GT_Etc("download_failed_msg");
			popupInfo.okTitle = LocalizationManager.GT_Etc("Retry");
			popupInfo.okHandler = popupInfo.cancelHandler = delegate (EvriViaUIPopup.Result resPopup) {
				if (resPopup.result)
				{
					// Completed bundles leave the pending list and their sizes leave the total.
					// With 5 bundles where the third fails, the retry downloads 3 and the size
					// drops by the first two.
					foreach (string completedAbName in _downloadAbsComletedList)
					{
						_downloadAbsList.Remove(completedAbName);
						_downloadAbsSize -= _infoServer.dict[completedAbName].size;
					}
					StartCoroutine(_DownloadAssetBundles());
				}
				else
				{
					Application.Quit();
				}
			};
			EvriViaUIManager.Inst.ShowPopup(popupInfo);
		}
		
		NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 1002, abInfo.ToString());
	}
	
	/// <summary>
	/// While a scenario is playing, only a message is shown, and PrologueEnd starts the loading
	/// later. Otherwise loading starts here unless it is already running. The flag is cleared last,
	/// which also ends the remaining-time loop.
	/// </summary>
	private void _OnDownloadAssetBundlesComplete()
	{
		bool scenarioPlaying = (EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isPlaying);
		if (scenarioPlaying)
		{
			EvriViaUIManager.Inst.ShowFadePopup(LocalizationManager.GT_Etc("download_success_msg"));
			backGroundTexture.cachedGameObject.SetActive(false);
			HideLoading();
		}
		else
		{
			if (!_loadingAssetBundles)
			{
				StartCoroutine(_StartLoadingResources());
			}
		}
		_downloadingAssetBundles = false;
	}
	
	/// <summary>
	/// Runs once per user settings: prologue is set to 1 and saved before the scene loads, so a
	/// restart does not replay it. The scene is loaded additively and the login camera is turned
	/// off once loading is done.
	/// </summary>
	private IEnumerator _PrologueStart()
	{
		if (EvriViaUserSettings.prologue == 0)
		{
			EvriViaUserSettings.prologue = 1;
			EvriViaUserSettings.Save();
			
			backGroundTexture.cachedGameObject.SetActive(false);
			fireFlake.SetActive(false);

			EvriViaUIManager.Inst.ShowLoadingIndicator();
			AsyncOperation ar = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("TutorialPrologue", LoadSceneMode.Additive);
			yield return ar;
			if (mainCam != null)
				mainCam.gameObject.SetActive(false);
			
			EvriViaUIManager.Inst.HideLoadingIndicator();
			
			NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 1000, "Prologue Started...");
		}
	}
	
	/// <summary>
	/// Public entry that restores the login camera, unloads the prologue scene, fades the
	/// background back in and starts resource loading if it is not already running.
	/// </summary>
	public void PrologueEnd()
	{
		StartCoroutine(_PrologueEnd());
	}
	
	private IEnumerator _PrologueEnd()
	{
		if(mainCam != null)
			mainCam.gameObject.SetActive(true);
		if (UnityEngine.SceneManagement.SceneManager.UnloadScene("TutorialPrologue"))
		{
			yield return null; //이거 있어야함
			backGroundTexture.cachedGameObject.SetActive(true);
			// Starting from alpha 0, the 0.66 s fade must reach 0.99 before _StartLoadingResources
			// goes on, so loading waits for the background.
			backGroundTexture.alpha = 0;
			Go.to(backGroundTexture, 0.66f, new GoTweenConfig().floatProp("alpha", 1.0f));
		}
		NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 1001, "Prologue Ended...");
		
		if (!_loadingAssetBundles)
		{
			StartCoroutine(_StartLoadingResources());
		}
	}
	
	/// <summary>
	/// Sets the flag first so no second start slips in, then waits for any download and for the
	/// background fade. It initializes the resource manager, and success continues in _LoadAssets.
	/// The final loop keeps the coroutine alive until _LoadAssetsHandler clears the flag.
	/// </summary>
	private IEnumerator _StartLoadingResources()
	{
		_loadingAssetBundles = true;
		
		while (_downloadingAssetBundles)
			yield return new WaitForSeconds(0.5f);
		
		// 배경 이미지가 백그라운드로 나갈 때를 대비해 잠깐 sleep
		while (backGroundTexture.alpha < 0.99f)
			yield return new WaitForSeconds(0.5f);
		
		ShowLoading(true);
		loadingSlider.value = 0.0f;
		loadingText.text = LocalizationManager.GT_Etc("loading_ab_data");

		EvriViaResourceManager.Init(delegate(bool flag) {
			NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 2001, "Initialized ResourceManager...");
			
			if (flag)
			{
				_LoadAssets();
			}
			else
			{
				EvriViaUIPopup.Info popupInfo = EvriViaUIPopup.Info.OneButtonDefault;
				popupInfo.message = "Internal Error : Resource initialization failed.";
				popupInfo.okHandler = popupInfo.cancelHandler = delegate(EvriViaUIPopup.Result popupRes) {
					Application.Quit();
				};
				EvriViaUIManager.Inst.ShowPopup(popupInfo);
				
				NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 2099, "Failed initialiazing ResourceManager...");
			}
		});
		
		while (_loadingAssetBundles)
			yield return null;
	}
	
	/// <summary>
	/// Builds the list of bundles to load before entering the game: 25 names, or 26 when the CDN
	/// revision is 34 or higher.
	/// </summary>
	private void _LoadAssets()
	{
		List<string> list = new List<string>();
		list.Add("Sound/BGM");
		list.Add("Sound/UI");
		list.Add("Sound/Voice");
		list.Add("Scenario/Scenario");
		list.Add("Scenario/Cutin");
		list.Add("Scenario/HeroListCut");
		list.Add("UI/AtlasBoss");
		list.Add("UI/AtlasCH");
		list.Add("UI/AtlasEquip");
		list.Add("UI/AtlasItem");
		list.Add("UI/AtlasSkill");
		list.Add("UI/AtlasBuild");
		list.Add("UI/AtlasBanner");
		list.Add("UI/AtlasEventDungeon");
		if (EvriViaResourceManager.abRev >= 34)
		{
			list.Add("UI/AtlasPopup");
		}
		list.Add("UI/LoadingImage");
		list.Add("Gameplay/Localization");
		list.Add("Gameplay/SkillTriggerData");
		list.Add("Gameplay/Formation");
		list.Add("Town/Common");
		list.Add("Town/Event");
		list.Add("Town/Inven_Building");
		list.Add("Town/Inven_Deco");
		list.Add("LevelScene/World_Map");		
		list.Add("LevelScene/MainTown01summer_d");
		list.Add("LevelScene/MainTown01summer_n");
		
		// Both unloaded bundles are in the list above, so the batch load reloads them.
		EvriViaResourceManager.UnloadAssetBundle("Gameplay/Localization", true);
		EvriViaResourceManager.UnloadAssetBundle("UI/LoadingImage", false);
		
		// CRC checking is on only for this batch; _LoadAssetsHandler turns it off again.
		EvriViaResourceManager.checksCRC = true;
		EvriViaResourceManager.LoadAssetBundlesAsync(list.ToArray(), _LoadAssetsProgress, _LoadAssetsHandler);
	}
	
	/// <summary>
	/// Progress runs to 0.95 so the last 5% is left for data initialization. With 25 bundles, index
	/// 10 at half done gives 10.5 / 25 × 0.95 ≈ 0.40.
	/// </summary>
	private void _LoadAssetsProgress(string[] abNames, int idx, float progress)
	{
		_assetBundleLoadValue = (idx+progress)/abNames.Length * 0.95f;
		
		_ShowProgressBar(_assetBundleLoadValue);
	}
	
	public void _LoadAssetsHandler(string[] success, string[] failed)
	{
		// DataManager에서 다운로드 받은 StreamingAssets 폴더 이외의 파일이 삭제 될 경우 crc 오류로 인해
		// 다시 다운로드하지 않고 진입하지 못하는 경우가 있음. 시큐리티 쪽에서 들여다 보질 못해 GEN7루틴에서 
		// 이렇게 처리하는 것으로 잠정 결정
		EvriViaResourceManager.checksCRC = false;

		// Any failed bundle sends the player back to the login screen. The slideshow falls back to
		// the default image, the resource and chat managers are cleaned up, the failed bundles are
		// deleted from the device, and the loading flag is cleared so a later run can start again.
		if (failed.Length > 0)
		{
			_backTexs = null;
			_backTexsIdx = 0;
			_backTexChangeTime = 0.0f;
			backGroundTexture.mainTexture = Resources.Load<Texture2D>("login_background_00");
			
			EvriViaResourceManager.Cleanup();
			EvriViaChatManager.Cleanup();
			
			string localPath = string.Format("{0}/GameAssets", EvriViaResourceManager.devicePath);
			
			foreach (string failedItem in failed)
				EvriViaResourceManager.DeleteAssetBundle(failedItem);
			
			_loadingAssetBundles = false;
			
			HideLoading();
			ShowLogin();
			
			EvriViaUIPopup.Info popupInfo = EvriViaUIPopup.Info.OneButtonDefault;
			popupInfo.message = LocalizationManager.GT_Etc("login_failed_invalid_ab");
			EvriViaUIManager.Inst.ShowPopup(popupInfo);
			
			return;
		}
		
		StringBuilder sb = new StringBuilder();
		sb.Append("Loaded AssetBundle before loading resources...\n");
		sb.AppendFormat("Success ({0})\n", success.Length);
		foreach (string item in success)
			sb.AppendFormat("- {0}\n", item);
		sb.AppendLine();
		sb.AppendFormat("Failed ({0})\n", failed.Length);
		foreach (string item in failed)
			sb.AppendFormat("- {0}\n", item);
		NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 2101, sb.ToString());
		
		// Initialization uses the loaded bundles: BGM, UI sound effects, localization, then skill,
		// sound-effect and formation data. Each data step catches and logs its own errors, so a
		// failure does not stop the handoff.
		GlobalFunc.SetBGMMainResources();
		GlobalFunc.InitSFXsInAssetBundle("Sound/UI");
		LocalizationManager.LoadLocalizationAsset(true, true);
		_InitSkillTriggerDatas();
		_InitSfxTriggerDatas();
		_InitFormationDatas();
		_assetBundleLoadValue = 1.0f;
    	_loadingAssetBundles = false;
		
		_ShowProgressBar(_assetBundleLoadValue);		
		NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 3002, "Loading end...");        
        
        // Players with the gacha done but not the Risemara step get a status update first; all
        // others go straight to LoadingEnd.
        if(completedGacha && !completedRisemara)
        {
        	_ChangeStatusTutorial_CompleteRisemara();
        }
        else
        {
        	EvriViaMain.instance.LoadingEnd();
        }
	}
	
	/// <summary>
	/// Reads the same bundle as _InitSkillTriggerDatas; only assets whose names contain
	/// "UnitSfxData" are used here. Errors are logged under code 2598.
	/// </summary>
	private void _InitSfxTriggerDatas()
	{
		try
		{
			TextAsset[] textAssets = EvriViaResourceManager.LoadAllAssetsFromAssetBundle<TextAsset>("Gameplay/SkillTriggerData");
			for (int i = 0; i < textAssets.Length; i++)
			{
				if(textAssets[i].name.Contains("UnitSfxData"))
				{
					string jsonText = textAssets[i].text;
					DataManager.instance.InitSfxTriggerData(Json.Deserialize(jsonText) as Dictionary<string, object>);
				}
			}
            Debug.Log("Loaded SfxTriggerDatas");
			NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 2502, "Initialized Sfx Trigger datas...");
		}
		catch (Exception e)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Failed initializing Sfx Trigger datas...");
			sb.AppendLine(e.ToString());
			NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 2598, sb.ToString());
		}
	}
	
	/// <summary>
	/// Uses every asset in the bundle except those whose names contain "localization" or
	/// "UnitSfxData". Errors are logged under code 2597.
	/// </summary>
	private void _InitSkillTriggerDatas()
	{
		try
		{
			TextAsset[] textAssets = EvriViaResourceManager.LoadAllAssetsFromAssetBundle<TextAsset>("Gameplay/SkillTriggerData");
			for (int i = 0; i < textAssets.Length; i++)
			{
				if(!textAssets[i].name.Contains("localization") && !textAssets[i].name.Contains("UnitSfxData"))
				{
					string jsonText = textAssets[i].text;
					DataManager.instance.InitSkillTriggerData(Json.Deserialize(jsonText) as Dictionary<string, object>);
				}
			}
            Debug.Log("Loaded SkillTriggerData");
			NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 2501, "Initialized Skill Trigger datas...");
		}
		catch (Exception e)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Failed initializing Skill Trigger datas...");
			sb.AppendLine(e.ToString());
			NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 2597, sb.ToString());
		}
	}
	
	/// <summary>
	/// Parses the single Formation text asset as JSON; any exception, including a missing asset, is
	/// logged under code 2599.
	/// </summary>
	private void _InitFormationDatas()
	{
		try
		{
			TextAsset file = EvriViaResourceManager.Load<TextAsset>("Gameplay/Formation:Formation");
			string textString = file.text;
			DataManager.instance.InitFormationData(Json.Deserialize(textString) as Dictionary<string, object>);
            Debug.Log("Loaded FormationData");
			NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 2503, "Initialized Formation datas...");
		}
		catch (Exception e)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Failed initializing Formation datas...");
			sb.AppendLine(e.ToString());
			NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 2599, sb.ToString());
		}
	}
	
	/// <summary>
	/// Sets the slider; values run from 0 to 1.
	/// </summary>
	private void _ShowProgressBar(float loadvalue)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("{0:N0}%", loadvalue*100.0f);
		loadingSlider.value = loadvalue;
	}
	
	/// <summary>
	/// Polls every 0.25 s. Init is called only when no connection exists, and its callback ends the
	/// wait whether or not it succeeded, so connection state is read again afterwards. A chat login
	/// is sent only when not yet logged in; its wait ends on a null reply, a WaitChatLoginEnd call,
	/// or after 6 s (24 polls). The final login state decides the next step: game data for players
	/// who have not finished the gacha, otherwise the user-data chain.
	/// </summary>
	private IEnumerator _ConnectChatServer()
	{
		ShowLoading(false);
		loadingText.text = LocalizationManager.GT_Etc("loading_chat_server");
		
		if (!EvriViaChatManager.connected)
		{
			_chatInitWait = true;
            EvriViaChatManager.Init(delegate (bool chatSuccess) {
				_chatInitWait = false;
            });
			while (_chatInitWait)
				yield return new WaitForSeconds (0.25f);
		}
		
		if (EvriViaChatManager.connected)
		{
			Debug.Log("채팅 서버 접속 성공");
			
            _chatLoginWait = !EvriViaChatManager.login;
            if (_chatLoginWait)
            {
                SendMessage sendMsg = EvriViaChatManager.NewSendMessage(Method.LOGIN);
                EvriViaChatManager.Send(sendMsg, delegate (SendMessage sp, ReturnMessage rp) {
                    if (rp == null)
                    {
                        WaitChatLoginEnd();
                    }
                });
				
                const float CHAT_LOGIN_WAIT_TIME = 6f;
                float chatLoginWaitTime = 0.0f;
				while (chatLoginWaitTime < CHAT_LOGIN_WAIT_TIME)
				{
					yield return new WaitForSeconds(0.25f);

					if (_chatLoginWait == false)
						break;

					chatLoginWaitTime += 0.25f;
				}

				WaitChatLoginEnd();
			}
			
			if (EvriViaChatManager.login)
			{
				NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 3002, "Chat login success...");
				
				if (!completedGacha)
				{
					if (DataManager.instance.UdUserInfo.statusTutorial >= 3)
					{
						Tutorial_ListUnit();
					}
					else
					{
						ProjectData();
					}
				}
				else
				{
					ShowLoading(false);
					loadingText.text = LocalizationManager.GT_Etc("loading_user_data");
					// A player who has not finished the tutorial skips the attention check and
					// starts at CountMail.
					if (completedTutorial)
					{
						CheckAttention(DataManager.instance.UdUserInfo.sNo);
					}
					else
					{
						CountMail();
					}
				}
			}
			else
			{
				_OnChatLoginFailed("chat_login_failed");
			}
		}
		else
		{
			_OnChatLoginFailed("chat_session_failed");
		}
	}
	
	/// <summary>
	/// Drops the chat session and offers retry or quit; Retry restarts the coroutine on this panel.
	/// </summary>
	private void _OnChatLoginFailed(string msg)
	{
		EvriViaChatManager.Cleanup(false);
		
		HideLoading();
		
		EvriViaUIPopup.Info popupInfo = EvriViaUIPopup.Info.TwoButtonDefault;
		popupInfo.cancelTitle = LocalizationManager.GT_Etc("Quit");
		popupInfo.message = LocalizationManager.GT_Etc(msg);
		popupInfo.okTitle = LocalizationManager.GT_Etc("Retry");
		popupInfo.okHandler = popupInfo.cancelHandler = delegate(EvriViaUIPopup.Result resPopup) {
			if (resPopup.result)
			{
				StartCoroutine(_ConnectChatServer());
			}
			else
			{
				Application.Quit();
			}
		};
		EvriViaUIManager.Inst.ShowPopup(popupInfo);
	}
	
	/// <summary>
	/// Sends tutorial status 11, stores the status the server returns, and ends loading; a failure
	/// goes back to the login buttons.
	/// </summary>
	private void _ChangeStatusTutorial_CompleteRisemara()
	{
		HideLoading();
		EvriViaUIManager.Inst.ShowLoadingIndicator();
		
		NetworkManager.ChangeStatusTutorial(DataManager.instance.UdUserInfo.sNo, 11, delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			EvriViaUIManager.Inst.HideLoadingIndicator();
			
			NetworkManager.ChangeStatusTutorialResult resChangeStatusTutorial = res.GetData<NetworkManager.ChangeStatusTutorialResult>();
			if (resChangeStatusTutorial.Code.Equals("0"))
			{
				DataManager.instance.UdUserInfo.statusTutorial = resChangeStatusTutorial.statusTutorial;
				
				EvriViaMain.instance.LoadingEnd();
			}
			else 
			{
				LoginFailed(resChangeStatusTutorial.Code, "", true);
			}
		});
	}

	/// <summary>
	/// Static, so chat callbacks can end both waits of _ConnectChatServer; the flags are cleared
	/// only while the login panel exists and is showing.
	/// </summary>
	public static void WaitChatLoginEnd()
	{
		EvriViaLoginUI ui = EvriViaUIManager.Inst.GetUI<EvriViaLoginUI>(EvriViaUIManager.Kind.Login);
		if (ui != null)
		{
            if (ui.isShowing)
            {
                ui._chatInitWait = false;
                ui._chatLoginWait = false;
            }
		}
	}
}
