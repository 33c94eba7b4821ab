/*
 * Shows one shop entry for a group of heroes and lets the player page through them. SetData
 * collects the unit ids of a store group, asks for one 3D model per unit asynchronously and wires
 * up to two purchase buttons. _ChangeHero is the shared step behind the timer in Update, the
 * prev/next buttons and model arrival; it redraws the skill icons, stats, voice label, active
 * model and cut-in image. _index, _unitList, _goList and _goHero carry the current choice between
 * these calls. The focus methods switch emphasis between the flat image and the tinted model, and
 * SetStepUp and _Refresh draw the step-up stamps and item-cost count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaShopHeroCell : MonoBehaviour
{
	/// <summary>
	/// Seconds between automatic hero switches; the timer below uses the same value as a literal.
	/// </summary>
	private const float CHARACTER_CHANGE_TIME = 5f;

	public GameObject modelParent;

	public UITexture image;

	public UILabel heroName;

	public UISprite classIcon;

	public EvriViaUIStarGrade grade;

	public UILabel title;

	public EvriViaShopPurchaseButton purchaseButton00;

	public EvriViaShopPurchaseButton purchaseButton01;

	public UIButton nextButton;

	public UIButton helpButton;

	public UIButton leaderSkillButton;

	public UIButton active1SkillButton;

	public UIButton active2SkillButton;

	public UIButton passiveSkillButton;

	public UILabel labelCharacterVoice;

	public GameObject skillExplain;

	public UIScrollView heroScrollView;

	public GameObject objStepUp;

	public UILabel labelEventNotice;

	public UILabel labelItemCount;

	public UISprite spriteItem;

	public UI2DSprite sprite2DItem;

	private GameObject _goHero;

	/// <summary>
	/// Maps a position in _unitList to its loaded model. Entries appear only as async loads finish,
	/// so a position can be missing for a while.
	/// </summary>
	private Dictionary<int, GameObject> _goList = new Dictionary<int, GameObject>();

	/// <summary>
	/// Unit ids shown by this cell, in group-data order; _index points into this list.
	/// </summary>
	public List<int> _unitList = new List<int>();

	/// <summary>
	/// Counts SetData calls: the first fills purchaseButton00 and builds the hero list, the second
	/// fills purchaseButton01, and later calls only refresh shared fields.
	/// </summary>
	private int _buttonCount;

	private int _index;

	public EvriViaShop.SaleType saleType;

	private bool _init;

	private StoreCost _costData;

	private EvriViaShopHeroCell.SkillExplanation _skillExplanation = default(EvriViaShopHeroCell.SkillExplanation);

	/// <summary>
	/// Countdown to the next automatic switch; starts at the full five seconds.
	/// </summary>
	private float _time = 5f;

	private Vector3 DEFAULT_CHARACTER_ROTATION = new Vector3(10f, 0f, 0f);

	private Vector3 TOOLTIP_POSITION_OFFSET = new Vector3(-100f, -259f, -2000f);

	/// <summary>
	/// Dimming colour for the image when the model has focus.
	/// </summary>
	private Color INACTIVE_CORLOR = new Color(0.2f, 0.2f, 0.2f);

	/// <summary>
	/// Cleared by ShowModel(false), which also stops Update from cycling heroes.
	/// </summary>
	private bool _showModel = true;

	/// <summary>
	/// Model tints: brighter when the model has focus, dark when the image is in front.
	/// </summary>
	private Color _focusColor = new Color(0.8f, 0.8f, 0.8f, 1f);

	private Color _unFocusColor = new Color(0.2f, 0.2f, 0.2f, 1f);

	public UILabel labelClass;

	public UILabel labelMaxLv;

	public UILabel labelHP;

	public UILabel labelAP;

	public UILabel labelDF;

	public UILabel labelMR;

	public UILabel labelElemental;

	public UILabel labelApText;

	private UILabel _labelStepUp;

	/// <summary>
	/// Up to three stamp objects under objStepUp, found once on first use and cached.
	/// </summary>
	private List<GameObject> _stamps;

	private void Awake()
	{
		this._showModel = true;
		// Both purchase buttons start hidden and learn which cell they belong to; SetData fills
		// them in later.
		if (this.purchaseButton00 != null)
		{
			this.purchaseButton00.gameObject.SetActive(false);
			this.purchaseButton00.cell = base.gameObject;
		}
		if (this.purchaseButton01 != null)
		{
			this.purchaseButton01.gameObject.SetActive(false);
			this.purchaseButton01.cell = base.gameObject;
		}
		this._costData = default(StoreCost);
		// A step of -1 is out of range, so this hides the step-up panel until real data arrives.
		this.SetStepUp(-1);
	}

	private void Update()
	{
		if (!this._showModel)
		{
			return;
		}
		// The countdown only runs once heroes are set up, while this cell's renderer is on screen
		// and no finger is down. A touch therefore pauses cycling without resetting the timer.
		if (this._init && base.GetComponent<Renderer>().isVisible && EasyTouch.GetTouchCount() == 0)
		{
			this._time -= Time.deltaTime;
			if (this._time < 0f)
			{
				this._time = 5f;
				// Wraps around. With three units, index 2 goes back to 0.
				this._index = (this._index + 1) % this._unitList.Count;
				this._ChangeHero(this._index);
			}
		}
	}

	public void SetData(UnitStoreList storeData)
	{
		this._index = 0;
		// Cost data is overwritten on every call, so the last store entry passed in decides the
		// cost display.
		this._costData = storeData.storeCost;
		this._buttonCount++;
		if (this._buttonCount == 1)
		{
			if (this.purchaseButton00 != null)
			{
				this.purchaseButton00.SetData(storeData);
			}
			this._unitList = new List<int>();
			this._unitList.Clear();
			// Only group rows with a matching group id and showType 1 are listed, in the order the
			// group data holds them.
			foreach (GdUnitGroup current in DataManager.instance.GdUnitGroupInfo.list)
			{
				if (current.groupId == storeData.unitGroupId && current.showType == 1)
				{
					this._unitList.Add(current.unitId);
				}
			}
			this._goList = new Dictionary<int, GameObject>();
			this._goList.Clear();
			for (int i = 0; i < this._unitList.Count; i++)
			{
				GdUnit gdUnit = DataManager.instance.GdUnitInfo[this._unitList[i].ToString()];
				// Model loading is async. _ChangeHero(0) just below sees no model yet; the load
				// callback for index 0 shows it later.
				this._SetHero(gdUnit, i);
			}
			this._ChangeHero(0);
			this._init = true;
		}
		else if (this._buttonCount == 2 && this.purchaseButton01 != null)
		{
			this.purchaseButton01.SetData(storeData);
		}
		if (this.labelEventNotice != null)
		{
			string key = string.Format("event_popup_{0}", storeData.id);
			this.labelEventNotice.text = LocalizationManager.GT_Store(key, 0);
		}
		this.saleType = (EvriViaShop.SaleType)storeData.saleType;
		DateTime now = DateTime.Now;
		// Hides the whole cell when the current local time falls outside the entry's start-to-end
		// window.
		if (storeData.startTime > now || storeData.endTime < now)
		{
			base.gameObject.SetActive(false);
		}
		this.RefreshStepUp();
		if (this.sprite2DItem != null)
		{
			// The item icon is visible only for item-priced entries; _Refresh loads its sprite.
			this.sprite2DItem.gameObject.SetActive(this._costData.costType == StoreCostType.Item);
		}
	}

	private void _Refresh()
	{
		// For item-priced entries, shows how many of the cost item the player owns, formatted with
		// group separators (1234 becomes "1,234" in an English culture). Other cost types leave
		// the labels untouched.
		if (this._costData.costType == StoreCostType.Item)
		{
			GdItem gdItem = DataManager.instance.GdItemInfo[this._costData.costItemId];
			if (gdItem.id > 0)
			{
				UdItem udItem = DataManager.instance.GetUdItem(gdItem.id);
				if (this.labelItemCount != null)
				{
					this.labelItemCount.text = udItem.itemCount.ToString("N0");
				}
				if (this.sprite2DItem != null)
				{
					this.sprite2DItem.gameObject.SetActive(true);
					this.sprite2DItem.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(this._costData.spriteName);
				}
			}
		}
	}

	private void _ShowSkillExplanation(int id, Vector3 pos)
	{
		this._skillExplanation.SetSkillData(id);
		this._skillExplanation.gameObject.transform.localPosition = pos;
	}

	private void _SetSkill(GameObject button, int skillId)
	{
		int id = skillId;
		UI2DSprite component = button.transform.FindChild("Sprite_Image").GetComponent<UI2DSprite>();
		// The press handler is assigned, not added, so switching heroes replaces the previous
		// handler. The closure reads this._skillExplanation when pressed, so it always uses the
		// tooltip built by the latest _ChangeHero. Pressing shows the tooltip near the button and
		// releasing hides it.
		UIEventListener.Get(button).onPress = delegate(GameObject go, bool isPress)
		{
			this._skillExplanation.SetActive(isPress);
			if (isPress)
			{
				this._ShowSkillExplanation(id, go.transform.localPosition + this.TOOLTIP_POSITION_OFFSET);
			}
		};
		if (Global.skillTriggerData.ContainsKey(id))
		{
			EvriViaSkill evriViaSkill = Global.skillTriggerData[id];
			// Skills with no trigger data get the loader's result for a null icon name.
			component.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(evriViaSkill.iconName);
		}
		else
		{
			component.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(null);
		}
	}

	private void _ChangeHero(int idx = 0)
	{
		// The four skill slots map in order to skill01Id (leader), skill02Id and skill03Id
		// (actives) and skill04Id (passive).
		GdUnit gdUnit = DataManager.instance.GdUnitInfo[this._unitList[idx]];
		this._SetSkill(this.leaderSkillButton.gameObject, gdUnit.skill01Id);
		this._SetSkill(this.active1SkillButton.gameObject, gdUnit.skill02Id);
		this._SetSkill(this.active2SkillButton.gameObject, gdUnit.skill03Id);
		this._SetSkill(this.passiveSkillButton.gameObject, gdUnit.skill04Id);
		// Rebuilt for each hero and hidden straight away; it becomes visible only while a skill
		// button is held.
		this._skillExplanation = new EvriViaShopHeroCell.SkillExplanation(this.skillExplain, gdUnit.skill01Id);
		this._skillExplanation.SetActive(false);
		if (this._goHero != null)
		{
			this._goHero.SetActive(false);
		}
		this._goHero = null;
		// The newly chosen model is shown only if its async load has finished; otherwise no model
		// is active until the load callback arrives.
		if (this._goList.TryGetValue(idx, out this._goHero))
		{
			this._goHero.SetActive(true);
			this._PlayAnimation();
		}
		this._SetHeroInfo(gdUnit);
		if (this.labelCharacterVoice != null)
		{
			this.labelCharacterVoice.text = string.Format("CV {0}", LocalizationManager.GT_Unit(string.Format("voice_{0:00}", gdUnit.id)));
		}
		if (this.image != null)
		{
			// The cut-in image loads async; when it arrives, the image moves to the front and the
			// model is dimmed.
			EvriViaResourceManager.LoadScenarioCutImageAsync(gdUnit.id, 0, delegate(Texture2D scenarioCut)
			{
				this.image.mainTexture = scenarioCut;
				this._FocusImage(true);
			});
		}
	}

	private void _SetHero(GdUnit gdUnit, int idx = 0)
	{
		// The callback tags the model, gives it a spin component and a click collider, and parents
		// it under modelParent. It sets a fixed pose, then stores it hidden under its list index.
		// Only _ChangeHero activates models, and the index 0 callback calls it so the first hero
		// appears as soon as it loads.
		EvriViaObjectMaker.MakeHeroAsync(gdUnit, delegate(GameObject goObj)
		{
			EvriViaUIManager.Inst.HideLoadingIndicator();
			if (goObj == null)
			{
				return;
			}
			goObj.tag = "NPC";
			SpinObject spinObject = goObj.GetComponent<SpinObject>();
			if (spinObject == null)
			{
				spinObject = goObj.AddComponent<SpinObject>();
			}
			spinObject._camType = CameraType.UICamera;
			spinObject._targetTag = "NPC";
			// The model is reparented when it has no parent or a parent other than modelParent.
			if (goObj.transform.parent == null)
			{
				SceneManager.nParentTrans(goObj, this.modelParent.gameObject);
			}
			else if (!goObj.transform.parent.Equals(this.modelParent))
			{
				SceneManager.nParentTrans(goObj, this.modelParent.gameObject);
			}
			CapsuleCollider capsuleCollider = goObj.GetComponent<CapsuleCollider>();
			if (capsuleCollider == null)
			{
				capsuleCollider = goObj.AddComponent<CapsuleCollider>();
			}
			// Collider sized around the standing model (3 high, centred 1.2 up), giving the spin
			// component something to hit.
			capsuleCollider.center = new Vector3(0f, 1.2f, 0f);
			capsuleCollider.radius = 0.7f;
			capsuleCollider.height = 3f;
			if (goObj.GetComponent<ParticleScale>() == null)
			{
				goObj.AddComponent<ParticleScale>().isDestroy = false;
			}
			goObj.transform.localPosition = new Vector3(0f, 0.1f, 0f);
			goObj.transform.localEulerAngles = this.DEFAULT_CHARACTER_ROTATION;
			goObj.transform.localScale = Vector3.one * 1.1f;
			goObj.GetComponent<Animation>().playAutomatically = true;
			goObj.SetActive(false);
			this._goList.Add(idx, goObj);
			if (idx == 0)
			{
				this._ChangeHero(idx);
			}
		}, 1, null);
	}

	/// <summary>
	/// Each time the cell scrolls into view, it restarts the switch timer and waits for the scroll
	/// to settle before it sets the title and plays the intro animation.
	/// </summary>
	private void OnBecameVisible()
	{
		base.StartCoroutine(this._CheckCellPosition());
		this._time = 5f;
	}

	private void OnBecameInvisible()
	{
		if (this._goHero != null)
		{
			// Resets any rotation the player gave the model while the cell was visible.
			this._goHero.transform.localEulerAngles = this.DEFAULT_CHARACTER_ROTATION;
		}
	}

	private IEnumerator _CheckCellPosition()
	{
		if (this.heroScrollView != null)
		{
			// Polls every frame while the player is still dragging horizontally, then waits a
			// further 0.2 seconds before touching the UI.
			while (this.heroScrollView.isDragging && this.heroScrollView.movement == UIScrollView.Movement.Horizontal)
			{
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(0.2f);
			if (this.title != null)
			{
				this.title.text = string.Empty;
				// The title is the sale-type prefix plus the "gacha" suffix; sale types not listed
				// here get the suffix alone.
				if (this.saleType == EvriViaShop.SaleType.Event)
				{
					this.title.text = LocalizationManager.GT_Etc("shop_tab_event", false);
				}
				else if (this.saleType == EvriViaShop.SaleType.Normal)
				{
					this.title.text = LocalizationManager.GT_Etc("162", false);
				}
				else if (this.saleType == EvriViaShop.SaleType.Friend)
				{
					this.title.text = LocalizationManager.GT_Etc("shop_tab_friend", false);
				}
				else if (this.saleType == EvriViaShop.SaleType.ItemCost)
				{
					this.title.text = LocalizationManager.GT_Etc("shop_tab_special", false);
				}
				this.title.text += LocalizationManager.GT_Etc("gacha", false);
			}
			this._PlayAnimation();
		}
		yield return 0;
	}

	private void _PlayAnimation()
	{
		// Plays only when a model is loaded and the cell is visible: one attack clip, then a
		// looping idle queued behind it.
		if (this._goHero != null && base.GetComponent<Renderer>().isVisible)
		{
			this._goHero.transform.localEulerAngles = this.DEFAULT_CHARACTER_ROTATION;
			this._goHero.GetComponent<Animation>().CrossFade("attack_01");
			this._goHero.GetComponent<Animation>()["idle_01"].wrapMode = WrapMode.Loop;
			this._goHero.GetComponent<Animation>().CrossFadeQueued("idle_01");
		}
	}

	/// <summary>
	/// Brings the image forward only if it is not already focused (white).
	/// </summary>
	public void FocusImage()
	{
		bool flag = this.image.color != Color.white;
		if (flag)
		{
			this._FocusImage(true);
		}
	}

	/// <summary>
	/// Acts only while the image is focused (white). It dims the image, brightens the model and
	/// replays the animation.
	/// </summary>
	public void FocusModel()
	{
		bool flag = this.image.color != Color.white;
		if (!flag)
		{
			this._FocusImage(false);
			this._PlayAnimation();
		}
	}

	private void _FocusImage(bool focus)
	{
		this.image.color = (focus ? Color.white : this.INACTIVE_CORLOR);
		// Focusing moves the image to z -1000, in front of the model; unfocusing moves it back to
		// the origin.
		this.image.transform.localPosition = (focus ? new Vector3(0f, 0f, -1000f) : Vector3.zero);
		this._FocusModel(!focus);
	}

	private void _FocusModel(bool focus)
	{
		Renderer[] componentsInChildren = this.modelParent.GetComponentsInChildren<Renderer>();
		Renderer[] array = componentsInChildren;
		for (int i = 0; i < array.Length; i++)
		{
			Renderer renderer = array[i];
			Material material = renderer.material;
			// Materials with a _Diffuse_Color property are tinted through it; others through the
			// standard colour.
			if (material.HasProperty("_Diffuse_Color"))
			{
				material.SetColor("_Diffuse_Color", focus ? this._focusColor : this._unFocusColor);
			}
			else
			{
				material.color = (focus ? this._focusColor : this._unFocusColor);
			}
			renderer.material = material;
		}
	}

	public void ShowModel(bool show)
	{
		// Hiding the model also stops Update's automatic cycling. Showing it again queues the idle
		// clip so the model does not stay frozen.
		this._showModel = show;
		if (this.modelParent != null)
		{
			this.modelParent.SetActive(show);
			if (show && this._goHero != null)
			{
				this._goHero.GetComponent<Animation>().CrossFadeQueued("idle_01");
			}
		}
	}

	public void RefreshStepUp()
	{
		// Takes the step count from the user's step-up purchase data, then refreshes the item-cost
		// display.
		this.SetStepUp(DataManager.instance.GetUnitStepUpEventData().buyCount);
		this._Refresh();
	}

	private void _SetHeroInfo(GdUnit gdUnit)
	{
		// Builds a preview unit from the static unit data to get display stats. The max level
		// label below shows the same 60 passed here.
		UdUnit udUnit = UdUnit.DefaultValue(gdUnit, 5, 60, 0);
		CytaTec.StatInfo statInfo = udUnit.GetStatInfo(false, false);
		if (this.labelApText != null)
		{
			// Class types 5 and 6 show the magic label for the attack stat; all others show the
			// attack label.
			if (gdUnit.classType == 5 || gdUnit.classType == 6)
			{
				this.labelApText.text = LocalizationManager.GT_Etc("st_magic", false);
			}
			else
			{
				this.labelApText.text = LocalizationManager.GT_Etc("st_atk", false);
			}
		}
		if (this.classIcon != null)
		{
			this.classIcon.spriteName = string.Format("Ui_Nb_Hero_Attri_{0:00}", (int)gdUnit.classType);
			GlobalFunc.GetInstance().GetElementColor((CytaTec.ElementType)gdUnit.elementType);
		}
		if (this.grade != null)
		{
			this.grade.Set(gdUnit.unitGrade, -22f, EvriViaUIStarGrade.Alignment.Left);
		}
		if (this.heroName != null)
		{
			this.heroName.text = gdUnit.unitName;
		}
		if (this.labelClass != null)
		{
			// The class name key is 284 plus the class type, so class type 1 reads key "285".
			this.labelClass.text = LocalizationManager.GT_Etc((284 + gdUnit.classType).ToString(), false);
		}
		if (this.labelMaxLv != null)
		{
			this.labelMaxLv.text = 60.ToString();
		}
		if (this.labelHP != null)
		{
			this.labelHP.text = statInfo[CytaTec.StatType.HP].ToString();
		}
		if (this.labelAP != null)
		{
			this.labelAP.text = statInfo.defaultDamage.ToString();
		}
		if (this.labelDF != null)
		{
			this.labelDF.text = statInfo[CytaTec.StatType.Armor].ToString();
		}
		if (this.labelMR != null)
		{
			this.labelMR.text = statInfo[CytaTec.StatType.Resist].ToString();
		}
		// Element types not listed below keep the text "none", but the label still takes the
		// colour for that element.
		string text = "none";
		Color elementColor = GlobalFunc.GetInstance().GetElementColor((CytaTec.ElementType)gdUnit.elementType);
		switch ((CytaTec.ElementType)gdUnit.elementType)
		{
		case CytaTec.ElementType.Fire:
			text = LocalizationManager.GT_Etc("st_elemental_fire", false);
			break;
		case CytaTec.ElementType.Water:
			text = LocalizationManager.GT_Etc("st_elemental_water", false);
			break;
		case CytaTec.ElementType.Earth:
			text = LocalizationManager.GT_Etc("st_elemental_nature", false);
			break;
		case CytaTec.ElementType.Light:
			text = LocalizationManager.GT_Etc("st_elemental_light", false);
			break;
		case CytaTec.ElementType.Dark:
			text = LocalizationManager.GT_Etc("st_elemental_dark", false);
			break;
		}
		if (this.labelElemental != null)
		{
			this.labelElemental.text = text;
			this.labelElemental.color = elementColor;
		}
	}

	public void SetStepUp(int step)
	{
		if (this.objStepUp != null)
		{
			var unitStoreList = DataManager.instance.GetUnitStepUpStoreData().GetUnitStoreList();
			// The panel shows only for steps 0 to 2, on Normal sales, and when step-up store data
			// exists with a positive id.
			if (step > 2 || step < 0 || this.saleType != EvriViaShop.SaleType.Normal || unitStoreList.id <= 0)
			{
				this.objStepUp.SetActive(false);
			}
			else
			{
				this.objStepUp.SetActive(true);
				if (this._stamps == null)
				{
					this._stamps = new List<GameObject>();
					Transform transform = this.objStepUp.transform.FindChild("Sprite_IconBack");
					if (transform != null)
					{
						for (int i = 0; i < 3; i++)
						{
							Transform transform2 = transform.FindChild(string.Format("Sprite_Icon{0}", i + 1));
							if (transform2 != null)
							{
								this._stamps.Add(transform2.gameObject);
							}
						}
					}
				}
				// Stamps light up to the step count: step 1 shows the first stamp only, and step 0
				// shows none.
				if (this._stamps != null && this._stamps.Count >= 3)
				{
					for (int j = 0; j < 3; j++)
					{
						this._stamps[j].SetActive(j < step);
					}
				}
				if (this._labelStepUp == null)
				{
					Transform transform3 = this.objStepUp.transform.FindChild("Label_Text");
					if (transform3 != null)
					{
						this._labelStepUp = transform3.gameObject.GetComponent<UILabel>();
					}
				}
				if (this._labelStepUp != null)
				{
					string text = LocalizationManager.GT_Etc("shop_gacha_stepup_notice", false);
					// The notice gets the remaining and total counts: step 1 passes 2 and 3.
					this._labelStepUp.text = string.Format(text, 3 - step, 3);
				}
			}
		}
	}

	public void OnPressPrevButton()
	{
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		this._time = 5f;
		// Adding Count before the modulo keeps the result non-negative; from index 0 with three
		// units it gives 2.
		this._index = (this._index - 1 + this._unitList.Count) % this._unitList.Count;
		this._ChangeHero(this._index);
	}

	public void OnPressNextButton()
	{
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		this._time = 5f;
		this._index = (this._index + 1) % this._unitList.Count;
		this._ChangeHero(this._index);
	}

	/// <summary>
	/// Holds references to the skill tooltip object and its labels. It is a struct, so each
	/// _ChangeHero replaces the whole value, not a shared instance.
	/// </summary>
	public struct SkillExplanation
	{
		public GameObject gameObject;

		public UILabel name;

		public UILabel explain;

		public UILabel comment;

		public UISprite back;

		public SkillExplanation(GameObject go, int skillID)
		{
			this.gameObject = go;
			this.name = null;
			this.explain = null;
			this.comment = null;
			this.back = null;
			if (go != null)
			{
				this.name = go.transform.FindChild("Label_SkillName").GetComponent<UILabel>();
				this.explain = go.transform.FindChild("Label_SkillExplan").GetComponent<UILabel>();
				this.comment = go.transform.FindChild("Label_SkillComment").GetComponent<UILabel>();
				this.back = go.transform.FindChild("Sprite_Frame").GetComponent<UISprite>();
			}
			this.SetSkillData(skillID);
		}

		/// <summary>
		/// Clears the texts and hides the tooltip, then stops there if the skill id has no trigger
		/// data. Otherwise it fills the name, level-1 explanation and dialog and shows the tooltip
		/// again.
		/// </summary>
		public void SetSkillData(int skillID)
		{
			this.name.text = string.Empty;
			this.explain.text = string.Empty;
			this.comment.text = string.Empty;
			this.gameObject.SetActive(false);
			EvriViaSkill evriViaSkill = null;
			if (!Global.skillTriggerData.TryGetValue(skillID, out evriViaSkill))
			{
				return;
			}
			this.gameObject.SetActive(true);
			if (this.name != null)
			{
				this.name.text = evriViaSkill.GetName();
			}
			if (this.explain != null)
			{
				this.explain.text = evriViaSkill.GetSkillExplanation(1);
			}
			if (this.comment != null)
			{
				this.comment.text = evriViaSkill.GetDialog();
			}
			if (this.back != null)
			{
				// Anchors the frame around the explanation label. If the frame ends up shorter
				// than 202, its bottom offset is lowered by the difference: a height of 150 gives
				// -40 - 52 = -92.
				this.back.SetAnchor(this.explain.gameObject, -20, -40, 20, 70);
				if (this.back.height < 202)
				{
					this.back.SetAnchor(this.explain.gameObject, -20, -40 - (202 - this.back.height), 20, 70);
				}
			}
		}

		public void SetActive(bool show)
		{
			this.gameObject.SetActive(show);
		}
	}
}
