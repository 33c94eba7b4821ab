/*
 * Fills a confirmation popup for raising one skill by a single level. The caller sets _unitSeq,
 * _skillType, _skillId and _skillNowLv before InitData. Init then reads the cost row for the
 * current level, the unit's level cap and the skill itself, and writes the icon, question, level,
 * book cost, gold cost and type label. If the unit or the skill is not found, it logs an error and
 * leaves the labels unchanged.
 */
using UnityEngine;
public class EvriViaUnitSkill_Popup : EvriViaUI
{
	public UILabel _labelText;
	public UILabel _labelSkillType;
	public UILabel _labelSkillName;
	public UI2DSprite _spriteIcon;
	public UILabel _labelSkillLv;
	public UILabel _labelSkillBook;
	public UILabel _labelGoldCost;

	public long _unitSeq = 0;
	public int _skillType = 0;
	public int _skillId = 0;
	public int _skillNowLv = 0;
  
    public override void InitData()
    {
        base.InitData();
        Init();
    }
	public override void Hide()
	{
		base.Hide ();
		SoundManager.PlaySFX ("WindowClose");
	}
	void Init()
	{
		EvriViaSkill skill = null;
		UdUnit ud;
		ud = default(UdUnit);
		// Indexed by the current level, so it holds the cost of the next level, and it is read
		// before the unit lookup.
		GdUnitSkillCost skillCost = DataManager.instance.GdUnitSkillCostInfo [_skillNowLv];
		if (!DataManager.instance.UdUnitInfo.TryGetValue (_unitSeq, out ud)) {
			Debug.LogError ("Error!");
			return;
		}
		int skillMaxLv = GdUnitSkillCost.MaxSkillLevel (ud.unitLevel);
		if (!Global.skillTriggerData.TryGetValue (_skillId, out skill)) {
			Debug.LogError ("Error!");
			return;
		}
		_spriteIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill (skill.iconName);
		// The question names the target level: _skillNowLv 3 shows 4.
		_labelText.text = string.Format (LocalizationManager.GT_Etc ("skillupgrade_upgrade_question"), _skillNowLv + 1);
		_labelSkillName.text = skill.GetName ();
		_labelSkillLv.text = string.Format ("Lv.{0}/{1}", _skillNowLv, skillMaxLv);
		_labelSkillBook.text = skillCost.needSkillBook.ToString ("N0");
		// Gold cost depends on the skill category as well as the level.
		_labelGoldCost.text = skillCost.GetNeedGold (_skillType).ToString ("N0");
		// PASSIVE_SKILL and PASSIVE_SKILL2 count as passive here; every other type is
		// labelled active and shown in red.
		bool isPassive = _skillType == (int)G_SKILL_CATEGORY.PASSIVE_SKILL || _skillType == (int)G_SKILL_CATEGORY.PASSIVE_SKILL2;
		_labelSkillType.text = isPassive ? LocalizationManager.GT_Etc ("skill_name_passive") : LocalizationManager.GT_Etc ("skill_name_active");
		_labelSkillType.color = isPassive ? new Color (38f / 255f, 170f / 255f, 246f / 255f) : new Color (246f / 255f, 38 / 255f, 38 / 255f);
	}
}
