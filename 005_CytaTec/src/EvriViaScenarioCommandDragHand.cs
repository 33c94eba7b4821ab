/*
 * Reads two focus-area names from scenario data, resolves each to a position through
 * EvriViaScenarioCommandManager.GetFocusArea, and asks the current scenario UI to draw a drag hand
 * from the first position to the second. Run does nothing unless both names are non-empty and a
 * scenario UI exists and is showing. Parse and ToDictionary round-trip the from and to keys on top
 * of the base event fields.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ドラッグハンドのシナリオコマンド
/// </summary>
public class EvriViaScenarioCommandDragHand : EvriViaScenarioEvent
{
    public string from = string.Empty;

    public string to = string.Empty;

    public EvriViaScenarioCommandDragHand()
    {
    }

    /// <summary>
    /// Endpoints resolved by the last Run that reached the scenario UI; they are only assigned
    /// there, so they keep their previous values, or Vector3.zero, when Run exits early.
    /// </summary>
    public Vector3 fromPos { get; private set; }
    public Vector3 toPos { get; private set; }

    public override void Run()
    {
        if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to))
        {
            return;
        }

        var scenarioUI = EvriViaScenarioUI.current;
        if (scenarioUI != null && scenarioUI.isShowing)
        {
            EvriViaScenarioUI.FocusType type;
            Vector3 pos;
            Vector2 size;
            bool forwordUISpace;

            // Names are trimmed before lookup, and whatever GetFocusArea writes to pos is used,
            // converted to UI space only when it reports a UI-space area.
            EvriViaScenarioCommandManager.GetFocusArea(from.Trim(), out type, out pos, out size, out forwordUISpace);
            if (forwordUISpace)
            {
                fromPos = EvriViaScenarioCommandManager.WorldToUIPos(pos);
            }
            else
            {
                fromPos = pos;
            }

            EvriViaScenarioCommandManager.GetFocusArea(to.Trim(), out type, out pos, out size, out forwordUISpace);
            if (forwordUISpace)
            {
                toPos = EvriViaScenarioCommandManager.WorldToUIPos(pos);
            }
            else
            {
                toPos = pos;
            }

            scenarioUI.ShowDragHand(fromPos, toPos);
        }
    }

    public override void Parse(Dictionary<string, object> dict)
    {
        base.Parse(dict);

        if (dict.ContainsKey("from") && dict["from"] != null)
        {
            this.from = dict["from"].ToString();
        }
        if (dict.ContainsKey("to") && dict["to"] != null)
        {
            this.to = dict["to"].ToString();
        }
    }

    public override Dictionary<string, object> ToDictionary()
    {
        var ret = base.ToDictionary();
        ret["from"] = this.from;
        ret["to"] = this.to;
        return ret;
    }
}
