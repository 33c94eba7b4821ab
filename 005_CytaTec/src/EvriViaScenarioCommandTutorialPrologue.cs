using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 序盤チュートリアル機能系のシナリオコマンド
/// </summary>
public class EvriViaScenarioCommandTutorialPrologue : EvriViaScenarioEvent
{
    public string method = string.Empty;

    public EvriViaScenarioCommandTutorialPrologue()
    {
    }

    /// <summary>
    /// The first EvriViaTutorialPrologue found in the scene receives the method name. If none exists,
    /// the command does nothing.
    /// </summary>
    public override void Run()
    {
        var comp = GameObject.FindObjectOfType<EvriViaTutorialPrologue>();
        if (comp != null)
        {
            comp.Run(this.method);
        }
    }

    public override void Parse(Dictionary<string, object> dict)
    {
        base.Parse(dict);

        if (dict.ContainsKey("method") && dict["method"] != null)
        {
            this.method = dict["method"].ToString();
        }
    }

    public override Dictionary<string, object> ToDictionary()
    {
        var ret = base.ToDictionary();
        ret["method"] = this.method;
        return ret;
    }
}
