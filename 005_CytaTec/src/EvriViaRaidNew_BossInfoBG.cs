/*
 * Shows exactly one boss name object, chosen by NowID. InitData wires the back button once,
 * deactivates every name, and then activates the entry at index (int)NowID. The back button hides
 * this panel and, if the party screen is active, that too.
 */
using UnityEngine;

public class EvriViaRaidNew_BossInfoBG : EvriViaUI {
	
	//	Set
	public GameObject[]	_goBossName;

	//	Element
	private bool		_isInit;

	//	BG가 나오는 화면에서 BG를 바꾸는게 아니라,
	//	BG가 안나오는 화면에서 OnEnable 시우에 set 해 줘야함
	public EvriViaRaidNew_BossInfo.ROTATION_ID NowID
	{
		get;
		set;
	}

	public override void Hide()
	{
		base.Hide ();
	}

	public override void InitData()
	{
		base.InitData();
		InitAddEvent();
		Init();
	}

	private void Init()
	{
		for(int i = 0; i < _goBossName.Length; ++i)
		{
			if(_goBossName[i].activeSelf)
			{
				_goBossName[i].SetActive(false);
			}
		}

		switch(NowID)
		{
			// Both valid IDs index _goBossName directly, so the array needs at least two entries
			// in ROTATION_ID order; any other value is only logged.
			case EvriViaRaidNew_BossInfo.ROTATION_ID.Agnios:
			case EvriViaRaidNew_BossInfo.ROTATION_ID.DeathTool:
			{
				_goBossName[(int)NowID].SetActive(true);
				break;
			}

			default:
			{
				Debug.LogError(string.Format("Error!! {0}", NowID));
				break;
			}
		}
	}

	private void InitAddEvent()
	{
		if(_isInit)
		{
			return;
		}
		_isInit = true;

		Transform tBtn = gameObject.transform.FindChild("Obj_ButtonBack");
		UIEventListener.Get(tBtn.gameObject).onClick = OnClickClose;
	}

	private void OnClickClose(GameObject go)
	{
		Hide();

		EvriViaUI ui = null;
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.PartyManager);

		// The party screen is hidden only if it exists and is active.
		if(ui != null
			&& ui.gameObject.activeSelf)
		{
			ui.Hide();
		}
	}
}
