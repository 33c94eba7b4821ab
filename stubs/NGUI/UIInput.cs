// Stand-in for NGUI's UIInput (a text field: value shown on its label, typed text checked by onValidate, a changed
// value runs onChange and Submit runs onSubmit, each with UIInput.current set), UIPopupList (a chosen item with onChange) and UITextList (paragraphs shown
// on a label). No keyboard: typed text arrives through Insert, Enter through Submit.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	public static UIInput current;
	public static UIInput selection;

	public UILabel label;
	public bool selectAllTextOnFocus = true;
	[System.NonSerialized] public OnValidate onValidate;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mValue = "";
	[SerializeField] protected string mDefaultText = "";

	/// <summary>What the label shows while the field is empty (the label's own text at first).</summary>
	public string defaultText { get { return mDefaultText; } set { mDefaultText = value ?? ""; UpdateLabel(); } }

	void Awake() { if (label != null && string.IsNullOrEmpty(mDefaultText) && string.IsNullOrEmpty(mValue)) mDefaultText = label.text; }

	public string value { get { return mValue; } set { Set(value); } }

	public bool isSelected { get { return selection == this; } set { if (!value) { if (isSelected) selection = null; } else selection = this; } }

	public void Set(string value)
	{
		bool changed = mValue != (value ?? "");
		mValue = value ?? "";
		UpdateLabel();
		if (!changed || current != null) return;
		current = this;
		try { EventDelegate.Execute(onChange); }
		finally { current = null; }
	}

	void UpdateLabel()
	{
		if (label == null) return;
		label.text = string.IsNullOrEmpty(mValue) && !isSelected ? mDefaultText : mValue;
	}

	/// <summary>Typed text: each character passes onValidate (char 0 drops it).</summary>
	public virtual void Insert(string text)
	{
		var s = mValue;
		foreach (char c0 in text ?? "")
		{
			char c = c0;
			if (onValidate != null) c = onValidate(s, s.Length, c);
			if (c != 0) s += c;
		}
		Set(s);
	}

	/// <summary>Enter: runs onSubmit with UIInput.current set to this field.</summary>
	public void Submit()
	{
		if (!NGUITools.GetActive(this) || current != null) return;
		current = this;
		try { EventDelegate.Execute(onSubmit); }
		finally { current = null; }
	}

	public void RemoveFocus() { isSelected = false; UpdateLabel(); }

	protected virtual void OnSelect(bool isSelected) { this.isSelected = isSelected; UpdateLabel(); }
}

public class UIPopupList : UIWidgetContainer
{
	public static UIPopupList current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mSelectedItem;

	public string value { get { return mSelectedItem; } set { Set(value, true); } }

	public void Set(string value, bool notify = true)
	{
		if (mSelectedItem == value) return;
		mSelectedItem = value;
		if (notify && current == null)
		{
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = null; }
		}
	}
}

public class UITextList : MonoBehaviour
{
	public UILabel textLabel;
	public int paragraphHistory = 100;

	readonly List<string> mParagraphs = new List<string>();

	void Awake() { if (textLabel == null) textLabel = GetComponent<UILabel>(); }

	/// <summary>Adds a paragraph (the oldest drop off past paragraphHistory) and shows them on the label.</summary>
	public void Add(string text)
	{
		mParagraphs.Add(text ?? "");
		while (paragraphHistory > 0 && mParagraphs.Count > paragraphHistory) mParagraphs.RemoveAt(0);
		Show();
	}

	public void Clear() { mParagraphs.Clear(); Show(); }

	void Show() { if (textLabel != null) textLabel.text = string.Join("\n", mParagraphs.ToArray()); }
}
