/*
 * Fills the before and after skill panels of the details view, showing each side's skill names,
 * icons and explain popups. Init reads fromSeq and toSeq from detailsView and hides any side whose
 * sequence is zero. For each side it shows, it asks _GetSkills and _GetSkillLv for four-entry
 * arrays built in the same slot order, so index i of both arrays describes the same skill.
 */
using UnityEngine;

/// <summary>
/// 카드 융합창에서 스킬 아이콘을 보여줄 때 쓰는 스크립트
/// </summary>
public class EvriViaPartyManagementUIDetailsSkillInfo : MonoBehaviour
{
	/// <summary>
	/// Supplies fromSeq and toSeq, and Init reads both on every call; a value of zero means that
	/// side has no unit.
	/// </summary>
	public EvriViaPartyManagementUIDetails detailsView;

	/// <summary>
	/// The four name and sprite arrays and the two explain arrays are indexed by display slot 0 to
	/// 3. Each needs at least four entries, because Init writes every index of the four-element
	/// skill arrays.
	/// </summary>
	public UI2DSprite[] fromSkillSprites = null;
	public UILabel[] fromSkillNames = null;
	public UI2DSprite[] toSkillSprites = null;
	public UILabel[] toSkillNames = null;
	public EvriViaUISkillExplainPopUpHandler[] fromSkillExplains = null;
	public EvriViaUISkillExplainPopUpHandler[] toSkillExplains = null;
	public GameObject objSwitchBeforeInfo = null;
	public GameObject objSwitchAfterInfo = null;
	public GameObject imgArrow = null;

	public void Init()
	{
		long fromId = detailsView.fromSeq;
		long toId = detailsView.toSeq;

		// The before panel is hidden when fromId is zero, and its contents are left untouched.
		objSwitchBeforeInfo.SetActive(fromId != 0);
		if (fromId != 0)
		{
			EvriViaSkill[] fromSkills = _GetSkills(fromId);
			// The levels come back in the same reordered slot order as the skills, so
			// fromSkillLvs[i] is the level of fromSkills[i].
			int[] fromSkillLvs = _GetSkillLv(fromId);
			for (int i = 0; i < fromSkills.Length; ++i)
			{
				EvriViaSkill skill = fromSkills[i];
				if (skill != null)
				{
					fromSkillNames[i].text = skill.GetName();
					fromSkillSprites[i].sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(skill.iconName);
					fromSkillExplains[i].Set(skill.id, fromSkillLvs[i]);
				}
				else
				{
					// A slot whose skill id is not in Global.skillTriggerData shows "?", the atlas
					// lookup for a null icon, and an explain popup set to id 0 at level 1.
					fromSkillNames[i].text = "?";
					fromSkillSprites[i].sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(null);
					fromSkillExplains[i].Set(0, 1);
				}
			}
		}

		objSwitchAfterInfo.SetActive(toId != 0);
		// 이전 스킬과 이후 스킬 중, 이후 스킬이 있으면 화살표가 표시됩니다.
		imgArrow.SetActive(toId != 0);
        if (toId != 0)
		{
			EvriViaSkill[] toSkills = _GetSkills(toId);
			int[] toSkillLvs = _GetSkillLv(toId);
			for (int i = 0; i < toSkills.Length; ++i)
			{
				EvriViaSkill skill = toSkills[i];
				if (skill != null)
				{
					toSkillNames[i].text = skill.GetName();
					toSkillSprites[i].sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(skill.iconName);
					toSkillExplains[i].Set(skill.id, toSkillLvs[i]);
				}
				else
				{
					toSkillNames[i].text = "?";
					toSkillSprites[i].sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(null);
					toSkillExplains[i].Set(0, 1);
				}
			}
		}
	}

	/// <summary>
	/// 해당 유닛의 스킬 데이터들을 받아오는 함수입니다.
	/// </summary>
	/// <param name="unitSeq"></param>
	/// <returns></returns>
	private EvriViaSkill[] _GetSkills(long unitSeq)
	{
		// Always four entries long; any id that is not found leaves its entry null, and Init
		// renders that entry as "?".
		EvriViaSkill[] skills = new EvriViaSkill[4];

		UdUnit unit = DataManager.instance.GetUdUnit(unitSeq);
		int skill01Id, skill02Id, skill03Id, skill04Id;
		// An evolved unit (evolutionId not zero) takes its skill ids from its evolution data, not
		// from its base unit data.
		if (unit.evolutionId != 0)
		{
			GdUnitEvolution unitEvo = unit.gdUnitEvolution;
			skill01Id = unitEvo.skill01Id;
			skill02Id = unitEvo.skill02Id;
			skill03Id = unitEvo.skill03Id;
			skill04Id = unitEvo.skill04Id;
		}
		else
		{
			GdUnit gdUnit = unit.gdUnit;
			skill01Id = gdUnit.skill01Id;
			skill02Id = gdUnit.skill02Id;
			skill03Id = gdUnit.skill03Id;
			skill04Id = gdUnit.skill04Id;
		}

		// Display order is skill02, skill03, skill01, skill04. TryGetValue sets the out slot to
		// null on a miss. _GetSkillLv uses the same order and must stay in step with it.
		Global.skillTriggerData.TryGetValue(skill02Id, out skills[0]);
		Global.skillTriggerData.TryGetValue(skill03Id, out skills[1]);
		Global.skillTriggerData.TryGetValue(skill01Id, out skills[2]);
		Global.skillTriggerData.TryGetValue(skill04Id, out skills[3]);

		return skills;
	}

	/// <summary>
	/// 해당 유닛의 스킬 레벨들을 받아오는 함수입니다.
	/// </summary>
	/// <param name="unitSeq"></param>
	/// <returns></returns>
	private int[] _GetSkillLv(long unitSeq)
	{
		UdUnit unit = DataManager.instance.GetUdUnit(unitSeq);
		// Every level starts at 1 and stays there when the returned unit has unitSeq zero.
		int[] skillLvs = new int[4] { 1, 1, 1, 1 };
		if (unit.unitSeq != 0)
		{
			skillLvs[0] = unit.skill02Lv;
			skillLvs[1] = unit.skill03Lv;
			skillLvs[2] = unit.skill01Lv;
			skillLvs[3] = unit.skill04Lv;
		}

		return skillLvs;
	}
}
