using UnityEngine;
using System.Collections.Generic;

public class EvriViaScenarioEvent {

	#region enums
	#endregion

	#region variables

	// type
	public string type = string.Empty;

	// condition
	public string condition = string.Empty;

	// next action
	public string next = "skip";
	#endregion

	#region properties
	#endregion

	#region functions

	/// <summary>
	/// データジェネレータ : パース
	/// 説明 : NGS事象いろいろなコマンドを解析します
	/// IN : dictionary
	/// </summary>
	public virtual void Parse(Dictionary<string, object> dict)
	{
		// type
		if(dict.ContainsKey("type"))
		{
			if(dict["type"] != null)
			{
				type = dict["type"].ToString();
			}
		}

		// type is only ever assigned a non-null value from ToString here, but the guard keeps the
		// empty-string rule for subclasses that set it.
		if(type == null) {
			type = string.Empty;
		}

		// condition
		if(dict.ContainsKey("condition"))
		{
			if(dict["condition"] != null)
			{
				condition = dict["condition"].ToString();
			}
		}


		// next
		if(dict.ContainsKey("next"))
		{
			if(dict["next"] != null)
			{
				next = dict["next"].ToString();
			}
		}

		if(next == null) {
			next = "skip";
		}
	}

	/// <summary>
	/// データジェネレータ : ディクショナリ
	/// 説明 : 辞書を生成します
	/// OUT : dictionary
	/// </summary>
	public virtual Dictionary<string, object> ToDictionary()
	{
		Dictionary<string, object>	dict = new Dictionary<string, object>();

		dict["type"] = type ?? string.Empty;
		// condition is written as is, unlike type and next, which are given defaults.
		dict["condition"] = condition;
		dict["next"] = next ?? "skip";

		return dict;
	}

	/// <summary>
	/// 方法 : 実行します
	/// 説明 : 発生をNGS事象実行いろいろなコマンド
	/// </summary>
	public virtual void Run()
	{
	}

	#endregion
}
