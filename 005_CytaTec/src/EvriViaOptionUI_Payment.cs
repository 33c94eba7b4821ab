/*
 * On each enable, shows the user's paid and bonus diamond counts in N0 format, with group
 * separators and no decimals.
 */
using UnityEngine;

public class EvriViaOptionUI_Payment : MonoBehaviour
{
	public UILabel diaPayLabel;
	public UILabel diaFreeLabel;
	
	void OnEnable()
	{
		this.diaPayLabel.text = DataManager.instance.UdUserInfo.userDiaPay.ToString("N0");
		this.diaFreeLabel.text = DataManager.instance.UdUserInfo.userDiaBonus.ToString("N0");
	}
}
