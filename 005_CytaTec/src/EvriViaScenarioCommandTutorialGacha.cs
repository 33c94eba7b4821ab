/*
 * Scenario event that takes a method string from the "method" key, writes it back in ToDictionary
 * and passes it to the scene's tutorial gacha object.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaScenarioCommandTutorialGacha : EvriViaScenarioEvent {
	public string method = string.Empty;

	public EvriViaScenarioCommandTutorialGacha() {
		
	}
	
	public override void Run () {
		// Searches the loaded objects on every run; when none is found, the step is skipped
		// without error.
		EvriViaTutorialGacha cls = Object.FindObjectOfType(typeof(EvriViaTutorialGacha)) as EvriViaTutorialGacha;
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
