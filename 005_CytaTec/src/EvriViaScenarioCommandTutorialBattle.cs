/*
 * Scenario event that takes a method string from the "method" key and passes it to the shared
 * tutorial battle helper's Run.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaScenarioCommandTutorialBattle : EvriViaScenarioEvent {
	public string method = string.Empty;

	public EvriViaScenarioCommandTutorialBattle() {
		
	}
	
	public override void Run () {
		EvriViaModeTutorial_Helper cls = EvriViaModeTutorial_Helper.sharedInstance;
		// When there is no shared helper instance, the step is skipped without error.
		if(cls != null)
			cls.Run(method);
	}
	
	public override void Parse(Dictionary<string, object> dict) {
		base.Parse(dict);
		
		if(dict.ContainsKey("method") && dict["method"] != null)
			this.method = dict["method"].ToString();
	}
	
	public override Dictionary<string, object> ToDictionary() {
		Dictionary<string, object> ret = base.ToDictionary();
		
		ret["method"] = this.method;
		
		return ret;
	}
}
