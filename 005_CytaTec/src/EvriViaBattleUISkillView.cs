/*
 * Skill card spawned by EvriViaBattleUISkillInfo. Show fills the icon, name and text and plays the
 * effect animation. Once that animation stops, Update calls Hide a single time. Hide ends the
 * animation, reverses every child alpha tween, frees the card's slot in the owner and destroys the
 * object one second later.
 */
using UnityEngine;

public class EvriViaBattleUISkillView : MonoBehaviour
{
  public UI2DSprite skillIconSprite;
  public UILabel skillNameLabel;
  public UILabel skillTextLabel;
  public Animation effectAnimation;
  public EvriViaBattleUISkillInfo battleSkillInfo;
  /// <summary>
  /// Guard so Update triggers Hide only once.
  /// </summary>
  private bool _end;

  public void Show(string iconName, string skillName, string skillText = "")
  {
    this.skillIconSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(iconName);
    this.skillNameLabel.text = skillName;
    this.skillTextLabel.text = skillText;
    this.effectAnimation.Play();
    this.gameObject.SetActive(true);
  }

  public void Hide()
  {
    if (this.effectAnimation.isPlaying)
    {
      this.effectAnimation.Stop();
      // Moves the clip's state to its end rather than leaving it mid-way.
      this.effectAnimation[this.effectAnimation.clip.name].normalizedTime = 1f;
    }
    foreach (TweenAlpha componentsInChild in this.GetComponentsInChildren<TweenAlpha>())
    {
      // Each tween's end becomes its current value, so reversing fades from where it is now back
      // to its start value.
      componentsInChild.SetEndToCurrentValue();
      componentsInChild.ignoreTimeScale = false;
      componentsInChild.style = UITweener.Style.Once;
      componentsInChild.PlayReverse();
    }
    if ((UnityEngine.Object) this.battleSkillInfo != (UnityEngine.Object) null)
      this.battleSkillInfo.HideSkillView(this);
    // The one-second delay gives the reversed fades time to play.
    UnityEngine.Object.Destroy((UnityEngine.Object) this.gameObject, 1f);
  }

  public void Update()
  {
    if (this.effectAnimation.isPlaying || this._end)
      return;
    this._end = true;
    this.Hide();
  }
}
