/*
 * Shows one hero's level, grade, frame, emblem and face on the battle result screen, then animates
 * its experience bar and a "+N" label from the previous experience to the new total. Set fills the
 * widgets and builds a tween chain: one fill-and-reset pair for each level gained, then a final
 * partial fill. StartExpTween plays that chain and, at the same time, counts the label up. Set
 * calls StartExpTween itself unless isLongImg is true, in which case the caller must start it
 * later. One static progress-bar sound is shared by every instance and is stopped when a chain
 * completes or is torn down.
 */
using System;
using UnityEngine;

public class EvriViaBattleUIResultHeroEXPIcon : MonoBehaviour
{
  public UILabel levelLabel;
  public UISprite gradeSprite;
  public UISprite frameSprite;
  public UISprite emblemSprite;
  public UI2DSprite heroFaceSprite;
  public UISprite expBar;
  public UILabel expTitleLabel;
  public UILabel expLabel;
  public GameObject levelUpSprite;
  public UISprite spriteElement;
  public Action onComplete;
  /// <summary>
  /// Static, so every icon shares one looping sound. It is started only for long-image icons and is
  /// cleared by OnComplete.
  /// </summary>
  private static AudioSource ProgressBarSfx;
  private AbstractGoTween _expLabelTween;
  private AbstractGoTween _expBarTween;
  /// <summary>
  /// Seconds the bar and label wait before animating; the looping sound also uses it as its start
  /// delay.
  /// </summary>
  private float delayTime = 0.5f;
  private long addExp;
  /// <summary>
  /// Running total of bar tween time, built up by Set and used as the label count's duration so the
  /// bar and label finish together.
  /// </summary>
  private float totalTweenTime;
  private GoTweenChain tweenChain;
  private bool _isLongImg;

  /// <summary>
  /// Removes pending tweens so they stop touching this object's widgets. A bar chain that is still
  /// running first stops the shared sound through OnComplete.
  /// </summary>
  public void OnDestroy()
  {
    if (this._expLabelTween != null)
    {
      Go.removeTween(this._expLabelTween);
      this._expLabelTween = (AbstractGoTween) null;
    }
    if (this._expBarTween == null)
      return;
    if (this._expBarTween.state == GoTweenState.Running)
      this.OnComplete(this._expBarTween);
    Go.removeTween(this._expBarTween);
    this._expBarTween = (AbstractGoTween) null;
  }

  /// <summary>
  /// Returns with nothing shown when the controller is missing or the unit id is 0. unitLevel -
  /// levelUp must be at least 1, because that value minus one indexes the level table.
  /// </summary>
  public void Set(UdUnitLevelUp udUnitLevelUp, bool isLongImg = false)
  {
    if ((UnityEngine.Object) EvriViaController.sharedInstance == (UnityEngine.Object) null)
      return;
    this._isLongImg = isLongImg;
    UdUnit udUnit = DataManager.instance.GetUdUnit(udUnitLevelUp.unitSeq);
    if (udUnit.unitId == 0)
      return;
    if (!isLongImg)
      ((UnityEngine.Object) this).name = string.Format("HeroEXP_Icon({0:000})", (object) udUnit.unitId);
    float num1 = 2f;
    int unitGrade = udUnit.unitGrade;
    long unitExp = udUnitLevelUp.unitExp;
    long unitPrevExp = udUnitLevelUp.unitPrevExp;
    int unitLevel = udUnitLevelUp.unitLevel;
    int levelUp = udUnitLevelUp.levelUp;
    // Entry startLevel - 1 gives the cumulative experience where the starting level begins (num4),
    // and entry startLevel gives where it ends (needExpSum).
    GdUnitLevelExp gdUnitLevelExp1 = DataManager.instance.GdUnitLevelExpInfo[unitLevel - levelUp - 1];
    long num4 = gdUnitLevelExp1.needExpSum;
    GdUnitLevelExp gdUnitLevelExp2 = DataManager.instance.GdUnitLevelExpInfo[unitLevel - levelUp];
    long needExpSum = gdUnitLevelExp2.needExpSum;
    long num5;
    // Replacing a zero upper sum with 1 keeps the fill ratio below from dividing by zero: lower 0
    // and upper 0 gives a divisor of 1.
    if (needExpSum == 0L)
    {
      num5 = 1L;
      needExpSum = 1L;
    }
    else
      num5 = needExpSum;
    // Shows the level before the gains; the tween callbacks raise it one level at a time.
    this.levelLabel.text = string.Format("Lv.{0}", (object) (unitLevel - levelUp));
    this.gradeSprite.spriteName = string.Format("Img_grade_star_{0:00}", (object) unitGrade);
    this.frameSprite.spriteName = string.Format("Ui_Nb_HeroFrame_{0:00}", (object) udUnit.GetElementType());
    if (isLongImg)
    {
      this.heroFaceSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasBattleResult(string.Format("HeroCut_Result_{0:00000}", (object) udUnit.unitId));
      this.emblemSprite.spriteName = string.Format("Ui_Nb_Hero_Attri_{0:00}_L", (object) udUnit.GetClassType());
    }
    else
    {
      this.emblemSprite.spriteName = string.Format("Ui_Nb_Hero_Attri_{0:00}", (object) udUnit.GetClassType());
      this.heroFaceSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(udUnit.GetIconName());
      this.emblemSprite.color = GlobalFunc.GetInstance().GetElementColor((CytaTec.ElementType) udUnit.GetElementType());
    }
    this.levelUpSprite.SetActive(false);
    this.spriteElement.spriteName = string.Format("Ui_Nb_Elemental_{0:00}", (object) udUnit.elementType);
    // Tears down any chain from an earlier Set so two chains never drive the same bar.
    if (this._expBarTween != null)
    {
      if (this._expBarTween.state == GoTweenState.Running)
        this.OnComplete(this._expBarTween);
      Go.removeTween(this._expBarTween);
      this._expBarTween = (AbstractGoTween) null;
    }
    // Example: lower 100, upper 300 and previous experience 200 give a starting fill of 0.5.
    this.expBar.fillAmount = (float) (unitPrevExp - num4) / (float) (num5 - num4);
    this.tweenChain = (GoTweenChain) null;
    if (levelUp > 0)
    {
      // The 2 seconds in num1 are split evenly across the gained levels, so levelUp 2 gives 1
      // second per full bar.
      float num6 = num1 / (float) levelUp;
      this.tweenChain = new GoTweenChain();
      this.tweenChain.append((AbstractGoTween) new GoTween((object) this.expBar, this.delayTime, new GoTweenConfig(), (System.Action<AbstractGoTween>) null));
      // index runs from -levelUp to -1, so nextLevel goes from the starting level plus one up to
      // unitLevel.
      for (int index = -levelUp; index < 0; ++index)
      {
        int nextLevel = unitLevel + index + 1;
        // The first fill covers only the part of the bar that is still empty, scaled by the
        // per-level time, with a 0.1 s minimum. Fill 0.5 at 1 s per level gives 0.5 s.
        float t = index == -levelUp ? Mathf.Max(0.1f, (float) (1.0 - (double) this.expBar.fillAmount) * num6) : num6;
        this.totalTweenTime += t + 0.05f;
        this.tweenChain.append((AbstractGoTween) new GoTween((object) this.expBar, t, new GoTweenConfig().floatProp("fillAmount", 1f), (System.Action<AbstractGoTween>) null));
        // A 0.05 s drop to empty marks each level-up. Its callback sets the new level text and
        // shows the level-up sprite, which stays hidden for long-image icons.
        this.tweenChain.append((AbstractGoTween) new GoTween((object) this.expBar, 0.05f, new GoTweenConfig().floatProp("fillAmount", 0.0f).onComplete((System.Action<AbstractGoTween>) (tween =>
        {
          this.levelLabel.text = string.Format("Lv.{0}", (object) nextLevel);
          if (isLongImg)
            this.levelUpSprite.SetActive(false);
          if (this.levelUpSprite.activeSelf)
            return;
          this.levelUpSprite.SetActive(true);
        })), (System.Action<AbstractGoTween>) null));
        // Moves the bounds up one level: the old upper sum becomes the lower sum, and the next
        // level's needExp is added. The loop stops early when a level adds no experience.
        num4 = needExpSum;
        needExpSum += DataManager.instance.GdUnitLevelExpInfo[nextLevel].needExp;
        if (needExpSum == num4)
          break;
      }
      // Final partial fill into the current level, with a duration proportional to the fraction
      // reached. Lower 300, upper 700 and experience 400 give fill 0.25 over 0.5 s. This is
      // skipped when the loop broke on a zero step.
      if (num4 < needExpSum)
      {
        float num7 = (float) ((double) (unitExp - num4) / (double) (needExpSum - num4));
        float t = num7 * num1;
        this.tweenChain.append((AbstractGoTween) new GoTween((object) this.expBar, t, new GoTweenConfig().floatProp("fillAmount", num7), (System.Action<AbstractGoTween>) null));
        this.totalTweenTime += t;
      }
      this._expBarTween = (AbstractGoTween) this.tweenChain;
    }
    else if (unitExp - unitPrevExp > 0L)
    {
      float num6 = (float) ((double) (unitExp - num4) / (double) (needExpSum - num4));
      float t = (float) (1.0 - ((double) num6 - (double) this.expBar.fillAmount)) * num1;
      this.tweenChain = new GoTweenChain();
      this.tweenChain.append((AbstractGoTween) new GoTween((object) this.expBar, this.delayTime, new GoTweenConfig(), (System.Action<AbstractGoTween>) null));
      this.tweenChain.append((AbstractGoTween) new GoTween((object) this.expBar, t, new GoTweenConfig().floatProp("fillAmount", num6), (System.Action<AbstractGoTween>) null));
      this.totalTweenTime += t;
      this._expBarTween = (AbstractGoTween) this.tweenChain;
    }
    // addExp is the value the label counts to. With no gain and no level-up, tweenChain stays
    // null.
    this.expLabel.text = "+0";
    this.addExp = unitExp - unitPrevExp;
    if (isLongImg)
      return;
    this.StartExpTween();
  }

  /// <summary>
  /// Stops and clears the shared sound if one is playing. It runs as the chain's completion handler
  /// and whenever a running chain is torn down.
  /// </summary>
  private void OnComplete(AbstractGoTween obj)
  {
    if (!((UnityEngine.Object) EvriViaBattleUIResultHeroEXPIcon.ProgressBarSfx != (UnityEngine.Object) null))
      return;
    SoundManager.StopSFXObject(EvriViaBattleUIResultHeroEXPIcon.ProgressBarSfx);
    EvriViaBattleUIResultHeroEXPIcon.ProgressBarSfx = (AudioSource) null;
  }

  /// <summary>
  /// With no chain, this only reports completion through onComplete.
  /// </summary>
  public void StartExpTween()
  {
    if (this.tweenChain == null)
    {
      if (this.onComplete == null)
        return;
      this.onComplete();
    }
    else
    {
      // Only long-image icons start the looping sound, and only when none is already playing, so
      // several icons share one sound.
      if (this._isLongImg && (UnityEngine.Object) EvriViaBattleUIResultHeroEXPIcon.ProgressBarSfx == (UnityEngine.Object) null)
        EvriViaBattleUIResultHeroEXPIcon.ProgressBarSfx = SoundManager.PlaySFX("Snd_SE_Progress_Bar", true, this.delayTime, float.MaxValue, float.MaxValue, new Vector3(), (SoundManager.SongCallBack) null, SoundDuckingSetting.DoNotDuck, 0.0f, 1f);
      this.tweenChain.setOnCompleteHandler(new System.Action<AbstractGoTween>(this.OnComplete));
      this.tweenChain.play();
      if (this._expLabelTween != null)
      {
        Go.removeTween(this._expLabelTween);
        this._expLabelTween = (AbstractGoTween) null;
      }
      if (this.addExp > 0L)
      {
        this.expLabel.text = "+0";
        // Counts the label from 0 to addExp over the bar's total time, after the same delay.
        // onComplete fires when the count ends.
        this._expLabelTween = Go.to((object) this.expLabel, this.totalTweenTime, new GoTweenConfig().setDelay(this.delayTime).stringIntProp("text", (int) this.addExp, true, false, false, true).onComplete((System.Action<AbstractGoTween>) (abs =>
        {
          if (this.onComplete == null)
            return;
          this.onComplete();
        })));
        if (!((UnityEngine.Object) this.expTitleLabel != (UnityEngine.Object) null))
          return;
        this.expTitleLabel.cachedGameObject.SetActive(true);
      }
      else
      {
        if ((UnityEngine.Object) this.expTitleLabel != (UnityEngine.Object) null)
          this.expTitleLabel.cachedGameObject.SetActive(false);
        this.expLabel.cachedGameObject.SetActive(false);
      }
    }
  }
}
