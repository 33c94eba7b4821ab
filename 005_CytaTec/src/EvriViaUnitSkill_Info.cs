/*
 * Shows a unit's four skill rows, each with its level, its upgrade cost and an upgrade button.
 * Init reads the player's skill-book count and then calls InitSkill. InitSkill loads the unit's
 * user record (UdUnit) and game record (GdUnit). For each skill category it looks up the skill in
 * Global.skillTriggerData and passes it to SetSkill with the matching row under _parentSkill.
 * SetSkill fills the row's labels and checks the level cap, the cached book count and the user's
 * gold. It then points the button at OnClickSkillUp, which opens the HeroSkill popup, or at
 * OnClickErrorMsg. UnitSeq must be set before InitData, because InitSkill indexes UdUnitInfo by
 * it.
 */
using UnityEngine;

public class EvriViaUnitSkill_Info : EvriViaUI
{
	public Transform[] _parentSkill;
	public UILabel _labelSkillBook;
	public UIGrid grid;
	long _unitSeq;
	public long UnitSeq
	{
		get
		{
			return _unitSeq;
		}
		set
		{
			_unitSeq = value;
		}
	}
	/// <summary>
	/// Filled by Init from the skill-book item and compared by SetSkill against each row's book
	/// cost.
	/// </summary>
	int _skillBookCnt = 0;
	public string _skillType = string.Empty;
	/// <summary>
	/// Records why a row's upgrade button is refused; OnClickErrorMsg turns it into a popup, and
	/// None and End show nothing.
	/// </summary>
	enum ERROR_TYPE
	{
		None = 0,
		MaxSkillLv,
		UnitLv,
		SkillBook,
		Cost,
		End
	}
	/// <summary>
	/// Highest skill level reachable at unit level 60, set in InitSkill; SetSkill uses it to tell a
	/// skill at its absolute cap from one capped by the unit's current level.
	/// </summary>
	int maxSkillLv = 0;
	public override void InitData()
	{
		Init ();
		base.InitData();
	}

	void Init()
	{
		UdItem ud;
		if (DataManager.instance.UdItemInfo.TryGetValue((long)Global.SKILLBOOK, out ud))
		{
			_skillBookCnt = ud.itemCount;
		}
		// N0 adds group separators, so a count of 1234 shows as x1,234 where the culture groups
		// with commas.
		_labelSkillBook.text = string.Format ("x{0}", _skillBookCnt.ToString ("N0"));
		InitSkill ();
	}

	void InitSkill()
	{
		// Indexed directly, so _unitSeq must name a unit present in UdUnitInfo.
		UdUnit ud = DataManager.instance.UdUnitInfo[_unitSeq];
		GdUnit gd = DataManager.instance.GdUnitInfo [ud.unitId];
		// Both arrays are indexed by category value minus one, so the category values start at 1.
		int[] gdSkill = gd.GetSkillId ();
		int[] udSkill = ud.GetSkillLv();
		// Cap for the unit's current level; each row's Lv.x/y shows this as y.
		int skillMaxLv = GdUnitSkillCost.MaxSkillLevel (ud.unitLevel);
		EvriViaSkill gameSkill = null;
		maxSkillLv = GdUnitSkillCost.MaxSkillLevel(60);
		// SetSkill hides the row when no skill is found here or the skill has id 0.
		Global.skillTriggerData.TryGetValue (gdSkill[(int)G_SKILL_CATEGORY.PASSIVE_SKILL-1], out gameSkill);
		// Rows are filled in a fixed order: _parentSkill[0] passive, [1] active 2, [2] active 1,
		// [3] passive 2.
		SetSkill (_parentSkill [0], (int)G_SKILL_CATEGORY.PASSIVE_SKILL, gameSkill, udSkill [(int)G_SKILL_CATEGORY.PASSIVE_SKILL-1], skillMaxLv, ud.unitGrade, 0);		
	

		Global.skillTriggerData.TryGetValue(gdSkill[(int)G_SKILL_CATEGORY.ACTIVE_SKILL2 - 1], out gameSkill);
		SetSkill(_parentSkill[1], (int)G_SKILL_CATEGORY.ACTIVE_SKILL2, gameSkill, udSkill[(int)G_SKILL_CATEGORY.ACTIVE_SKILL2 - 1],
			skillMaxLv, ud.unitGrade, Global.SKILL_OPEN_UNIT_GRADE[0]);
		Global.skillTriggerData.TryGetValue(gdSkill[(int)G_SKILL_CATEGORY.ACTIVE_SKILL1 - 1], out gameSkill);
		SetSkill(_parentSkill[2], (int)G_SKILL_CATEGORY.ACTIVE_SKILL1, gameSkill, udSkill[(int)G_SKILL_CATEGORY.ACTIVE_SKILL1 - 1],
			skillMaxLv, ud.unitGrade, Global.SKILL_OPEN_UNIT_GRADE[1]);

		Global.skillTriggerData.TryGetValue(gdSkill[(int)G_SKILL_CATEGORY.PASSIVE_SKILL2 - 1], out gameSkill);
		SetSkill(_parentSkill[3], (int)G_SKILL_CATEGORY.PASSIVE_SKILL2, gameSkill, udSkill[(int)G_SKILL_CATEGORY.PASSIVE_SKILL2 - 1],
			skillMaxLv, ud.unitGrade, Global.SKILL_OPEN_UNIT_GRADE[2]);


		// Runs after every row's active state is set, so the layout reflects only the rows that
		// are shown.
		grid.repositionNow = true;
		grid.Reposition ();
	}

	void SetSkill(Transform parent, int skillType, EvriViaSkill skill, int skillLv, int skillMaxLv, int unitGrade, int openGrade)
	{
		if (skill == null || skill.id == 0) {
			parent.gameObject.SetActive (false);
			return;
		}
		parent.gameObject.SetActive (true);
		
		Transform trans = null, go = null;
		UISprite bg = null;
		UI2DSprite icon = null;
		UILabel label = null;
		bool isCanUpgrade = true;
		bool isCheck = false;
		bool isMax = false;
		string skillLvString = string.Empty;
		// Cost row for the current level, i.e. the price of going from skillLv to skillLv + 1.
		GdUnitSkillCost gdCost = DataManager.instance.GdUnitSkillCostInfo [skillLv];
		ERROR_TYPE errorType = ERROR_TYPE.None;
		trans = parent.FindChild ("Sprite_FrameIcon");
		icon = trans.GetComponent<UI2DSprite> ();
		icon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill (skill.iconName);

		trans = parent.FindChild ("Label_SkillName");
		label = trans.GetComponent<UILabel> ();
		label.text = skill.GetName ();
		trans = parent.FindChild ("Label_Info");
		label = trans.GetComponent<UILabel> ();
		label.text = skill.GetSkillExplanation (skillLv);
		trans = parent.FindChild ("Label_SkillLv");
		// The level, price and button children are optional and checked for null; icon, name and
		// info are required.
		if (trans != null) {
			label = trans.GetComponent<UILabel> ();
			skillLvString = string.Format ("Lv.{0}/{1}", skillLv, skillMaxLv);
			// Example: skillLv 10 and skillMaxLv 10 show Max in red; the error is MaxSkillLv if
			// maxSkillLv is also 10, otherwise UnitLv, since a higher unit level would raise the
			// cap.
			if (skillLv >= skillMaxLv) {
				isMax = true;
				isCanUpgrade = false;
				skillLvString = "Max";
				errorType = maxSkillLv == skillMaxLv ? ERROR_TYPE.MaxSkillLv : ERROR_TYPE.UnitLv;
			}
			label.text = skillLvString;
			label.color = isCanUpgrade ? Color.white : Color.red;
		}
		trans = parent.FindChild ("Sprite_ItemPrice1/Label_ItemPrice1");
		go = parent.FindChild ("Sprite_ItemPrice1");
		// Checks run in the order level, books, gold, and errorType keeps the last one that
		// failed.
		if (trans != null) {
			go.gameObject.SetActive(!isMax);
			label = trans.GetComponent<UILabel> ();
			label.text = string.Format("x{0}", gdCost.needSkillBook);
			isCheck = _skillBookCnt >= gdCost.needSkillBook;
			label.color = isCheck ? Color.white : Color.red;
			if(!isCheck) 
			{
				isCanUpgrade = false;
				errorType = ERROR_TYPE.SkillBook;
			}
		}
		trans = parent.FindChild ("Sprite_ItemPrice2/Label_ItemPrice2");
		go = parent.FindChild("Sprite_ItemPrice2");
		if (trans != null) {
			go.gameObject.SetActive(!isMax);
			label = trans.GetComponent<UILabel> ();
			int cost = gdCost.GetNeedGold(skillType);
			label.text = cost.ToString("N0");
			isCheck = DataManager.instance.UdUserInfo.userGold >= cost;
			label.color = isCheck ? Color.white : Color.red;
			if(!isCheck) 
			{
				isCanUpgrade = false;
				errorType = ERROR_TYPE.Cost;
			}
		}
		trans = parent.FindChild ("Obj_ButtonUpgrade");
		if (trans != null) {
			// Copied into locals so the click delegate keeps this row's id and level.
			int skillId = skill.id;
			int skillLV = skillLv;
			UIButton ub = trans.GetComponent<UIButton> ();
			// Button state is reset because InitData can run again on the same rows.
			ub.enabled = true;
			ub.state = UIButtonColor.State.Normal;
			bg = trans.FindChild ("Sprite_Button").GetComponent<UISprite>();
			label = trans.FindChild ("Label_Upgrade").GetComponent<UILabel> ();
			if (isCanUpgrade) {
				// Assigning onClick replaces any earlier handler, so repeated init does not stack
				// handlers.
				UIEventListener.Get (trans.gameObject).onClick = delegate(GameObject obj) {
					OnClickSkillUp(skillType, skillId, skillLV);
				};
				bg.spriteName = "Btn_receive_reward_b";
				ub.normalSprite = bg.spriteName;
				label.color = Color.white;
			} else {
				UIEventListener.Get (trans.gameObject).onClick = delegate(GameObject obj) {
					OnClickErrorMsg(errorType);
				};
				bg.spriteName = "Bg_reward";
				ub.normalSprite = bg.spriteName;
				label.color = Color.gray;
			}
		}
	}

	void OnClickErrorMsg(ERROR_TYPE type)
	{
		switch (type) {
		case ERROR_TYPE.MaxSkillLv:
			EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("1034"));
			break;
		case ERROR_TYPE.Cost:
			EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("error_code_1006"));
			break;
		case ERROR_TYPE.SkillBook:
			EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("1011"));
			break;
		case ERROR_TYPE.UnitLv:
			EvriViaUIManager.Inst.ShowPopup (LocalizationManager.GT_Etc ("unit_skilllvup_error"));
			break;
		}		
	}
	void OnClickSkillUp(int skillType, int skillId, int skillLv)
	{
		SoundManager.PlaySFX ("Snd_UI_Button_Click");
		// Hands the unit, category, skill id and current level to the HeroSkill UI, which opens
		// the confirmation popup.
		EvriViaUIManager.Inst.GetUI<EvriViaUnitSkill> (EvriViaUIManager.Kind.HeroSkill).SkillPopup (_unitSeq, skillType, skillId, skillLv);
	}
}
