/*
 * Generic one- or two-button popup driven by an Info value. Assigning info stores it and calls
 * Refresh, which fills the labels with fallbacks, arranges the buttons and resizes the background
 * around the message and any thumbnails. Show scales the popup up from 0.1, and Hide scales it
 * back down before the base hide, with colliders off during both. OK and Cancel pass a Result
 * carrying the Info parameter to the matching handler and then hide.
 */
using UnityEngine;
using System;

/// <summary>
/// 기본 팝업 UI.
/// </summary>
public class EvriViaUIPopup : EvriViaUI
{
	public enum ButtonType
	{
		One,
		Two
	}

	/// <summary>
	/// 표시될 정보 구조체.
	/// </summary>
	public struct Info
	{
		public string title;
		public string message;
		public ButtonType buttonType;
		public bool smallFontSize;
		public string okTitle;
		public Action<Result> okHandler;
		public string cancelTitle;
		public Action<Result> cancelHandler;
		public GameObject thumbnail;
		public GameObject[] thumbnailArray;
		public float thumbnailHeight;
		/// <summary>
		/// Handed back unchanged in every Result that OK or Cancel builds.
		/// </summary>
		public object parameter;
		public bool cancelWhenTapOuter;
		/// <summary>
		/// When set, the back key does nothing instead of cancelling.
		/// </summary>
		public bool ignoresEscape;

		/// <summary>
		/// Each access builds a fresh Info, so callers can change their copy freely.
		/// </summary>
		public static Info OneButtonDefault {
			get {
				Info info = new Info();
				info.title = LocalizationManager.GT_Etc("popup_notice");
				info.okTitle = LocalizationManager.GT_Etc("OK");
				info.buttonType = ButtonType.One;
				return info;
			}
		}

		/// <summary>
		/// Uses Yes and No captions; all other fields keep their zero values, so no handlers are
		/// set.
		/// </summary>
		public static Info TwoButtonDefault {
			get {
				return new Info() {
					title = LocalizationManager.GT_Etc("popup_notice"),
					okTitle = LocalizationManager.GT_Etc("Yes"),
					cancelTitle = LocalizationManager.GT_Etc("No"),
					buttonType = ButtonType.Two
				};
			}
		}
	}

	/// <summary>
	/// Passed to handlers by OK and Cancel; result is true for OK and false for Cancel.
	/// </summary>
	public struct Result
	{
		public EvriViaUIPopup popup;
		public bool result;
		public object parameter;

		/// <summary>
		/// Compares result with obj unboxed as a bool; e.g. a Result whose result is true equals
		/// true.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null)
				return false;
			if (this == (bool) obj)
				return true;
			return false;
		}

		public override int GetHashCode() {
			return parameter.GetHashCode() + result.GetHashCode();
		}

		/// <summary>
		/// These operators let handlers write popupRes == true; they compare only result and ignore
		/// popup and parameter.
		/// </summary>
		public static bool operator ==(Result a, bool b)
		{
			if (a.result == b)
				return true;
			else
				return false;
		}

		public static bool operator !=(Result a, bool b)
		{
			return !(a == b);
		}

		public static bool operator ==(bool b, Result a)
		{
			return a == b;
		}

		public static bool operator !=(bool b, Result a)
		{
			return !(a == b);
		}


	}


	public UIWidget background;
	public UIWidget innerFrameBG;

	public UILabel titleLabel;

	public UILabel messageLabel;

	public UIButton okButton;
	public UILabel okLabel;

	public UIButton cancelButton;
	public UILabel cancelLabel;

	/// <summary>
	/// Shape the show and hide scale tweens; both default to linear from 0 to 1.
	/// </summary>
	public AnimationCurve showCurve = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve hideCurve = AnimationCurve.Linear(0, 0, 1, 1);

	public Transform thumbnailPos;

	/////////////////////////////////////////////////////////////////////////////
	private Info _info;
	/// <summary>
	/// Stops a second Hide from starting another shrink tween; Show clears it.
	/// </summary>
	private bool _isHiding;
	/// <summary>
	/// Holds the single-thumbnail instance so that a later Refresh can destroy it before adding a
	/// new one.
	/// </summary>
	private GameObject _thumbnail;

	public override Layer layer { get { return Layer.Popup; } }

	/// <summary>
	/// 표시될 정보를 설정합니다.
	/// </summary>
	/// <value>The info.</value>
	public Info info {
		get {
			return _info;
		}
		set {
			_info = value;
			Refresh();
		}
	}

	/// <summary>
	/// 최신 정보를 갱신합니다.
	/// </summary>
	public void Refresh()
	{
		// Empty fields fall back to localized defaults: title key "150", an OK caption of "OK" or
		// "Yes" by button type, and a cancel caption of "No".
		if (!string.IsNullOrEmpty(_info.title)) {
			titleLabel.text = _info.title;
		}
		else {
			titleLabel.text = LocalizationManager.GT_Etc("150");
		}

		if (!string.IsNullOrEmpty(_info.message)) {
			messageLabel.text = _info.message;			
		}
		else {
			messageLabel.text = string.Empty;
		}
		// Nothing here resets these values when smallFontSize is false.
		if (_info.smallFontSize)
		{
			messageLabel.fontSize = 20;
			messageLabel.spacingY = 8;
			messageLabel.width = 540;
		}

		if (!string.IsNullOrEmpty(_info.okTitle)) {
			okLabel.text = _info.okTitle;
		}
		else {
			okLabel.text = LocalizationManager.GT_Etc((_info.buttonType == ButtonType.One) ? "OK" : "Yes");
		}

		// A one-button popup centres OK horizontally and hides Cancel; the cancel caption is set
		// only for two buttons.
		if (_info.buttonType == ButtonType.One) 
		{
			Vector3 piv = okButton.transform.localPosition;
			piv.x = 0.0f;
			okButton.transform.localPosition = piv;
			cancelButton.gameObject.SetActive(false);
		}
		else if (!string.IsNullOrEmpty(_info.cancelTitle)) 
		{
			cancelLabel.text = _info.cancelTitle;
		}
		else {
			cancelLabel.text = LocalizationManager.GT_Etc("No");
		}

		_AdjustSize();
	}

	/// <summary>
	/// 내부 텍스트 높이에 맞게 배경을 조절합니다.
	/// </summary>
	private void _AdjustSize()
	{

		// Only message height above 90 enlarges the popup; e.g. a 150-high label adds 60 and a
		// 70-high one adds 0.
		float addHeight = Mathf.Max(0, messageLabel.height-90);

		// A clone of the thumbnail is placed above the message, at half the extra height plus 30.
		if (_info.thumbnail != null) {
			addHeight += _info.thumbnailHeight;
			if (_thumbnail != null) {
				Destroy(_thumbnail);
				_thumbnail = null;
			}
			_thumbnail = NGUITools.AddChild( thumbnailPos.gameObject, _info.thumbnail );
			_thumbnail.transform.localPosition = new Vector3(0, addHeight * 0.5f + 30, 0);

			UIWidget widget = _thumbnail.GetComponent<UIWidget>();
			if (widget != null) {
				int size = (int)Mathf.Clamp(_info.thumbnailHeight, 0, _info.thumbnailHeight);
				widget.SetDimensions(size, size);
			}

			// _Reposition adds 40 more and moves the message down to make room.
			addHeight = _Reposition(addHeight);
		}

		// Array thumbnails are all placed at the same height; if thumbnailPos has a UIGrid, it is
		// flagged to lay them out.
		if (_info.thumbnailArray != null) {
			addHeight += _info.thumbnailHeight;

			GameObject go = null;
			for (int i=0; i<_info.thumbnailArray.Length; i++)
			{
				go = NGUITools.AddChild( thumbnailPos.gameObject, _info.thumbnailArray[i] );
				go.transform.localPosition = new Vector3(0, addHeight * 0.5f + 30, 0);

				UIWidget widget = go.GetComponent<UIWidget>();
				if (widget != null) {
					int size = (int)Mathf.Clamp(_info.thumbnailHeight, 0, _info.thumbnailHeight);
					widget.SetDimensions(size, size);
				}
			}

			addHeight = _Reposition(addHeight);

			UIGrid grid = thumbnailPos.GetComponent<UIGrid>();
			if (grid != null) {
				grid.repositionNow = true;
			}
		}

		background.MakePixelPerfect();
		// Width stays 606 and height is 304 plus the rounded extra; e.g. a 150-high message with
		// one 100-high thumbnail gives 60 + 100 + 40 = 200, so 504.
		background.SetDimensions(606, 304 + Mathf.RoundToInt(addHeight));
		background.ResetAndUpdateAnchors();
		innerFrameBG.ResetAndUpdateAnchors();
	}

	/// <summary>
	/// 아이콘 등 추가된 뷰를 재정렬합니다.
	/// </summary>
	/// <returns>The reposition.</returns>
	/// <param name="addHeight">Add height.</param>
	private float _Reposition(float addHeight)
	{
		// Adds 40 of spacing, then moves the message down by half the total less half its overflow
		// above 90; e.g. total 160 with a 150-high label becomes 200 and moves it down 100 - 30 =
		// 70.
		addHeight += 40;

		float offset = 0;
		if (messageLabel.height > 90) {
			offset = (messageLabel.height - 90) * 0.5f;
		}
		var pos = messageLabel.cachedTransform.localPosition;
		pos.y -= addHeight * 0.5f - (offset);
		messageLabel.cachedTransform.localPosition = pos;

		return addHeight;
	}

	/// <summary>
	/// 팝업을 표시합니다.
	/// </summary>
	public override void Show()
	{
		// Colliders stay off until the 0.1 s scale-up finishes, so taps during opening are
		// ignored; ignoring time scale lets the tween run while the game is paused.
		_isHiding = false;
		SoundManager.PlaySFX("Snd_SE_Open_Popup");
		
		_ToggleColliders(false);

		transform.localScale = Vector3.one * 0.1f;

		TweenScale ts1 = TweenScale.Begin(gameObject, 0.1f, Vector3.one);
		ts1.animationCurve = showCurve;
		ts1.SetStartToCurrentValue();
		ts1.ignoreTimeScale = true;
		ts1.SetOnFinished(delegate() {
			_ToggleColliders(true);
		});
		ts1.PlayForward();

		base.Show();
	}

	/// <summary>
	/// 팝업을 숨깁니다.
	/// </summary>
	public override void Hide()
	{
		// Repeated calls while already hiding are ignored; the base Hide runs only when the 0.15 s
		// shrink finishes.
		if (_isHiding == false) 
		{
			_isHiding = true;

			_ToggleColliders(false);

			TweenScale ts1 = TweenScale.Begin(gameObject, 0.15f, Vector3.one * 0.1f);
			ts1.animationCurve = hideCurve;
			ts1.SetStartToCurrentValue();
			ts1.ignoreTimeScale = true;
			ts1.SetOnFinished(delegate() {
				base.Hide();
			});
			ts1.PlayForward();
		}
	}

	/// <summary>
	/// Back키 입력을 받으면 Cancel.
	/// </summary>
	public override void Back()
	{
		if (!info.ignoresEscape)
			Cancel();
	}

	#region Events
	/// <summary>
	/// 확인.
	/// </summary>
	public void OK()
	{
		SoundManager.PlaySFX("Click");

		// The handler runs before hiding starts and gets this popup through res.popup.
		if (_info.okHandler != null) {
			Result res = new Result();
			res.popup = this;
			res.result = true;
			res.parameter = _info.parameter;
			_info.okHandler(res);
		}

		Hide();
	}

	/// <summary>
	/// 취소.
	/// </summary>
	public void Cancel()
	{
		SoundManager.PlaySFX("Click");

		// Mirrors OK with result false; it is also what the back key triggers.
		if (_info.cancelHandler != null) {
			Result res = new Result();
			res.popup = this;
			res.result = false;
			res.parameter = _info.parameter;
			_info.cancelHandler(res);
		}

		Hide();
	}
	#endregion

	private void _ToggleColliders(bool on)
	{
		// GetComponentsInChildren skips inactive objects by default, so a deactivated cancel
		// button's collider is not toggled.
		Collider[] colliders = GetComponentsInChildren<Collider>();
		for (int i=0,max=colliders.Length; i<max; ++i)
		{
			colliders[i].enabled = on;
		}
	}
}
