/*
 * One skill icon on the battle timeline. Show loads its sprite and stores the skill text so the
 * owning EvriViaBattleUISkillInfo can later open a card from it. Hide and RequestShowSkillView
 * forward to that owner and do nothing without one.
 */
using UnityEngine;

public class EvriViaBattleUISkillIcon : MonoBehaviour
{
  public UI2DSprite iconSprite;
  public string skillIcon;
  public string skillName;
  public string skillText;
  public float coolTime;
  /// <summary>
  /// Set by the owner when it spawns the icon.
  /// </summary>
  public EvriViaBattleUISkillInfo battleSkillInfo;

  public void Show(string skillIcon, string skillName, string skillText, float coolTime)
  {
    this.iconSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(skillIcon);
    this.skillIcon = skillIcon;
    this.skillName = skillName;
    this.skillText = skillText;
    this.coolTime = coolTime;
    this.gameObject.SetActive(true);
  }

  public void Hide()
  {
    if (!((UnityEngine.Object) this.battleSkillInfo != (UnityEngine.Object) null))
      return;
    this.battleSkillInfo.HideSkillIcon(this);
  }

  public void RequestShowSkillView()
  {
    if (!((UnityEngine.Object) this.battleSkillInfo != (UnityEngine.Object) null))
      return;
    this.battleSkillInfo.ShowSkillView(this);
  }
}
