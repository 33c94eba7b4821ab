/*
 * Drives scenario steps from gameplay events. Start subscribes relay handlers to the shared
 * EvriViaController and to NetworkManager.onAPIResponse, and Stop removes them. Each handler reads
 * the `next` string of the script that EvriViaScenarioUI.current is showing and splits it into a
 * command name and parameters. It calls Next() on that UI only when the incoming event matches, so
 * a step waits until the game or player does what it names. The public helpers parse the call-like
 * syntax these strings use, resolve party selectors to units, parse vectors, map world positions
 * to UI space and evaluate step conditions such as "and(on(autoskill),userrank(>=10))".
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public static partial class EvriViaScenarioCommandManager
{
	#region variables
	#endregion

	#region properties
	/// <summary>
	/// Read through to the UI on every access. It is null when no scenario UI exists, and then
	/// every handler below does nothing.
	/// </summary>
	public static EvriViaScenarioEvent currentScript
	{
		get
		{
			if (EvriViaScenarioUI.current != null)
			{
				return EvriViaScenarioUI.current.currentScript;
			}
			return null;
		}
	}
	#endregion

	#region functions

	// ---------------------------------------------------
	// ---------------------------------------------------
	// command manager functions

	/// <summary>
	/// メソッド : 始め
	/// 説明 : EvriViaScenarioCommandの始め
	/// IN : なし
	/// OUT : なし
	/// </summary>
	public static void Start()
	{
		// Handlers are registered only if EvriViaController.sharedInstance already exists when Start
		// runs; a controller created later receives no handlers.
		_AttachNewGameSystemEvents();
		_AttachNetworkManagerEvents();
	}

	/// <summary>
	/// メソッド : 終わり
	/// 説明 : EvriViaScenarioCommandの終わり
	/// IN : なし
	/// OUT : なし
	/// </summary>
	public static void Stop()
	{
		// Both detach calls act on whatever sharedInstance and NetworkManager hold at call time.
		// Removing a delegate that was never added is a no-op for C# events, so calling Stop
		// without Start has no effect.
		_DetachNewGameSystemEvents();
		_DetachNetworkManagerEvents();
	}

	// ---------------------------------------------------
	// ---------------------------------------------------
	// EvriViaController event relay

	/// <summary>
	/// メソッド : EvriViaControllerイベントの接続
	/// 説明 : EvriViaControllerイベントの接続
	/// IN : なし
	/// OUT : なし
	/// </summary>
	static void _AttachNewGameSystemEvents()
	{
		// Attach and detach must list the same nine events with the same handlers, or Stop will
		// not fully undo Start.
		EvriViaController controller = EvriViaController.sharedInstance;
		if (controller != null)
		{
			controller.onRoundStart += _OnRoundStart;
			controller.onRoundClear += _OnRoundClear;
			controller.onTapUnit += _OnTapUnit;
			controller.onDragEndUnit += _OnDragEndUnit;
			controller.onStartSkill += _OnUnitStartSkill;
			controller.onEndSkill += _OnUnitEndSkill;
			controller.onEndUnitControl += _OnEndUnitControl;
			controller.onAddFriendUnit += _OnAddFriendUnit;
			controller.onEndCutIn += _OnEndCutIn;
		}
	}

	/// <summary>
	/// メソッド : EvriViaControllerイベントの撤去
	/// 説明 : EvriViaControllerイベントの撤去
	/// IN : なし
	/// OUT : なし
	/// </summary>
	static void _DetachNewGameSystemEvents()
	{
		EvriViaController controller = EvriViaController.sharedInstance;
		if (controller != null)
		{
			controller.onRoundStart -= _OnRoundStart;
			controller.onRoundClear -= _OnRoundClear;
			controller.onTapUnit -= _OnTapUnit;
			controller.onDragEndUnit -= _OnDragEndUnit;
			controller.onStartSkill -= _OnUnitStartSkill;
			controller.onEndSkill -= _OnUnitEndSkill;
			controller.onEndUnitControl -= _OnEndUnitControl;
			controller.onAddFriendUnit -= _OnAddFriendUnit;
			controller.onEndCutIn -= _OnEndCutIn;

		}
	}


	// ---------------------------------------------------
	// ---------------------------------------------------
	// NetworkManager event relay

	static void _AttachNetworkManagerEvents()
	{
		// This is a static event, so the subscription does not depend on any controller existing.
		NetworkManager.onAPIResponse += _OnNetworkManagerAPIResponse;
	}

	static void _DetachNetworkManagerEvents()
	{
		NetworkManager.onAPIResponse -= _OnNetworkManagerAPIResponse;
	}

	// ---------------------------------------------------
	// ---------------------------------------------------
	// エベントの受け口

	/// <summary>
	/// メソッド : ラウンド開始
	/// 説明 : ラウンドスタート
	/// IN : ラウンド
	/// OUT : なし
	/// </summary>
	static void _OnRoundStart(int currentRound)
	{
		// This is a prefix match, so "roundstart" and "roundstart(3)" both advance; the round
		// number is not compared.
		if (currentScript != null && currentScript.next.StartsWith("roundstart"))
		{
			EvriViaScenarioUI.current.Next();
		}
	}

	/// <summary>
	/// メソッド : ラウンドクリア
	/// 説明 : ラウンドクリアーした時にコールされます。
	/// IN : 現在ラウンド
	/// OUT : なし
	/// </summary>
	static void _OnRoundClear(int currentRound)
	{
		// This is a prefix match like the one in _OnRoundStart; the cleared round number is
		// ignored.
		if (currentScript != null && currentScript.next.StartsWith("roundclear"))
		{
			EvriViaScenarioUI.current.Next();
		}
	}

	/// <summary>
	/// メソッド : タッチユニット
	/// 説明 : タッチの終りにコールされます。
	/// IN : タッチされたユニット
	/// OUT : なし
	/// </summary>
	static void _OnTapUnit(EvriViaUnit unit)
	{
		if (currentScript != null)
		{
			string funcName = null;
			string funcParams = null;

			// For next = "tap(MyParty(first))" this yields funcName "tap" and funcParams
			// "MyParty(first)". GetTargetUnits resolves that to the first living member, and the
			// step advances only if the tapped unit is in that list.
			SplitFuncNameAndParameters(currentScript.next, out funcName, out funcParams);
			bool bResult = false;

			// Any other command name, or "tap" without a selector, leaves bResult false, so the
			// step keeps waiting.
			if (funcName.Equals("tap") && !string.IsNullOrEmpty(funcParams))
			{
				List<EvriViaUnit> units = GetTargetUnits(funcParams);

				for (int i = 0; i < units.Count; i++)
				{
					if (unit == units[i])
					{
						bResult = true;
						break;
					}
				}
			}

			if (bResult)
			{
				EvriViaScenarioUI.current.Next();
			}
		}
	}

	/// <summary>
	/// メソッド : ドラグエンド
	/// 説明 : ドラグユニットは目標に着せればコールされます。
	/// IN : キャンセル
	/// IN : ソースユニット
	/// IN : 目的ユニット
	/// IN : 目的座標
	/// OUT : なし
	/// </summary>
	static void _OnDragEndUnit(bool cancel, EvriViaUnit from, EvriViaUnit to, Vector3 toPos)
	{
		// Cancelled drags are rejected before parsing, so only a dragend step whose first argument
		// is false can match here.
		if (currentScript != null && !cancel)
		{
			string funcName = null;
			string funcParams = null;

			SplitFuncNameAndParameters(currentScript.next, out funcName, out funcParams);

			bool bResult = false;
			// "dragend(cancel,from,to)" or "dragend(cancel,from,x,y,z)"

			if (funcName.Equals("dragend") && !string.IsNullOrEmpty(funcParams))
			{
				// This is a plain comma split. Three parts select units, as in
				// "false,MyParty(0),OtherParty", and five or more give a target point, as in
				// "false,MyParty(0),1.5,0,-2". Any other count leaves bResult false.
				string[] arguments = funcParams.Split(',');

				if (arguments.Length > 0)
				{
					bool bParamCancel = false;
					// A malformed cancel flag logs and abandons the check, so this event cannot
					// advance the step.
					if (!bool.TryParse(arguments[0], out bParamCancel))
					{
						Debug.LogError(string.Format("dragend() : Invalid argument 0({0})", arguments[0]));
						return;
					}

					if (arguments.Length == 3)
					{
						List<EvriViaUnit> fromTargets = GetTargetUnits(arguments[1]);
						List<EvriViaUnit> toTargets = GetTargetUnits(arguments[2]);

						if (bParamCancel == cancel)
						{
							if (fromTargets.Contains(from))
							{
								if (toTargets.Contains(to))
								{
									bResult = true;
								}
							}
						}
					}
					else if (arguments.Length > 4)
					{
						List<EvriViaUnit> fromTargets = GetTargetUnits(arguments[1]);
						Vector3 toPosParam = Vector3.zero;
						// Coordinates parse with the invariant culture, so "1.5" reads the same
						// under every device locale. An unparsable coordinate leaves 0 on that
						// axis.
						float.TryParse(arguments[2], NumberStyles.Float, CultureInfo.InvariantCulture, out toPosParam.x);
						float.TryParse(arguments[3], NumberStyles.Float, CultureInfo.InvariantCulture, out toPosParam.y);
						float.TryParse(arguments[4], NumberStyles.Float, CultureInfo.InvariantCulture, out toPosParam.z);

						// The drop point matches when it lies strictly within this distance of the
						// scripted point. The default is 1.666 units; when limitsMoveDragEndPos is
						// set it is moveDragTargetPosOffset + 0.1, so an offset of 1.0 gives a
						// tolerance of 1.1.
						float threshold = 1.666f;
						if (EvriViaController.sharedInstance.playManager.limitsMoveDragEndPos)
						{
							threshold = EvriViaController.sharedInstance.playManager.moveDragTargetPosOffset + 0.1f;
						}

						if (bParamCancel == cancel)
						{
							if ((toPos-toPosParam).magnitude < threshold)
							{
								bResult = true;
							}
						}
					}
				}
			}

			if (bResult)
			{
				EvriViaScenarioUI.current.Next();
			}
		}
	}

	/// <summary>
	/// メソッド : スキル開始
	/// 説明 : ユニットはスキル始めに、コールされます。
	/// IN : ユニット
	/// IN : スキルID
	/// IN : ターゲットバッファ
	/// IN : クリティカル選べ
	/// OUT : なし
	/// </summary>
	static void _OnUnitStartSkill(EvriViaUnit unit, int skillID, EvriViaUnit.SkillTargetBufferInfo info, bool isCritical)
	{
		if (currentScript != null)
		{
			string funcName = null;
			string funcParams = null;

			SplitFuncNameAndParameters(currentScript.next, out funcName, out funcParams);

			bool bResult = false;

			// "startskill(MyParty, 2006)" or "startskill(MyParty)" or "startskill(MyParty(first))"
			if (funcName.Equals("startskill") && !string.IsNullOrEmpty(funcParams))
			{
				// This splits on every comma without regard to parentheses. Two parts mean a
				// selector plus a skill id; one part means a selector only.
				string[] arguments = funcParams.Split(',');

				// startskill(MyParty, 2006)
				if (arguments.Length == 2)
				{
					List<EvriViaUnit> units = GetTargetUnits(arguments[0]);
					for (int i = 0; i < units.Count; i++)
					{
						if (unit == units[i])
						{
							int nSkillID = 0;
							// int.TryParse accepts the space left after the comma in "MyParty,
							// 2006". A non-numeric id never matches, so the step keeps waiting.
							if (int.TryParse(arguments[1], out nSkillID))
							{
								if (skillID == nSkillID)
								{
									bResult = true;
									break;
								}
							}
						}
					}
				}

				// startskill(MyParty) or startskill(MyParty(first)) or startskill(MyParty(1))
				else if (arguments.Length == 1)
				{
					// Any skill started by a selected unit advances. For example,
					// "startskill(MyParty(first))" matches whatever skill the first living member
					// starts.
					List<EvriViaUnit> units = GetTargetUnits(arguments[0]);
					for (int i = 0; i < units.Count; i++)
					{
						if (unit == units[i])
						{
							bResult = true;
							break;
						}
					}
				}
				else if (arguments.Length > 2)
				{
					Debug.LogError("startskill() : too many arguments." + funcParams);
				}
				else
				{
					Debug.LogError("startskill() : too few arguments. " + funcParams);
				}
			}

			if (bResult)
			{
				EvriViaScenarioUI.current.Next();
			}
		}
	}

	/// <summary>
	/// メソッド : スキル終了
	/// 説明 : ユニットはスキル終わりに、コールされます。
	/// IN : ユニット
	/// IN : スキルID
	/// IN : ターゲットバッファ
	/// IN : クリティカル選べ
	/// OUT : なし
	/// </summary>
	static void _OnUnitEndSkill(EvriViaUnit unit, int skillID, EvriViaUnit.SkillTargetBufferInfo info, bool isCritical)
	{
		if (currentScript != null)
		{
			string funcName = null;
			string funcParams = null;

			SplitFuncNameAndParameters(currentScript.next, out funcName, out funcParams);

			bool bResult = false;

			// "endskill(MyParty, 2006)" or "endskill(MyParty)" or "endskill(MyParty(first))"
			if (funcName.Equals("endskill") && !string.IsNullOrEmpty(funcParams))
			{
				// The matching rules are the same as for startskill, applied when a skill
				// finishes. Both handlers ignore the critical flag and the target buffer.
				string[] arguments = funcParams.Split(',');

				// endskill(MyParty, 2006)
				if (arguments.Length == 2)
				{
					List<EvriViaUnit> units = GetTargetUnits(arguments[0]);
					for (int i = 0; i < units.Count; i++)
					{
						if (unit == units[i])
						{
							int nSkillID = 0;
							if (int.TryParse(arguments[1], out nSkillID))
							{
								if (skillID == nSkillID)
								{
									bResult = true;
									break;
								}
							}
						}
					}
				}

				// endskill(MyParty) or endskill(MyParty(first)) or endskill(MyParty(1))
				else if (arguments.Length == 1)
				{
					List<EvriViaUnit> units = GetTargetUnits(arguments[0]);
					for (int i = 0; i < units.Count; i++)
					{
						if (unit == units[i])
						{
							bResult = true;
							break;
						}
					}
				}
				else if (arguments.Length > 2)
				{
					Debug.LogError("endskill() : too many arguments." + funcParams);
				}
				else
				{
					Debug.LogError("endskill() : too few arguments. " + funcParams);
				}
			}

			if (bResult)
			{
				EvriViaScenarioUI.current.Next();
			}
		}
	}

	/// <summary>
	/// メソッド : ユニット終わりの制御
	/// 説明 : ユニット終わりの制御にコールされます。
	/// IN : キャンセルされました
	/// IN : 制御されたユニット
	/// IN : 制御したタイプ(リットー、ムーブ、フレンド(サポート))
	/// IN : 制御したユニット
	/// IN : 進行方向
	/// IN : スキルiD(サポートの場合リーダスキル)
	/// OUT : なし
	/// </summary>
	static void _OnEndUnitControl(bool cancel, EvriViaUnit controlUnit, EvriViaPlayManager.ControlType controlType, EvriViaUnit[] targets, Vector3 toPos, int skillId)
	{
		if (currentScript != null)
		{
			string funcName = null;
			string funcParams = null;

			SplitFuncNameAndParameters(currentScript.next, out funcName, out funcParams);

			bool bResult = false;
			// "endunitcontrol(cancel, from)" or "endunitcontrol(cancel,vec(x,y,z))"

			if (funcName.Equals("endunitcontrol") && !string.IsNullOrEmpty(funcParams))
			{
				string[] arguments = null;

				// SplitParameters keeps parenthesised parts whole, so "false,vec(1,0,2)" gives two
				// arguments. Unbalanced parentheses go to the error log instead.
				if (SplitParameters(funcParams, out arguments))
				{
					if (arguments.Length == 2)
					{
						bool bParamCancel = false;
						// A malformed cancel flag logs and abandons the check, so this event
						// cannot advance the step.
						if (!bool.TryParse(arguments[0], out bParamCancel))
						{
							Debug.LogError(string.Format("endunitcontrol() : Invalid argument 0({0})", arguments[0]));
							return;
						}

						if (bParamCancel == cancel)
						{
							// When the control had targets, every target must be in the scripted
							// selection. The selection may hold more units than were actually
							// targeted.
							if (targets != null && targets.Length > 0)
							{
								List<EvriViaUnit> controlTargets = GetTargetUnits(arguments[1]);
								if (controlTargets.Count > 0)
								{
									bool bFound = true;
									for(int i = 0;i < targets.Length; i++)
									{
										if(!controlTargets.Contains(targets[i]))
										{
											bFound = false;
											break;
										}
									}
									bResult = bFound;
								}
							}
							else
							{
								// With no targets, the second argument is read as a position.
								// sqrMagnitude < 0.05 means the control ended within about 0.22
								// units of it, since 0.22² ≈ 0.048.
								Vector3 toPosParam = Vector3.zero;
								if (ParseVector3(arguments[1], out toPosParam))
								{
									if ((toPosParam - toPos).sqrMagnitude < 0.05f)
									{
										bResult = true;
									}
								}
							}
						}
					}
				}
				else {
					Debug.LogError("endunitcontrol() : invalid parameters.");
				}
			}

			if (bResult)
			{
				EvriViaScenarioUI.current.Next();
			}
		}
	}

	/// <summary>
	/// メソッド : フレンド終わりの制御
	/// 説明 : フレンド終わりの制御にコールされます。
	/// IN : フレンドユニット
	/// IN : フレンドの順番
	/// OUT : なし
	/// </summary>
	static void _OnAddFriendUnit(EvriViaUnit friendUnit, int idx)
	{
		if (currentScript != null)
		{
			string funcName = null;
			string funcParams = null;

			SplitFuncNameAndParameters(currentScript.next, out funcName, out funcParams);

			bool bResult = false;

			// Any addfriendunit step matches; the friend unit and its index are not checked.
			if (funcName.Equals("addfriendunit"))
			{
				bResult = true;
			}

			if (bResult)
			{
				EvriViaScenarioUI.current.Next();
			}
		}
	}

	/// <summary>
	/// メソッド : cutin終わりの制御
	/// 説明 :  cutin終わりの方向にコールされます
	/// IN : ユニット
	/// IN : スキル
	/// OUT : なし
	/// </summary>
	static void _OnEndCutIn(EvriViaUnit unit, EvriViaSkillBase skill)
	{
		if (currentScript != null)
		{
			string funcName = null;
			string funcParams = null;

			SplitFuncNameAndParameters(currentScript.next, out funcName, out funcParams);

			bool bResult = false;

			// This matches on the command name alone; the unit and skill of the finished cut-in
			// are not compared.
			if (funcName.Equals("endcutin"))
			{
				bResult = true;
			}

			if (bResult)
			{
				EvriViaScenarioUI.current.Next();
			}		
		}
	}

	// callback from NetworkManager
	static void _OnNetworkManagerAPIResponse(string API, int statusCode)
	{
		// The prefix test skips parsing for responses that arrive while no apiresponse step is
		// pending.
		if (currentScript != null && currentScript.next.StartsWith("apiresponse"))
		{
			string funcName = null;
			string funcParams = null;

			SplitFuncNameAndParameters(currentScript.next, out funcName, out funcParams);
			bool bResult = false;

			// The API name must equal the whole trimmed parameter string. statusCode is not
			// consulted, so any response to that API advances the step.
			if (funcName.Equals("apiresponse") && funcParams.Equals(API))
			{				
				bResult = true;
			}

			if (bResult)
			{
				EvriViaScenarioUI.current.Next();
			}
		}
	}
	// --------------------------------------------------------------------------------
	// --------------------------------------------------------------------------------
	// members

	/// <summary>
	/// メソッド : フォーカス場所
	/// 説明 : テキストのフォーカス場所
	/// IN : トークン
	/// OUT : 場所
	/// </summary>
	public static bool GetFocusArea(string token, out EvriViaScenarioUI.FocusType focusType, out Vector3 center, out Vector2 size, out bool isWorldPos)
	{
		GameObject focusAnchor = null;
		// Forwards to the overload that also reports an anchor object, and discards that anchor.
		return GetFocusArea(token, out focusType, out center, out size, out isWorldPos, out focusAnchor);
	}

	/// <summary>
	/// メソッド : 機能名前とパラメータを分割
	/// 説明 : 機能名前とパラメータを分割
	/// IN : トークン
	/// OUT : 機能の名前
	/// OUT : パラメータ文字列
	/// </summary>
	public static void SplitFuncNameAndParameters(string token, out string funcName, out string parametersStr)
	{
		// Both outputs start empty rather than null, so callers can call Equals on them without
		// null checks.
		funcName = string.Empty;
		parametersStr = string.Empty;

		if(!string.IsNullOrEmpty(token))
		{
			// The first '(' and first ')' only decide the form. The parameters run from after '('
			// to just before the last character, so nested calls survive: "tap(MyParty(first))"
			// has '(' at index 3 and yields "MyParty(first)".
			int pos1 = token.IndexOf('(');
			int pos2 = token.IndexOf(')');
			if (pos1 >= 0 && pos2 >= 0 && pos1 < pos2)
			{
				funcName = token.Substring(0, pos1).Trim();
				parametersStr = token.Substring(pos1+1, token.Length-pos1-2).Trim();
			}
			else if (pos1 < 0 && pos2 < 0)
			{
				funcName = token.Trim();
			}
			else
			{
				Debug.LogError("error: couldn't parse function (" + token + ")");
			}
		}
	}

	/// <summary>
	/// メソッド : パラメータを分割
	/// 説明 : パラメータ文字列を分割
	/// IN : パラメータ文字列
	/// OUT : 成功した場合はtrue、それ以外の場合はfalse
	/// OUT : パラメータ
	/// </summary>
	public static bool SplitParameters(string parametersStr, out string[] tokens)
	{
		bool bResult = false;
		List<string> prmList = new List<string>();

		if(!string.IsNullOrEmpty(parametersStr))
		{
			// The loop tracks parenthesis depth and cuts only at commas at depth zero; wordStart
			// and wordEnd bound the current piece. For "true,vec(1,2,3)" it yields "true" and
			// "vec(1,2,3)". Pieces are not trimmed.
			int parentCount = 0;
			int wordStart = 0;
			int wordEnd = 0;
			for(int i = 0 ; i < parametersStr.Length; i++)
			{
				char c = parametersStr[i];
				if(c == ',')
				{
					if(parentCount == 0)
					{
						// Two adjacent commas produce an empty entry rather than being skipped.
						if(wordStart == wordEnd)
						{
							prmList.Add(string.Empty);
						}
						else
						{
							prmList.Add(parametersStr.Substring(wordStart, wordEnd-wordStart));
						}

						wordStart = i+1;
						wordEnd = wordStart;
					}
					else
					{
						wordEnd++;
					}
				}
				else
				{
					if(c == '(')
					{
						parentCount++;
					}
					else if(c == ')')
					{
						parentCount--;

						// A closing parenthesis with no opener stops the scan. The negative depth
						// makes the method return false, keeping the pieces gathered so far.
						if(parentCount < 0)
						{
							break;
						}
					}
					// The last character closes the final piece. A trailing comma is handled in
					// the comma branch, so no empty piece follows it.
					if(i+1 == parametersStr.Length)
					{
						if(parentCount > 0)
						{
							break;
						}
						else
						{
							prmList.Add(parametersStr.Substring(wordStart, wordEnd-wordStart+1));
						}
					}
					else
					{
						wordEnd++;
					}
				}
			}
			// Success means the parentheses are balanced. Null or empty input returns false with
			// an empty array.
			bResult = (parentCount == 0);
		}

		tokens = prmList.ToArray();

		return bResult;
	}

	/// <summary>
	/// メソッド : コマンドの文字列を取得
	/// 説明 : スプリットトークンからコマンド文字列を取得する
	/// IN : ストークン
	/// IN : 機能名（プレフィックス）
	/// OUT : コマンドの文字列
	/// </summary>
	public static string GetParametersString(string token, string funcName = "")
	{
		// With no prefix, the whole token is returned trimmed.
		if(string.IsNullOrEmpty(token) || string.IsNullOrEmpty(funcName))
		{
			return token.Trim();
		}

		try
		{
			// This strips the prefix, its '(' and the final character, so "focus(MyParty)" with
			// funcName "focus" returns "MyParty". If the token is too short, Substring throws and
			// the catch returns an empty string.
			string paramsStr = token.Substring(funcName.Length + 1, token.Length - funcName.Length - 2);
			return paramsStr.Trim();
		}
		catch
		{
			Debug.LogError(string.Format("error: invalid parameter. ({0})", token));
			return string.Empty;
		}
	}

	/// <summary>
	/// メソッド : Vector3パース
	/// 説明 : Vector3にパラメータをパース
	/// IN : パラメータ文字列
	/// OUT : Vector3
	/// OUT : 成功ならtrue、それ以外の場合はfalse
	/// </summary>
	public static bool ParseVector3(string parametersStr, out Vector3 v)
	{
		v = Vector3.zero;
		bool bResult = false;

		if(!string.IsNullOrEmpty(parametersStr))
		{
			parametersStr = parametersStr.Trim();

			string[] tokens = null;
			string funcName;
			string funcParams;
			SplitFuncNameAndParameters(parametersStr, out funcName, out funcParams);

			// This accepts "vec(1,2,3)", "vec3(1,2,3)" or a bare "1,2,3". A bare list has no
			// parentheses, so the whole string becomes funcName and the else branch splits it.
			if(funcName != null && (funcName.Equals("vec") || funcName.Equals("vec3")))
			{
				tokens = funcParams.Trim().Split(',');
			}
			else
			{
				tokens = parametersStr.Trim().Split(',');
			}

			if(tokens != null)
			{
				bResult = true;
				if(tokens.Length > 0)
				{
					// Missing components stay 0, so "1,2" gives (1,2,0) and true. The && stops
					// parsing after the first bad component, and the result is false.
					bResult = bResult && float.TryParse(tokens[0], NumberStyles.Float, CultureInfo.InvariantCulture, out v.x);
				}
				if(tokens.Length > 1)
				{
					bResult = bResult && float.TryParse(tokens[1], NumberStyles.Float, CultureInfo.InvariantCulture, out v.y);
				}

				if(tokens.Length > 2)
				{
					bResult = bResult && float.TryParse(tokens[2], NumberStyles.Float, CultureInfo.InvariantCulture, out v.z);
				}
			}
		}
		return bResult;
	}

	/// <summary>
	/// メソッド : Vector4パース
	/// [vec(1,2)], [vec(1,2,3,4)], [vec(1,2,3)]
	/// [1,2,3,4]
	/// </summary>
	public static bool ParseVector4(string parametersStr, out Vector4 v)
	{
		v = Vector4.zero;

		if(!string.IsNullOrEmpty(parametersStr))
		{
			parametersStr = parametersStr.Trim();

			string[] tokens = null;
			string funcName, funcParams;
			SplitFuncNameAndParameters(parametersStr, out funcName, out funcParams);

			// Only the "vec" prefix is recognised here.
			if(funcName != null && funcName.Equals("vec"))
			{
				tokens = funcParams.Trim().Split(',');
			}
			else
			{
				tokens = parametersStr.Trim().Split(',');
			}

			if(tokens != null)
			{
				if(tokens.Length > 0)
				{
					// Parse failures are ignored and leave that component at 0, so any non-empty
					// input returns true.
					float.TryParse(tokens[0], NumberStyles.Float, CultureInfo.InvariantCulture, out v.x);
				}
				if(tokens.Length > 1)
				{
					float.TryParse(tokens[1], NumberStyles.Float, CultureInfo.InvariantCulture, out v.y);
				}
				if(tokens.Length > 2)
				{
					float.TryParse(tokens[2], NumberStyles.Float, CultureInfo.InvariantCulture, out v.z);
				}
				if(tokens.Length > 3)
				{
					float.TryParse(tokens[3], NumberStyles.Float, CultureInfo.InvariantCulture, out v.w);
				}
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// メソッド : ターゲットのパースのユニット
	/// 説明 : ターゲットのパースのユニット
	/// IN : ターゲットトークン
	/// OUT : ターゲットのユニット
	/// </summary>
	public static List<EvriViaUnit> GetTargetUnits(string token)
	{
		// The method returns a list in every case. The list is empty when there is no controller,
		// no token, or a party name other than MyParty or OtherParty.
		List<EvriViaUnit> units = new List<EvriViaUnit>();

		if(EvriViaController.sharedInstance != null && !string.IsNullOrEmpty(token))
		{
			EvriViaParty party = null;

			string funcName, funcParams;
			SplitFuncNameAndParameters(token, out funcName, out funcParams);

			// "MyParty" or "OtherParty" alone take all members. With parameters, "any", "first" or
			// "last" pick a single unit. Otherwise each comma-separated integer indexes the party,
			// so "MyParty(0,2)" adds members 0 and 2.
			if(funcName.Equals("MyParty"))
			{
				party = EvriViaController.sharedInstance.playManager.myParty;
			}
			else if(funcName.Equals("OtherParty"))
			{
				party = EvriViaController.sharedInstance.playManager.otherParty;
			}

			if(party != null)
			{
				if(!string.IsNullOrEmpty(funcParams))
				{
					string[] arguments = funcParams.Split(',');

					if(arguments.Length > 0)
					{
						if(arguments[0].Equals("any"))
						{
							// This adds whatever unit GetAnyMember(false) returns; a null result
							// adds nothing.
							EvriViaUnit u = party.GetAnyMember(false);
							if(u != null)
							{
								units.Add(u);
							}
						}
						else if(arguments[0].Equals("first"))
						{
							// "first" and "last" skip units that are not alive, picking the lowest
							// and highest living index. If none are alive, the list stays empty.
							for(int i = 0 ; i < party.Count; i++)
							{
								EvriViaUnit u = party[i];
								if(u.isAlive)
								{
									units.Add(u);
									break;
								}
							}
						}
						else if(arguments[0].Equals("last"))
						{
							for(int i = party.Count-1 ; i >= 0; i--)
							{
								EvriViaUnit u = party[i];
								if(u.isAlive)
								{
									units.Add(u);
									break;
								}
							}
						}
						else
						{
							int pos = -1;
							foreach(string idxToken in arguments)
							{
								// Non-numeric entries are skipped, and null units from the indexer
								// are not added.
								if(int.TryParse(idxToken, out pos))
								{
									EvriViaUnit u = party[pos];
									if(u != null)
									{
										units.Add(u);
									}
								}
							}
						}
					}
				}
				else
				{
					// With no parameters, all members are added without the isAlive filter that
					// first and last apply.
					units.AddRange(party.members);
				}
			}
		}

		return units;
	}

	/// <summary>
	/// メソッド : worldToUI位置
	/// 説明 : runtimeのユニット→ワールド位置 ＞ UI位置に変換
	/// IN : ワールド座標
	/// OUT : uiの位置
	/// </summary>
	public static Vector3 WorldToUIPos(Vector3 worldPos)
	{
		// The controller's game camera is preferred whenever a controller exists; Camera.main is
		// used only without a controller. If the chosen camera is null, the screen centre is used
		// instead.
		Camera cam = Camera.main;
		if(EvriViaController.sharedInstance != null)
		{
			cam = EvriViaController.sharedInstance.gameDirector.mainCamera;
		}

		Vector3 screenPos = (cam != null) ? cam.WorldToScreenPoint(worldPos)
			: new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);

		// The screen point goes back to world space through the first registered UICamera, then
		// into the local space of the first UIRoot. Both lists must therefore hold at least one
		// entry.
		Vector3 pos = UICamera.list[0].cachedCamera.ScreenToWorldPoint(screenPos);
		pos = UIRoot.list[0].transform.InverseTransformPoint(pos);

		return pos;
	}


	// --------------------------------------------------------------------------------
	// --------------------------------------------------------------------------------
	// condition funcs

	/// <summary>
	/// メソッド : 状態チェック
	/// 説明 : 状態をチェックします
	/// IN : 状態
	/// OUT : 結果
	/// </summary>
	public static bool CheckCondition(string condition)
	{
		// An empty condition passes, so steps without a condition always run.
		if(string.IsNullOrEmpty(condition))
		{
			return true;
		}

		string funcName = null;
		string funcParams = null;

		SplitFuncNameAndParameters(condition, out funcName, out funcParams);

		// on(x) and off(x) share one check, and off inverts its result.
		if(funcName.Equals("on"))
		{
			return _CheckCondition_On(funcParams, false);
		}
		else if(funcName.Equals("off"))
		{
			return _CheckCondition_On(funcParams, true);
		}
		else if(funcName.Equals("statustutorial"))
		{
			int stepID = 0;
			if(int.TryParse(funcParams, out stepID))
			{
				// This matches only an exact tutorial step; non-numeric input falls through to the
				// final false.
				return stepID == DataManager.instance.UdUserInfo.statusTutorial;
			}
		}
		else if(funcName.Equals("userrank"))
		{
			int rank = DataManager.instance.UdUserInfo.userRank;
			int tutorialUserRank = 0;
			if(int.TryParse(funcParams, out tutorialUserRank))
			{
				// A bare number means equality. ">=" is tested before ">", and "<=" before "<",
				// because ">" also prefixes ">=". With userRank 12, "userrank(>=10)" fails the
				// plain parse, matches ">=", parses 10 and returns true.
				return (rank == tutorialUserRank);
			}
			else if(funcParams.StartsWith(">="))
			{
				if(int.TryParse(funcParams.Substring(2, funcParams.Length-2), out tutorialUserRank))
				{
					return (rank >= tutorialUserRank);
				}
			}
			else if(funcParams.StartsWith(">"))
			{
				if(int.TryParse(funcParams.Substring(1, funcParams.Length-1), out tutorialUserRank))
				{
					return (rank > tutorialUserRank);
				}				
			}
			else if(funcParams.StartsWith("<="))
			{
				if(int.TryParse(funcParams.Substring(2, funcParams.Length-2), out tutorialUserRank))
				{
					return (rank <= tutorialUserRank);
				}
			}
			else if(funcParams.StartsWith("<"))
			{
				if(int.TryParse(funcParams.Substring(1, funcParams.Length-1), out tutorialUserRank))
				{
					return (rank < tutorialUserRank);
				}
			}
			else if(funcParams.StartsWith("="))
			{
				if(int.TryParse(funcParams.Substring(1, funcParams.Length-1), out tutorialUserRank))
				{
					return (rank == tutorialUserRank);
				}
			}
		}
		else if (funcName.Equals("cutin"))
		{
			int skillId = 0;
			if (int.TryParse(funcParams, out skillId))
			{
				// Id 0 never matches. Any other id only checks whether a cut-in is playing; the id
				// itself is not compared.
				if (skillId == 0)
				{
					return false;
				}
				return (null != EvriViaController.sharedInstance && EvriViaController.sharedInstance.playManager.isPlayingCutIn);
			}
			else
			{
				return false;
			}
		}
		// (A,B)
		else if(funcName.Equals("and"))
		{
			// This splits on every comma and drops empty pieces, so an argument containing its own
			// comma is cut apart. Once one piece is false, the && skips evaluating the rest.
			// "and()" with no pieces falls through to false.
			string[] args = funcParams.Split(new char[]{','}, System.StringSplitOptions.RemoveEmptyEntries);

			if(args.Length > 0)
			{
				bool b = true;
				for(int i = 0 ; i < args.Length; i++)
				{
					b = b && CheckCondition(args[i]);
				}
				return b;
			}
		}
		else if(funcName.Equals("or"))
		{
			// Evaluation stops at the first true piece; "or()" returns false.
			string[] args = funcParams.Split(new char[]{','}, System.StringSplitOptions.RemoveEmptyEntries);
			bool b = false;
			for(int i = 0 ; i < args.Length; i++)
			{
				b = b || CheckCondition(args[i]);
				if(b)
				{
					break;
				}
			}
			return b;
		}

		// Unknown names, unparsable parameters and an empty and() all end here as false.
		return false;
	}

	/// <summary>
	/// メソッド : オン状態チェック
	/// 説明 : オン状態チェック
	/// IN : パラメータ文字列
	/// IN : 否定されているかどうか
	/// OUT : 使用されているかどうか
	/// </summary>
	static bool _CheckCondition_On(string paramsStr, bool negative = false)
	{
		bool bResult = false;

		// autoskill and speed2x read the global flags; autoattack is true when the battle UI is
		// not holding movement.
		if(paramsStr == "autoskill")
		{
			bResult = Global.skillAuto;
		}
		else if(paramsStr == "autoattack")
		{
			if (null != EvriViaController.sharedInstance && null != EvriViaController.sharedInstance.battleUIManager)
			{
				bResult = !EvriViaController.sharedInstance.battleUIManager.isHoldMove;
			}
			else
			{
				// A missing controller or battle UI, and any unknown name, return false before
				// negation, so off(...) is also false for them.
				return false;
			}
		}
		else if(paramsStr == "speed2x")
		{
			bResult = Global.speed2x;
		}
		else
		{
			return false;
		}

		if(negative)
		{
			bResult = !bResult;
		}

		return bResult;
	}
	#endregion
}
