using UnityEngine;
using System.Collections.Generic;

public class EvriViaScenarioCommandTutorialNext : EvriViaScenarioEvent {
	public string method = string.Empty;

	public EvriViaScenarioCommandTutorialNext() {
		
	}
	
	public override void Run () {
		// Looks up the scene's EvriViaTutorialNext each run; if none is loaded, the step is skipped
		// without error.
		EvriViaTutorialNext cls = Object.FindObjectOfType(typeof(EvriViaTutorialNext)) as EvriViaTutorialNext;
		if(cls != null)
			cls.Run(method);
	}
	
	public override void Parse(Dictionary<string, object> dict) {
		base.Parse(dict);
		
		// Any non-null value is stored through ToString, so numbers become their text form.
		if(dict.ContainsKey("method") && dict["method"] != null)
			this.method = dict["method"].ToString();
	}
	
	public override Dictionary<string, object> ToDictionary() {
		Dictionary<string, object> ret = base.ToDictionary();
		
		ret["method"] = this.method;
		
		return ret;
	}
}
