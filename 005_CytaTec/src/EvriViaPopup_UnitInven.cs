/*
 * Confirms a unit-inventory upgrade. InitData reads the user's current inventory level from game
 * data and fills its capacity, the next level's capacity, the diamond cost and the maximum. OnBuy
 * sends the upgrade request. On code "0" it stores the returned user and refreshes the top bar and
 * the unit list if they are open. Any other code is reported through APIError, and the popup
 * closes in both cases.
 */
using UnityEngine;


public class EvriViaPopup_UnitInven : EvriViaUI
{
    public UILabel _labelBeforeCnt;
    public UILabel _labelAfterCnt;
    public UILabel _labelCostDia;
    public UILabel _labelMaxValue;

	public override void InitData ()
	{
		base.InitData ();

		GdUnitInven curUnitInvenInfo = DataManager.instance.GdUnitInvenInfo [ DataManager.instance.UdUserInfo.unitInvenId ];
		// A nextId of 0 marks the last level, so an error is shown and the popup closes before
		// anything is filled in.
		if ( curUnitInvenInfo.nextId == 0 ) {
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1146"));
			Hide ();
			return;
		}

		int maxUnitInvenCost = GdUnitInven.GetMaxCount();
		GdUnitInven nextUnitInvenInfo = DataManager.instance.GdUnitInvenInfo[curUnitInvenInfo.nextId];
		_labelCostDia.text = curUnitInvenInfo.diaCost.ToString ();
		//	1강부터 시작해서 표시가 어색함
		_labelBeforeCnt.text = curUnitInvenInfo.maxCount.ToString ();
		_labelAfterCnt.text = nextUnitInvenInfo.maxCount.ToString ();
		_labelMaxValue.text = string.Format( LocalizationManager.GT_Etc("unit_slot_upgrade_max"),maxUnitInvenCost );
	}

	public override void Back() 
	{
		base.Back ();
		Hide ();
	}
	public void OnClose()
	{
		Hide ();
	}

	public void OnBuy()
	{
		NetworkManager.UpgradeUnitInven (DataManager.instance.UdUserInfo.sNo, delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.UpgradeUnitInvenResult result = res.GetData<NetworkManager.UpgradeUnitInvenResult>();
			if(result.Code.Equals("0")){
				DataManager.instance.UdUserInfo = result.UdUser;
				EvriViaUI ui = EvriViaUIManager.Inst.GetUI( EvriViaUIManager.Kind.Common_CommonTop );
				if (ui != null)
					(ui as EvriViaCommonTopUI).RefreshLocoPoint ();

				// 유닛 리스트 찾아서 정보 갱신
				EvriViaUnitList ulUI = EvriViaUIManager.Inst.GetUI<EvriViaUnitList> (EvriViaUIManager.Kind.HeroManagementList);
				if (ulUI != null)
					ulUI.RefreshUnitInven ();

				Hide();
			}else{
				NetworkManager.APIError(result.Code,string.Empty);
				Hide();
			}
		});
	}
}
