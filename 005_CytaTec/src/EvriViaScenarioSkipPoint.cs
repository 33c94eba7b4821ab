/*
 * Scenario marker holding an integer tag, which Run passes to the current scenario UI's skip point
 * handler. A tag of 0 is left out of ToDictionary, and since Parse leaves a missing tag at 0, it
 * reads back unchanged.
 */
using UnityEngine;
using System.Collections.Generic;


public class EvriViaScenarioSkipPoint : EvriViaScenarioEvent
{
    public int tag;

    public EvriViaScenarioSkipPoint()
    {

    }

    public override void Parse(Dictionary<string, object> dict)
    {
        base.Parse(dict);

        if (dict.ContainsKey("tag") && dict["tag"] != null)
            int.TryParse(dict["tag"].ToString(), out this.tag );
    }

    public override Dictionary<string, object> ToDictionary()
    {
        var dict = base.ToDictionary();

        if (this.tag != 0)
            dict["tag"] = this.tag.ToString();

        return dict;
    }

    public override void Run()
    {
        EvriViaScenarioUI.current.CallSkipPointHandler(tag);
    }
}
