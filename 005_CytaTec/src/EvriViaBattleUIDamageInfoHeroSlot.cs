/*
 * Shows one unit's portrait, level, grade, emblem and dealt damage in the damage summary, filled
 * from player unit data, dimension NPC data or quest NPC data through three Set overloads. The
 * owner sets damage, percentage, order and maxDamage, then calls ShowTween, which resets the bar
 * and labels to zero and tweens them up with a delay based on order. While the bar tween runs,
 * LateUpdate keeps a light marker on the bar's moving edge, then fades it out. Tween handles are
 * stored so they can be removed before a replay and on destroy.
 */
using UnityEngine;

public class EvriViaBattleUIDamageInfoHeroSlot : MonoBehaviour
{
	/////////////////////////////////////////////////////////////////////////////////////
	// public
	/////////////////////////////////////////////////////////////////////////////////////
	public float maxDamage = 10000f;

	////////////////////////////////////////
	#region - UI -
	////////////////////////////////////////
	public UILabel		damageLabel;
	public UILabel		damagePercentLabel;
	public UISprite		damageSlider;
	public UIWidget		damageGuageLight;
	public UISprite		frameSprite;
	public UISprite		gradeSprite;
	public UI2DSprite	faceSprite;
	public UILabel		levelSprite;
	public UISprite		emblemSprite;
	public UILabel		nameLabel;
	#endregion // - UI -

	/// <summary>
	/// Set by the owner before ShowTween; order multiplies the start delay of each tween.
	/// </summary>
	public int			order;
	public float		damage;
	public float		percentage;

	/////////////////////////////////////////////////////////////////////////////////////
	// private
	/////////////////////////////////////////////////////////////////////////////////////
	private AbstractGoTween	_sliderTween;
	private AbstractGoTween	_labelTween;
	private AbstractGoTween	_percentageTween;

	/////////////////////////////////////////////////////////////////////////////////////
	// overrides
	/////////////////////////////////////////////////////////////////////////////////////
	public void OnDestroy()
	{
		// Removes the tweens so none keep driving widgets of a destroyed slot.
		_ClearTweens();
	}

	public void LateUpdate()
	{
		if(damageGuageLight == null)
			return;

		// The light only tracks the bar while the slider tween is running; afterwards it fades
		// out.
		if(_sliderTween != null && _sliderTween.state == GoTweenState.Running)
		{
			damageGuageLight.alpha = 1.0f;
			// Copy the slider's world position, then work in local coordinates from that point.
			damageGuageLight.cachedTransform.position = damageSlider.cachedTransform.position;

			var pos = damageGuageLight.cachedTransform.localPosition;

			// Move to the bar's left edge: width 200 with pivotOffset.x 0.5 shifts the light 100
			// to the left.
			pos.x -= damageSlider.width * damageSlider.pivotOffset.x;

			if(damageSlider.invert)
				pos.x += damageSlider.width;

			// Step along the filled part: fill 0.3 on width 200 moves 60 right, or 60 left from
			// the right edge when inverted.
			pos.x += damageSlider.width * damageSlider.fillAmount * ((damageSlider.invert) ? -1.0f : 1.0f);
			damageGuageLight.cachedTransform.localPosition = pos;
		}
		else if(damageGuageLight.alpha > 0f)
		{
			// Fades from full to zero over about one second.
			damageGuageLight.alpha -= Time.deltaTime;
		}
	}

	/////////////////////////////////////////////////////////////////////////////////////
	// public
	/////////////////////////////////////////////////////////////////////////////////////
	public void Set(UdUnit udUnit)
	{
		// An empty unit (id 0) leaves the slot's previous visuals as they were.
		if(udUnit.unitId != 0)
		{
			// set frame
			if(frameSprite.atlas != null && frameSprite.atlas.GetSprite(string.Format("Ui_Nb_HeroFrame_{0:00}", udUnit.GetElementType())) != null)
			{
				frameSprite.spriteName = string.Format("Ui_Nb_HeroFrame_{0:00}", udUnit.GetElementType());
			}

			// set face
			faceSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(udUnit.GetIconName());

			// set level
			levelSprite.text = string.Format("Lv.{0}", udUnit.unitLevel);

			// set grade
			if(gradeSprite.atlas != null && gradeSprite.atlas.GetSprite(string.Format("Img_grade_star_{0:00}", udUnit.unitGrade)) != null)
			{
				gradeSprite.spriteName = string.Format("Img_grade_star_{0:00}", udUnit.unitGrade);
			}
			else
			{
				gradeSprite.spriteName = string.Format("Ui_Nb_HeroFrame_Grade_{0:00}", udUnit.unitGrade);
			}

			// set emblem
			if(emblemSprite.atlas != null && emblemSprite.atlas.name.StartsWith("UI_"))
			{
				emblemSprite.spriteName = string.Format("Ui_Nb_Hero_Attri_{0:00}_L", udUnit.GetClassType());
			}
			else
			{
				emblemSprite.atlas = EvriViaResourceManager.Load<UIAtlas>("Icon_Info Atlas");
				emblemSprite.spriteName = string.Format("Ui_Nb_Hero_Attri_{0:00}", udUnit.GetClassType());
				emblemSprite.color = GlobalFunc.GetInstance().GetElementColor((CytaTec.ElementType)udUnit.GetElementType());
			}

			if(nameLabel != null)
			{
				// In Arena the level is shown in front of the name.
				if(Global.gameMode == GameMode.Arena)
				{
					nameLabel.text = string.Format("Lv.{0} {1}", udUnit.unitLevel, udUnit.GetUnitName());
				}
				else
				{
					nameLabel.text = udUnit.GetUnitName();
				}
			}
		}
	}

	public void Set(UdDimension.UnitInfo npcData)
	{
		string iconName = "Ui_Nb_None";
		string frameName = "Ui_B_IE_Frame_01";
		string emblemName = string.Empty;
		Color emblemColor = Color.white;

		// Levels and grades below 1 are shown as 1, so a level of 0 reads "Lv.1".
		var level = Mathf.Max(npcData.level, 1);
		var grade = Mathf.Max(npcData.grade, 1);

		// For an empty entry (id 0), the placeholder icon and frame defaults above are used and
		// the emblem is blank.
		if(npcData.id != 0)
		{
			var gdUnit = DataManager.instance.GdUnitInfo[npcData.id];

			iconName = gdUnit.iconName;
			frameName = string.Format("Ui_Nb_HeroFrame_{0:00}", gdUnit.elementType);
			emblemName = string.Format("Ui_Nb_Hero_Attri_{0:00}", gdUnit.classType);
			emblemColor = GlobalFunc.GetInstance().GetElementColor((CytaTec.ElementType)gdUnit.elementType);
		}

		// set frame
		frameSprite.spriteName = frameName;

		// set face
		faceSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(iconName);

		// set level
		levelSprite.text = string.Format("Lv.{0}", level);

		// set grade
		gradeSprite.spriteName = string.Format("Ui_Nb_HeroFrame_Grade_{0:00}", grade);

		// set emblem
		emblemSprite.atlas = EvriViaResourceManager.Load<UIAtlas>("Icon_Info Atlas");
		emblemSprite.spriteName = emblemName;
		emblemSprite.color = emblemColor;
	}

	public void Set(GdNpc gdNpc, int level)
	{
		// A quest NPC without data (id 0) changes nothing.
		if(gdNpc.id != 0)
		{
			// set frame
			frameSprite.spriteName = string.Format("Ui_Nb_HeroFrame_{0:00}", gdNpc.elementType);

			// set face
			faceSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(gdNpc.iconName);

			// set level
			levelSprite.text = string.Format("Lv.{0}", level);

			// set grade
			gradeSprite.spriteName = string.Empty;

			// set emblem
			emblemSprite.atlas = EvriViaResourceManager.Load<UIAtlas>("World Atlas");
			emblemSprite.spriteName = string.Format("Ui_Nb_Elemental_{0:00}", gdNpc.elementType);
			emblemSprite.color = Color.white;
		}
	}

	public void ShowTween()
	{
		// Removes any earlier tweens, so a second refresh doesn't run two tweens on one widget.
		_ClearTweens();

		if(damageGuageLight != null)
			damageGuageLight.alpha = 0.0f;

		GoTweenChain chain = null;

		if(damageSlider != null)
		{
			damageSlider.fillAmount = 0f;

			if (damage > 0)
			{
				chain = new GoTweenChain();
				// The bar starts 0.1666 s per order step (order 3 starts at 0.5 s) and the labels
				// 0.1 s per step.
				chain.appendDelay(0.1666f * order);
				// Tweens the fill up to damage / maxDamage, e.g. 500 / 1000 = 0.5; Mathf.Max(1, …)
				// makes a maxDamage of 0 divide by 1.
				chain.append(new GoTween(damageSlider, 1.0f, new GoTweenConfig()
					.setEaseType(GoEaseType.QuadOut)
					.floatProp("fillAmount", damage / Mathf.Max(1, maxDamage), false) // false = to value
				));
				chain.play();

				_sliderTween = chain;
			}
			else
			{
				if(_sliderTween != null)
				{
					Go.removeTween(_sliderTween);
					_sliderTween = null;
				}
			}
		}

		if(damageLabel != null)
		{
			damageLabel.text = "0";

			// Damage that rounds to 0 (e.g. 0.4) leaves the label at "0" with no tween.
			if (Mathf.RoundToInt(damage) > 0)
			{
				chain = new GoTweenChain();
				chain.appendDelay(0.1f * order);
				chain.append(new GoTween(damageLabel, 1.0f, new GoTweenConfig()
					.setEaseType(GoEaseType.QuadOut)
					.stringIntProp("text", Mathf.RoundToInt(damage), true, false)
				));
				chain.play();

				_labelTween = chain;
			}
			else
			{
				if(_labelTween != null)
				{
					Go.removeTween(_labelTween);
					_labelTween = null;
				}
			}
		}

		if(damagePercentLabel != null)
		{
			damagePercentLabel.text = "0%";

			// A share that rounds to 0% leaves "0%" showing with no tween.
			if (Mathf.RoundToInt(percentage) > 0)
			{
				chain = new GoTweenChain();
				chain.appendDelay(0.1f * order);
				chain.append(new GoTween(damagePercentLabel, 1.0f, new GoTweenConfig()
					.setEaseType(GoEaseType.QuadOut)
					.stringIntProp("text", Mathf.RoundToInt(percentage), false, true)
				));
				chain.play();

				_percentageTween = chain;
			}
			else
			{
				if(_percentageTween != null)
				{
					Go.removeTween(_percentageTween);
					_percentageTween = null;
				}
			}
		}
	}

	/////////////////////////////////////////////////////////////////////////////////////
	// private
	/////////////////////////////////////////////////////////////////////////////////////
	private void _ClearTweens()
	{
		// Once _sliderTween is null, LateUpdate stops tracking the bar and fades the light.
		if(_sliderTween != null)
		{
			Go.removeTween(_sliderTween);
			_sliderTween = null;
		}
		if(_labelTween != null)
		{
			Go.removeTween(_labelTween);
			_labelTween = null;
		}
		if(_percentageTween != null)
		{
			Go.removeTween(_percentageTween);
			_percentageTween = null;
		}
	}
}
