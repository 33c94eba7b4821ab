/*
 * Loads one scenario written as JSON and turns it into an ordered list of event objects plus a
 * list of preaction strings. The name-only constructor looks for the text in an asset bundle, then
 * in Resources, and parses it. The other constructor parses supplied text directly. Parsing walks
 * the "scripts" array, builds each entry through a type switch and lets the event's own Parse fill
 * its fields, then copies the string entries of "preactions".
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EvriViaScenarioData
{
	#region variables
	/// <summary>
	/// Events are kept in file order and filled during construction; the scripts property hands out
	/// this same list.
	/// </summary>
	List<EvriViaScenarioEvent> _scripts = new List<EvriViaScenarioEvent>();
	List<string> _preactions = new List<string>();

	#endregion

	/// <summary>
	/// コンストラクタ (名)
	/// 説明 : バンドルをロードするから、テキストアセット（シナリオファイル）を取得する
	/// IN : 名
	/// </summary>
	public EvriViaScenarioData(string name)
	{
		this.name = name;

		// A loading failure throws here, outside the try, so the constructor itself fails. Parse
		// errors below are only logged, and the events added before the error are kept.
		TextAsset jsonFile = _LoadFromAssetBundle(name);

		try
		{
			_Parse(jsonFile.text);
		}
		catch(Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// コンストラクタ (名、jsonText)
	/// IN : 名
	/// IN : JSON文字列
	/// </summary>
	public EvriViaScenarioData(string name, string jsonText)
	{
		this.name = name;

		// There is no try here, so format errors reach the caller.
		_Parse(jsonText);
	}

	#region properties

	/// <summary>
	/// プロパティ : 名前
	/// 説明 : 編成名前のゲッター
	/// </summary>
	public string name
	{
		get; set;
	}

	/// <summary>
	/// プロパティ : スクリプト
	/// 説明 : 編成スクリプトのゲッター
	/// </summary>
	public List<EvriViaScenarioEvent> scripts
	{
		get
		{
			return _scripts;
		}
	}

	/// <summary>
	/// プロパティ : preactions(事前作動)
	/// 説明 : 編成事前作動のゲッター
	/// </summary>
	public List<string> preactions
	{
		get
		{
			return _preactions;
		}
	}
	#endregion

	#region functions

	/// <summary>
	/// メソッド : アセットバンドルから読み込み
	/// 説明 : アセットバンドル、なければリソースからテキストアセットをロードする
	/// IN : 名
	/// OUT : テキストアセット
	/// </summary>
	TextAsset _LoadFromAssetBundle(string name)
	{
		// The bundle lookup uses the key "Scenario/Scenario:name"; the Resources fallback uses the
		// path "Scenario/Scenario/name".
		TextAsset ta = EvriViaResourceManager.Load<TextAsset>(string.Format("Scenario/Scenario:{0}", name));

		if(ta == null)
		{
			ta = Resources.Load<TextAsset>(string.Format("Scenario/Scenario/{0}", name));
		}
		if(ta == null)
		{
			throw new System.NullReferenceException("Asset bundle (Scenario/Scenario) is not loaded.");
		}
		return ta;
	}

	/// <summary>
	/// メソッド : 解析
	/// 説明 : 分析はNGameScenarioDataハンドル用
	/// IN : テキスト
	/// </summary>
	void _Parse(string text)
	{
		// A root that is not a JSON object fails the cast, and a null result throws.
		Dictionary<string, object> dic =
			(Dictionary<string, object>)MiniJSON.Json.Deserialize(text);

		if(dic == null)
		{
			throw new System.InvalidOperationException(string.Format("Scenario ({0}) couldn't be loaded. Invalid file format.", name));
		}

		if(dic.ContainsKey("scripts"))
		{
			List<object> scriptList = (List<object>)dic["scripts"];

			if(scriptList != null)
			{
				for(int i = 0; i < scriptList.Count; i++)
				{
					// A null entry throws with its index, and a non-object entry fails the cast.
					Dictionary<string, object> d = (Dictionary<string, object>)scriptList[i];
					if(d != null)
					{
						EvriViaScenarioEvent ss = _ParseEvent(d);
						if(ss != null)
						{
							// Events of an unknown type come back null and are dropped without an
							// error.
							scripts.Add(ss);
						}
					}
					else
					{
						throw new System.InvalidOperationException(string.Format("Scenario ({0}) couldn't be loaded. Script({1}) is corrupted.", name, i));
					}
				}
			}
			else
			{
				throw new System.InvalidOperationException(string.Format("Scenario ({0}) couldn't be loaded. Invalid file format.", name));
			}
		}
		if(dic.ContainsKey("preactions"))
		{
			List<object> preactionList = (List<object>)dic["preactions"];

			if(preactionList != null)
			{
				for(int i = 0 ; i < preactionList.Count; i++)
				{
					// Null entries are skipped, and a non-string entry fails the cast.
					string action = (string)preactionList[i];
					if(action != null)
					{
						_preactions.Add(action);
					}
				}
			}
		}
	}

	/// <summary>
	/// メソッド : イベント解析 (dictionary)
	/// 説明 : 辞書からイベントを解析します。
	/// IN : dictionary
	/// OUT : EvriViaScenarioEvent
	/// </summary>
	EvriViaScenarioEvent _ParseEvent(Dictionary<string, object> d)
	{
		// get type
		string type = null;
		if(d.ContainsKey("type"))
		{
			if(d["type"] != null)
			{
				type = d["type"].ToString();
			}
		}

		// class binding
		EvriViaScenarioEvent newEvent = null;
		if(string.IsNullOrEmpty(type))
		{
			// Without a type, the presence of a "script" key decides the class, so a typeless text
			// line becomes an EvriViaScenarioScript.
			if(d.ContainsKey("script"))
			{
				newEvent = new EvriViaScenarioScript();
			}
			else
			{
				newEvent = new EvriViaScenarioEvent();
			}
		}
		else
		{
			switch(type) {
			case "script":
			newEvent = new EvriViaScenarioScript();
			break;
			case "focus":
			newEvent = new EvriViaScenarioCommandFocus();
			break;
			case "text":
			newEvent = new EvriViaScenarioText();
			break;
			case "skippoint":
			newEvent = new EvriViaScenarioSkipPoint();
			break;
			case "draghand":
			newEvent = new EvriViaScenarioCommandDragHand();
			break;
			case "clearfocus":
			newEvent = new EvriViaScenarioCommandClearFocus();
			break;
			case "hidescript":
			newEvent = new EvriViaScenarioCommandHideScript();
			break;
			case "showscript":
			newEvent = new EvriViaScenarioCommandShowScript();
			break;
			case "pausegame":
			newEvent = new EvriViaScenarioCommandPauseGame();
			break;
			case "playgame":
			newEvent = new EvriViaScenarioCommandPlayGame();
			break;
			case "gameaction":
			newEvent = new EvriViaScenarioCommandGameAction();
			break;
			case "uiaction":
			newEvent = new EvriViaScenarioCommandUIAction();
			break;
			case "uiscroll":
			newEvent = new EvriViaScenarioCommandUIScroll();
			break;
			case "tutorial-prologue":
			newEvent = new EvriViaScenarioCommandTutorialPrologue();
			break;
			case "tutorial-battle":
			newEvent = new EvriViaScenarioCommandTutorialBattle();
			break;
			case "tutorial-next":
			newEvent = new EvriViaScenarioCommandTutorialNext();
			break;
			case "tutorial-gacha":
			newEvent = new EvriViaScenarioCommandTutorialGacha();
			break;
			case "statustutorial":
			newEvent = new EvriViaScenarioCommandStatusTutorial();
			break;
			case "statustutorial2":
			newEvent = new EvriViaScenarioCommandStatusTutorial2();
			break;
			// For an unknown type newEvent stays null, so _Parse skips the entry.
			default:
			break;
			}
		}

		if(newEvent != null)
		{
			// EvriViaScenarioEvent.Parse reads type, condition and next, and next keeps "skip"
			// when the key is absent.
			newEvent.Parse(d);
		}

		return newEvent;
	}
	#endregion
}
