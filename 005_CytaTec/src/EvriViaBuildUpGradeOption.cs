/*
 * Popup for paying diamonds to finish a town structure's level-up at once. InitUI rounds the
 * remaining seconds up to whole skip units and multiplies by the per-unit diamond price. Pass
 * sends that price to the town manager, and Cancel calls its BuildCancel.
 */
using UnityEngine;


public class EvriViaBuildUpGradeOption : EvriViaUI 
{
	public UILabel _labelTitle;
	public UILabel _labelCost;
	public Transform _parentButton;


	// VALUE
	bool _isInit = false;


	int _diaCost = 0;

	public override void InitData()
	{
		base.InitData();
		
		Init();		
	}

	void Init()
	{
		InitAddEvnet();

		InitUI();
	}

	void InitUI()
	{
		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);

		UdTownStructure udTownStructure = ((EvriViaTownMgr)ui).GetUDTownStructure(0);
		
		GdTownStructure gdTownStructure = DataManager.instance.GdTownStructureInfo[udTownStructure.structureId];
		
		GdTownLevelUp gdTownLevelUp = DataManager.instance.GdTownLevelUpInfo[udTownStructure.structureId];

		TownBuildingInfo tb = ((EvriViaTownMgr)ui).GetBuildingInfo(0);
		double lefttime = tb.GetLevelupSec();

		// Number of skip units, for example 250 seconds with secPerSkip 60 gives about 4.17.
		lefttime = lefttime  / gdTownLevelUp.secPerSkip; 

		int dia = (int)lefttime;
		// Rounds up, so 4.17 becomes 5; with skipCostDia 10 the cost is 50.
		if(dia < lefttime) dia ++;

		_diaCost =   dia * gdTownLevelUp.skipCostDia;
		_labelCost.text = _diaCost.ToString("N0");

		// The title label is optional and filled only when assigned.
		if(_labelTitle!=null)
			_labelTitle.text = gdTownStructure.structureName;
	}

	void InitAddEvnet()
	{
		if(_isInit==true)
			return;

		Transform trans = null;

		trans = gameObject.transform.FindChild("Button/Obj_Cancle");
		UIEventListener.Get(trans.gameObject).onClick = OnClickCancel;

		trans = gameObject.transform.FindChild("Button/Obj_Pass");
		UIEventListener.Get(trans.gameObject).onClick = OnClickPass;
	}	

	void OnClickPass(GameObject go)
	{
		SoundManager.PlaySFX("Click");

		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
		((EvriViaTownMgr)ui).ImmediateLevelUpTown(_diaCost);
	}

	void OnClickCancel(GameObject go)
	{
		SoundManager.PlaySFX("Click");

		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
		((EvriViaTownMgr)ui).BuildCancel();
	}
}
