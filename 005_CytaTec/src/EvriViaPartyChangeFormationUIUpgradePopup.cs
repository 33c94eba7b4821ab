/*
 * Shows a formation upgrade prompt. Refresh looks up the user's current level for _formationId. It
 * fills the "before" panel and the gold cost from that level's set row, and the "after" panel from
 * the next level's row. LevelUp sends the upgrade request. On success it stores the returned gold,
 * user and formation records, refreshes the top bars, invokes actionRefresh so the owner can
 * redraw, and hides the popup.
 */
using UnityEngine;

public class EvriViaPartyChangeFormationUIUpgradePopup : EvriViaUI {
	/// <summary>
	/// Formation being upgraded; it must be set before Refresh or LevelUp run.
	/// </summary>
	public int _formationId;

	public GameObject objPartyBuffBefore;
	public GameObject objPartyBuffAfter;

	public UILabel _labelCostGold;

	public GameObject titleBG;
	public UILabel  notice2Label;

	public GameObject objButtonConfirm;

	// event
	public System.Action actionRefresh;

	public void Refresh() {
		// 데이터 읽기
		UdFormation udFormation = new UdFormation();
		DataManager.instance.UdFormationInfo.TryGetValue(_formationId, out udFormation);
		// Set rows are keyed as formationId*100 + level, so formation 3 at level 2 reads key 302
		// here and key 303 for the next level below.
		GdFormationSet gdFormationSetOld = DataManager.instance.GdFormationSetInfo[_formationId*100 + udFormation.formationLevel];

		// 데이터 설정
		this.SetValue(this.objPartyBuffBefore, gdFormationSetOld);

		// The cost shown comes from the current level's row and uses thousands separators, so
		// 12500 becomes "12,500".
		this._labelCostGold.text = string.Format("{0:N0}", gdFormationSetOld.goldCost);

		// 다음 단계 레벨업
		GdFormationSet gdFormationSetNew = DataManager.instance.GdFormationSetInfo[_formationId*100 + udFormation.formationLevel + 1];

		// 데이터 설정
		this.SetValue (this.objPartyBuffAfter, gdFormationSetNew);
	}

	/// <summary>
	/// Fills one panel by fixed child paths. The Label_PartyAll row is shown only when the set
	/// returns a rare stat value and is hidden when it returns null.
	/// </summary>
	private void SetValue(GameObject goParent, GdFormationSet gdFormationSet) {
		Transform cTransform = null;
		UILabel labelCp = null;

		cTransform = goParent.transform.FindChild("Label_FormationLevel/Label_Value");
		labelCp = cTransform.GetComponent<UILabel>();
		labelCp.text = gdFormationSet.formationLevel.ToString();

		cTransform = goParent.transform.FindChild("Label_FrontLine/Label_Value");
		labelCp = cTransform.GetComponent<UILabel>();
		labelCp.text = gdFormationSet.GetFrontValueToString();

		cTransform = goParent.transform.FindChild ("Label_RearLine/Label_Value");
		labelCp = cTransform.GetComponent<UILabel>();
		labelCp.text = gdFormationSet.GetBackValueToString();

		string strValue = gdFormationSet.GetRareStatValue();

		cTransform = goParent.transform.FindChild("Label_PartyAll");
		if (strValue == null) {
			cTransform.gameObject.SetActive(false);
		} else {
			cTransform.gameObject.SetActive(true);
			cTransform = goParent.transform.FindChild("Label_PartyAll/Label_Value");
			labelCp = cTransform.GetComponent<UILabel>();
			labelCp.text = strValue;
		}

	}

	public void LevelUp() {
		NetworkManager.UpgradeFormation (DataManager.instance.UdUserInfo.sNo, this._formationId, delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.UpgradeFormationResult response = res.GetData<NetworkManager.UpgradeFormationResult>();
			// "0" is success. "1006" shows its localized message and closes the popup. Any other
			// code goes to the shared API error handler.
			if (response.Code == "0") {
				SoundManager.PlaySFX("Snd_SE_Get_Gold");
				DataManager.instance.UdUserInfo.userGold = response.userGold;

				// Either top bar variant may be present, and each one found gets its gold
				// refreshed.
				EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
				if (ui != null) {
					((EvriViaCommonTopUI)ui).RefreshGold(true);
				}

				ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.CommonTopAdventure);
				if (ui != null) {
					((EvriViaCommonTopUI)ui).RefreshGold(true);
				}

				// 편성 세트 갱신.
				DataManager.instance.UdUserInfo = response.UdUser;
				// Replaces the cached record under the formation id the server returned, so the
				// next Refresh reads the new level.
				DataManager.instance.UdFormationInfo[response.UdFormation.formationId] = response.UdFormation;

				// Invoked only after the new formation data is stored, so the owner redraws from
				// updated values.
				if(actionRefresh != null)
					actionRefresh ();

				this.Hide ();
				EvriViaUIMissionCleared.CheckNewMission(response.MissionClearList);
			}
			else if (response.Code == "1006") {
				EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc("error_code_1006"));
				this.Hide();
			}
			else {
				NetworkManager.APIError(response.Code);
			}
		});
	}

	public void Close(){
		Hide ();
	}
}
