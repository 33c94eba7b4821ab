/*
 * Single-item version of the compare window: one centred panel shows _myItemId, which must be set
 * before InitData, and confirming passes that panel's item straight to the EvriViaEquipItem UI to
 * equip, with no confirmation popup, then closes.
 */
using UnityEngine;

public class EvriViaEquipItem_EquipPopup : EvriViaUI
{
	public EvriViaEquipPanel _equipInfo;

	public long _myItemId;
	public long _compareItemId;

	public override void InitData()
	{
		base.InitData();

		if (_equipInfo == null) {
			_equipInfo = GlobalFunc.CreateEquipPanel(this.gameObject, new Vector3(0, 14, 0));
		}

		_equipInfo.PanelDepth = 201;
		_equipInfo.EquipSeq = _myItemId;
		_equipInfo.InitData();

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
		// The sequence is read back from the panel, so it is the _myItemId given at the last
		// InitData.
		EvriViaUIManager.Inst.GetUI<EvriViaEquipItem>(EvriViaUIManager.Kind.Obj_EquipItem).OnClickEquipBtn(_equipInfo.EquipSeq);
		Hide();
	}
}
