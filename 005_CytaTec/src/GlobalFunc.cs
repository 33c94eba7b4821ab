/*
 * Groups shared game helpers behind a lazily created singleton and a set of static methods. These
 * cover a black full-screen NGUI overlay faded with GoKit tweens, time and string formatting and
 * parsing, slide tweens for panels, loading and releasing BGM, SFX and voice clips in
 * SoundManager, and the world-map flow that shows start screens and content-unlock popups. A fade
 * runs from CameraFadeIn or CameraFadeOut through the camTexFactor property into the camfade
 * texture, which is built on first use, and _camFadeTween holds the one running fade. Each sound
 * setup method has a release method that looks up the same level or group names, so the two must
 * change together. Unlock notices go from Global.openContents bits into a list: ShowOpenContent
 * builds it, _OpenContentPopup dispatches it, and _OutputOpenPopup uses up one entry per popup
 * until the list is empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BravelyChronicle;

public class GlobalFunc
{
	/// <summary>
	/// Created by the first GetInstance call and returned by every later call, so uiCam, camTex and
	/// the fade tween stay shared for the whole program.
	/// </summary>
	private static GlobalFunc instance;

	/// <summary>
	/// Cached by InputSetActive from the "Camera" object the first time input is toggled.
	/// </summary>
	public UICamera uiCam;
	/// <summary>
	/// Backing field for camfade. While it is null, the camfade getter finds or builds the overlay
	/// and resets its look.
	/// </summary>
	public UITexture camTex;
	/// <summary>
	/// The fade tween that is currently running, if any. Each fade call removes it before starting
	/// a new one, so two fades never fight over the alpha.
	/// </summary>
	private AbstractGoTween _camFadeTween;

	/// <summary>
	/// Full-screen overlay texture at z -3000 that is faded to hide or reveal the scene. The setter
	/// only stores a reference and applies none of the setup the getter does.
	/// </summary>
	public UITexture camfade
	{
		get
		{
			// When camTex is null, the setup below runs both for an existing "CameraFade" object
			// and for a new one, so a reused overlay is also reset to transparent black with a
			// disabled collider.
			if (camTex == null)
			{
				if (GameObject.Find("CameraFade"))
				{
					camTex = GameObject.Find("CameraFade").GetComponent<UITexture>();
				}
				else
				{
					// The new overlay is parented to the "Camera" object and sized 1500x900 with a
					// background texture, which the black color below then tints.
					camTex = NGUITools.AddChild<UITexture>(GameObject.Find("Camera"));
					camTex.name = "CameraFade";
					camTex.mainTexture = Resources.Load("Ui_Nb_Background_01") as Texture;
					camTex.width = 1500;
					camTex.height = 900;
				}

				camTex.transform.localPosition = new Vector3(0.0f, 0.0f, -3000.0f);
				camTex.color = Color.black;
				camTex.alpha = 0.0f;
				camTex.depth = 0;
				camTex.autoResizeBoxCollider = true;

				//collider
				BoxCollider collider = camfade.GetComponent<BoxCollider>();
				if (collider == null)
				{
					collider = camfade.gameObject.AddComponent<BoxCollider>();
					collider.isTrigger = true;
				}

				// The collider matches the overlay's size and starts disabled. It is a trigger so
				// it never blocks physics, and nothing in this class turns it on.
				collider.size = camfade.localSize;
				collider.enabled = false;
			}

			return camTex;
		}

		set
		{
			camTex = value;
		}
	}

	/// <summary>
	/// Tweened by name: the fade methods pass the string "camTexFactor" to GoKit, so renaming this
	/// property silently breaks fading. Reading or writing it builds the overlay if needed.
	/// </summary>
	public float camTexFactor
	{
		get { return camfade.alpha; }
		set { camfade.alpha = value; }
	}

	public static GlobalFunc GetInstance()
	{
		if(instance == null)
		{
			instance = new GlobalFunc();
		}

		return instance;
	}

	/// <summary>
	/// Formats seconds as "MM:SS". Minutes wrap at 60, so hours are dropped. For example, 3725.4
	/// gives min = floor(62.09 % 60) = 2 and sec = floor(5.4) = 5, so the result is "02:05".
	/// Negative input gives "00:00".
	/// </summary>
	public String getTime(float time)
	{
		if ( time < 0.0f )
		{
			return "00:00";
		}

		string szTime = string.Empty;
		int min       = Mathf.FloorToInt(time / 60.0f % 60f);
		// min/10 >= 1 tests for two digits. Since min is always below 60, values 0 to 9 get a
		// leading zero.
		if ( min/10 >= 1 )
		{
			szTime += string.Empty + min;
		}
		else
		{
			szTime += "0" + min;
		}

		int sec = Mathf.FloorToInt(time % 60f);
		if ( sec/10 >= 1 )
		{
			szTime += ":" + sec;
		}
		else
		{
			szTime += ":0" + sec;
		}

		return szTime;
	}

	/// <summary>
	/// Formats whole seconds as "HH:MM:SS" with uncapped hours. For example, 3725 gives hour 1, min
	/// 2, sec 5, so the result is "01:02:05", and 360000 gives "100:00:00". Negative input gives
	/// "00:00:00".
	/// </summary>
	public String getHourTime(int time)
	{
		if ( time < 0 )
		{
			return "00:00:00";
		}

		string szTime = string.Empty;
		int hour    = Mathf.FloorToInt(time/3600);
		if ( hour/10 >= 1 )
		{
			szTime += string.Empty + hour;
		}
		else
		{
			szTime += "0" + hour;
		}

		int min = Mathf.FloorToInt(time/60%60);
		if ( min/10 >= 1 )
		{
			szTime += ":" + min;
		}
		else
		{
			szTime += ":0" + min;
		}

		int sec = Mathf.FloorToInt(time%60);
		if ( sec/10 >= 1 )
		{
			szTime += ":" + sec;
		}
		else
		{
			szTime += ":0" + sec;
		}

		return szTime;
	}

	/// <summary>
	/// With showDay, hours wrap at 24 and a localized day prefix appears once d &gt; 0. For
	/// example, 90061 gives d 1, h 25 % 24 = 1, m 1, s 1, so the result is "1&lt;day&gt; 01:01:01".
	/// Without showDay, the same input gives "25:01:01". Zero and negative input give "00:00:00".
	/// </summary>
	public static string GetTimeToString(int time, bool showDay = false)
	{
		if (time > 0)
		{
			int d = Mathf.FloorToInt(time/86400);
			int h = showDay ? Mathf.FloorToInt(time/3600%24) : Mathf.FloorToInt(time/3600);
			int m = Mathf.FloorToInt(time/60%60);
			int s = Mathf.FloorToInt(time%60);

			string szTime = string.Empty;
			if (d > 0 && showDay)
			{
				szTime += string.Format("{0}{1} ", d, LocalizationManager.GT_Etc("day", false));
			}

			return szTime + string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
		}
		return "00:00:00";
	}

	// 서버에서 받은 유니버셜 타임으로 Unix 타임스탬프 생성
	public Int32 GetTimeStamp(DateTime dateTime)
	{
		TimeSpan ts = (dateTime - DateTime.Parse("1970-01-01 09:00:00"));

		int sec = Convert.ToInt32(ts.TotalSeconds);

		return sec;
	}

	/// <summary>
	/// Stops any running fade first so it cannot overwrite the alpha set here on its next update.
	/// </summary>
	public void CameraFadeInit(float alpha)
	{
		_CameraFadeStop();
		camfade.alpha = alpha;
	}

	/// <summary>
	/// Tweens the overlay alpha to 0, which reveals the scene, starting after delay seconds. It
	/// targets this object's camTexFactor with an absolute end value, so it starts from whatever
	/// alpha is current.
	/// </summary>
	public void CameraFadeIn(float duration = 1.0f, float delay = 0.0f, Action onComplete = null)
	{
		_CameraFadeStop();

		_camFadeTween = Go.to(this, duration, new GoTweenConfig().setDelay(delay).floatProp("camTexFactor", 0.0f, false).onComplete((AbstractGoTween t) => 
		{
			if (onComplete != null) onComplete();
		}));
	}

	/// <summary>
	/// Same as CameraFadeIn but tweens alpha to 1, which covers the scene in black. onComplete runs
	/// only if the tween reaches its end, not if a later fade call removes it first.
	/// </summary>
	public void CameraFadeOut(float duration = 1.0f, float delay = 0.0f, Action onComplete = null)
	{
		_CameraFadeStop();

		_camFadeTween = Go.to(this, duration, new GoTweenConfig().setDelay(delay).floatProp("camTexFactor", 1.0f, false).onComplete((AbstractGoTween t) => 
		{
			if (onComplete != null) onComplete();
		}));
	}

	/// <summary>
	/// Leaves _camFadeTween null, so calling it twice or with no fade running does nothing.
	/// </summary>
	private void _CameraFadeStop()
	{
		if (_camFadeTween != null)
		{
			Go.removeTween(_camFadeTween);
			_camFadeTween = null;
		}
	}

	/// <summary>
	/// Turns keyboard, mouse, touch and controller input on or off together on the NGUI camera of
	/// the "Camera" object. That camera is looked up once and cached in uiCam.
	/// </summary>
	public void InputSetActive(bool active)
	{
		if (uiCam == null)
		{
			uiCam = GameObject.Find("Camera").GetComponent<UICamera>();
		}

		if (uiCam != null)
		{
			uiCam.useKeyboard = active;
			uiCam.useMouse = active;
			uiCam.useTouch = active;
			uiCam.useController = active;
		}
	}

	/// <summary>
	/// Wraps any value in an NGUI EventDelegate.Parameter so it can be attached to an event
	/// delegate's parameter list.
	/// </summary>
	public EventDelegate.Parameter MakeParam(object value)
	{
		EventDelegate.Parameter param = new EventDelegate.Parameter();
		param.value = value;

		return param;
	}

	/// <summary>
	/// Drops a two-character numeric suffix and trims the result. For example, "Forest 01" becomes
	/// "Forest" and "Castle" stays "Castle". int.TryParse also accepts suffixes such as "-1" or "
	/// 5". A name shorter than two characters makes Substring throw ArgumentOutOfRangeException.
	/// </summary>
	public static string GetStageName(string mapName)
	{
		string strRet = string.Empty;
		string strLast = mapName.Substring(mapName.Length - 2, 2);
		int variable = 0;
		if (int.TryParse(strLast, out variable))
		{
			strRet = mapName.Substring(0, mapName.Length - 2);
		}
		else
		{
			strRet = mapName;
		}

		return strRet.Trim();
	}

	public static string GetUnitName(string objName)
	{
		if (string.IsNullOrEmpty(objName))
		{
			return string.Empty;
		}

		string strRet = string.Empty;
		// For names that IsMatchCHObjName accepts, the result is the text between the second and
		// third underscores, or after the second underscore to the end. For "a_b_Name_x", the
		// underscores sit at 1, 3 and 8, so Substring(4, 4) gives "Name". With fewer than two
		// underscores, or an underscore at index 0 which stops the loop, the result is empty.
		if (EvriViaResourceManager.IsMatchCHObjName(objName))
		{
			string[] delimiters = { "_" };
			int length = 3;
			int startIndex = -1;
			for (int i = 0; i < length; i++)
			{
				int index = objName.IndexOf('_', startIndex + 1);
				if (index > 0)
				{
					startIndex = index;
					if (i == 1)
					{
						index = objName.IndexOf('_', startIndex + 1);
						if (index < 0)
						{
							strRet = objName.Substring(startIndex + 1, objName.Length - startIndex - 1);
						}
						else
						{
							strRet = objName.Substring(startIndex + 1, index - startIndex - 1);
						}
					}
				}
				else
				{
					break;
				}
			}
		}
		else
		{
			// Other names are split on '_' with empty pieces removed, and the second piece is
			// taken. "Mon_Slime_01" gives "Slime", while a name with no underscore is returned
			// whole.
			string[] delimiters = { "_" };
			string[] results = objName.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
			if (results.Length > 0)
			{
				if (results.Length == 1)
				{
					strRet = results[0];
				}
				else
				{
					strRet = results[1];
				}
			}
		}

		return strRet.Trim();
	}

	/// <summary>
	/// Parses "x,y,z" after stripping every double quote, using invariant-culture floats. For
	/// example, "\"1.5,2,-3\"" gives (1.5, 2, -3). Any piece count other than three, or any piece
	/// that fails to parse, gives Vector3.zero. Null also logs an error.
	/// </summary>
	public Vector3 StringToVector3(string sz)
	{
		if (sz == null) 
		{
			Debug.LogError("Null");
			return Vector3.zero;
		}

		Vector3 ret = Vector3.zero;
		int nIndex = -1;
		while ((nIndex = sz.IndexOf('"')) != -1)
		{
			sz = sz.Remove(nIndex, 1);
		}

		string[] result = sz.Split(new char[] { ',' });
		float x = 0.0f;
		float y = 0.0f;
		float z = 0.0f;

		// NumberStyles.Float allows spaces around each number, so "1, 2, 3" parses too. A failed
		// parse leaves ret at zero even if earlier components parsed.
		if (result.Length == 3 && float.TryParse(result[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(result[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y) && float.TryParse(result[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
		{
			ret = new Vector3(x, y ,z);
		}

		return ret;
	}

	/// <summary>
	/// Splits on commas and keeps only pieces that int.TryParse accepts, in order. "1,x,3" gives
	/// [1, 3]. Null or empty input gives an empty array, never null.
	/// </summary>
	public int[] StringToIntArray(string sz)
	{
		List<int> listInt = new List<int>();
		if (string.IsNullOrEmpty(sz) == false)
		{
			string[] result = sz.Split(new char[] { ',' });
			int nNumber = 0;
			for(int i = 0, max = result.Length; i < max; ++i)
			{
				if (int.TryParse(result[i], out nNumber) == true)
				{
					listInt.Add(nNumber);
				}
			}
		}
		return listInt.ToArray();
	}

	/// <summary>
	/// Snaps the object off-screen at x -1000, activates it, then slides it linearly to x -350 over
	/// 0.2 seconds. y -30 and z -500 stay fixed in both poses.
	/// </summary>
	public void LeftToCenterShowUI(GameObject infoGO, System.Action<AbstractGoTween> complate = null)
	{
		if (infoGO != null)
		{
			infoGO.transform.localPosition = new Vector3(-1000, -30, -500);
			infoGO.SetActive(true);

			GoTweenConfig tween = new GoTweenConfig();
			tween.vector3Prop("localPosition", new Vector3(-350, -30, -500), false);
			tween.setEaseType(GoEaseType.Linear);
			tween.onComplete(obj => { if (complate != null) complate(obj); });

			Go.to(infoGO.transform, 0.2f, tween);
		}
	}

	/// <summary>
	/// Reverses LeftToCenterShowUI by sliding back to x -1000. The object stays active, and
	/// inactive objects are left untouched with no callback. The completion handler is invoked
	/// without a null check, so it must be supplied.
	/// </summary>
	public void CenterToLeftHideUI(GameObject infoGO, System.Action<AbstractGoTween> complate)
	{
		if (infoGO != null)
		{
			if (infoGO.activeInHierarchy)
			{
				GoTweenConfig tween = new GoTweenConfig();
				tween.vector3Prop("localPosition", new Vector3(-1000, -30, -500), false);
				tween.setEaseType(GoEaseType.Linear);
				tween.onComplete(obj => { complate(obj); });
				
				Go.to(infoGO.transform, 0.2f, tween);
			}
		}
	}

	/// <summary>
	/// Returns null, and does not move the object, when it is null or inactive. Otherwise it places
	/// the object at vStart before tweening localPosition to vEnd, and the returned tween lets the
	/// caller stop it.
	/// </summary>
	public GoTween AtoZ(GameObject infoGO, Vector3 vStart, Vector3 vEnd, float duration = 0.2f, System.Action<AbstractGoTween> complate = null, GoEaseType type = GoEaseType.Linear)
	{
		GoTween tween = null;
		if (infoGO != null)
		{
			if (infoGO.activeInHierarchy)
			{
				infoGO.transform.localPosition = vStart;

				GoTweenConfig config = new GoTweenConfig();
				config.vector3Prop("localPosition", vEnd, false);
				config.setEaseType(type);
				config.onComplete(obj => { if (complate != null) { complate(obj); } });
				
				tween = Go.to(infoGO.transform, duration, config);
			}
		}
		return tween;
	}

	/// <summary>
	/// Loads four BGM clips by "bundle:asset" names and registers each under the level name that
	/// ReleaseBGMMainResources looks up: "Town", "Main", "Shop" and "Raid". A clip that fails to
	/// load is skipped without error.
	/// </summary>
	public static void SetBGMMainResources()
	{
		AudioClip clipTown = EvriViaResourceManager.Load<AudioClip>("Sound/BGM:Town");
		AudioClip clipWorld = EvriViaResourceManager.Load<AudioClip>("Sound/BGM:World");
		AudioClip clipShop = EvriViaResourceManager.Load<AudioClip>("Sound/BGM:Shop");
		AudioClip clipRaid = EvriViaResourceManager.Load<AudioClip>("Sound/BGM:BattleRaid");

		if (clipTown != null)
		{
			SoundConnection soundConnection = SoundManager.CreateSoundConnection("Town", clipTown);
			SoundManager.ReplaceSoundConnection(soundConnection);
		}

		if (clipWorld != null)
		{
			SoundConnection soundConnection = SoundManager.CreateSoundConnection("Main", clipWorld);
			SoundManager.ReplaceSoundConnection(soundConnection);
		}

		if (clipShop != null)
		{
			SoundConnection soundConnection = SoundManager.CreateSoundConnection("Shop", clipShop);
			SoundManager.ReplaceSoundConnection(soundConnection);
		}

		if (clipRaid != null)
		{
			SoundConnection soundConnection = SoundManager.CreateSoundConnection("Raid", clipRaid);
			SoundManager.ReplaceSoundConnection(soundConnection);
		}
	}

	/// <summary>
	/// Removes a connection's level entry unless it is the one SoundManager is currently using.
	/// This way the music that is playing survives a release and only idle entries are dropped.
	/// </summary>
	private static void _ReleaseSoundConnection(SoundConnection sc)
	{
		if (sc != null)
		{
			if (SoundManager.GetCurrentSoundConnection() != sc)
			{
				SoundManager.RemoveSoundConnectionForLevel(sc.level);
			}
		}
	}

	/// <summary>
	/// Releases by the same four level names that SetBGMMainResources registers.
	/// </summary>
	public static void ReleaseBGMMainResources()
	{
		SoundConnection sc00 = SoundManager.GetSoundConnectionForThisLevel("Town");
		SoundConnection sc01 = SoundManager.GetSoundConnectionForThisLevel("Main");
		SoundConnection sc02 = SoundManager.GetSoundConnectionForThisLevel("Shop");
		SoundConnection sc03 = SoundManager.GetSoundConnectionForThisLevel("Raid");

		_ReleaseSoundConnection(sc00);
		_ReleaseSoundConnection(sc01);
		_ReleaseSoundConnection(sc02);
		_ReleaseSoundConnection(sc03);
	}

	/// <summary>
	/// Registers up to three tutorial tracks under "Tutorial_1" to "Tutorial_3", which
	/// ReleaseBGMTutorialResources looks up. Missing clips are skipped.
	/// </summary>
	public static void SetBGMTutorialResources()
	{
		AudioClip clipTutorial1 = EvriViaResourceManager.Load<AudioClip>("Sound/BGM:Tutorial_1");
		AudioClip clipTutorial2 = EvriViaResourceManager.Load<AudioClip>("Sound/BGM:Tutorial_2");
		AudioClip clipTutorial3 = EvriViaResourceManager.Load<AudioClip>("Sound/BGM:Tutorial_3");

		if (clipTutorial1 != null)
		{
			SoundConnection soundConnection = SoundManager.CreateSoundConnection("Tutorial_1", clipTutorial1);
			SoundManager.ReplaceSoundConnection(soundConnection);
		}

		if (clipTutorial2 != null)
		{
			SoundConnection soundConnection = SoundManager.CreateSoundConnection("Tutorial_2", clipTutorial2);
			SoundManager.ReplaceSoundConnection(soundConnection);
		}

		if (clipTutorial3 != null)
		{
			SoundConnection soundConnection = SoundManager.CreateSoundConnection("Tutorial_3", clipTutorial3);
			SoundManager.ReplaceSoundConnection(soundConnection);
		}
	}

	public static void ReleaseBGMTutorialResources()
	{
		SoundConnection sc00 = SoundManager.GetSoundConnectionForThisLevel("Tutorial_1");
		SoundConnection sc01 = SoundManager.GetSoundConnectionForThisLevel("Tutorial_2");
		SoundConnection sc02 = SoundManager.GetSoundConnectionForThisLevel("Tutorial_3");

		_ReleaseSoundConnection(sc00);
		_ReleaseSoundConnection(sc01);
		_ReleaseSoundConnection(sc02);
	}

	/// <summary>
	/// The clip for the "LevelScene" level is chosen by Global.gameMode. Daily, Dimension,
	/// Intrusion and Arena share one track, and any other mode keeps "Sound/BGM:Battle", which is
	/// also the fallback when the mode's clip fails to load.
	/// </summary>
	public static void SetBGMBattleResources()
	{
		string abName = "Sound/BGM:Battle";

		switch (Global.gameMode)
		{
		case GameMode.Raid:
			abName = "Sound/BGM:BattleRaid";
			break;
		case GameMode.Suppress:
			abName = "Sound/BGM:02_tobatsu_battle";
			break;
		case GameMode.Daily:
		case GameMode.Dimension:
		case GameMode.Intrusion:
			abName = "Sound/BGM:01_normal_battle";
			break;
            case GameMode.Arena:
                abName = "Sound/BGM:01_normal_battle";
                break;
		default:
			break;
		}

		AudioClip clipBGM = EvriViaResourceManager.Load<AudioClip>(abName);
		if (clipBGM == null)
		{
			clipBGM = EvriViaResourceManager.Load<AudioClip>("Sound/BGM:Battle");
		}

		AudioClip clipWin = EvriViaResourceManager.Load<AudioClip>("Sound/UI:Snd_SE_Result_Win");
		AudioClip clipDefeat = EvriViaResourceManager.Load<AudioClip>("Sound/UI:Snd_SE_Result_Defeat");

		AudioClip clipShop = EvriViaResourceManager.Load<AudioClip>("Sound/BGM:Shop");

		if (clipBGM != null)
		{
			SoundConnection soundConnection = SoundManager.CreateSoundConnection("LevelScene", clipBGM);
			SoundManager.ReplaceSoundConnection(soundConnection);
		}

		if (clipWin != null)
		{
			SoundConnection soundConnection = SoundManager.CreateSoundConnection("Snd_SE_Result_Win", clipWin);
			// OncePlayThrough marks the result stingers to play a single time rather than as
			// looping level music.
			soundConnection.playMethod = SoundManager.PlayMethod.OncePlayThrough;
			SoundManager.ReplaceSoundConnection(soundConnection);
		}

		if (clipDefeat != null)
		{
			SoundConnection soundConnection = SoundManager.CreateSoundConnection("Snd_SE_Result_Defeat", clipDefeat);
			soundConnection.playMethod = SoundManager.PlayMethod.OncePlayThrough;
			SoundManager.ReplaceSoundConnection(soundConnection);
		}

		if (clipShop != null)
		{
			// "Shop" uses the same level name as SetBGMMainResources. ReleaseBGMBattleResources
			// does not release it, so it stays until ReleaseBGMMainResources runs.
			SoundConnection soundConnection = SoundManager.CreateSoundConnection("Shop", clipShop);
			SoundManager.ReplaceSoundConnection(soundConnection);
		}

		if (Global.gameMode == GameMode.Tutorial)
		{
			// 최초 튜토리얼에서 결과 화면 출력 직전 튜토리얼 메인 맵으로 이동하므로 배틀 리소스가 언로드된 상태
			// Non Main 모드로 빠지기 때문에 기본 전투곡 재생됨
			// 레벨씬에서 Non Main 모드인 경우, Raid 곡을 플레이하도록 예외처리 추가
			AudioClip clipRaidBGM = EvriViaResourceManager.Load<AudioClip>("Sound/BGM:BattleRaid");
			if (clipRaidBGM != null)
			{
				SoundConnection soundConnection = SoundManager.CreateSoundConnection("BattleRaid", clipRaidBGM);
				SoundManager.ReplaceSoundConnection(soundConnection);
			}

			AudioClip clipTownBGM = EvriViaResourceManager.Load<AudioClip>("Sound/BGM:Town");
			if (clipTownBGM != null)
			{
				SoundConnection soundConnection = SoundManager.CreateSoundConnection("Town", clipTownBGM);
				SoundManager.ReplaceSoundConnection(soundConnection);
			}

			// 튜토리얼 1화 전투 직접 진입의 경우
			AudioClip clipTUT_1_BGM = Resources.Load<AudioClip>("Sound/BGM/Tutorial_1");
			if (clipTUT_1_BGM != null)
			{
				SoundConnection soundConnection = SoundManager.CreateSoundConnection("Tutorial_1", clipTUT_1_BGM);
				SoundManager.ReplaceSoundConnection(soundConnection);
			}
		}
	}

	/// <summary>
	/// Releases "LevelScene", both result stingers, and the tutorial-only "BattleRaid" and
	/// "Tutorial_1" entries. "Shop" and "Town" are not touched here.
	/// </summary>
	public static void ReleaseBGMBattleResources()
	{
		SoundConnection sc00 = SoundManager.GetSoundConnectionForThisLevel("LevelScene");
		SoundConnection sc01 = SoundManager.GetSoundConnectionForThisLevel("Snd_SE_Result_Win");
		SoundConnection sc02 = SoundManager.GetSoundConnectionForThisLevel("Snd_SE_Result_Defeat");

		SoundConnection sc03 = SoundManager.GetSoundConnectionForThisLevel("BattleRaid");
		SoundConnection sc04 = SoundManager.GetSoundConnectionForThisLevel("Tutorial_1");

		_ReleaseSoundConnection(sc00);
		_ReleaseSoundConnection(sc01);
		_ReleaseSoundConnection(sc02);
		_ReleaseSoundConnection(sc03);
		_ReleaseSoundConnection(sc04);
	}

	/// <summary>
	/// Zero-pads the grade to two digits, so 3 gives "Ui_B_IE_Frame_03" and 12 gives
	/// "Ui_B_IE_Frame_12". The outer string.Format gets a string without braces and returns it
	/// unchanged.
	/// </summary>
	public string GetIconFrameName(int grade)
	{
		return string.Format(string.Format("Ui_B_IE_Frame_{0:00}", grade));
	}

	/// <summary>
	/// Same pattern as GetIconFrameName: 3 gives "EpuitBack_03".
	/// </summary>
	public string GetIconBackName(int grade)
	{
		return string.Format(string.Format("EpuitBack_{0:00}", grade));
	}

	/// <summary>
	/// Returns false on every call.
	/// </summary>
	public bool ClearAchievement()
	{
		return false;
	}

	/// <summary>
	/// Calls okHandler right away, if it is non-null.
	/// </summary>
	public void CheckEquipCount(System.Action okHandler, System.Action cancelHandeler = null)
	{
		if (okHandler != null) okHandler();
	}

	/// <summary>
	/// Counts entries in DataManager's UdEquipInfo whose unitSeq is 0.
	/// </summary>
	public int GetEquipCount()
	{
		int nCount = 0;
		foreach (KeyValuePair<long, UdEquip> udEquip in DataManager.instance.UdEquipInfo)
		{
			if (udEquip.Value.unitSeq == 0)
			{
				nCount++;
			}
		}

		return nCount;
	}

	/// <summary>
	/// Does nothing when the payload does not convert to a list or the list is empty. ListData must
	/// be assigned before InitData, which builds the view from it.
	/// </summary>
	public void OutputClearAchievement(object obj)
	{
		var data = DataManager.instance.JsonToObject<List<object>>(obj);
		if (data == null)
		{
			return;
		}

		if (data.Count == 0)
		{
			return;
		}
		
		EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_Clear , false);
		EvriViaClearAchievement clear = (EvriViaClearAchievement)ui;
		clear.ListData = data;
		clear.InitData();
	}

	/// <summary>
	/// Reopens the screen recorded in Global.mainUIState. Only after a screen is shown is the state
	/// reset to None, so each recorded state is replayed once. None, SubStageQuest and unlisted
	/// states return false and leave the state as it is.
	/// </summary>
	public bool ShowStartUI()
	{
		switch (Global.mainUIState)
		{
		case MainUIState.SubStageWorldMap: // 보물상자 반복
			EvriViaUIManager.Inst.GetUI<EvriViaCtrlBtn>(EvriViaUIManager.Kind.Obj_WorldButton).ChangeCamera(EvriViaCtrlBtn.CAM.Cam2D, int.MaxValue);
			break;
		case MainUIState.SubStageDaily: // 일일 던전 반복
			EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SPDungeon);
			break;
		case MainUIState.SubStageJewel: // 보석 던전 반복
			EvriViaSpDungeon spDungeonUI = (EvriViaSpDungeon)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SPDungeon);
			spDungeonUI.OnClickTab(SPDungeonType.Jewel, true);
			break;
		case MainUIState.SubStageRaid:
			EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Raid);
			break;
		case MainUIState.SubStageDimension:
			EvriViaDimensionUI.ignoresTweenOnShow = true;
			EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Dimension);
			break;
		case MainUIState.Intrude:
			EvriViaCtrlBtn ctrlBtn = EvriViaUIManager.Inst.GetUI<EvriViaCtrlBtn>(EvriViaUIManager.Kind.Obj_WorldButton);
			if (ctrlBtn != null)
			{
				ctrlBtn.intrusion.OnEnter();
			}
			break;
		case MainUIState.Suppress:
			EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SpecialStage_BossDungeon);
			break;
		case MainUIState.EventDungeon:
			EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.EventDungeonCategory);

			// The category screen opens first. The event dungeon info is opened on top only when
			// the stored quest has a non-zero stageId.
			int stageId = DataManager.instance.GdQuestInfo[Global.GetModeStageID(GameMode.EventDungeon)].stageId;
			if (stageId != 0)
			{
				EvriViaEventDungeonInfo eventDungeonUI = (EvriViaEventDungeonInfo)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.EventDungeon);
				eventDungeonUI.Set(stageId);
			}
			break;
		case MainUIState.Arena:
			EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Arena_Lobby);
			break;
		case MainUIState.None:
		case MainUIState.SubStageQuest:
		default:
			return false;
		}

		// 출력 상태 원복
		Global.mainUIState = MainUIState.None;

		return true;
	}

	// 콘텐츠 활성화 알림
	public struct tagOpenContentInfo
	{
		/// <summary>
		/// Chaining to this() zeroes every field before the assignments, which a struct constructor
		/// needs before it can assign its fields.
		/// </summary>
		public tagOpenContentInfo(string title, string text, OpenContents content) : this ()
		{
			this.title = title;
			this.text = text;
			this.openContent = content;
		}
		public string title;
		public string text;
		public OpenContents openContent;
	}

	/// <summary>
	/// Turns the bits in Global.openContents into unlock notices, but only in the "Main" scene.
	/// Elsewhere it returns false and keeps the bits for a later call. Once the list is built, the
	/// bits are cleared to 0 whether or not any notice passed its CheckOpenContent test. The method
	/// returns true when at least one popup was queued.
	/// </summary>
	public bool ShowOpenContent()
	{
		if (Global.openContents == 0)
		{
			return false;
		}
		
		List<tagOpenContentInfo> list = new List<tagOpenContentInfo>();
		
		// Each rank comes from a fixed GdDungeonLimitedRank id and fills the {0} slot of that
		// content's localized text. The daily-dungeon level comes from GdSpecialDungeonSchedule.
		int nRank1 = GdDungeonLimitedRank.GetData(2).limitedRank;
		int nRank2 = GdDungeonLimitedRank.GetData(5).limitedRank;
		int nRank3 = GdDungeonLimitedRank.GetData(3).limitedRank;
		int nRank4 = GdSpecialDungeonSchedule.GetMinLv();
		int nRank5 = GdDungeonLimitedRank.GetData(6).limitedRank;
		int nRank6 = GdDungeonLimitedRank.GetData(7).limitedRank;
		
		string title = string.Empty;
		string text = string.Empty;
		
		bool isInTheWorld = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("Main");
		
		if (isInTheWorld == false)
		{
			return false;
		}
		
		// The order of these checks sets the popup order: boss (2), chatting (32), arena (64),
		// dimension (4), intrusion (16), raid (8), then daily (1). For example, openContents 10
		// with both contents open gives [BossDungeon, Raid].
		if ((Global.openContents & 2) == 2 && DataManager.instance.CheckOpenContent(UdEventDungeon.Contents.boss))
		{
			title = LocalizationManager.GT_Etc("special_boss_dungeon", false);
			text = string.Format(LocalizationManager.GT_Etc("open_content_bossdungeon", false), nRank3);
			list.Add(new tagOpenContentInfo(title, text, OpenContents.BossDungeon));
		}
		
		if ((Global.openContents & 32) == 32)
		{
			title = LocalizationManager.GT_Etc("open_content_open_chatting", false);
			// The chatting text fills its slot with the constant 5 rather than a table value.
			text = string.Format(LocalizationManager.GT_Etc("open_content_chatting", false), 5);
			list.Add(new tagOpenContentInfo(title, text, OpenContents.Chatting));
		}
		
		if ((Global.openContents & 64) == 64 && DataManager.instance.CheckOpenContent(UdEventDungeon.Contents.arena))
		{
			title = LocalizationManager.GT_Etc("arena", false);
			text = string.Format(LocalizationManager.GT_Etc("open_content_arena", false), nRank6);
			list.Add(new tagOpenContentInfo(title, text, OpenContents.Arena));
		}
		
		if ((Global.openContents & 4) == 4 && DataManager.instance.CheckOpenContent(UdEventDungeon.Contents.dimension))
		{
			title = LocalizationManager.GT_Etc("75", false);
			text = string.Format(LocalizationManager.GT_Etc("open_content_dimension", false), nRank1);
			list.Add(new tagOpenContentInfo(title, text, OpenContents.Dimension));
		}
		
		if ((Global.openContents & 16) == 16)
		{
			title = LocalizationManager.GT_Etc("intrusion", false);
			text = string.Format(LocalizationManager.GT_Etc("open_content_intrusion", false), nRank5);
			list.Add(new tagOpenContentInfo(title, text, OpenContents.Intrusion));
		}
		
		if ((Global.openContents & 8) == 8 && DataManager.instance.CheckOpenContent(UdEventDungeon.Contents.raid))
		{
			title = LocalizationManager.GT_Etc("special_raid", false);
			text = string.Format(LocalizationManager.GT_Etc("open_content_raid", false), nRank2);
			list.Add(new tagOpenContentInfo(title, text, OpenContents.Raid));
		}
		
		if ((Global.openContents & 1) == 1 && DataManager.instance.CheckOpenContent(UdEventDungeon.Contents.dailydungeon))
		{
			title = LocalizationManager.GT_Etc("special_dungeon", false);
			text = string.Format(LocalizationManager.GT_Etc("open_content_spdungeon", false), nRank4);
			list.Add(new tagOpenContentInfo(title, text, OpenContents.SpDungeon));
		}
		
		Global.openContents = 0;
		
		_OpenContentPopup(list);

		return list.Count > 0 ? true : false;
	}

	/// <summary>
	/// Handles only the first notice. It picks the UI kind to open and whether the popup gets an
	/// enter button; Intrusion and Chatting keep kind None. An unknown content logs an error and
	/// stops, so the notices after it are not shown.
	/// </summary>
	private void _OpenContentPopup(List<tagOpenContentInfo> list)
	{
		if (list.Count == 0)
		{
			return;
		}

		EvriViaUIManager.Kind kind = EvriViaUIManager.Kind.None;
		bool isEnter = false;
		switch (list[0].openContent)
		{
		case OpenContents.Dimension:
			kind = EvriViaUIManager.Kind.Dimension;
			isEnter = true;
			break;
		case OpenContents.Raid:
			kind = EvriViaUIManager.Kind.Raid;
			isEnter = true;
			break;
		case OpenContents.BossDungeon:
			kind = EvriViaUIManager.Kind.SpecialStage_BossDungeon;
			isEnter = true;
			break;
		case OpenContents.SpDungeon:
			kind = EvriViaUIManager.Kind.SPDungeon;
			isEnter = true;
			break;

		case OpenContents.Intrusion:
			isEnter = false;
			break;

		case OpenContents.Chatting:
			isEnter = false;
			break;

		case OpenContents.Arena:
			kind = EvriViaUIManager.Kind.Arena_Lobby;
			isEnter = true;
			break;

		default:
			Debug.LogError(list[0].openContent);
			return;
		}

		// 월드맵의 버튼 무대제막식 체크
		if (Global.actionStart != null)
		{
			Global.actionEnd = () =>
			{
				Global.actionEnd = null;
				_OutputOpenPopup(list, kind, isEnter);
			};
			Global.actionStart(list[0].openContent);
		}
		else
		{
			_OutputOpenPopup(list, kind, isEnter);
		}
	}

	/// <summary>
	/// Plays the unlock animation for the first notice's button, then shows the popup. Each handler
	/// reads list[0] at click time and either moves on to the next notice or ends the chain.
	/// </summary>
	private void _OutputOpenPopup(List<tagOpenContentInfo> list, EvriViaUIManager.Kind kind, bool isEnter)
	{
		EvriViaCtrlBtn ctrlBtn = EvriViaUIManager.Inst.GetUI<EvriViaCtrlBtn>(EvriViaUIManager.Kind.Obj_WorldButton);
		if (ctrlBtn != null)
		{
			ctrlBtn.SetOpenLockAni(list[0].openContent);
		}

		EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_PopupOpenContents);
		EvriViaOpenContents popup = (EvriViaOpenContents)ui;
		
		// Enter-style notices get two buttons. "ok" removes the content's bits from
		// Global.openContents, drops this notice and recurses to the next. "open_content" goes to
		// the content and clears the list, so the remaining notices are never shown.
		if (isEnter)
		{
			popup.Set(list[0].title , list[0].text 
			          , LocalizationManager.GT_Etc("ok", false)
			          , (System.Action)(() =>
			                            {
				Global.openContents &= ~(int)list[0].openContent;
				list.RemoveAt(0);
				_OpenContentPopup(list);
			})
			, LocalizationManager.GT_Etc("open_content", false)
			, (System.Action)(() =>
			                  {
				tagOpenContentInfo info = list[0];
				switch (info.openContent)
				{
				// Dimension is entered through the world button's own handler rather than by
				// showing the UI kind directly.
				case OpenContents.Dimension:
					if (ctrlBtn != null)
					{
						ctrlBtn.OnClickDimension();
					}
					break;
				default:
					EvriViaUIManager.Inst.Show(kind);
					break;
				}

				ctrlBtn.SetOpenContents();
				list.Clear();
			}));
		}
		else
		{
			// Notices without an enter button get a single "ok". For Intrusion it enters intrusion
			// through the world button and ends the chain. For anything else it moves on to the
			// next notice.
			popup.Set(list[0].title, list[0].text, LocalizationManager.GT_Etc("ok", false), (System.Action)(() =>
			{
				if (list[0].openContent == OpenContents.Intrusion)
				{
					if (ctrlBtn != null)
					{
						ctrlBtn.OnClickIntrusion();
						ctrlBtn.SetOpenContents();
					}
					
					list.Clear();
				}
				else
				{
					list.RemoveAt(0);
					_OpenContentPopup(list);
				}
			})
			, null, null);
		}
	}

	/// <summary>
	/// Values of 0 or less are treated as 1 byte, giving "~0.0KB". Below 1 MiB the size is shown in
	/// KB, so 1536 gives "~1.5KB". Otherwise it is shown in MB, so 5242880 gives "~5.0MB". Group
	/// and decimal separators follow the current culture.
	/// </summary>
	public string GetFileSizeText(long fileSize)
	{
		string strResult = string.Empty;

		if (fileSize <= 0)
		{
			fileSize = 1;
		}

		if (fileSize < 1048576)
		{
			strResult = string.Format("~{0:#,##0.0}KB", (fileSize / 1024.0));
		}
		else
		{
			strResult = string.Format("~{0:#,##0.0}MB", (fileSize / 1048576.0));
		}

		return strResult;
	}


	/// <summary>
	/// 원소값으로 색상을 반환
	/// </summary>
	/// <param name="elementType"></param>
	/// <returns></returns>
	public Color GetElementColor(CytaTec.ElementType elementType)
	{
		// Each element has a fixed opaque Color32, and every other value falls through to mid gray
		// (128, 128, 128). Color32 converts implicitly to Color with channels scaled to 0..1.
		switch (elementType)
		{
			case CytaTec.ElementType.Fire:
				return new Color32(255, 0, 54, byte.MaxValue);
			case CytaTec.ElementType.Water:
				return new Color32(0, 173, 255, byte.MaxValue);
			case CytaTec.ElementType.Earth:
				return new Color32(130,255,0,byte.MaxValue);
			case CytaTec.ElementType.Light:
				return new Color32(255, 255, 70, byte.MaxValue);
			case CytaTec.ElementType.Dark:
				return new Color32(210, 37, 255, byte.MaxValue);
		}
		return new Color32(128, 128, 128, byte.MaxValue);
	}

	/// <summary>
	/// Returns true only if every UTF-16 char falls in one of the ranges below. Null or empty input
	/// gives false, and the loop stops at the first char outside the ranges. Basic Latin here
	/// starts at space, so tabs and newlines fail. Characters stored as surrogate pairs also fail,
	/// since neither half lies in any listed range.
	/// </summary>
	public bool ValidateJapaneseCharacters(string input)
	{
		if (string.IsNullOrEmpty(input)) return false;

		bool bValidate = true;

		const int BASIC_LATIN_LOW = (int)'\u0020';
		const int BASIC_LATIN_HIGH = (int)'\u00FE';

		const int HIRAGANA_LOW = (int)'\u3041';
		const int HIRAGANA_HIGH = (int)'\u3096';
		const int KATAKANA_LOW = (int)'\u30A0';
		const int KATAKANA_HIGH = (int)'\u30FF';
		
		const int ExtensionA_LOW = (int)'\u3400';
		const int ExtensionA_HIGH = (int)'\u4DB5';
		const int CJK_LOW = (int)'\u4E00';
		const int CJK_HIGH = (int)'\u9FCB';

		const int CJK_COMPATIBILITY_LOW = (int)'\uF900';
		const int CJK_COMPATIBILITY_HIGH = (int)'\uFA6A';
		const int CJK_COMPATIBILITY_RADICAL_LOW = (int)'\u2E80';
		const int CJK_COMPATIBILITY_RADICAL_HIGH = (int)'\u2FD5';

		const int HALFWIDTH_KATAKANA_LOW = (int)'\uFF5F';
		const int HALFWIDTH_KATAKANA_HIGH = (int)'\uFF9F';
		const int FULLWIDTH_LATIN_LOW = (int)'\uFF01';
		const int FULLWIDTH_LATIN_HIGH = (int)'\uFF5E';

		for (int i = 0; i < input.Length; ++i)
		{
			char c = input[i];
			bool bCheck = false;

			bCheck = bCheck || (c >= BASIC_LATIN_LOW && c <= BASIC_LATIN_HIGH);

			if (!bCheck) bCheck = bCheck || (c >= HIRAGANA_LOW && c <= HIRAGANA_HIGH);
			if (!bCheck) bCheck = bCheck || (c >= KATAKANA_LOW && c <= KATAKANA_HIGH);
			
			if (!bCheck) bCheck = bCheck || (c >= ExtensionA_LOW && c <= ExtensionA_HIGH);
			if (!bCheck) bCheck = bCheck || (c >= CJK_LOW && c <= CJK_HIGH);
			
			if (!bCheck) bCheck = bCheck || (c >= CJK_COMPATIBILITY_LOW && c <= CJK_COMPATIBILITY_HIGH);
			if (!bCheck) bCheck = bCheck || (c >= CJK_COMPATIBILITY_RADICAL_LOW && c <= CJK_COMPATIBILITY_RADICAL_HIGH);

			if (!bCheck) bCheck = bCheck || (c >= HALFWIDTH_KATAKANA_LOW && c <= HALFWIDTH_KATAKANA_HIGH);
			if (!bCheck) bCheck = bCheck || (c >= FULLWIDTH_LATIN_LOW && c <= FULLWIDTH_LATIN_HIGH);

			bValidate &= bCheck;
			if (!bValidate)
			{
				break;
			}
		}

	    return bValidate;
	}

	/// <summary>
	/// 장비 성급 아책변경으로 색 변경이 필요
	/// </summary>
	/// <param name="gdEquip"></param>
	/// <param name="udEquip"></param>
	/// <returns></returns>
	public string GetEquipStar(GdEquip gdEquip, UdEquip udEquip)
	{
		string strStar = string.Empty;
			
		// gradeIndex(강화된 등급)으로 별색상, gradeIndex 가져오는 함수가 없으니 equipGrade를 강화된 등급으로 사용
		strStar = string.Format("Img_grade_star_{0:00}", gdEquip.equipGrade);

		return strStar;
	}

	/// <summary>
	/// Refills the SFX group named after the bundle with every clip in it. Clips already in the
	/// group are deleted first, and each clip name is deleted again before saving, so repeated
	/// calls leave one entry per clip. A bundle that is not loaded only logs a warning.
	/// </summary>
	public static void InitSFXsInAssetBundle(string abName)
	{
		if (EvriViaResourceManager.IsLoadedAssetBundle(abName) == false)
		{
			Debug.LogWarning(string.Format("Asset bundle ({0}) is not loaded.", abName));
			return;
		}

		if (SoundManager.ClipNameIsValid(abName))
		{
			AudioClip[] array = SoundManager.LoadAllFromGroup(abName);
			SoundManager.DeleteSFX(array);
		}
		else
		{
			SoundManager.CreateSFXGroup(abName);
		}

		AudioClip[] clipArray = EvriViaResourceManager.LoadAllAssetsFromAssetBundle<AudioClip>(abName);
		foreach (AudioClip clip in clipArray)
		{
			if (SoundManager.ClipNameIsValid(clip.name))
			{
				SoundManager.DeleteSFX(clip.name);
			}
			SoundManager.SaveSFX(clip, abName);
		}
	}

	/// <summary>
	/// Adds or replaces one clip, "abName:sfxName", in the bundle's group. The group is created
	/// only if missing, and the clips already in it are kept.
	/// </summary>
	public static void InitSFXInAssetBundle(string abName, string sfxName)
	{
		if (EvriViaResourceManager.IsLoadedAssetBundle(abName) == false)
		{
			Debug.LogWarning(string.Format("Asset bundle ({0}) is not loaded.", abName));
			return;
		}

		if (SoundManager.ClipNameIsValid(abName) == false)
		{
			SoundManager.CreateSFXGroup(abName);
		}

		AudioClip clip = EvriViaResourceManager.Load<AudioClip>(string.Format("{0}:{1}", abName, sfxName));
		if (clip != null)
		{
			if (SoundManager.ClipNameIsValid(clip.name))
			{
				SoundManager.DeleteSFX(clip.name);
			}
			SoundManager.SaveSFX(clip, abName);
		}
	}

	/// <summary>
	/// Empties or creates the "Sound/Voice" group, then loads only the battle voice clips of units
	/// in the current party and the selected friend unit. The HashSets keep units that share an
	/// sfxName from loading the same clips twice.
	/// </summary>
	public static void InitVoiceInAssetBundle()
	{
		string abName = "Sound/Voice";
		if (EvriViaResourceManager.IsLoadedAssetBundle(abName) == false)
		{
			Debug.LogWarning(string.Format("Asset bundle ({0}) is not loaded.", abName));
			return;
		}

		if (SoundManager.ClipNameIsValid(abName))
		{
			AudioClip[] array = SoundManager.LoadAllFromGroup(abName);
			SoundManager.DeleteSFX(array);
		}
		else
		{
			SoundManager.CreateSFXGroup(abName);
		}

		HashSet<string> beforeTouchVoices = new HashSet<string>();
		HashSet<string> unitSfxNames = new HashSet<string>();

		// Party Units : 팀 편성 유닛들
		long[] longs = EvriViaUserSettings.GetParty(Global.partyNumber);
		for (int i = 0; i < longs.Length; ++i)
		{
			if (longs[i] == 0) continue;

			UdUnit unit = DataManager.instance.GetUdUnit(longs[i]);
			// Skips slots whose lookup returns a unit with a different unitSeq than the one stored
			// in the party.
			if (unit.unitSeq != longs[i]) continue;

			string sfxName = unit.gdUnit.sfxName;
			if (string.IsNullOrEmpty(sfxName) == false)
			{
				unitSfxNames.Add(sfxName);
			}
		}

		// Friend Unit : 선택한 용병 유닛
		if (Global.battleFriend.unitId != 0)
		{
			string sfxName = DataManager.instance.GdUnitInfo[Global.battleFriend.unitId].sfxName;
			if (string.IsNullOrEmpty(sfxName) == false)
			{
				unitSfxNames.Add(sfxName);
			}
		}

		string[] clipNames = EvriViaResourceManager.GetAllAssetNames(abName);
		for (int i = 0, max = clipNames.Length; i < max; ++i)
		{
			string clipName = System.IO.Path.GetFileNameWithoutExtension(clipNames[i]);
			
			bool bAdd = false;
			foreach (string name in unitSfxNames)
			{
				// Matches the file name, without folder or extension, against the prefix. An
				// sfxName of "Knight" gives "voice_knight_battle", which
				// "voice_knight_battle_01.ogg" matches. The comparison is case-sensitive, and only
				// the sfxName side is lowercased.
				if (clipName.StartsWith(string.Format("voice_{0}_battle", name.ToLower())))
				{
					bAdd = true;
					break;
				}
			}

			if (bAdd)
			{
				beforeTouchVoices.Add(clipName);
			}
		}

		foreach (string name in beforeTouchVoices)
		{
			AudioClip clip = EvriViaResourceManager.Load<AudioClip>(string.Format("Sound/Voice:{0}", name));
			if (clip != null)
			{
				if (SoundManager.ClipNameIsValid(clip.name))
				{
					SoundManager.DeleteSFX(clip.name);
				}
				SoundManager.SaveSFX(clip, abName);
			}
		}
	}

	/// <summary>
	/// Deletes every clip in the group. The group itself is not removed, and a group that does not
	/// exist is ignored.
	/// </summary>
	public static void ReleaseSFXsInAssetBundle(string abName)
	{
		if (SoundManager.GroupNameIsValid(abName))
		{
			AudioClip[] array = SoundManager.LoadAllFromGroup(abName);
			if (array != null)
			{
				SoundManager.DeleteSFX(array);
			}
		}
	}

	/// <summary>
	/// A clipName containing "voice_", in any case, is played as is. Otherwise the name is built
	/// from the unit's sfxName: sfx "Knight" with "attack" gives "Voice_Knight_attack". It returns
	/// null when unitId is 0 or below or the unit has no sfxName.
	/// </summary>
	public static AudioSource PlayVoice(int unitId, string clipName, float delay = 0.0f, GameObject go = null)
	{
		AudioSource audioSource = null;

		if (clipName.ToLower().Contains("voice_"))
		{
			audioSource = PlayVoice(clipName, delay, go);
		}
		else if (unitId > 0)
		{
			GdUnit gdUnit = DataManager.instance.GdUnitInfo[unitId];
			string sfx = gdUnit.sfxName;
			if (string.IsNullOrEmpty(sfx) == false)
			{
				string fullPathClipName = string.Format("Voice_{0}_{1}", sfx, clipName);
				audioSource = PlayVoice(fullPathClipName, delay, go);
			}
		}

		return audioSource;
	}

	public static AudioSource PlayVoice(string clipName, float delay = 0.0f, GameObject go = null)
	{
		// Voices play at 61.5% of the user SFX volume, and at 0 when SFX is off. For example,
		// volume 0.8 gives 0.492.
		float volume = EvriViaUserSettings.sfxOn ? EvriViaUserSettings.sfxVolume * 0.615f : 0;
		AudioSource audio = null;

		if (go == null)
		{
			audio = SoundManager.PlaySFX(clipName, false, delay, volume);
		}
		else
		{
			audio = SoundManager.PlaySFX(go, clipName, false, delay, volume);
		}
		
		// 릴리즈된 클립 사용 시
		if (audio == null)
		{
			if (SoundManager.GroupNameIsValid("Sound/Voice") == false)
			{
				SoundManager.CreateSFXGroup("Sound/Voice");
			}

			if (clipName.Contains("Voice_"))
			{
				string[] results = clipName.Split(new char[] { '_' });
				if (results.Length > 2)
				{
					if (EvriViaResourceManager.IsLoadedAssetBundle("Sound/Voice") == false)
					{
						// When the bundle must be loaded first, playback happens in the callback
						// after this method has returned. The caller then gets null even though
						// the voice plays later.
						EvriViaResourceManager.LoadAssetBundleAsync("Sound/Voice", null,
						(success) =>
						{
							AudioClip clip = EvriViaResourceManager.Load<AudioClip>(string.Format("Sound/Voice:{0}", clipName));
							SoundManager.SaveSFX(clip, "Sound/Voice");
							if (go == null)
							{
								audio = SoundManager.PlaySFX(clipName, false, delay, volume);
							}
							else
							{
								audio = SoundManager.PlaySFX(go, clipName, false, delay, volume);
							}
						});
					}
					else
					{
						AudioClip clip = EvriViaResourceManager.Load<AudioClip>(string.Format("Sound/Voice:{0}", clipName));
						SoundManager.SaveSFX(clip, "Sound/Voice");
						if (go == null)
						{
							audio = SoundManager.PlaySFX(clipName, false, delay, volume);
						}
						else
						{
							audio = SoundManager.PlaySFX(go, clipName, false, delay, volume);
						}
					}
				}
			}
		}
		
		return audio;
	}

	/// <summary>
	/// Passing Vector3.zero, or leaving pos out, places the prefab at (-320, -71, 0), so this
	/// helper cannot put it at the exact origin. NGUITools.AddChild instantiates the loaded prefab
	/// under parent.
	/// </summary>
	public static EvriViaUnitEquipInfo CreateEquipInfo(GameObject parent, Vector3 pos = default(Vector3))
	{
		EvriViaUnitEquipInfo equipInfo = null;
		
		if (pos == Vector3.zero)
		{
			pos = new Vector3(-320,-71,0);
		}
		
		GameObject _go = Resources.Load("UI/Common/Obj_UnitEquipInfo") as GameObject;
		_go = NGUITools.AddChild(parent, _go);
		_go.transform.localPosition = pos;
		equipInfo = _go.GetComponent<EvriViaUnitEquipInfo>();
		
		return equipInfo;
	}

	/// <summary>
	/// Same pattern as CreateEquipInfo with a default of (77, -68, 0).
	/// </summary>
	public static EvriViaEquipPanel CreateEquipPanel(GameObject parent, Vector3 pos = default(Vector3))
	{
		EvriViaEquipPanel equipPanel = null;
		
		if (pos == Vector3.zero)
		{
			pos = new Vector3(77, -68,0);
		}
		
		GameObject _go = Resources.Load("UI/Common/Obj_EquipPanel") as GameObject;
		_go = NGUITools.AddChild(parent, _go);
		_go.transform.localPosition = pos;
		equipPanel = _go.GetComponent<EvriViaEquipPanel>();
		
		return equipPanel;
	}

	/// <summary>
	/// Unlike the two equip helpers, pos is used as given, so the default is the parent's origin.
	/// </summary>
	public static EvriViaPanelUnitList CreatePanelUnitList(GameObject parent, Vector3 pos = default(Vector3))
	{
		EvriViaPanelUnitList panel = null;
		
		GameObject _go = Resources.Load("UI/Common/Obj_UnitList") as GameObject;
		_go = NGUITools.AddChild(parent, _go);
		_go.transform.localPosition = pos;
		panel = _go.GetComponent<EvriViaPanelUnitList>();
		
		return panel;
	}

	public static EvriViaPanelEquipList CreatePanelEquipList(GameObject parent, Vector3 pos = default(Vector3))
	{
		EvriViaPanelEquipList panel = null;
		
		GameObject _go = Resources.Load("UI/Common/Obj_EquipList") as GameObject;
		_go = NGUITools.AddChild(parent, _go);
		_go.transform.localPosition = pos;
		panel = _go.GetComponent<EvriViaPanelEquipList>();
		
		return panel;
	}

	/// <summary>
	/// The displayed name comes from the unit if unitId is set, else the item, else the equip name.
	/// Only units and equips carry a grade, so items show white with no stars. Localized format
	/// slots: {0} nickname, {1} place, {2} color as lowercase "rrggbb" (255, 128, 0 gives
	/// "ff8000"), {3} name, {4} stars capped at five (grade 7 gives "★5").
	/// </summary>
	public static string GetLiveString(BroadcastChatChannel broadcastChatChannel)
	{
		var nickname = broadcastChatChannel.nickname;
		var getPlace = LocalizationManager.GT_Etc(broadcastChatChannel.getPlace, false);

		string liveString = string.Empty;
		
		int grade = 0;
		if (broadcastChatChannel.unitId != 0)
		{
			liveString = DataManager.instance.GdUnitInfo[broadcastChatChannel.unitId].unitName;
			grade = broadcastChatChannel.unitGrade;
		}
		else if (broadcastChatChannel.itemId != 0)
		{
			liveString = DataManager.instance.GdItemInfo[broadcastChatChannel.itemId].name;
		}
		else if (string.IsNullOrEmpty(broadcastChatChannel.equipName) == false)
		{
			liveString = UdEquip.GetName(broadcastChatChannel.equipName);
			grade = broadcastChatChannel.equipGrade;
		}

		Color32 gradeColor = Color.white;
		if (grade != 0)
		{
			gradeColor = SceneManager.EquipGradeLabelColor(grade.ToString());
		}

		string gradeColorToHex = string.Format("{0:x2}{1:x2}{2:x2}", gradeColor.r, gradeColor.g, gradeColor.b);

		var messageFormat = LocalizationManager.GT_Etc("chat_live_get_message", false);
		var message = string.Format(messageFormat, nickname, getPlace, gradeColorToHex, liveString, grade != 0 ? string.Format("★{0}", Mathf.Min(grade,5)) : string.Empty);
		
		return message;
	}
	
	/// <summary>
	/// Fills the intrusion invite format with the nickname. A null invite gives an empty string.
	/// </summary>
	public static string GetLiveString(InviteIntrusion inviteIntrusion)
	{
		if (inviteIntrusion == null) return string.Empty;

        var nickname = inviteIntrusion.nickname;

		var messageFormat = LocalizationManager.GT_Etc("chat_live_intrusion_message", false);
		var message = string.Format(messageFormat, nickname);
		
		return message;
	}

	/// <summary>
	/// Opens the "webview" UI with the URL as "weburl". "_title" is set only when a non-empty title
	/// is given.
	/// </summary>
	public static void ShowRENRELIAWebView(string url, string title = "")
	{
		var uri = RENRELIAUiFactory.GetUiUri("webview");
		uri.SetParameter("weburl", url);
		if (!string.IsNullOrEmpty(title))
		{
			uri.SetParameter("_title", title);
		}
		
		RENRELIAUiLauncher.GetInstance().Launch(uri);
	}

	/// <summary>
	/// Sets tutorial mode and clears the friend, auto, speed, scenario, formation, hold-move and
	/// leader settings. It then switches to "TutorialBattle" through the "Loading" scene.
	/// </summary>
	public static void GoTutorialBattle()
	{
		Global.SetGameMode(GameMode.Tutorial);
		Global.selectedBattleFriend = new UdFriend();
		Global.InitStageVariables();
		Global.skillAuto = false;
		Global.speed2x = false;
		Global.scenarioOn = false;
		Global.partyFormationId = 0;
		Global.isHoldMove = false;
		Global.leaderUnitSeq = 0;
		
		SceneManager.NextScene("TutorialBattle", "Loading", null, null);
	}

	/// <summary>
	/// Returns false on every call.
	/// </summary>
	public static bool CheckTutorialCondition()
	{
		return false;
	}


	/// <summary>
	/// Math.Round는 banker's rounding을 기본으로 사용하기에, float 반올림시 
	/// 예상하지 못한 계산 오류 발생할 수 있어 향후 본 함수를 수용하여 계산시 오류 방지하도록 함.
	/// </summary>
	/// <param name="value">변환할 float type값</param>
	/// <returns>반올림 적용된 int값 반환</returns>
    public static int RoundToInt(float value)
    {
        // With AwayFromZero, 2.5 gives 3 and -2.5 gives -3, where the default rounding would give
        // 2 and -2. The float is widened to double first, so a value like 0.45f is rounded as its
        // nearest double, not as exactly 0.45.
        return (int)System.Math.Round(value, System.MidpointRounding.AwayFromZero);
    }
}
