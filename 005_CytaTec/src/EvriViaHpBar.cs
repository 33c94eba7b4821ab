/*
 * Drives a health bar made of stacked UI sprites: assigning value clamps it to 0..1 and spreads it
 * over count bars, filling the front sprite with the current bar's share and recolouring the front
 * and behind sprites from colors as bars empty. Each frame, Update drains the trailing sprite
 * toward the front fill and moves a flash sprite to the front's fill edge, where it fades out.
 * Setup runs once, from Start or from the first value assignment, whichever comes first.
 */
using UnityEngine;

public class EvriViaHpBar : MonoBehaviour
{
    public UISprite		spriteFront;
    public UISprite		spriteAfter;
    public UISprite		spriteBehind;
	public UISprite		effectSprite;
	
    public Color[]		colors;
    public int			count = 1;

	public UILabel		hpBarCount;
	
    public float		effectSpeed = 10f;

    /// <summary>
    /// Bar shown in front, counted from the top: 0 when full, rising as value drops.
    /// </summary>
    private int			_currentIndex;
	/// <summary>
	/// Local x of the flash when the front is full; Update offsets from here.
	/// </summary>
	private float		_effectOriginalPosX;
	private TweenAlpha	_effectTween;
    private bool		_init;
    private float		_value;

    public float value
    {
        get
        {
            return _value;
        }
        set
        {
            _value = Mathf.Clamp01(value);
            _SetValue(_value);
        }
    }

    void Start()
    {
        _Init();
    }

    private void _Init()
    {
        if(_init)
            return;

        _init = true;

		if (null != effectSprite)
		{
			effectSprite.alpha = 0.0f;
            effectSprite.cachedTransform.position = spriteFront.cachedTransform.position;

            Vector3 tmpLocalPos = effectSprite.cachedTransform.localPosition;
            // Moves the flash by the pivot offset times the width; offset 0.5 and width 200 move
            // it 100 units left.
            tmpLocalPos.x -= (spriteFront.width * spriteFront.pivotOffset.x);
            effectSprite.cachedTransform.localPosition = tmpLocalPos;

            _effectOriginalPosX = tmpLocalPos.x;
		}
		
        // Colours are set only with at least two entries, since the behind sprite uses the next
        // index.
        if(colors.Length > 1)
        {
            if (count > 1)
            {
                _currentIndex = 0;
				if (null != spriteFront)
				{
					spriteFront.color = colors[_currentIndex];
				}
				if (null != spriteBehind)
				{
					spriteBehind.color = colors[_currentIndex + 1];
				}
				if (null != hpBarCount)
				{
					hpBarCount.gameObject.SetActive(true);
					hpBarCount.text = "x" + count.ToString();
				}
            }
            else if (count == 1)
            {
				if (null != spriteFront)
				{
                	spriteFront.color = colors[0];
				}
				if (null != spriteBehind)
				{
					spriteBehind.color = colors[1];
				}
				if (null != hpBarCount)
				{
					hpBarCount.gameObject.SetActive(false);
				}
            }
        }     
    }

    void Update()
    {
		if (null == spriteFront)
		{
			return;
		}
        if (null != spriteAfter)
        {
            float Deltas = 0.01f;
            // The trailing sprite settles 0.01 below the front. With front 0.5, after 0.8,
            // effectSpeed 10 and a 0.02 s frame, it drops by 0.02*0.31*10 = 0.062. When the front
            // rises past it, it snaps up at once.
            if (spriteFront.fillAmount < spriteAfter.fillAmount + Deltas)
            {
                if (spriteAfter.fillAmount - spriteFront.fillAmount + Deltas > 0.001f)
                {
                    spriteAfter.fillAmount -= Time.deltaTime * (spriteAfter.fillAmount - spriteFront.fillAmount + Deltas) * effectSpeed;
                }
            }
            else if(spriteFront.fillAmount > spriteAfter.fillAmount + Deltas)
            {
                spriteAfter.fillAmount = spriteFront.fillAmount - Deltas;
            }
        }

		if (null != effectSprite)
		{
            const float EffectMaxFill = 0.98f;

            // Near a full bar the flash is hidden and its fade stopped.
            if (spriteFront.fillAmount <= EffectMaxFill)
			{
	            Vector3 EffectLocalPos = effectSprite.cachedTransform.localPosition;

                // Fill 0.75 with width 200 puts the flash 50 units past its origin.
                float TargetX = _effectOriginalPosX + spriteFront.width * (1.0f - spriteFront.fillAmount);

                // The one-unit threshold keeps the fade from restarting every frame while the fill
                // is steady.
                if (Mathf.Abs(EffectLocalPos.x - TargetX) >= 1.0f)
				{
					EffectLocalPos.x = TargetX;
                    effectSprite.cachedTransform.localPosition = EffectLocalPos;

					_effectTween = TweenAlpha.Begin(effectSprite.cachedGameObject, 1.25f, 0.0f);
					_effectTween.from = 1.0f;
					_effectTween.ignoreTimeScale = true;
					_effectTween.enabled = true;
				}
			}
			else
			{	
				effectSprite.alpha = 0.0f;
				if (null != _effectTween)
				{
					_effectTween.enabled = false;
					_effectTween = null;
				}
			}
		}
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    void _SetValue(float val)
    {
        _Init();
        if (count == 1)
        {
            spriteFront.fillAmount = val;
        }
        else if(count > 0)
        {
            // With count 3 and val 0.5, Unit is 1.5, the index is 1, and the fill is 1.5-(3-1-1) =
            // 0.5.
            float Unit = (float)val * (float)count;
            if (val > 0)
            {
                spriteFront.fillAmount = Unit - (count - 1 - _GetCurrentIndex());
            }
            else
            {
                spriteFront.fillAmount = 0;
                // Still updates the index so colours and counter show the empty state.
                _GetCurrentIndex();
            }
        }
    }

    int _GetCurrentIndex()
    {
        int NewIndex = (int)((count) * (1.0f - _value));
        if (_currentIndex != NewIndex && NewIndex >= 0)
        {
            _currentIndex = NewIndex;
			
			// Wrapping to Length-1 keeps NewIndex+1 inside colors.
			NewIndex %= (colors.Length - 1);
            spriteFront.color = colors[NewIndex];
			
            if (null != spriteBehind)
            {
                if (_currentIndex < count)
                {
					spriteBehind.color = colors[NewIndex + 1];
                }
                else
                {
                    // At index == count (value 0) the behind layer takes colors[count], wrapped to
                    // the number of colours.
                    spriteBehind.color = colors[count % colors.Length];
                }
            }
			
            if (null != hpBarCount)
            {
                // Bars still left; the label hides once none remain.
                int tmpCount = count - _currentIndex;
                hpBarCount.gameObject.SetActive((tmpCount > 0));
                hpBarCount.text = "x" + tmpCount.ToString();
            }
        }
        return _currentIndex;
    }
}
