using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public static partial class EvriViaScenarioCommandManager
{
	/// <summary>
	/// メソッド : フォーカス場所
	/// Reads a focus target:
	///   circle(where[,w,h]) or rect(where[,w,h]) : a hole of that shape; a bare where is a rect.
	///   where = vec(x,y[,w,h]) or x,y[,w,h]    : a point in UIRoot space, w,h its size
	///         | world(units or vec(x,y,z))      : a point in the world, the first unit's position (isWorldPos)
	///         | the path of a UI object         : its UIRoot-space position and its widget's size (focusAnchor)
	/// w,h after where set the size. False when where names nothing.
	/// </summary>
	public static bool GetFocusArea(string token, out EvriViaScenarioUI.FocusType focusType, out Vector3 center, out Vector2 size, out bool isWorldPos, out GameObject focusAnchor)
	{
		focusType = EvriViaScenarioUI.FocusType.None;
		center = Vector3.zero;
		size = Vector2.zero;
		isWorldPos = false;
		focusAnchor = null;

		if (string.IsNullOrEmpty(token))
		{
			return false;
		}

		string funcName, funcParams;
		SplitFuncNameAndParameters(token.Trim(), out funcName, out funcParams);

		var type = EvriViaScenarioUI.FocusType.Rect;
		string[] args = new string[] { token.Trim() };
		if (funcName == "circle" || funcName == "rect")
		{
			type = (funcName == "circle") ? EvriViaScenarioUI.FocusType.Circle : EvriViaScenarioUI.FocusType.Rect;
			if (!SplitParameters(funcParams, out args) || args.Length == 0)
			{
				return false;
			}
		}

		string where = args[0].Trim();
		SplitFuncNameAndParameters(where, out funcName, out funcParams);

		if (funcName == "world")
		{
			List<EvriViaUnit> units = GetTargetUnits(funcParams);
			if (units.Count > 0)
			{
				center = units[0].cachedTransform.position;
			}
			else if (!ParseVector3(funcParams, out center))
			{
				return false;
			}
			isWorldPos = true;
		}
		else if (funcName == "vec" || (funcName.Length > 0 && (char.IsDigit(funcName[0]) || funcName[0] == '-')))
		{
			Vector4 v;
			ParseVector4(where, out v);
			center = new Vector3(v.x, v.y);
			size = new Vector2(v.z, v.w);
		}
		else
		{
			focusAnchor = GameObject.Find(where);
			if (focusAnchor == null)
			{
				return false;
			}
			center = UIRoot.list[0].transform.InverseTransformPoint(focusAnchor.transform.position);
			UIWidget widget = focusAnchor.GetComponent<UIWidget>();
			if (widget != null)
			{
				size = new Vector2(widget.width, widget.height);
			}
		}

		if (args.Length > 2)
		{
			float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out size.x);
			float.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out size.y);
		}

		focusType = type;
		return true;
	}
}
