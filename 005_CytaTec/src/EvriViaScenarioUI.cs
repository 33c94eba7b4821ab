/*
 * Runs a scripted scenario on an NGUI screen. Load builds the scenario data from a name or from
 * JSON text and preloads its portrait, background and voice assets. Play then walks the entries
 * through Next, which skips entries whose condition fails, runs the entry, and either advances by
 * itself (waitsec, skip) or waits for OnClickNext. Every step shares _scriptIndex, _scriptLength
 * and the _tweens list, which is snapped to completion before the next entry. Update drives the
 * line-by-line text animation and keeps world-anchored focus holes in place. Init must run before
 * Play, and Hide releases the preloaded assets and reports to the end handler.
 */
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using UnityEngine;

public class EvriViaScenarioUI : EvriViaUI
{
	#region Constants
	/// <summary>
	/// Default duration in seconds for portrait, background and frame tweens when an entry gives no
	/// positive tween time; half of it is used as the delay and duration of frame fade-outs.
	/// </summary>
	private const float DEFAULT_TWEEN_TIME = 0.166f;
	/// <summary>
	/// Fixed duration in seconds of a vibrate position tween and of the camera shake used when the
	/// background has no texture.
	/// </summary>
	private const float DEFAULT_TWEEN_VIBRATION_TIME = 0.4f;
	#endregion	// Constants

	#region Structs
	/// <summary>
	/// One UI raycast hit kept by _RaycastUI: the NGUI raycast depth used to sort hits front-most
	/// first, the raw hit, its world point (needed later by the panel clip check) and the object
	/// that was hit.
	/// </summary>
	private struct DepthEntry
	{
		public int depth;
		public RaycastHit hit;
		public Vector3 point;
		public GameObject go;
	}
	public enum FocusType
	{
		None = 0,
		Circle,
		Rect,
	}
	/// <summary>
	/// One hole of the focus overlay. Its index in _focusInfoList matches its hole index in
	/// focusHoleEffect, because AddFocus appends to both in the same order.
	/// </summary>
	public struct FocusInfo
	{
		public FocusType type;
		/// <summary>
		/// True when center is a world position that must be projected into UI space every frame;
		/// otherwise center is already a UI position.
		/// </summary>
		public bool isWorldPos;
		public Vector3 center;
		public Vector2 size;
		/// <summary>
		/// Whether Update keeps the guide circle on this entry, and the scale passed to
		/// SetGuideCircleSize.
		/// </summary>
		public bool guide;
		public float guideSize;
	}
	#endregion	// Structs

	#region Variables
	public UITexture leftImage;						// 시나리오 왼쪽 '들'(?) 그림
	public UITexture rightImage;					// 시나리오 오른쪽 '들'(?) 그림
	public UITexture background;					// 시나리오 화면 전체의 배경 그림

	public AnimationCurve linearCurve = AnimationCurve.Linear(0, 0, 1, 1);
	/// <summary>
	/// Curve for vibrate position tweens. The tween's end value is the 30 or 24 unit offset, so the
	/// curve set in the inspector decides whether the image swings back to its start.
	/// </summary>
	public AnimationCurve vibrationCurve = AnimationCurve.Linear(0, 0, 1, 1);

	public UILabel nameLabel;
	public UILabel scriptLabel;
	public GameObject objFocus;
	public UITexture focusTex;
	public UIWidget frame;
	public UIButton nextButton;
	public UIButton skipButton;

	public GameObject clickHand;
	public UIWidget clickHandSprite;
	public GameObject worldPointArrow;
	public UISprite tipBalloon;
	public UILabel tipLabel;
	public EvriViaTransparentHoleEffect focusHoleEffect;

	/// <summary>
	/// Holds the pooled per-line labels used by ShowText; its alpha is faded in by ShowText and
	/// faded out once the last line has finished.
	/// </summary>
	public UIPanel textPanel;

	private EvriViaScenarioData _scenarioData;

	/// <summary>
	/// Called once from _OnHide, with true only when the scenario ran past its last entry.
	/// </summary>
	private System.Action<bool> _scenarioEndHandler;
	private System.Action<int> _scenarioSkipPointHandler;
	private System.Action _scenarioPlayHandler;

	/// <summary>
	/// Textures and clips keyed by the asset name used in the scenario data. They are filled during
	/// loading and looked up by _SetPortraitImage and ShowScript; a name whose load failed is never
	/// added.
	/// </summary>
	private Dictionary<string, Texture2D> _preloadedImages = new Dictionary<string, Texture2D>();
	private Dictionary<string, AudioClip> _preloadedSounds = new Dictionary<string, AudioClip>();
	/// <summary>
	/// Every NGUI tweener started for the current entry. _ClearPrevTweens snaps the ones still
	/// running to their end before the next entry starts.
	/// </summary>
	private List<UITweener> _tweens = new List<UITweener>();

	/// <summary>
	/// Layout positions captured in Awake. Slides and vibrations are computed from these rather
	/// than from the current position, so repeated tweens do not drift.
	/// </summary>
	private Vector3 _leftImageOriginalPos;
	private Vector3 _rightImageOriginalPos;

	/// <summary>
	/// Dialogue frame position used when the right speaker is active, taken from the frame's scene
	/// position; the left one is mirrored from it in Awake.
	/// </summary>
	private Vector3 _rightTextBoxPosition = Vector3.zero;
	private Vector3 _leftTextBoxPosition = Vector3.zero;

	private int _scriptIndex;			////< 스크립트 이벤트 인덱스
	private int _scriptLength;			////< 스크립트 이벤트 수
	private bool _firstPlay;

	/// <summary>
	/// Portrait state carried from entry to entry by _SetScriptStates, so an entry that omits an
	/// image keeps the previous one.
	/// </summary>
	private bool _leftImageFlip;
	private bool _rightImageFlip;
	
	private string _leftImageName;
	private string _rightImageName;
	private string _backgroundImageName;

	private EvriViaScenarioScript.ImageAction _leftImageAction;
	private EvriViaScenarioScript.ImageAction _rightImageAction;
	private EvriViaScenarioScript.ImageAction _backgroundImageAction;

	private EvriViaScenarioScript.Active _activeImage;
	
	private float _leftImageTweenTime;
	private float _rightImageTweenTime;
	private float _backgroundTweenTime;

	/// <summary>
	/// Bundle the voices were loaded from. It is set only for bundle loads, and is used by
	/// _LoadSound and by the unload step in _OnHide.
	/// </summary>
	private string _voiceAbName;
	/// <summary>
	/// The voice currently playing; it is stopped before the next voice starts, in HideScript and
	/// on hide.
	/// </summary>
	private AudioSource _prevVoiceAudio;

	/// <summary>
	/// Camera shake started by _SetPortraitImage. It is rewound and removed when the step changes
	/// or Init runs, so the camera returns to its rest position.
	/// </summary>
	private AbstractGoTween _camVibrateTween;

	/// <summary>
	/// How many tweens were still running when _ClearPrevTweens cut them short. Zero means the
	/// previous entry finished animating, and ShowScript then adds a 0.15 s delay before the new
	/// text appears.
	/// </summary>
	private int _prevNumberOfIncompleteTweens;

	/// <summary>
	/// Guide circle instances, one per prefab variant. At most one is active, chosen by
	/// _is3DGuideCircle.
	/// </summary>
	private GameObject _guideCircle;
	private GameObject _guideCircle3d;
	private bool _is3DGuideCircle;
	/// <summary>
	/// Set by ShowGuideCircle and cleared by HideGuideCircle, so an asynchronous prefab load that
	/// completes after the circle was hidden does not show it.
	/// </summary>
	private bool _isShowingGuideCircle;
	
	private List<FocusInfo> _focusInfoList = new List<FocusInfo>();

	/// <summary>
	/// Lines of the active text entry; _UpdateText animates only while this is non-null.
	/// </summary>
	private string[] _textLines;
	/// <summary>
	/// Seconds for one line to fade in, and seconds it then holds before the next line starts; both
	/// come from the text entry.
	/// </summary>
	private float _textAnimTime;
	private float _textWaitTime;
	/// <summary>
	/// Time into the current line. After each line it is reduced by the line's span rather than
	/// reset, so frame overshoot carries over into the next line.
	/// </summary>
	private float _textCurrentTime;
	private int _textIdx;
	/// <summary>
	/// Label pool with one label per line index, reused across text entries; surplus labels are
	/// hidden, not destroyed.
	/// </summary>
	private List<UILabel> _textLineLabels = new List<UILabel>();
	private EvriViaScenarioText.TextAlignment _textAlignment;
	/// <summary>
	/// Looping drag animation from ShowDragHand; SetHandPos or a new drag removes it.
	/// </summary>
	private AbstractGoTween _handTween;
	/// <summary>
	/// Pending waitsec timer. It is stopped whenever a new step acts or _Skip moves on, so an old
	/// timer cannot advance past a newer entry.
	/// </summary>
	private Coroutine _waitsecCoroutine;
	private float _waitsec;

	/// <summary>
	/// Reused buffer for the per-character colour markup that is rebuilt every frame during a
	/// fade-in.
	/// </summary>
	private StringBuilder _textSb = new StringBuilder(256);
    #endregion // Variables

    #region Properties
    /// <summary>
    /// The scenario screen always registers in the common UI layer.
    /// </summary>
    public override EvriViaUI.Layer layer
	{
		get
		{
			return Layer.Common;
		}
	}

	public bool isPlaying { get; private set; }

	/// <summary>
	/// Entry at _scriptIndex, or null when no data is loaded, when the index is -1 (after Init), or
	/// when it is past the last entry (after the scenario ran out).
	/// </summary>
	public EvriViaScenarioEvent currentScript
	{
		get
		{
			return _scenarioData != null && _scenarioData.scripts.Count > _scriptIndex && _scriptIndex > -1 ? _scenarioData.scripts[_scriptIndex] : null;
		}
	}

	/// <summary>
	/// Set by Init and cleared by Hide; asynchronous callbacks check it to know whether a scenario
	/// is still on screen.
	/// </summary>
	public static EvriViaScenarioUI current
	{
		get;
		private set;
	}

	/// <summary>
	/// Localization key for the skip confirmation text. _OnHide resets it to null, so callers must
	/// set it again for each run.
	/// </summary>
	public string skipMsgKey
	{
		get;
		set;
	}

	/// <summary>
	/// When true the skip button stays hidden and Back does not skip; _OnHide resets it.
	/// </summary>
	public bool disablesSkipButton
	{
		get;
		set;
	}

	/// <summary>
	/// Whether HideScript leaves the skip button visible; _OnHide resets it.
	/// </summary>
	public bool enablesSkipButtonOnHideScript
	{
		get;
		set;
	}

    public string scenarioName
    {
        get
        {
            if (_scenarioData != null)
                return _scenarioData.name;
            return null;
        }
    }

    public bool isTutorialScript
    {
        get
        {
            // True when the name starts with "tutorial" in any letter case, for example
            // "Tutorial_01". Tutorial scenarios neither request nor hide the blur effect.
            return scenarioName != null ? scenarioName.ToLower().StartsWith("tutorial") : false;
        }
    }

    public List<string> preactions
    {
        get { return _scenarioData.preactions; }
    }
    #endregion	// Properties

    #region MonoBehaviour functions
    private void Awake()
	{
		_leftImageOriginalPos = leftImage.cachedTransform.localPosition;
		_rightImageOriginalPos = rightImage.cachedTransform.localPosition;

		_rightTextBoxPosition = frame.cachedTransform.localPosition;
		_leftTextBoxPosition = _rightTextBoxPosition;
		// The left frame mirrors the right one with x = -640 - x: a right frame at x = 100 puts
		// the left frame at x = -740, both 420 units from x = -320.
		_leftTextBoxPosition.x = -640.0f - _leftTextBoxPosition.x;

		// The hole effect renders into a render texture that focusTex displays, so it must be
		// initialised before its texture is assigned.
		focusHoleEffect.Init();
		focusTex.mainTexture = focusHoleEffect.rt;
	}

	private void Update()
	{
		_UpdateFocus();

		_UpdateText();
	}

	/// <summary>
	/// Screen-space holes are placed once by AddFocus. Only world-anchored entries are recomputed
	/// here each frame, because their projected UI position changes when the camera or the target
	/// moves.
	/// </summary>
	private void _UpdateFocus()
	{
		if (_focusInfoList.Count > 0)
		{
			bool isWorldPos = false;
			int guideIdx = -1;
			for (int i = 0; i < _focusInfoList.Count; ++i)
			{
				var info = _focusInfoList[i];
				if (info.isWorldPos)
				{
					isWorldPos = true;

					// update focus hole position
					Vector2 worldCenter = EvriViaScenarioCommandManager.WorldToUIPos(info.center);
					Vector2 worldSize = info.size;
					// Hole index i is the list index, which relies on AddFocus adding holes in
					// list order.
					focusHoleEffect.ChangeHole(i, (int)info.type, new Vector4(worldCenter.x, worldCenter.y, worldSize.x, worldSize.y));

					// When several world entries ask for a guide, the last one in the list wins.
					if (info.guide)
						guideIdx = i;
				}
			}

			// update guide circle
			if (guideIdx > -1)
			{
				Vector2 worldCenter = EvriViaScenarioCommandManager.WorldToUIPos(_focusInfoList[guideIdx].center);
				SetGuideCirclePos(worldCenter);
				SetGuideCircleSize(_focusInfoList[guideIdx].guideSize);
			}

			// The effect and the panel are refreshed only when a world hole may have moved.
			if (isWorldPos)
			{
				focusHoleEffect.Refresh();
				focusTex.parent.GetComponent<UIPanel>().Refresh();
			}
		}
	}

	/// <summary>
	/// Each line goes through a fade-in phase [0, animTime) and a hold phase [animTime, animTime +
	/// waitTime), then the next line starts. After the last line the panel fades out, and then the
	/// entry's waitsec or skip follows.
	/// </summary>
	private void _UpdateText()
	{
		if (_textLines != null)
		{
			UILabel textLabel = null;
			// Unscaled time keeps the text running while the game is paused with timeScale 0, and
			// clamping to maximumDeltaTime stops one long frame from jumping over several lines.
			float dt = Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);

			// A new label is created the first time a line index is reached, styled as a single
			// white line that resizes freely to its text.
			if (_textLineLabels.Count <= _textIdx)
			{
				textLabel = NGUITools.AddChild<UILabel>(textPanel.cachedGameObject);
				textLabel.trueTypeFont = scriptLabel.trueTypeFont;
				textLabel.applyGradient = false;
				textLabel.color = Color.white;
				textLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
				textLabel.maxLineCount = 1;
				textLabel.fontSize = 32;
				textLabel.fontStyle = FontStyle.Normal;
				_textLineLabels.Add(textLabel);
			}
			else
			{
				textLabel = _textLineLabels[_textIdx];
				textLabel.cachedGameObject.SetActive(true);
			}

			textLabel.alignment = NGUIText.Alignment.Automatic;
			if (_textAlignment == EvriViaScenarioText.TextAlignment.Left)
			{
				textLabel.pivot = UIWidget.Pivot.Left;
			}
			else if (_textAlignment == EvriViaScenarioText.TextAlignment.Right)
			{
				textLabel.pivot = UIWidget.Pivot.Right;
			}

			string line = _textLines[_textIdx];
			// Fade-in phase: the label sits one line below the previous one, and its characters
			// fade in from left to right.
			if (_textCurrentTime < _textAnimTime)
			{
				textLabel.cachedTransform.localPosition = _GetTextDefaultPos(textLabel.fontSize);

				_textSb.Remove(0, _textSb.Length);
				// In the last quarter of the fade-in every character is already opaque, so plain
				// text is used.
				if (_textCurrentTime >= _textAnimTime * 0.75f)
				{
					textLabel.text = line;
				}
				else
				{
					// Each character starts fading at an offset spread over totalTime and takes
					// 35% of animTime to reach full alpha. With animTime 2 and a 4-character line:
					// animTime 0.7, totalTime 0.8, offsets 0, 0.2, 0.4 and 0.6. At time 0.5 the
					// alphas are about 0.71, 0.43, 0.14 and 0, and the last character is opaque at
					// 1.3, before the 1.5 cut-over.
					float animTime = _textAnimTime * 0.35f;
					float totalTime = _textAnimTime * 0.75f - animTime;
					float prevAlpha = -1;
					for (int i = 0; i < line.Length; i++)
					{
						char c = line[i];
						float charOffset = totalTime / line.Length * i;
						float alpha = Mathf.Clamp((_textCurrentTime - charOffset) / animTime, 0.0f, 1.0f);
						// A new [ffffffAA] colour tag, closing the previous one with [-], is
						// written only when the alpha changes, so runs of equal alpha share one
						// tag. Transparent characters are still laid out, so the line keeps its
						// final width while it fades in.
						if (prevAlpha != alpha)
						{
							_textSb.AppendFormat("{0}[ffffff{1}]{2}", (i == 0 ? string.Empty : "[-]"), ((int)(alpha * 255)).ToString("x2"), c);
						}
						else
						{
							_textSb.Append(c);
						}
						prevAlpha = alpha;
					}
					_textSb.Append("[-]");
					textLabel.text = _textSb.ToString();
				}
			}
			else
			{
				if (_textCurrentTime < _textAnimTime + _textWaitTime)
				{
					textLabel.text = line;

					// While the stack of shown lines is shorter than 300 units, every shown line
					// scrolls up by one line height (fontSize * 1.6) over the hold, making room
					// for the next line. At font size 32 a line is 51.2 units, so this scrolls
					// during the holds of the first five lines (5 * 51.2 = 256) and stops from the
					// sixth (307.2).
					if (_textIdx + 1 < _textLines.Length && (_textIdx + 1) * textLabel.fontSize * 1.6f < 300.0f)
					{
						for (int i = 0; i <= _textIdx; ++i)
						{
							var label = _textLineLabels[i];
							var pos = label.cachedTransform.localPosition;
							pos.y += dt * label.fontSize * 1.6f / _textWaitTime;
							label.cachedTransform.localPosition = pos;
						}
					}
					else
					{
						// Once the stack is full, or on the last line, the line stays in its
						// default slot below the previous line.
						textLabel.cachedTransform.localPosition = _GetTextDefaultPos(textLabel.fontSize);
					}
				}
				else
				{
					_textIdx++;
					if (_textIdx >= _textLines.Length)
					{
						// finish
						TweenAlpha ta = TweenAlpha.Begin(textPanel.cachedGameObject, 2.0f, 0.0f);
						ta.SetOnFinished(() =>
						{
							_PerformWaitsecOrSkipAction(true);
						});
						// Clearing the lines stops this method from running for the rest of the
						// fade.
						_textLines = null;
					}
					else
					{
						// A blank line skips its fade-in. Subtracting only the hold time leaves
						// the clock at or past animTime, so the line spends just one hold period.
						// Other lines subtract their whole span and keep any overshoot.
						if (string.IsNullOrEmpty(_textLines[_textIdx].Trim()))
						{
							_textCurrentTime -= _textWaitTime;
						}
						else
						{
							_textCurrentTime -= _textAnimTime + _textWaitTime;
						}
					}
				}
			}

			_textCurrentTime += dt;
		}
	}

	/// <summary>
	/// Default slot of the current line: one line height below the previous line's current
	/// position, or the panel origin for the first line. Left and right alignment pin x 560 units
	/// from the centre, 80 inside the edges of a 1280 unit width; centre alignment keeps the
	/// previous line's x.
	/// </summary>
	private Vector3 _GetTextDefaultPos(int fontSize)
	{
		Vector3 newPos = Vector3.zero;
		if (_textIdx > 0)
		{
			newPos = _textLineLabels[_textIdx - 1].cachedTransform.localPosition + Vector3.down * (float)fontSize * 1.6f;
		}
		else
		{
			newPos = Vector3.zero;
		}
		if (_textAlignment == EvriViaScenarioText.TextAlignment.Left)
		{
			newPos.x = -(1280f * 0.5f - 80.0f);
		}
		else if (_textAlignment == EvriViaScenarioText.TextAlignment.Right)
		{
			newPos.x = (1280f * 0.5f - 80.0f);
		}
		return newPos;
	}
	#endregion	// MonoBehaviour functions

	#region Functions
	/// <summary>
	/// In tutorial mode the back key does nothing. Otherwise it asks to skip only when skipping is
	/// allowed and the skip button is currently shown.
	/// </summary>
	public override void Back()
	{
		if (Global.gameMode == GameMode.Tutorial)
		{
			// Do not move back if tutorial
			return;
		}
		if (!disablesSkipButton && skipButton.gameObject.activeSelf)
		{
			Skip();
		}
	}

	public override void Show()
	{
		base.Show();

		// The screen is moved to local z -2200 each time it is shown.
		var pos = transform.localPosition;
		pos.z = -2200;
		transform.localPosition = pos;
	}

	/// <summary>
	/// Pauses the command manager, clears current, then _Hide fades out and reports. While the UI
	/// manager is tearing down, only the static is cleared, and no fade, cleanup or end handler
	/// runs.
	/// </summary>
	public override void Hide()
	{
		if (this.isShowing)
		{
			if (EvriViaUIManager.Inst.isDestroying)
			{
				current = null;
				return;
			}
	
			Pause();
			current = null;
			_Hide();
		}
	}

	private void OnDestroy()
	{
		// Stops the command manager if the object is destroyed while a scenario is running.
		Pause();
	}

	/// <summary>
	/// The "Scenario/Scenario" bundle is loaded asynchronously first when it is not loaded yet; the
	/// data is then built from it.
	/// </summary>
	public void Load(string name, System.Action<bool> loadHandler, System.Action<bool> scenarioEndHandler)
	{
		if (!EvriViaResourceManager.IsLoadedAssetBundle("Scenario/Scenario"))
		{
			EvriViaResourceManager.LoadAssetBundleAsync("Scenario/Scenario", null, (bool success) =>
			{
				if (success)
				{
					this._LoadScenarioData(name, loadHandler, scenarioEndHandler);
				}
				else
				{
					Debug.LogError("ScenarioUI.Load() : Couldn't load asset bundle (Scenario/Scenario).");
				}
			});
		}
		else
		{
			this._LoadScenarioData(name, loadHandler, scenarioEndHandler);
		}
	}

	/// <summary>
	/// Builds the data from JSON text. Its images and voices are then looked up by plain name only,
	/// not in the scenario or voice bundles.
	/// </summary>
	public void Load(string name, string jsonText, System.Action<bool> loadHandler, System.Action<bool> scenarioEndHandler)
	{
		_LoadScenarioData(name, jsonText, loadHandler, scenarioEndHandler);
	}

	/// <summary>
	/// Building the data can throw. Any exception clears the loaded data and the end handler and
	/// reports false to loadHandler.
	/// </summary>
	private void _LoadScenarioData(string name, System.Action<bool> loadHandler, System.Action<bool> scenarioEndHandler)
	{
		try
		{
			EvriViaScenarioData newData = new EvriViaScenarioData(name);

			_LoadScenarioDataResources(newData, true, loadHandler, scenarioEndHandler);
		}
		catch (System.Exception ex)
		{
			Debug.LogException(ex);

			_scenarioData = null;
			_scenarioEndHandler = null;
			if (loadHandler != null)
			{
				loadHandler(false);
			}
		}
	}

	private void _LoadScenarioData(string name, string jsonText, System.Action<bool> loadHandler, System.Action<bool> scenarioEndHandler)
	{
		try
		{
			EvriViaScenarioData newData = new EvriViaScenarioData(name, jsonText);
			
			_LoadScenarioDataResources(newData, false, loadHandler, scenarioEndHandler);
		}
		catch (System.Exception ex)
		{
			Debug.LogException(ex);

			_scenarioData = null;
			_scenarioEndHandler = null;
			if (loadHandler != null)
			{
				loadHandler(false);
			}
		}
	}

	/// <summary>
	/// Makes the new data current, preloads every image referenced by dialogue entries, then loads
	/// their voices. loadHandler(true) is reported only once the voices are available, which with
	/// bundles is after the asynchronous "Sound/Voice" load.
	/// </summary>
	private void _LoadScenarioDataResources(EvriViaScenarioData newData, 
			bool loadFromAb, System.Action<bool> loadHandler, System.Action<bool> scenarioEndHandler)
	{
		try
		{
			_scenarioData = newData;
			_scenarioEndHandler = scenarioEndHandler;

			// 사전 로딩
			_preloadedImages.Clear();
			_preloadedSounds.Clear();
			List<string> voices = new List<string>();

			// Images
			for (int i = 0; i < _scenarioData.scripts.Count; ++i)
			{
				var script = _scenarioData.scripts[i];
				// Exact type match: only plain EvriViaScenarioScript entries are scanned for
				// images and voices.
				if (script.GetType().Equals(typeof(EvriViaScenarioScript)))
				{
					var scriptCast = (EvriViaScenarioScript)script;
					_LoadImage(scriptCast.leftImage, loadFromAb);
					_LoadImage(scriptCast.rightImage, loadFromAb);
					_LoadImage(scriptCast.background, loadFromAb);

					if (!string.IsNullOrEmpty(scriptCast.voice))
						voices.Add(scriptCast.voice);
				}
			}

			// Voices
			if (voices.Count > 0)
			{
				if (!isTutorialScript)
				{
					// The matching hide request is made in _OnHide under the same non-tutorial
					// condition.
					EvriViaUIManager.Inst.RequestShowBlurEffect();
				}

				if (loadFromAb)
				{
					// 보이스 사운드도 AB
					_voiceAbName = "Sound/Voice";
					// The handler reports true even when the voice bundle fails to load. The clips
					// are then missing from _preloadedSounds, and ShowScript plays no voice for
					// them.
					EvriViaResourceManager.LoadAssetBundleAsync(_voiceAbName, null, (bool complete) => 
					{
						if (complete)
						{
							for (int i = 0, count = voices.Count; i < count; ++i)
							{
								_LoadSound(voices[i], loadFromAb);
							}
						}

						if (loadHandler != null)
						{
							loadHandler(true);
						}
					});
				}
				else
				{
					for (int i = 0, count = voices.Count; i < count; ++i)
					{
						_LoadSound(voices[i], loadFromAb);
					}

					if (loadHandler != null)
					{
						loadHandler(true);
					}
				}
			}
			else
			{
                // The blur is requested for every non-tutorial scenario, with or without voice lines.
                if (!isTutorialScript)
                {
                    EvriViaUIManager.Inst.RequestShowBlurEffect();
                }

                if (loadHandler != null)
				{
					loadHandler(true);
				}
			}
		}
		catch (System.Exception ex)
		{
			Debug.LogException(ex);

			_scenarioData = null;
			_scenarioEndHandler = null;
			if (loadHandler != null)
			{
				loadHandler(false);
			}
		}
	}

	/// <summary>
	/// Lookup order: scenario bundle, then the "Atlas/Image" bundle if it is already loaded, then
	/// the plain name. A name whose load fails is not cached, so every later reference retries it.
	/// </summary>
	private void _LoadImage(string name, bool loadFromAb)
	{
		// 이미 로드한 건 로드 안 함
		if (!string.IsNullOrEmpty(name) && !_preloadedImages.ContainsKey(name))
		{
			Texture2D tex = null;
			if (loadFromAb)
			{
				tex = EvriViaResourceManager.Load<Texture2D>(string.Format("Scenario/Scenario:{0}", name));
				if (tex == null && EvriViaResourceManager.IsLoadedAssetBundle("Atlas/Image"))
				{
					tex = EvriViaResourceManager.Load<Texture2D>(string.Format("Atlas/Image:{0}", name));
				}
			}

			if (tex == null)
			{
				tex = EvriViaResourceManager.Load<Texture2D>(name);
			}
			
			if (tex != null)
			{
				_preloadedImages[name] = tex;
			}
		}
	}

	private void _LoadSound(string name, bool loadFromAb)
	{
		if (!string.IsNullOrEmpty(name) && !_preloadedSounds.ContainsKey(name))
		{
			AudioClip clip = null;
			// Voices are looked up in the voice bundle first only for bundle loads; otherwise, or
			// if that fails, they are looked up by plain name.
			if (loadFromAb && !string.IsNullOrEmpty(_voiceAbName))
			{
				clip = EvriViaResourceManager.Load<AudioClip>(string.Format("{0}:{1}", _voiceAbName, name));
			}
			if (clip == null)
			{
				clip = EvriViaResourceManager.Load<AudioClip>(name);
			}

			if (clip != null)
			{
				_preloadedSounds[name] = clip;
			}
		}
	}

	/// <summary>
	/// Resets the visible state and clears the tween list without stopping its tweens. The index is
	/// set to -1 so the first Next shows entry 0, and _scriptLength is taken from whatever data is
	/// loaded at that moment.
	/// </summary>
	public void Init()
	{
		leftImage.mainTexture = rightImage.mainTexture = background.mainTexture = null;
		NGUITools.SetActive(leftImage.cachedGameObject, false);
		NGUITools.SetActive(rightImage.cachedGameObject, false);
		NGUITools.SetActive(background.cachedGameObject, false);
		NGUITools.SetActive(frame.cachedGameObject, false);
		NGUITools.SetActive(skipButton.gameObject, false);
		focusTex.alpha = 0;
		_tweens.Clear();
		if (_camVibrateTween != null)
		{
			_camVibrateTween.rewind(true);
			Go.removeTween(_camVibrateTween);
			_camVibrateTween = null;
		}

		if (_scenarioData != null)
		{
			_scriptIndex = -1;
			_scriptLength = _scenarioData.scripts.Count;
		}

		current = this;
		ClearFocus();
	}

	/// <summary>
	/// Opens the screen asynchronously, then calls Init and Load. On success Init runs again, so
	/// that index and length come from the freshly loaded data (the first Init saw the previous
	/// data or none), and then Play. On failure the screen is hidden.
	/// </summary>
	public static void Show(string name, System.Action<bool> loadHandler, System.Action<bool> scenarioEndHandler)
	{
		EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.Scenario, (EvriViaUI newUI) =>
		{
			EvriViaScenarioUI ui = (EvriViaScenarioUI)newUI;
			if (ui != null)
			{
				ui.Init();
				ui.Load(name, (bool flag) =>
				{
					if (loadHandler != null)
					{
						loadHandler(flag);

						// The skip button is hidden here only when a loadHandler was given,
						// because that handler is where disablesSkipButton can be set before play
						// starts.
						if (ui.disablesSkipButton)
							ui.skipButton.gameObject.SetActive(false);
					}

					if (flag)
					{
						ui.Init();
						ui.Play();
					}
					else
					{
						ui.Hide();
					}
				}, scenarioEndHandler);
			}
			else
			{
				if (loadHandler != null)
				{
					loadHandler(false);
				}
			}
		});
	}

	public static void Show(string name, string jsonText, System.Action<bool> loadHandler, System.Action<bool> scenarioEndHandler)
	{
		EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.Scenario, (EvriViaUI newUI) =>
		{
			EvriViaScenarioUI ui = (EvriViaScenarioUI)newUI;
			if (ui != null)
			{
				ui.Init();
				ui.Load(name, jsonText, (bool flag) =>
				{
					if (loadHandler != null)
					{
						loadHandler(flag);

						if (ui.disablesSkipButton)
							ui.skipButton.gameObject.SetActive(false);
					}

					if (flag)
					{
						ui.Init();
						ui.Play();
					}
					else
					{
						ui.Hide();
					}
				}, scenarioEndHandler);
			}
			else
			{
				if (loadHandler != null)
				{
					loadHandler(false);
				}
			}
		});
	}

	public void SetScenarioSkipPointHandler(System.Action<int> handler)
	{
		_scenarioSkipPointHandler = handler;
	}

	public void CallSkipPointHandler(int tag)
	{
		if (_scenarioSkipPointHandler != null)
		{
			_scenarioSkipPointHandler(tag);
		}
	}

	public void SetScenarioPlayHandler(System.Action handler)
	{
		_scenarioPlayHandler = handler;
	}

	/// <summary>
	/// Starts the command manager before the first entry runs. The play handler is called after
	/// that first entry has run.
	/// </summary>
	public void Play()
	{
		EvriViaScenarioCommandManager.Start();

		isPlaying = true;
		Next();

		if (_scenarioPlayHandler != null)
		{
			_scenarioPlayHandler();
		}
	}

	/// <summary>
	/// Stops the command manager and marks the scenario as not playing; the current entry, its
	/// tweens and any waitsec timer are not touched.
	/// </summary>
	public void Pause()
	{
		EvriViaScenarioCommandManager.Stop();
		isPlaying = false;
	}

	/// <summary>
	/// Advances to the next entry whose condition holds, runs it, then lets its next value decide
	/// whether to move on. Running out of entries hides the screen with _scriptIndex equal to
	/// _scriptLength, which _OnHide reports as a finished scenario.
	/// </summary>
	public void Next()
	{
		_firstPlay = false;
		if (++_scriptIndex < _scriptLength)
		{
			// The previous entry's tweens are snapped to their end first, so the new entry starts
			// from final positions.
			_ClearPrevTweens();

			// 조건 체크
			while (_scriptIndex < _scriptLength)
			{
				// Entries whose condition fails are skipped: with 5 entries where entries 2 and 3
				// fail, Next from entry 1 runs entry 4.
				if (EvriViaScenarioCommandManager.CheckCondition(currentScript.condition)) break;
				else _scriptIndex++;
			}

			if (_scriptIndex < _scriptLength)
			{
				currentScript.Run();
				// Text entries pass false so that a waitsec starts only after all lines are shown
				// (see _UpdateText); a "skip" still advances at once.
				_PerformWaitsecOrSkipAction(!currentScript.type.Equals("text"));
			}
			else
			{
				Hide();
			}
		}
		else
		{
			Hide();
		}
	}

	/// <summary>
	/// Finishes the previous entry's visuals. Enabled tweens are sampled at their end, disabled and
	/// counted; the camera shake is rewound; any text animation stops and its labels are hidden.
	/// </summary>
	private void _ClearPrevTweens()
	{
		_prevNumberOfIncompleteTweens = 0;
		if (_tweens.Count > 0)
		{
			for (int i = 0; i < _tweens.Count; ++i)
			{
				if (_tweens[i].enabled)
				{
					_tweens[i].Sample(1.0f, true);
					_tweens[i].enabled = false;
					++_prevNumberOfIncompleteTweens;
				}
			}
			_tweens.Clear();
		}
		if (_camVibrateTween != null)
		{
			_camVibrateTween.rewind(true);
			Go.removeTween(_camVibrateTween);
			_camVibrateTween = null;
		}

		_textLines = null;
		for (int i = 0; i < _textLineLabels.Count; ++i)
		{
			_textLineLabels[i].cachedGameObject.SetActive(false);
		}
		_textCurrentTime = 0.0f;
	}

	/// <summary>
	/// Cancels any pending timer, then acts on the entry's next value. "waitsec..." starts a timer
	/// when waitsec is true, and a number that cannot be parsed advances at once. "skip" advances
	/// at once. Any other value leaves advancing to OnClickNext or to callers.
	/// </summary>
	private void _PerformWaitsecOrSkipAction(bool waitsec)
	{
		if (_waitsecCoroutine != null)
		{
			StopCoroutine(_waitsecCoroutine);
			_waitsecCoroutine = null;
		}
		if (currentScript.next.StartsWith("waitsec"))
		{
			if (waitsec)
			{
				string name;
				string paramsStr;
				EvriViaScenarioCommandManager.SplitFuncNameAndParameters(currentScript.next, out name, out paramsStr);
				float sec = 0.0f;
				// Invariant culture, so "1.5" parses the same way on every device locale.
				if (float.TryParse(paramsStr, NumberStyles.Float, CultureInfo.InvariantCulture, out sec))
				{
					_waitsecCoroutine = StartCoroutine(_WaitSecAndNext(sec));
				}
				else
				{
					Next();
				}
			}
		}
		else if (currentScript.next.Equals("skip"))
		{
			Next();
		}
	}

	/// <summary>
	/// While entries remain, skips directly when instant, otherwise after a confirmation popup.
	/// Both popup buttons share one handler that skips only for a positive result. Past the end it
	/// just hides.
	/// </summary>
	public void Skip(int tag = 0, bool instant = false)
	{
		if (_scriptIndex < _scriptLength)
		{
			if (instant)
			{
				_Skip(tag);
			}
			else
			{
				var popup = EvriViaUIPopup.Info.TwoButtonDefault;
				if (!string.IsNullOrEmpty(skipMsgKey))
				{
					popup.message = LocalizationManager.GT_Etc(skipMsgKey, false);
				}
				else
				{
					popup.message = LocalizationManager.GT_Etc("352", false);
				}

				popup.okHandler = popup.cancelHandler = (EvriViaUIPopup.Result res) =>
				{
					if (res.result)
					{
						_Skip(tag);
					}
				};

				EvriViaUIManager.Inst.ShowPopup(popup);
			}
		}
		else
		{
			Hide();
		}
	}

	/// <summary>
	/// Looks for a skip point from the current entry onward. Without one the scenario is hidden
	/// early and reports not finished. With one, it walks forward running only script, hidescript
	/// and clearfocus entries, so the portraits, background and focus end in the state those
	/// entries leave. It stops at the first skip point whose tag matches (tag 0 accepts any), runs
	/// it and continues with Next.
	/// </summary>
	private void _Skip(int tag = 0)
	{
		if (_scenarioData == null)
			return;

		// 스킵 포인트가 있는지 확인
		var hasSkipPoint = false;
		var hasPermit = false;

		for (int i = _scriptIndex; i < _scriptLength; ++i)
		{
			if (_scenarioData.scripts[i].type.Equals("skippoint"))
			{
				hasSkipPoint = true;
				break;
			}
		}

		if (!hasSkipPoint)
		{
			Hide();
			return;
		}

		// If no skip point matches a non-zero tag, the walk runs off the end and the screen is
		// hidden below.
		while (++_scriptIndex < _scriptLength)
		{
			_ClearPrevTweens();
			if (_waitsecCoroutine != null)
			{
				StopCoroutine(_waitsecCoroutine);
				_waitsecCoroutine = null;
			}

            if ( currentScript.type.Equals( "script" ) 
              || currentScript.type.Equals( "hidescript" ) 
              || currentScript.type.Equals( "clearfocus" ))
            {
				currentScript.Run();
			}
			
			if (currentScript.type.Equals("skippoint"))
			{
				var skipPoint = currentScript as EvriViaScenarioSkipPoint;
				if (tag == 0 || skipPoint.tag == tag)
				{
					hasPermit = true;
					tag = skipPoint.tag;
					currentScript.Run();
					Next();
					break;
				}
			}
		}

		if (!hasPermit)
		{
			tag = 0;
		}
		if (_scriptIndex >= _scriptLength)
		{
			Hide();
		}
	}

	public void OnClickSkip()
	{
		SoundManager.PlaySFX("Click");
		Skip(0, false);
	}

	/// <summary>
	/// Text entries with a real next value only fast-forward the current line, and an entry whose
	/// next is "next" advances. A focus entry advances only when the touch lands inside its area,
	/// and for ui targets only when the touched control handled the click. Other combinations
	/// ignore the tap.
	/// </summary>
	public void OnClickNext()
	{
		if (currentScript == null)
			return;

		if (currentScript.type.Equals("text") && !string.IsNullOrEmpty(currentScript.next) && !currentScript.next.Equals("none"))
		{
			_SkipText();
		}
		else if (currentScript.next.Equals("next"))
		{
			Next();
		}
		else if (currentScript.type.Equals("focus"))
		{
			// The touch is converted from screen pixels to the local space of the first UIRoot,
			// the same space as the focus centre.
			Vector2 touchPos = UICamera.lastEventPosition;
			touchPos = UICamera.currentCamera.ScreenToWorldPoint(touchPos);
			touchPos = UIRoot.list[0].transform.InverseTransformPoint(touchPos);
			var focusInfo = currentScript as EvriViaScenarioCommandFocus;

			Vector3 targetPos = focusInfo.center;
			Vector2 targetSize = focusInfo.size;
			var targetUIObj = focusInfo.go;
			if (focusInfo.target.StartsWith("tutorial(substage"))
			{
				// 서브 스테이지 배너와 세트로 동작하는 경우
				targetUIObj = null;
			}

			if (focusInfo.isWorldPos)
			{
				targetPos = EvriViaScenarioCommandManager.WorldToUIPos(targetPos);
			}

			// A focus area with near-zero width or height counts as touched anywhere.
			bool touchedTarget = targetSize.x < 0.01f || targetSize.y < 0.01f;
			if (!touchedTarget)
			{
				if (focusInfo.target.StartsWith("circle"))
				{
					// 타원 체크
					float xp = (touchPos.x - targetPos.x) * (touchPos.x - targetPos.x) / (targetSize.x * targetSize.x * 0.225f);
					float yp = (touchPos.y - targetPos.y) * (touchPos.y - targetPos.y) / (targetSize.y * targetSize.y * 0.225f);
					
					touchedTarget = (xp + yp) <= 1;
				}
				else
				{
					// Axis-aligned box of the given size centred on the target.
					touchedTarget = touchPos.x >= targetPos.x - targetSize.x * 0.5f && touchPos.x <= targetPos.x + targetSize.x * 0.5f &&
							touchPos.y >= targetPos.y - targetSize.y * 0.5f && touchPos.y <= targetPos.y + targetSize.y * 0.5f;
				}
			}

			if (touchedTarget)
			{
				// 해당 UI 영역 밖이라면 포인팅 실행 안 함
				bool handled = false;

				// For "ui(path)" targets the path is searched below the first UIRoot, and the
				// click is forwarded to what is found.
				if (focusInfo.target.StartsWith("ui"))
				{
					string funcName;
					string paramsStr;
					EvriViaScenarioCommandManager.SplitFuncNameAndParameters(focusInfo.target, out funcName, out paramsStr);

					if (UIRoot.list.Count > 0)
					{
						var root = UIRoot.list[0];
						
						var uiTf = root.transform.Find(paramsStr);
						if (uiTf != null)
						{
							handled = _CheckUITouch(uiTf);
						}
					}
				}
				else if (focusInfo.target.StartsWith("gameobject"))
				{
					string funcName;
					string paramsStr; 
					EvriViaScenarioCommandManager.SplitFuncNameAndParameters(focusInfo.target, out funcName, out paramsStr);

					// For "gameobject(path)" targets the object is found by its global scene path.
					GameObject obj = GameObject.Find(paramsStr);
					if (obj != null)
					{
						handled = _CheckUITouch(obj.transform);

						// 건폐용 '좋아요 터치는 경우'에 대한 특화된 코드
						// 타운 씬에 대한 샌드 메시지 - '건물 설치 요청'
						if (!handled && paramsStr.Equals("Obj/BuildOX/Sprite_OK"))
						{
							var townMgr = FindObjectOfType<TownMgr>();
							if (townMgr != null)
							{
								townMgr.SendMessage("MakeBuildRequest");
							}
						}
					}
				}
				else
				{
					// 보이는 UI 위에서 먼저 터치 확인
					var gos = _RaycastUI(touchPos);

					for (int goi = 0; goi < gos.Count; ++goi)
					{
						var go = gos[goi];
						if (targetUIObj == null || targetUIObj == go.go)
						{
							if (_UIIsVisible(go))
							{
								var tf = go.go.transform;
								handled = _CheckUITouch(tf);
								if (handled)
								{
									break;
								}
							}
						}
					}
				}

				// A ui target must be handled before advancing; any other target advances once the
				// touch is inside its area, handled or not.
				if (handled || !focusInfo.target.StartsWith("ui"))
				{
					Next();
				}
			}
		}
	}

	/// <summary>
	/// Casts a ray from a UIRoot-local point the way NGUI's event system does. The point is
	/// converted back to screen space and cast against layers the UI camera both draws and takes
	/// events from. The next button's collider, invisible widgets, widgets failing their hit check
	/// and fully transparent parents are ignored. Results are sorted by raycast depth, highest
	/// first.
	/// </summary>
	private List<DepthEntry> _RaycastUI(Vector3 touchPos)
	{
		var camera = UICamera.currentCamera;
		var cam = UICamera.current;
		List<DepthEntry> depthList = new List<DepthEntry>();

		if (cam != null && camera != null)
		{
			Ray ray = camera.ScreenPointToRay(camera.WorldToScreenPoint(UIRoot.list[0].transform.TransformPoint(touchPos)));
			int mask = camera.cullingMask & (int)cam.eventReceiverMask;
			float range = cam.rangeDistance > 0.0f ? cam.rangeDistance : camera.farClipPlane - camera.nearClipPlane;
			RaycastHit[] hits = Physics.RaycastAll(ray, range, mask);

			for (int i = 0; i < hits.Length; i++)
			{
				if (hits[i].collider == null || hits[i].collider.gameObject == nextButton.gameObject)
					continue;
				
				GameObject go = hits[i].collider.gameObject;

				UIWidget uiWidget = go.GetComponent<UIWidget>();
				if (uiWidget != null)
				{
					if (!uiWidget.isVisible)
					{
						continue;
					}
					if (uiWidget.hitCheck != null)
					{
						if (!uiWidget.hitCheck(hits[i].point))
						{
							continue;
						}
					}
				}
				else
				{
					// No widget, but maybe a panel has already clipped it
					UIRect rect = NGUITools.FindInParents<UIRect>(go);
					if (rect != null && rect.finalAlpha < 0.001f)
						continue;
				}

				var de = new DepthEntry();
				de.depth = NGUITools.CalculateRaycastDepth(go);

				// A depth of int.MaxValue means NGUI assigned no raycast depth, so the hit is left
				// out.
				if (de.depth != int.MaxValue)
				{
					de.hit = hits[i];
					de.point = hits[i].point;
					de.go = go;
					depthList.Add(de);
				}
			}
		}

		depthList.Sort((DepthEntry r1, DepthEntry r2) => { return r2.depth.CompareTo(r1.depth); });

		return depthList;
	}

	/// <summary>
	/// A hit counts only if every enclosing panel, walking up through parent panels, reports the
	/// point inside its clip area.
	/// </summary>
	private static bool _UIIsVisible(DepthEntry de)
	{
		for (UIPanel p = NGUITools.FindInParents<UIPanel>(de.go); p != null; p = p.parentPanel)
		{
			if (!p.IsVisible(de.point))
				return false;
		}
		return true;
	}

	/// <summary>
	/// A skill slot gets its OnClick and nothing else. Otherwise a button with click delegates, a
	/// toggle and an event listener are each triggered when present. The result is true if any of
	/// them was found; an event listener counts even without an onClick delegate.
	/// </summary>
	private bool _CheckUITouch(Transform tf)
	{
		bool handled = false;

		var bsis = tf.GetComponent<EvriViaBattleUIUnitSkillSlot>();
		if (bsis != null)
		{
			bsis.OnClick();
			handled = true;
		}
		else
		{
			var btn = tf.GetComponent<UIButton>();
			if (btn != null && btn.onClick.Count > 0)
			{
				EventDelegate.Execute(btn.onClick);
				handled = true;
			}

			var toggle = tf.GetComponent<UIToggle>();
			if (toggle != null)
			{
				// The toggle is flipped, and its onChange delegates are notified only when there
				// are any.
				toggle.Set(!toggle.value, toggle.onChange.Count > 0);
				handled = true;
			}

			var evl = tf.GetComponent<UIEventListener>();
			if (evl != null)
			{
				if (evl.onClick != null)
				{
					evl.onClick(evl.gameObject);
				}
				handled = true;
			}
		}
		return handled;
	}

	

	/// <summary>
	/// Copies one dialogue entry's portrait settings into the carried state. Names persist across
	/// entries unless the entry gives a new one, but a name whose previous action was Hide is
	/// cleared first, so after hiding, the next entry must name the image again to show it. Tween
	/// times of zero or less use DEFAULT_TWEEN_TIME. Null resets everything, with the left side
	/// active.
	/// </summary>
	private void _SetScriptStates(EvriViaScenarioScript script)
	{
        if (script != null)
        {
            _leftImageFlip = script.leftImageFlip;
            _rightImageFlip = script.rightImageFlip;

            if (_leftImageAction == EvriViaScenarioScript.ImageAction.Hide)
            {
                _leftImageName = string.Empty;
            }
            if (_rightImageAction == EvriViaScenarioScript.ImageAction.Hide)
            {
                _rightImageName = string.Empty;
            }
            if (_backgroundImageAction == EvriViaScenarioScript.ImageAction.Hide)
            {
                _backgroundImageName = string.Empty;
            }

            _leftImageAction = script.leftImageAction;
            _rightImageAction = script.rightImageAction;
            _backgroundImageAction = script.backgroundAction;

            if (!string.IsNullOrEmpty(script.leftImage))
            {
                _leftImageName = script.leftImage;
            }
            if (!string.IsNullOrEmpty(script.rightImage))
            {
                _rightImageName = script.rightImage;
            }
            if (!string.IsNullOrEmpty(script.background))
            {
                _backgroundImageName = script.background;
            }

            _activeImage = script.active;

            _leftImageTweenTime = script.leftImageTweenTime > 0.0f ? script.leftImageTweenTime : DEFAULT_TWEEN_TIME;
            _rightImageTweenTime = script.rightImageTweenTime > 0.0f ? script.rightImageTweenTime : DEFAULT_TWEEN_TIME;
            _backgroundTweenTime = script.backgroundTweenTime > 0.0f ? script.backgroundTweenTime : DEFAULT_TWEEN_TIME;
        }
        else
        {
            _leftImageFlip = _rightImageFlip = false;
            _leftImageAction = _rightImageAction = _backgroundImageAction = EvriViaScenarioScript.ImageAction.None;
            _leftImageName = _rightImageName = _backgroundImageName = string.Empty;
            _leftImageTweenTime = _rightImageTweenTime = _backgroundTweenTime = DEFAULT_TWEEN_TIME;
            _activeImage = EvriViaScenarioScript.Active.Left;
        }
	}

	/// <summary>
	/// Updates both portraits and the background from the carried state and places the frame on the
	/// active speaker's side. The frame fades out for an empty line and in for a new one, name and
	/// text appear with a fade and a 20 unit rise, and the entry's voice starts.
	/// </summary>
	public void ShowScript(EvriViaScenarioScript script)
	{
		if (script != null)
		{
			_SetScriptStates(script);
		}

		_SetPortraitImage(leftImage, _leftImageName, _leftImageAction, _leftImageTweenTime, _activeImage == EvriViaScenarioScript.Active.Left, _leftImageFlip, true);

		_SetPortraitImage(rightImage, _rightImageName, _rightImageAction, _rightImageTweenTime, _activeImage == EvriViaScenarioScript.Active.Right, _rightImageFlip, true);

		_SetPortraitImage(background, _backgroundImageName, _backgroundImageAction, _backgroundTweenTime, true, false, false);

		frame.transform.localPosition = script.active == EvriViaScenarioScript.Active.Left ? _leftTextBoxPosition : _rightTextBoxPosition;

		bool emptyScript = string.IsNullOrEmpty(script.GetScript());
		NGUITools.SetActive(skipButton.gameObject, !disablesSkipButton);
		
		if (frame.isVisible && emptyScript)
		{
			// The fade-out lasts half the default time, after a delay of half the default time,
			// starting from the current alpha; the frame is deactivated when it ends.
			TweenAlpha ta = TweenAlpha.Begin(frame.cachedGameObject, DEFAULT_TWEEN_TIME / 2.0f, 0.0f);
			ta.SetStartToCurrentValue();
			ta.delay = DEFAULT_TWEEN_TIME / 2.0f;
			ta.ignoreTimeScale = true;
			ta.SetOnFinished(() => 
			{
				frame.cachedGameObject.SetActive(false);
			});
			ta.ResetToBeginning();
			ta.PlayForward();
			_tweens.Add(ta);
		}
		else if (!frame.isVisible && !emptyScript)
		{
			frame.cachedGameObject.SetActive(true);
			TweenAlpha ta = TweenAlpha.Begin(frame.cachedGameObject, DEFAULT_TWEEN_TIME, 1.0f);
			ta.from = 0;
			// The fade-in starts after 1.5 times the default tween time, when the portraits'
			// default-length tweens have finished.
			ta.delay = DEFAULT_TWEEN_TIME + DEFAULT_TWEEN_TIME / 2.0f;
			ta.ignoreTimeScale = true;
			ta.SetOnFinished(() =>
			{
			});
			ta.ResetToBeginning();
			ta.PlayForward();
			_tweens.Add(ta);
		}
		

		nameLabel.text = script.GetName();
		scriptLabel.text = script.GetScript();

		if (!emptyScript)
		{
			TweenAlpha ta = TweenAlpha.Begin(scriptLabel.cachedGameObject, DEFAULT_TWEEN_TIME, 1.0f);
			ta.from = 0;
			ta.ignoreTimeScale = true;
			// The 0.15 s delay is dropped when the player cut the previous entry's animation
			// short.
			ta.delay = _prevNumberOfIncompleteTweens == 0 ? 0.15f : 0f;
			ta.ResetToBeginning();
			ta.PlayForward();
			_tweens.Add(ta);

			TweenPosition tp = TweenPosition.Begin(scriptLabel.cachedGameObject, DEFAULT_TWEEN_TIME, scriptLabel.cachedTransform.localPosition);
			tp.from = scriptLabel.cachedTransform.localPosition + (Vector3.down * 20.0f);
			tp.ignoreTimeScale = true;
			tp.delay = _prevNumberOfIncompleteTweens == 0 ? 0.15f : 0f;
			tp.ResetToBeginning();
			tp.PlayForward();
			_tweens.Add(tp);
		}

		AudioClip clip;
		// The voice plays only if it was preloaded, and the previous voice is stopped first so
		// lines never overlap.
		if (!string.IsNullOrEmpty(script.voice) && _preloadedSounds.TryGetValue(script.voice, out clip))
		{
			if (_prevVoiceAudio != null)
			{
				_prevVoiceAudio.Stop();
				_prevVoiceAudio = null;
			}
			_prevVoiceAudio = SoundManager.PlaySFX(clip);
		}
	}

	/// <summary>
	/// Fades out both portraits, the background and the frame. handler runs after the frame's tween
	/// finishes, or at once when the frame is inactive.
	/// </summary>
	public void HideScript(System.Action handler = null)
	{
		_SetPortraitImage(leftImage, null, EvriViaScenarioScript.ImageAction.Hide, _leftImageTweenTime, false, _leftImageFlip, true);

		_SetPortraitImage(rightImage, null, EvriViaScenarioScript.ImageAction.Hide, _rightImageTweenTime, false, _rightImageFlip, true);

		_SetPortraitImage(background, null, EvriViaScenarioScript.ImageAction.Hide, _backgroundTweenTime, false, false, false);

		if (_prevVoiceAudio != null)
		{
			_prevVoiceAudio.Stop();
			_prevVoiceAudio = null;
		}

		NGUITools.SetActive(skipButton.gameObject, enablesSkipButtonOnHideScript && !disablesSkipButton);

		if (frame.cachedGameObject.activeSelf)
		{
			TweenAlpha ta = TweenAlpha.Begin(frame.cachedGameObject, DEFAULT_TWEEN_TIME / 2.0f, 0.0f);
			ta.from = 0;
			ta.delay = DEFAULT_TWEEN_TIME / 2.0f;
			ta.ignoreTimeScale = true;
			ta.SetOnFinished(() => 
			{
                // Replacing the callback inside itself makes handler run at most once, even if the
                // frame's TweenAlpha component is started again later.
                ta.SetOnFinished(() => 
                {
                    
                });

                if (handler != null)
                    handler();
			});
			ta.ResetToBeginning();
			ta.PlayForward();
			_tweens.Add(ta);
		}
        else if (handler != null)
		{
            handler();
		}
	}

	/// <summary>
	/// Hides dialogue and focus, fades the text panel in, splits the text on newline into lines and
	/// resets the clock; _UpdateText then animates the lines.
	/// </summary>
	public void ShowText(EvriViaScenarioText text)
	{
		HideScript();
		ClearFocus();

		NGUITools.SetActive(skipButton.gameObject, !disablesSkipButton);

		textPanel.alpha = 0;
		TweenAlpha ta = TweenAlpha.Begin(textPanel.cachedGameObject, DEFAULT_TWEEN_TIME, 1.0f);
		ta.SetOnFinished(() =>
		{
		});
		
		_textLines = text.GetText().Split(new char[] { '\n' });
		for (int i = 0; i < _textLineLabels.Count; ++i)
		{
			_textLineLabels[i].cachedGameObject.SetActive(false);
		}
		_textAnimTime = text.lineAnimTime;
		_textWaitTime = text.lineWaitTime;
		_textCurrentTime = 0.0f;		// text anim time
		_textIdx = 0;
		_textAlignment = text.textAlignment;
	}

	/// <summary>
	/// Fast-forwards only the current line's fade-in, and only after max(0.1 s, 10% of animTime)
	/// has passed, so a tap right at the start of a line does not complete it; with animTime 2 that
	/// is 0.2 s. Setting the clock to animTime enters the hold phase with the full line shown.
	/// </summary>
	private void _SkipText()
	{
		if (_textLines == null)
			return;

		if (_textIdx < _textLines.Length && _textCurrentTime >= Mathf.Max(0.1f, _textAnimTime * 0.1f) && _textCurrentTime < _textAnimTime)
		{
			_textCurrentTime = _textAnimTime;
		}
	}

	/// <summary>
	/// Fades the dark overlay to transparent over 0.16 s and removes every hole, the guide circle,
	/// the hand and the tip.
	/// </summary>
	public void ClearFocus()
	{
		TweenColor tc = TweenColor.Begin(focusTex.cachedGameObject, 0.16f, new Color(0, 0, 0, 0));

		_focusInfoList.Clear();
		focusHoleEffect.Clear();
		SetHandPos(Vector3.zero);
		HideGuideCircle();

		NGUITools.SetActive(clickHand, false);
		NGUITools.SetActive(tipBalloon.cachedGameObject, false);
	}

	/// <summary>
	/// Fades the overlay in to black at the given alpha; the holes cut into it are managed
	/// separately by AddFocus.
	/// </summary>
	public void ShowFocus(float alpha = 0.75f)
	{
		TweenColor tc = TweenColor.Begin(focusTex.cachedGameObject, 0.16f, new Color(0, 0, 0, alpha));
	}

	/// <summary>
	/// Adds one hole to the overlay, at most three at a time; further calls are ignored. World
	/// centres are converted to UI space for the hand, the guide and the hole, and Update keeps
	/// world holes in place afterwards. The current entry is expected to be a focus command; a next
	/// value of "touch" shows the tap hand and the guide circle.
	/// </summary>
	public void AddFocus(FocusType focusType, Vector3 center, Vector2 size, 
		bool isWorldPos, Vector3 handOffset, string tip, bool guide, float guideSize)
	{
		if (_focusInfoList.Count == 3)
			return;

		FocusInfo focusInfo = new FocusInfo();
		focusInfo.isWorldPos = isWorldPos;
		focusInfo.type = focusType;
		focusInfo.center = center;
		focusInfo.size = size;

		Vector3 handRootPos = center;
		if (isWorldPos)
		{
			handRootPos = EvriViaScenarioCommandManager.WorldToUIPos(center);
		}

		_focusInfoList.Add(focusInfo);

		var focusCommand = currentScript as EvriViaScenarioCommandFocus;
		bool isTouchNext = focusCommand.next.Equals("touch");
		NGUITools.SetActive(clickHand, isTouchNext);
		NGUITools.SetActive(worldPointArrow, focusCommand != null && focusCommand.target.Contains("world"));

		SetHandPos(handRootPos + handOffset);
		
		focusInfo.guide = isTouchNext || guide;
		focusInfo.guideSize = guideSize;
		// FocusInfo is a struct copy, so the guide fields are written back into the list entry
		// that was added above.
		_focusInfoList[_focusInfoList.Count - 1] = focusInfo;
		if (isTouchNext || guide)
		{
			ShowGuideCircle(isWorldPos, handRootPos, guideSize);
		}
		else
		{
			HideGuideCircle();
		}


		focusHoleEffect.AddHole((int)focusType, new Vector4(handRootPos.x, handRootPos.y, size.x, size.y));
		focusHoleEffect.Refresh();
		focusTex.parent.GetComponent<UIPanel>().Refresh();

		NGUITools.SetActive(tipBalloon.cachedGameObject, !string.IsNullOrEmpty(tip));
		if (!string.IsNullOrEmpty(tip))
		{
			string command = tip;

			// The tip text is measured with the tip label's font settings, wrapped at 40% of the
			// screen width in UI units, and padded by 80 by 60.
			float height = UIRoot.list[0].activeHeight;
			var tipBoxWidth = (ResolutionManager.width / ResolutionManager.height) * height;

			NGUIText.dynamicFont = tipLabel.trueTypeFont;
			NGUIText.bitmapFont = tipLabel.bitmapFont;
			NGUIText.fontSize = tipLabel.fontSize;
			NGUIText.fontStyle = tipLabel.fontStyle;
			NGUIText.fontScale = 1.0f;
			NGUIText.pixelDensity = 1.0f;
			NGUIText.alignment = tipLabel.alignment;
			NGUIText.rectWidth = NGUIText.regionWidth = (int)(tipBoxWidth * 0.4f);
			NGUIText.rectHeight = NGUIText.regionHeight = (int)height;
			NGUIText.spacingX = tipLabel.spacingX;
			NGUIText.spacingY = tipLabel.spacingY;
			NGUIText.Update();

			var size2 = NGUIText.CalculatePrintedSize(command);
			size2 += new Vector2(80.0f, 60.0f);

			Vector2 pos = handRootPos;
			bool flipX = false;
			bool flipY = false;
			// The balloon goes 70 units right of and 20 units above the hand, unless it would
			// cross the right or top half-extent; then it flips to the left or below. With half
			// width 640, hand x 400 and balloon width 200: 400 + 200 + 90 = 690 ≥ 640, so it flips
			// and x becomes 400 - 290 = 110.
			if (pos.x + size2.x + 70.0f + 20f >= tipBoxWidth * 0.5f)
			{
				flipX = true;
			}
			if (pos.y + size2.y + 20f >= height * 0.5f)
			{
				flipY = true;
			}

			if (flipX)
			{
				pos.x -= size2.x + 70.0f + 20f;
			}
			else
			{
				pos.x += 70.0f;
			}
			if (flipY)
			{
				pos.y -= size2.y + 20f;
			}
			else
			{
				pos.y += 20f;
			}

			tipBalloon.flip = flipX ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
			// A vertical flip is a negative y scale, and the label is scaled the same way as the
			// balloon.
			tipBalloon.transform.localScale = new Vector3(1f, flipY ? -1f : 1f, 1f);
			tipLabel.transform.localScale = new Vector3(1f, flipY ? -1f : 1f, 1f);
			tipBalloon.SetRect(pos.x, pos.y, size2.x, size2.y);
			tipLabel.text = command;
		}
	}

	/// <summary>
	/// Shows the 2D or 3D guide circle, created once per variant under objFocus and then reused. If
	/// the prefab is not loaded yet, it is loaded asynchronously and applied only if a scenario is
	/// still playing and the circle was not hidden in the meantime. The other variant is
	/// deactivated.
	/// </summary>
	public void ShowGuideCircle(bool is3d, Vector3 pos, float size)
	{
		_isShowingGuideCircle = true;

		_is3DGuideCircle = is3d;

		string guideCirclePrefabName = is3d ? "Fx_ui_guide circle_3d" : "Fx_ui_guide circle";
		var prefab = EvriViaResourceManager.Load<GameObject>(guideCirclePrefabName);
		if (prefab != null)
		{
			if (is3d)
			{
				if (_guideCircle3d == null)
				{
					_guideCircle3d = NGUITools.AddChild(objFocus, prefab);
				}
				_guideCircle3d.SetActive(true);
			}
			else
			{
				if (_guideCircle == null)
				{
					_guideCircle = NGUITools.AddChild(objFocus, prefab);
				}
				_guideCircle.SetActive(true);
			}

			SetGuideCirclePos(pos);
			SetGuideCircleSize(size);
		}
		else
		{
			EvriViaResourceManager.LoadAsync<GameObject>(guideCirclePrefabName, (GameObject prefab2) =>
			{
				if (prefab2 != null && current != null)
				{
					if (current.isPlaying && current._isShowingGuideCircle)
					{
						if (is3d)
						{
							if (_guideCircle3d == null)
							{
								_guideCircle3d = NGUITools.AddChild(objFocus, prefab2);
							}
							_guideCircle3d.SetActive(true);
						}
						else
						{
							if (_guideCircle == null)
							{
								_guideCircle = NGUITools.AddChild(objFocus, prefab2);
							}
							_guideCircle.SetActive(true);
						}
						SetGuideCirclePos(pos);
						SetGuideCircleSize(size);
					}
					else
					{
						HideGuideCircle();
					}
				}
			});
		}

		if (is3d)
		{
			if (_guideCircle != null)
				_guideCircle.SetActive(false);
		}
		else
		{
			if (_guideCircle3d != null)
				_guideCircle3d.SetActive(false);
		}
	}

	public void SetGuideCirclePos(Vector3 pos)
	{
		// z is forced to 0; only x and y follow the target.
		pos.z = 0;
		var obj = _is3DGuideCircle ? _guideCircle3d : _guideCircle;
		if (obj != null)
		{
			obj.transform.localPosition = pos;
		}
	}

	public void SetGuideCircleSize(float newSize)
	{
		// A size near zero falls back to scale 1.
		if (newSize < 0.000001f)
		{
			newSize = 1.0f;
		}

		var obj = _is3DGuideCircle ? _guideCircle3d : _guideCircle;
		if (obj != null)
		{
			obj.transform.localScale = Vector3.one * newSize;
		}
	}

	/// <summary>
	/// Destroys both instances, so the next ShowGuideCircle creates them again.
	/// </summary>
	public void HideGuideCircle()
	{
		_isShowingGuideCircle = false;

		if (_guideCircle3d != null)
		{
			NGUITools.Destroy(_guideCircle3d);
			_guideCircle3d = null;
		}
		if (_guideCircle != null)
		{
			NGUITools.Destroy(_guideCircle);
			_guideCircle = null;
		}
	}

	/// <summary>
	/// Stops any drag loop and puts the tap hand at pos, keeping its z, fully visible, with its tap
	/// tweener restarted.
	/// </summary>
	public void SetHandPos(Vector3 pos)
	{
		if (_handTween != null)
		{
			Go.removeTween(_handTween);
			_handTween = null;
		}

		pos.z = clickHand.transform.localPosition.z;
		clickHand.transform.localPosition = pos;		
		clickHandSprite.alpha = 1.0f;

		var aniCtrl = clickHandSprite.GetComponent<UITweener>();
		if (aniCtrl != null)
		{
			aniCtrl.enabled = true;
			aniCtrl.ResetToBeginning();
			aniCtrl.PlayForward();
		}
	}

	/// <summary>
	/// Loops the hand from one point to another, independent of time scale: 0.25 s wait, 0.25 s
	/// fade in, 0.1 s, 1 s move, 0.1 s, 0.25 s fade out, 1.95 s per cycle. It repeats until
	/// SetHandPos or another ShowDragHand removes it.
	/// </summary>
	public void ShowDragHand(Vector3 from, Vector3 to)
	{
		if (_handTween != null)
		{
			Go.removeTween(_handTween);
			_handTween = null;
		}
		NGUITools.SetActive(clickHand, true);
		NGUITools.SetActive(worldPointArrow, false);

		var handPos = clickHand.transform.localPosition;
		from.z = to.z = handPos.z;
		clickHand.transform.localPosition = from;
		clickHandSprite.alpha = 0.0f;

		var aniCtrl = clickHandSprite.GetComponent<UITweener>();
		if (aniCtrl != null)
		{
			aniCtrl.enabled = false;
		}

		var chain = new GoTweenChain(new GoTweenCollectionConfig().setIterations(-1).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		chain.appendDelay(0.25f);
		chain.append(new GoTween(clickHandSprite, 0.25f, new GoTweenConfig().floatProp("alpha", 1.0f)));
		chain.appendDelay(0.1f);
		chain.append(new GoTween(clickHand.transform, 1.0f, new GoTweenConfig().localPosition(to)));
		chain.appendDelay(0.1f);
		chain.append(new GoTween(clickHandSprite, 0.25f, new GoTweenConfig().floatProp("alpha", 0.0f)));
		chain.play();
		_handTween = chain;
	}


	/// <summary>
	/// Applies an image action to a portrait or the background. With a texture it tweens colour and
	/// position. Without one, only a background Vibrate does anything: it shakes the game director
	/// or the main camera instead. An empty name keeps the current texture; a name that was not
	/// preloaded clears it.
	/// </summary>
	private void _SetPortraitImage(UITexture img, string imgName, EvriViaScenarioScript.ImageAction action, float tweenTime, bool active, bool flip, bool isPortrait)
	{
		if (!string.IsNullOrEmpty(imgName))
		{
			if (_preloadedImages.ContainsKey(imgName))
			{
				img.mainTexture = _preloadedImages[imgName];
			}
			else
			{
				img.mainTexture = null;
			}
		}

		bool isHiding = action == EvriViaScenarioScript.ImageAction.Hide;
		bool hideToShow = !img.isVisible && action == EvriViaScenarioScript.ImageAction.Show;
		bool isVibrating = action == EvriViaScenarioScript.ImageAction.Vibrate;
		bool notDefined = action == EvriViaScenarioScript.ImageAction.None;

		if (img.mainTexture != null)
		{
			Color from = img.color;
			Color to = Color.white;

			if (!active)
			{
				// An inactive speaker is dimmed to 25% grey with 0.9 alpha.
				to = new Color(0.25f, 0.25f, 0.25f, 0.9f);
			}

			Vector3 from2 = Vector3.zero;

			//両方画面内に入っている場合、他方が下がってふっと出る
			Vector3 to2 = Vector3.zero;
			if (img == leftImage)
			{
				if (isVibrating)
				{
					from2 = _leftImageOriginalPos;
					to2 = _leftImageOriginalPos + Vector3.right * 30.0f;
				}
				else
				{
					// Showing from hidden slides in from 50 units outside; an inactive or hiding
					// portrait slides 50 units outward; the active one returns to its layout
					// position.
					from2 = hideToShow ? _leftImageOriginalPos + Vector3.left * 50.0f : leftImage.cachedTransform.localPosition;
					to2 = active && !isHiding ? _leftImageOriginalPos : _leftImageOriginalPos + Vector3.left * 50.0f;
				}

				// Flip again to show proper orientation
				flip = !flip;
			}
			else if (img == rightImage)
			{
				if (isVibrating)
				{
					from2 = _rightImageOriginalPos;
					to2 = _rightImageOriginalPos + Vector3.right * 30.0f;
				}
				else
				{
					from2 = hideToShow ? _rightImageOriginalPos + Vector3.right * 50.0f : rightImage.cachedTransform.localPosition;
					to2 = active && !isHiding ? _rightImageOriginalPos : _rightImageOriginalPos + Vector3.right * 50.0f;
				}
			}
			else if (img == background)
			{
				if (isVibrating)
				{
					// The background vibrates from zero to 24 units right; otherwise from and to
					// are both zero, so it gets no position tween.
					to2 = Vector3.right * 24.0f;
				}
			}
			
			img.flip = flip ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;

			// On show-from-hidden the colour fades from transparent; on hide it fades to
			// transparent from the current colour. A None action on an image that is already
			// transparent keeps it transparent, so it does not reappear.
			if (hideToShow)
			{
				from = to;
				from.a = 0f;
			}
			else if (isHiding)
			{
				to = from;
				to.a = 0f;
			}
			else if (notDefined && from.a == 0.0f)
			{
				to.a = 0f;
			}

			switch (action)
			{
				case EvriViaScenarioScript.ImageAction.Show:
					NGUITools.SetActive(img.cachedGameObject, true);
					break;

				// Hide does not deactivate the object here; the colour tween deactivates it when
				// it reaches zero alpha.
				case EvriViaScenarioScript.ImageAction.Hide:
					break;

				case EvriViaScenarioScript.ImageAction.Vibrate:
					NGUITools.SetActive(img.cachedGameObject, true);
					break;
			}

			if (from != to)
			{
				TweenColor tc = TweenColor.Begin(img.cachedGameObject, tweenTime, to);
				tc.from = from;
				tc.delay = 0;
				tc.ignoreTimeScale = true;
				tc.ResetToBeginning();
				if (to.a < 0.001f)
				{
					tc.SetOnFinished(() => 
					{
						img.cachedGameObject.SetActive(false);
					});
				}
				else
				{
					tc.SetOnFinished(() =>
					{
					});
				}
				tc.PlayForward();
				_tweens.Add(tc);
			}
			if (from2 != to2)
			{
				TweenPosition tp = TweenPosition.Begin(img.cachedGameObject, tweenTime, to2);
				tp.from = from2;
				tp.delay = 0;
				tp.ignoreTimeScale = true;
				if (isVibrating)
				{
					// A vibration uses the fixed 0.4 s and the vibration curve instead of
					// tweenTime.
					tp.duration = DEFAULT_TWEEN_VIBRATION_TIME;
					tp.animationCurve = vibrationCurve;
				}
				else
				{
					tp.duration = tweenTime;
					tp.animationCurve = linearCurve;
				}
				tp.ResetToBeginning();
				tp.PlayForward();
				_tweens.Add(tp);
			}
		}
		else
		{
			if (isVibrating && img == background)
			{
				if (EvriViaController.sharedInstance != null)
				{
					EvriViaController.sharedInstance.gameDirector.Shake(DEFAULT_TWEEN_VIBRATION_TIME, 0.6f);
				}
				else if (Camera.main != null)
				{
					_camVibrateTween = Camera.main.transform.shake(DEFAULT_TWEEN_VIBRATION_TIME, new Vector3(0.8f, 0.8f, 0), GoShakeType.Position, 1, true);
				}
			}
		}
	}

	/// <summary>
	/// When the current entry is a script entry, the dialogue fades out first and _OnHide runs
	/// afterwards; otherwise cleanup happens at once.
	/// </summary>
	private void _Hide()
	{
		var script = currentScript;
		if (script == null && _scenarioData != null && _scenarioData.scripts.Count > 0)
		{
			script = _scenarioData.scripts[_scenarioData.scripts.Count - 1];
		}

		if (currentScript != null && currentScript.type.Equals("script"))
		{
			HideScript(() =>
			{
				_OnHide();
			});
		}
		else
		{
			_OnHide();
		}		
	}

	/// <summary>
	/// Releases per-run state and reports the result. Voice clips whose name is not a SoundManager
	/// clip are uncached one by one. The voice bundle is unloaded when its group is unknown or
	/// empty, and unused assets are released. Skip settings are reset for the next run.
	/// </summary>
	private void _OnHide()
	{
		// Uses the same non-tutorial condition as the blur request made at load.
		bool hideBlur = _scenarioData != null && !isTutorialScript;

		_SetScriptStates(null);
		_preloadedImages.Clear();
		if (_prevVoiceAudio != null)
		{
			SoundManager.StopSFXObject(_prevVoiceAudio);
			_prevVoiceAudio = null;
		}
		if (_preloadedSounds.Count > 0)
		{
			foreach (var key in _preloadedSounds.Keys)
			{
				// 개별 클립단위 AB
				if (key != null && _preloadedSounds[key] != null && !SoundManager.ClipNameIsValid(key))
					EvriViaAssetCache.RemoveCachedAsset(_voiceAbName, key);
			}
			_preloadedSounds.Clear();
			if (!string.IsNullOrEmpty(_voiceAbName))
			{
				if (!SoundManager.GroupNameIsValid(_voiceAbName) || (SoundManager.LoadAllFromGroup(_voiceAbName) != null && SoundManager.LoadAllFromGroup(_voiceAbName).Length == 0))
				{
					EvriViaResourceManager.UnloadAssetBundle(_voiceAbName, true);
					_voiceAbName = null;
				}
			}
			Resources.UnloadUnusedAssets();
		}
		
		skipMsgKey = null;
		disablesSkipButton = false;
		enablesSkipButtonOnHideScript = false;
		nextButton.isEnabled = true;

		// The scenario counts as finished only when Next ran past the last entry; a skip without a
		// skip point or an early Hide reports false. If the screen was not showing, true is
		// reported.
		bool isScenarioEnd = true;
		if (this.isShowing)
		{
			isScenarioEnd = _scriptIndex == _scriptLength;
		}

		base.Hide();

		if (hideBlur)
		{
			EvriViaUIManager.Inst.RequestHideBlurEffect(false);
		}

		if (_scenarioEndHandler != null)
		{
			_scenarioEndHandler(isScenarioEnd);
		}
	}

	/// <summary>
	/// Counts unscaled, clamped time, so the wait runs while timeScale is 0, then advances; a
	/// non-positive duration advances without waiting.
	/// </summary>
	private System.Collections.IEnumerator _WaitSecAndNext(float duration)
	{
		if (duration > 0.0f)
		{
			float time = 0.0f;

			while (time < duration)
			{
				time += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
				yield return null;
			}
		}

		Next();
	}
	#endregion	// Functions
}
