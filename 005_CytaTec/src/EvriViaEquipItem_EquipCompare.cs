/*
 * Shows two equipment panels side by side, the left for _myItemId marked as worn gear and the
 * right for _compareItemId, and wires the cancel and confirm buttons. Both ids must be set before
 * InitData, because InitData copies them into the panels. Confirming asks again through a popup;
 * accepting hands the right panel's item to the EvriViaEquipItem UI to equip, and either answer
 * closes the window.
 */
using UnityEngine;

public class EvriViaEquipItem_EquipCompare : EvriViaUI
{
	public EvriViaEquipPanel _equipInfoLeft;
	public EvriViaEquipPanel _equipInfoRight;

	public long _myItemId;
	public long _compareItemId;


	public override void InitData()
	{
		base.InitData();

		// Panels are built once at mirrored x offsets and reused on later InitData calls, so only
		// their data is refreshed.
		if (_equipInfoLeft == null) {
			_equipInfoLeft = GlobalFunc.CreateEquipPanel(this.gameObject, new Vector3(-248, 14, 0));
		}
		if (_equipInfoRight == null) {
			_equipInfoRight = GlobalFunc.CreateEquipPanel(this.gameObject, new Vector3(248, 14, 0));
		}

		_equipInfoLeft.EquipSeq = _myItemId;
		_equipInfoLeft.PanelDepth = 201;
		_equipInfoLeft.NoticeType = EvriViaEquipPanel.NOTICE_TYPE.WearEquip;
		_equipInfoLeft.InitData();

		_equipInfoRight.EquipSeq = _compareItemId;
		_equipInfoRight.PanelDepth = 201;
		_equipInfoRight.InitData();

		Transform tf = this.gameObject.transform.FindChild("Obj_ButtonCancel");
		UIEventListener.Get(tf.gameObject).onClick = OnClickClose;

		tf = this.gameObject.transform.FindChild("Obj_ButtonConfirm");
		UIEventListener.Get(tf.gameObject).onClick = OnClickEquipBtn;
	}

	public override void Hide()
	{
		base.Hide();

		SoundManager.PlaySFX("WindowClose");
	}

	void OnClickClose(GameObject go)
	{
		Hide();
	}
	void OnClickEquipBtn(GameObject go)
	{
		SoundManager.PlaySFX("Snd_UI_Button_Click");

		EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("temper_equip_broken_question", false), LocalizationManager.GT_Etc("OK", false), (EvriViaUIPopup.Result result) =>
		{
			EvriViaUIManager.Inst.GetUI<EvriViaEquipItem>(EvriViaUIManager.Kind.Obj_EquipItem).OnClickEquipBtn(_equipInfoRight.EquipSeq);
			Hide();

		}, LocalizationManager.GT_Etc("Cancel", false), (EvriViaUIPopup.Result result) =>
		{
			Hide();
		});
	}
}
