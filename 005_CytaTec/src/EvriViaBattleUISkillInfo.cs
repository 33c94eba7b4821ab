/*
 * Runs the battle skill timeline. Each new skill spawns an icon that slides from timelineStart to
 * timelineEnd over its cool time, then opens a skill card and fades out. Cards take up to four
 * fixed slots arranged in two columns of two. Icons and cards report back through HideSkillIcon
 * and HideSkillView so their entries are released.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvriViaBattleUISkillInfo : MonoBehaviour
{
  public Transform timelineStart;
  public Transform timelineEnd;
  public EvriViaBattleUISkillIcon skillIconPrefab;
  public EvriViaBattleUISkillView skillViewPrefab;
  /// <summary>
  /// Icons still alive on the timeline; when it becomes empty, the depth counter resets.
  /// </summary>
  private HashSet<EvriViaBattleUISkillIcon> _skillIcons = new HashSet<EvriViaBattleUISkillIcon>();
  /// <summary>
  /// Four card positions; a null entry means the slot is free.
  /// </summary>
  private EvriViaBattleUISkillView[] _skillViewSlots = new EvriViaBattleUISkillView[4];
  /// <summary>
  /// Raised once per new icon so later icons draw above earlier ones. It returns to 0 only when
  /// every icon has been removed.
  /// </summary>
  private int _skillIconDepthMultiplier;

  public void Awake()
  {
    // Hides the template objects so only their clones are visible.
    if ((UnityEngine.Object) this.skillIconPrefab != (UnityEngine.Object) null)
      this.skillIconPrefab.gameObject.SetActive(false);
    if (!((UnityEngine.Object) this.skillViewPrefab != (UnityEngine.Object) null))
      return;
    this.skillViewPrefab.gameObject.SetActive(false);
  }

  /// <summary>
  /// Adds an icon at the timeline's start that slides to its end over coolTime, then opens its card and goes.
  /// </summary>
  public void NewSkill(string skillIcon, string skillName, string skillText, float coolTime)
  {
    EvriViaBattleUISkillIcon icon = NGUITools.AddChild(this.gameObject, this.skillIconPrefab.gameObject).GetComponent<EvriViaBattleUISkillIcon>();
    icon.battleSkillInfo = this;
    this._skillIcons.Add(icon);
    // The nth icon added since the set last emptied draws n - 1 above the template depth.
    icon.iconSprite.depth += this._skillIconDepthMultiplier++;
    icon.transform.localPosition = this.timelineStart.localPosition;
    icon.Show(skillIcon, skillName, skillText, coolTime);
    // On arrival the icon first opens its card, then removes itself from the set and fades.
    TweenPosition.Begin(icon.gameObject, coolTime, this.timelineEnd.localPosition).SetOnFinished((EventDelegate.Callback) (() => { icon.RequestShowSkillView(); icon.Hide(); }));
  }

  public void HideSkillIcon(EvriViaBattleUISkillIcon icon)
  {
    // Ignores icons that were already removed, so a second Hide call does nothing.
    if (!((UnityEngine.Object) icon != (UnityEngine.Object) null) || !this._skillIcons.Contains(icon))
      return;
    this._skillIcons.Remove(icon);
    if (this._skillIcons.Count == 0)
      this._skillIconDepthMultiplier = 0;
    // Fades the icon out over 0.25 s and destroys it when the fade ends.
    TweenAlpha tweenAlpha = TweenAlpha.Begin(icon.gameObject, 0.25f, 0.0f);
    tweenAlpha.SetOnFinished((EventDelegate.Callback) (() => NGUITools.Destroy((UnityEngine.Object) icon.gameObject)));
  }

  public void ShowSkillView(EvriViaBattleUISkillIcon icon)
  {
    EvriViaBattleUISkillView component = NGUITools.AddChild(this.gameObject, this.skillViewPrefab.gameObject).GetComponent<EvriViaBattleUISkillView>();
    component.battleSkillInfo = this;
    // The first free slot takes the new card.
    for (int index = 0; index < this._skillViewSlots.Length; ++index)
    {
      if (!((UnityEngine.Object) this._skillViewSlots[index] != (UnityEngine.Object) null))
      {
        this._skillViewSlots[index] = component;
        // Offsets are measured from the template's position: odd slots move 150 down, and slots 2
        // and 3 move 280 left. Slot 3 ends up 150 down and 280 left.
        component.transform.localPosition = this.skillViewPrefab.transform.localPosition + Vector3.down * 150f * (float) (index % 2) + (index >= 2 ? Vector3.left * 280f : Vector3.zero);
        component.transform.localScale = this.skillViewPrefab.transform.localScale;
        component.Show(icon.skillIcon, icon.skillName, icon.skillText);
        break;
      }
    }
  }

  /// <summary>
  /// Frees the card's slot so a later card can reuse it; the card destroys itself.
  /// </summary>
  public void HideSkillView(EvriViaBattleUISkillView view)
  {
    if (!((UnityEngine.Object) view != (UnityEngine.Object) null))
      return;
    for (int index = 0; index < this._skillViewSlots.Length; ++index)
    {
      if ((UnityEngine.Object) this._skillViewSlots[index] == (UnityEngine.Object) view)
      {
        this._skillViewSlots[index] = (EvriViaBattleUISkillView) null;
        break;
      }
    }
  }

  public void Show()
  {
    this.gameObject.SetActive(true);
    // Fades the panel in over 0.25 s, while Hide fades it out over 1 s and then deactivates it.
    TweenAlpha.Begin(this.gameObject, 0.25f, 1f).SetOnFinished((EventDelegate.Callback) (() => { }));
  }

  public void Hide()
  {
    TweenAlpha.Begin(this.gameObject, 1f, 0.0f).SetOnFinished((EventDelegate.Callback) (() => this.gameObject.SetActive(false)));
  }

  /// <summary>
  /// Toggles every live icon and occupied card without removing any from tracking.
  /// </summary>
  private void _ShowIcons(bool show)
  {
    HashSet<EvriViaBattleUISkillIcon> array = new HashSet<EvriViaBattleUISkillIcon>((IEnumerable<EvriViaBattleUISkillIcon>) this._skillIcons);
    foreach (EvriViaBattleUISkillIcon gameBattleUiSkillIcon in array)
      gameBattleUiSkillIcon.gameObject.SetActive(show);
    for (int index = 0; index < this._skillViewSlots.Length; ++index)
    {
      if ((UnityEngine.Object) this._skillViewSlots[index] != (UnityEngine.Object) null)
        this._skillViewSlots[index].gameObject.SetActive(show);
    }
  }
}
