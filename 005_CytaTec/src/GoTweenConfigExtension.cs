using System;
using System.Globalization;

/// <summary>
/// The project's own addition to GoKit's GoTweenConfig: counts a number shown in a string
/// property (a label's "text") up or down to a value.
/// </summary>
public partial class GoTweenConfig
{
	/// <summary>
	/// propertyName : the string property, "text" for a label.
	/// endValue : the number the text counts to.
	/// isRelative : the begin value is the number the text shows when the tween starts; the count
	/// always reaches endValue.
	/// useCommas : the number is written with thousands separators (N0).
	/// startAtZero : the count begins at 0 whatever the text shows.
	/// rapidZero : the count leaves its begin value quickly and slows towards the end.
	/// setIsFrom counts the same way: the text set before the tween is where the count begins.
	/// </summary>
	public GoTweenConfig stringIntProp(string propertyName, int endValue, bool isRelative = false, bool useCommas = false, bool startAtZero = false, bool rapidZero = false)
	{
		return addTweenProperty(new StringIntTweenProperty(propertyName, endValue, isRelative, useCommas, startAtZero, rapidZero));
	}
}

/// <summary>
/// A string property that shows an int, tweened as that int.
/// </summary>
public class StringIntTweenProperty : AbstractTweenProperty
{
	readonly string _name;
	readonly int _endValue;
	readonly bool _useCommas;
	readonly bool _startAtZero;
	readonly bool _rapidZero;
	GoMember _member;
	int _from, _to;

	public StringIntTweenProperty(string name, int endValue, bool isRelative, bool useCommas, bool startAtZero, bool rapidZero) : base(isRelative)
	{
		_name = name;
		_endValue = endValue;
		_useCommas = useCommas;
		_startAtZero = startAtZero;
		_rapidZero = rapidZero;
	}

	/// <summary>
	/// The number in a text: its digits, with a leading minus sign ("1,234" -> 1234, "+56" -> 56,
	/// "Max" -> 0).
	/// </summary>
	public static int ParseShown(string text)
	{
		if (string.IsNullOrEmpty(text))
			return 0;

		long value = 0;
		bool negative = false;
		bool anyDigit = false;
		foreach (char c in text)
		{
			if (c >= '0' && c <= '9')
			{
				value = Math.Min(value * 10 + (c - '0'), int.MaxValue);
				anyDigit = true;
			}
			else if (c == '-' && !anyDigit)
			{
				negative = true;
			}
		}
		return (int)(negative ? -value : value);
	}

	public override void prepare(object target, bool isFrom)
	{
		_member = GoMember.find(target, _name);
		_from = _startAtZero ? 0 : ParseShown(_member.value as string);
		_to = _endValue;
	}

	public override void apply(object target, float t)
	{
		if (_rapidZero && t > 0f && t < 1f)
			t = (float)Math.Sqrt(t);

		int value = (int)Math.Round(_from + ((double)_to - _from) * t);
		_member.value = _useCommas ? value.ToString("N0", CultureInfo.CurrentCulture) : value.ToString();
	}
}
