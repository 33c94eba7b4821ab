using UnityEngine;

/// <summary>
/// Result popup of the unit enhance: the unit before and after, how many materials were spent and
/// the gold. The server may stop spending materials once the gauge is full, so spendUserGold can be
/// below the totalGold the confirm showed.
/// </summary>
public class EvriViaUnitenhanced_Result : MonoBehaviour
{
	public GameObject _goEnchantSuccess;	// isEnchant "Y": the enchant level went up
	public GameObject _goGaugeUp;			// isEnchant "N": only the gauge rose
	public EvriViaHeroSlot _unitSlot;
	public UILabel _labelEnchantBefore;
	public UILabel _labelEnchantAfter;
	public UILabel _labelGaugeBefore;
	public UILabel _labelGaugeAfter;
	public UILabel _labelMaterial;
	public UILabel _labelGold;

	public void Set(UdUnit before, UdUnit after, long[] materialSeqs, long[] spendUnitSeq, string isEnchant, long totalGold, long spendUserGold)
	{
		gameObject.SetActive(true);

		bool enchanted = isEnchant == "Y";
		_goEnchantSuccess.SetActive(enchanted);
		_goGaugeUp.SetActive(!enchanted);

		_unitSlot.Set(after.unitSeq, false, true);

		_labelEnchantBefore.text = string.Format("+{0}", before.unitEnchant);
		_labelEnchantAfter.text = string.Format("+{0}", after.unitEnchant);
		_labelGaugeBefore.text = string.Format("{0}%", before.unitEnchantGauge);
		_labelGaugeAfter.text = string.Format("{0}%", after.unitEnchantGauge);

		// Spent of chosen, e.g. "3/5".
		int spent = spendUnitSeq != null ? spendUnitSeq.Length : 0;
		_labelMaterial.text = string.Format("{0}/{1}", spent, materialSeqs.Length);

		// Spent of shown, e.g. "1,500/2,500".
		_labelGold.text = string.Format("{0}/{1}", spendUserGold.ToString("N0"), totalGold.ToString("N0"));
	}

	public void OnBtnClose()
	{
		gameObject.SetActive(false);

		SoundManager.PlaySFX("WindowClose");
	}
}
