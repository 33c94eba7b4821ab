/*
 * Scenario event that reports one tutorial flag to the server. The flag is read by Parse and
 * written back by ToDictionary, and a success code replaces the local statusTutorial2.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaScenarioCommandStatusTutorial2 : EvriViaScenarioEvent {
	public TutorialFlags flag = TutorialFlags.None;
	
	public EvriViaScenarioCommandStatusTutorial2() {
		
	}
	
	public override void Run () {
		// None means no flag was given or parsing failed, so no request is sent.
		if(this.flag != TutorialFlags.None) {
			NetworkManager.ChangeStatusTutorial2(DataManager.instance.UdUserInfo.sNo, (int)this.flag, (req, res) => {
				NetworkManager.ChangeStatusTutorial2Result o = res.GetData<NetworkManager.ChangeStatusTutorial2Result>();
				if(o.Code.Equals("0")) {
					DataManager.instance.UdUserInfo.statusTutorial2 = o.statusTutorial2;
				}
				else {
					NetworkManager.APIError(o.Code);
				}
			});
		}
	}
	
	public override void Parse(Dictionary<string, object> dict) {
		base.Parse(dict);
		
		if(dict.ContainsKey("flag") && dict["flag"] != null) {
			try {
				// The name match ignores case; an unknown name throws, is caught and leaves None.
				this.flag = (TutorialFlags)System.Enum.Parse(typeof(TutorialFlags), dict["flag"].ToString(), true);
			}
			catch {
				this.flag = TutorialFlags.None;
			}
		}
	}
	
	public override Dictionary<string, object> ToDictionary() {
		Dictionary<string, object> ret = base.ToDictionary();
		
		ret["flag"] = this.flag.ToString();
		
		return ret;
	}
}
