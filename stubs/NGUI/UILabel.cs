// Stand-in for NGUI's UILabel, UIFont and NGUIText. No glyphs are drawn: the label keeps its text and settings, and
// its printed size comes from NGUIText's plain metric (each character a fixed share of the font size, colour tags
// left out, lines wrapped at the region width), which also resizes labels set to ResizeFreely/ResizeHeight.
using System.Text;
using UnityEngine;

/// <summary>
/// Measuring works through NGUIText's shared static settings: printedSize first loads this label's
/// settings into them, then recomputes the derived sizes, then applies the plain metric. The text,
/// font size and overflow setters re-measure resizing labels straight away, and a label that grows
/// freely is measured against a region of 1000000 units. Unlike NGUI, where these setters mark the
/// label changed so it is drawn again, the style, colour, effect, gradient and spacing setters here
/// only store their value.
/// </summary>
public class UIFont : MonoBehaviour
{
	[SerializeField] int mSize = 16;
	[SerializeField] Font mDynamicFont;

	public int defaultSize { get { return mSize; } set { mSize = value; } }
	public Font dynamicFont { get { return mDynamicFont; } set { mDynamicFont = value; } }
}

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline, Outline8 }
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	[SerializeField] string mText = "";
	[SerializeField] Font mTrueTypeFont;
	[SerializeField] UIFont mFont;
	[SerializeField] int mFontSize = 16;
	[SerializeField] FontStyle mFontStyle = FontStyle.Normal;
	[SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] bool mApplyGradient = false;
	[SerializeField] Color mGradientTop = Color.white;
	[SerializeField] Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);
	[SerializeField] int mSpacingX = 0;
	[SerializeField] int mSpacingY = 0;
	[SerializeField] int mMaxLineCount = 0;

	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			ApplyOverflow();
		}
	}

	public Font trueTypeFont { get { return mTrueTypeFont; } set { mTrueTypeFont = value; } }
	public UIFont bitmapFont { get { return mFont; } set { mFont = value; } }
	public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Clamp(value, 0, 256); ApplyOverflow(); } }
	public FontStyle fontStyle { get { return mFontStyle; } set { mFontStyle = value; } }
	public NGUIText.Alignment alignment { get { return mAlignment; } set { mAlignment = value; } }
	public Effect effectStyle { get { return mEffectStyle; } set { mEffectStyle = value; } }
	public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }
	public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; ApplyOverflow(); } }
	public bool applyGradient { get { return mApplyGradient; } set { mApplyGradient = value; } }
	public Color gradientTop { get { return mGradientTop; } set { mGradientTop = value; } }
	public Color gradientBottom { get { return mGradientBottom; } set { mGradientBottom = value; } }
	public int spacingX { get { return mSpacingX; } set { mSpacingX = value; } }
	public int spacingY { get { return mSpacingY; } set { mSpacingY = value; } }
	public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = value; } }
	public Vector2 printedSize
	{
		get
		{
			UpdateNGUIText();
			return NGUIText.CalculatePrintedSize(mText);
		}
	}

	/// <summary>Loads this label's settings into NGUIText, as the measuring calls expect.</summary>
	void UpdateNGUIText()
	{
		NGUIText.dynamicFont = mTrueTypeFont;
		NGUIText.bitmapFont = mFont;
		NGUIText.fontSize = mFontSize;
		NGUIText.fontStyle = mFontStyle;
		NGUIText.fontScale = 1f;
		NGUIText.pixelDensity = 1f;
		NGUIText.alignment = mAlignment;
		NGUIText.spacingX = mSpacingX;
		NGUIText.spacingY = mSpacingY;
		NGUIText.maxLines = mMaxLineCount;
		bool free = mOverflow == Overflow.ResizeFreely;
		NGUIText.rectWidth = NGUIText.regionWidth = free ? 1000000 : mWidth;
		NGUIText.rectHeight = NGUIText.regionHeight = (free || mOverflow == Overflow.ResizeHeight) ? 1000000 : mHeight;
		NGUIText.Update();
	}

	void ApplyOverflow()
	{
		if (mOverflow != Overflow.ResizeFreely && mOverflow != Overflow.ResizeHeight) return;
		var size = printedSize;
		if (mOverflow == Overflow.ResizeFreely) SetDimensions(Mathf.CeilToInt(size.x), Mathf.CeilToInt(size.y));
		else SetDimensions(mWidth, Mathf.CeilToInt(size.y));
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight) ApplyOverflow();
	}
}

/// <summary>Stand-in for NGUIText: the shared text settings and the plain text metric behind printed sizes.</summary>
public static class NGUIText
{
	public enum Alignment { Automatic, Left, Center, Right, Justified }

	public static UIFont bitmapFont;
	public static Font dynamicFont;
	public static int fontSize = 16;
	public static float fontScale = 1f;
	public static float pixelDensity = 1f;
	public static FontStyle fontStyle = FontStyle.Normal;
	public static Alignment alignment = Alignment.Left;
	public static int rectWidth = 1000000;
	public static int rectHeight = 1000000;
	public static int regionWidth = 1000000;
	public static int regionHeight = 1000000;
	public static int maxLines = 0;
	public static float spacingX = 0f;
	public static float spacingY = 0f;

	static float finalSize;
	static float finalSpacingX;
	static float finalLineHeight;

	/// <summary>Recomputes the derived sizes after the settings were changed.</summary>
	public static void Update()
	{
		finalSize = fontSize * fontScale;
		finalSpacingX = spacingX * fontScale;
		finalLineHeight = finalSize + spacingY * fontScale;
	}

	/// <summary>Width of one character: wide (CJK and other full-width) characters a full em, the rest half.</summary>
	static float Advance(char c) { return (c >= 0x1100 ? finalSize : finalSize * 0.5f) + finalSpacingX; }

	/// <summary>The text without [rrggbb], [-], [b], [/b], [i], [u], [s], [sub], [sup], [c], [url=..] style tags.</summary>
	static string StripSymbols(string text)
	{
		if (string.IsNullOrEmpty(text)) return text ?? "";
		var sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; ++i)
		{
			if (text[i] == '[')
			{
				int end = text.IndexOf(']', i + 1);
				if (end > i && IsTag(text.Substring(i + 1, end - i - 1))) { i = end; continue; }
			}
			sb.Append(text[i]);
		}
		return sb.ToString();
	}

	static bool IsTag(string t)
	{
		if (t == "-" || t == "b" || t == "/b" || t == "i" || t == "/i" || t == "u" || t == "/u" || t == "s" || t == "/s"
			|| t == "sub" || t == "/sub" || t == "sup" || t == "/sup" || t == "c" || t == "/c" || t == "/url" || t.StartsWith("url=")) return true;
		if (t.Length != 6 && t.Length != 8) return false;
		foreach (char ch in t) if (!System.Uri.IsHexDigit(ch)) return false;
		return true;
	}

	/// <summary>Size of the text as printed with the current settings, wrapping at regionWidth.</summary>
	public static Vector2 CalculatePrintedSize(string text)
	{
		if (finalSize <= 0f) Update();
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		text = StripSymbols(text);
		float maxW = 0f, x = 0f;
		int lines = 1;
		float limit = regionWidth > 0 ? regionWidth : float.MaxValue;
		foreach (char c in text)
		{
			if (c == '\n') { maxW = Mathf.Max(maxW, x); x = 0f; ++lines; continue; }
			float a = Advance(c);
			if (x > 0f && x + a > limit) { maxW = Mathf.Max(maxW, x); x = 0f; ++lines; }
			x += a;
		}
		maxW = Mathf.Max(maxW, x);
		if (maxLines > 0 && lines > maxLines) lines = maxLines;
		float h = lines * finalLineHeight - spacingY * fontScale;
		return new Vector2(Mathf.Max(0f, maxW - finalSpacingX), h);
	}
}
