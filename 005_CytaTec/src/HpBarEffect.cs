/*
 * Draws a lagging damage bar and a fading edge marker for a health bar. Update eases this object's
 * own sprite fill down toward hpBarSpr's fill and snaps it up on heals. It also moves effectSprite
 * to the fill edge and flashes it each time the edge shifts.
 */
using UnityEngine;


//-------------------------------------
// 체력바 이펙트
public class HpBarEffect : MonoBehaviour
{
  //-------------------------------------
  // Public member
  public UISprite   hpBarSpr;
  public UIWidget   effectSprite;
  public float      effSpeed = 10.0f;

  //-------------------------------------
  // Private member
  float   effectOriginalPosX;
  UISprite thisHpBarSpr;
  TweenAlpha _effectTween; 

  //-------------------------------------
  // Event cycle
  void Start () 
  {
    if (effectSprite != null) {
      effectSprite.alpha = 0.0f;
      // Moves the marker to the bar's left edge: with pivot x 0.5 and width 200 it shifts 100
      // units left. That x becomes the full-health reference.
      effectSprite.cachedTransform.position = hpBarSpr.cachedTransform.position;      
      Vector3 pos = effectSprite.cachedTransform.localPosition;      
      pos.x -= (hpBarSpr.width * hpBarSpr.pivotOffset.x);
      effectSprite.cachedTransform.localPosition = pos;
      
      effectOriginalPosX = pos.x;
    } 

    thisHpBarSpr = this.gameObject.GetComponent<UISprite>();
  }
	
	void Update () 
  {    
    if (thisHpBarSpr != null) {
      float checkValue = 0.01f;
      
      if (hpBarSpr.fillAmount < thisHpBarSpr.fillAmount + checkValue) {
        if (thisHpBarSpr.fillAmount - hpBarSpr.fillAmount + checkValue > 0.001f) {
          // The fill drops by an amount proportional to the gap plus 0.01. With fills 0.8 and 0.5,
          // effSpeed 10 and a 0.016 s frame, it drops by 0.31×0.16 ≈ 0.05 and settles about 0.01
          // below hpBarSpr.
          thisHpBarSpr.fillAmount -= (Time.deltaTime * (thisHpBarSpr.fillAmount - hpBarSpr.fillAmount + checkValue) * effSpeed);
        }
      } else
      if (hpBarSpr.fillAmount > thisHpBarSpr.fillAmount + checkValue) {
        thisHpBarSpr.fillAmount = hpBarSpr.fillAmount - checkValue;
      }
    }
    
    if (effectSprite != null) {
      if (hpBarSpr.fillAmount <= 0.98f) {
        Vector3 pos = effectSprite.cachedTransform.localPosition;
        // Edge x = reference + width×(1−fill), so width 200 at fill 0.7 gives +60. Moves under 1
        // unit are ignored, so the flash restarts only on real changes.
        float newPos = effectOriginalPosX + (hpBarSpr.width * (1.0f - hpBarSpr.fillAmount));

        if (Mathf.Abs(pos.x - newPos) >= 1.0f) {
          pos.x = newPos;
          effectSprite.cachedTransform.localPosition = pos;

          _effectTween = TweenAlpha.Begin(effectSprite.cachedGameObject, 1.25f, 0.0f);
          _effectTween.from = 1.0f;
          _effectTween.ignoreTimeScale = true;
          _effectTween.enabled = true;
        }        
      } else {
        // Above 0.98 fill the marker stays hidden and any running fade is dropped.
        effectSprite.alpha = 0;

        if (_effectTween != null) {
          _effectTween.enabled = false;
          _effectTween = null;
        }
      }
    }    
  }
}
