/*
 * Scenario event that sends the user's current statusTutorial to the server, then either stores
 * the value the server returns or passes the result code to the API error handler.
 */
using UnityEngine;

public class EvriViaScenarioCommandStatusTutorial : EvriViaScenarioEvent {
	public EvriViaScenarioCommandStatusTutorial() {
		
	}
	
	public override void Run () {
		NetworkManager.ChangeStatusTutorial(DataManager.instance.UdUserInfo.sNo, DataManager.instance.UdUserInfo.statusTutorial, (req, res) => {
			NetworkManager.ChangeStatusTutorialResult o = res.GetData<NetworkManager.ChangeStatusTutorialResult>();
			if(o.Code.Equals("0")) {
				DataManager.instance.UdUserInfo.statusTutorial = o.statusTutorial;
			}
			else {
				NetworkManager.APIError(o.Code);
			}
		});
	}
}
