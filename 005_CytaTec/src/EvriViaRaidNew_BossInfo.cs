/*
 * Shows the boss details of a raid rotation and wires its buttons. Each time the object is
 * enabled, it requests raid content from the server, starts the ShowButton intro and adds
 * listeners (only once). ShowButton parks the top and bottom button groups and the level object
 * off their rest positions, waits delay seconds, and tweens them in over duration. It then
 * initialises the boss explanation panel with this RotationScheduleID and slides it in. Hide
 * undoes this: it hides the current boss object and the child panels, stops the intro if it is
 * still waiting, and makes both effect sprites transparent. _nowId selects which _goBossObj entry
 * these calls touch.
 */
using UnityEngine;
using System.Collections;

public class EvriViaRaidNew_BossInfo : EvriViaUI {

	//	Set
	public EvriViaUI			_uiSkillInfo;
	public EvriViaUI			_uiEquipInfo;
	public EvriViaUI			_uiBossExplanation;
	public EvriViaUI 			_uiInfoBG;
	public EvriViaUI[]		_goBossObj;
	public GameObject		_goEquipBtn;
	public GameObject		_goSkillBtn;
	public UISprite			_spriteEquipEff;
	public UISprite			_spriteSkillEff;
	
	//	Element
	private bool			_isEquipEff;
	private bool			_isSkillEff;
	private bool			_isInit;
	private bool			_isCoroutine;
	private int				_rotationScheduleID;
	private int				_nowActiveToggleCount;
	private float			duration = 0.5f;
	private float			delay = 2f;

	/// <summary>
	/// Used as an index into _goBossObj, so that array must follow ROTATION_ID order: Agnios 0,
	/// DeathTool 1.
	/// </summary>
	private ROTATION_ID		_nowId = ROTATION_ID.Agnios;
	/// <summary>
	/// Both colors are the same magenta; only the alpha differs (1 versus 0), which switches the
	/// effect sprites on and off.
	/// </summary>
	private Color			_colorActive = new Color(255/255f, 0/255f, 255/255f, 255/255f);
	private Color			_colordeActive = new Color(255/255f, 0/255f, 255/255f, 0/255f);

	public enum ROTATION_ID
	{
		Agnios = 0,
		DeathTool,
		END
	}

	public int RotationScheduleID
	{
		get
		{
			return _rotationScheduleID;
		}
		
		set
		{
			_rotationScheduleID = value;
		}
	}

	public void SetActiveRotationUI(bool isActive)
	{
		Transform tBoss = _goBossObj[(int)_nowId].transform;
		if(isActive)
		{
			tBoss.localPosition = Vector3.zero;
			return;
		}
		
		// The boss object stays active but is placed at (5000, 5000, 5000); passing true returns
		// it to its parent's origin.
		tBoss.localPosition = Vector3.one * 5000;
	}

	public void SetOffStageBG()
	{
		_uiInfoBG.Hide();
	}

	public override void InitData()
	{
		base.InitData();
	}

	public override void Show()
	{
		base.Show();
	}
	
	public void OnEnable()
	{
		// OnEnable runs on every activation, so the request and the intro repeat each time, while
		// InitAddEvent's _isInit guard stops listeners being added twice.
		NetworkManager.ContentRaid(DataManager.instance.UdUserInfo.sNo, _ContentRaidResponse);
		StartCoroutine(ShowButton());
		
		InitAddEvent();
	}

	private void _ContentRaidResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ContentRaidResult result = res.GetData<NetworkManager.ContentRaidResult>();
		// Code "0" means success; any other code goes to NetworkManager.APIError.
		if(result.Code.Equals("0"))
		{
			UdRaidInfo udRaidInfo = result.UdRaidInfo;
		}
		else
		{
			NetworkManager.APIError(result.Code);
		}
	}

	private IEnumerator ShowButton()
	{
		_isCoroutine = true;
		
		// These child paths must exist under this object; FindChild returns null otherwise, and
		// setting localPosition would throw.
		Transform tBottom = gameObject.transform.FindChild("Obj_Buttons/Bottom");
		tBottom.localPosition = new Vector3(0f, -200f, 0f);

		Transform tTop = gameObject.transform.FindChild("Obj_Buttons/Top");
		tTop.localPosition = new Vector3(0f, 200f, 0f);

		Transform tLevel = gameObject.transform.FindChild("Obj_Level");
		tLevel.localPosition = new Vector3(0f, 590f, 0f);

		// _isCoroutine is true only during this wait, so Hide stops the coroutine only before the
		// tweens and the explanation panel start.
		yield return new WaitForSeconds(delay);
		_isCoroutine = false;

		GlobalFunc.GetInstance().AtoZ(tBottom.gameObject, new Vector3(0f, -200f, 0f), Vector3.zero, duration, null, GoEaseType.BackOut);
		GlobalFunc.GetInstance().AtoZ(tTop.gameObject, new Vector3(0f, 200f, 0f), Vector3.zero, duration, null, GoEaseType.BackOut);
		// The level object slides from y 590 down to 390, while the button groups slide from ±200
		// back to 0.
		GlobalFunc.GetInstance().AtoZ(tLevel.gameObject, new Vector3(0f, 590f, 0f), new Vector3(0f, 390f, 0f), duration, null, GoEaseType.BackOut);

		((EvriViaRaidNew_BossExplanation)_uiBossExplanation).RotationScheduleID = RotationScheduleID;
		_uiBossExplanation.InitData();
		_uiBossExplanation.Show();
		((EvriViaRaidNew_BossExplanation)_uiBossExplanation).ShowEffect(duration);
	}

	public override void Hide()
	{
		base.Hide();
		_goBossObj[(int)_nowId].Hide();

		if(_isCoroutine)
		{
			StopAllCoroutines();
		}

		_spriteEquipEff.color = _colordeActive;
		_spriteSkillEff.color = _colordeActive;

		_uiSkillInfo.Hide();
		_uiEquipInfo.Hide();
		_uiBossExplanation.Hide();
	}

	private void Init()
	{
	}

	private void InitAddEvent()
	{
		// Listeners are assigned only on the first enable; later enables reuse them.
		if(_isInit)
		{
			return;
		}
		_isInit = true;

		Transform tBtn = gameObject.transform.FindChild("Obj_Buttons/Top/Obj_ButtonBack");
		UIEventListener.Get(tBtn.gameObject).onClick = OnClickClose;

		UIEventListener.Get(_goEquipBtn).onClick = OnClickBtn;
		UIEventListener.Get(_goSkillBtn).onClick = OnClickBtn;

		tBtn = gameObject.transform.FindChild("Obj_Buttons/Bottom/Obj_Button_Enter");
		UIEventListener.Get(tBtn.gameObject).onClick = OnClickEnter;
	}

	private void OnClickClose(GameObject go)
	{
		// Closing goes through the raid screen's Back, so the parent decides what to hide based on
		// its current sub-panel.
		EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Raid).Back();
	}
	
	private void OnClickBtn(GameObject go)
	{
	}
	
	private void OnClickChageValue(GameObject go, UIToggle toggle)
	{
	}

	private void OnClickEnter(GameObject go)
	{
		Global.SetGameMode(GameMode.Raid);
		// The raid mode and stage are set before the party screen opens, and the party screen's
		// InitData runs after it is shown.
		Global.SetCurrentModeStageID(9011, 1);
		
		PartyManager party = (PartyManager)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.PartyManager, false);
		party.InitData();
	}
}
