/*
 * Previews a hero from game data at a chosen grade, level and enchant, showing stat labels, four
 * skill icons and a 3D model. SetData is the entry point: SetDefault resets the state and starts
 * an async model load, then the three regulators are wired to SetLevel, SetGrade and SetUpgrade,
 * the skills are bound and the stats are drawn. Each setter pushes its value back to its regulator
 * and recomputes stats only on a real change. RefreshStats builds a default unit from the stored
 * data and the three current values. While no skill icon is held, Update hides the skill tooltip
 * on a touch or click outside the skill info.
 */
using UnityEngine;
using System;


public class EvriViaHeroStats : EvriViaUI
{
	#region SELF VARIABLES

	public UILabel							labelName;
	public EvriViaHeroStatsRegulator			regulatorGrade;
	public EvriViaUIStarGradeAni				starGradeAni;
	public EvriViaHeroStatsRegulator			regulatorLevel;
	public EvriViaHeroStatsRegulator			regulatorUpgrade;

	public UILabel							labelClass;
	public UISprite							spriteClass;
	public UILabel							labelElemental;

	public UILabel							labelAP;
	public UILabel							labelHP;
	public UILabel							labelDamageText;
	public UILabel							labelDamage;
	public UILabel							labelArmor;
	public UILabel							labelResist;

	public UILabel							labelVoice;
	public UILabel							labelStory;

	public Transform						heroModelParent;

	public Camera							characterCam;

	public EvriViaUnitInfo_Camera				unitCamera;

	public EvriViaUIToolTip					skillPopUp;
	public Transform[]						objSkills;	

	public GameObject						objStatPopup;

	public GameObject						objDefault;

	/// <summary>
	/// Level runs from 1 to 60 and enchant from 0 to the global maximum. The grade bounds change
	/// per unit in SetDefault.
	/// </summary>
	private readonly int _minLevel			= 1;
	private readonly int _maxLevel			= 60;
	private int _minGrade					= 1;
	private int _maxGrade					= 1;
	private readonly int _minUpgrade		= 0;
	private readonly int _maxUpgrade		= (int)Global.MAX_UNIT_ENCHANT;

	private int _level						= 1;
	private int _grade						= 1;
	private int _upgrade					= 0;

	private GameObject	_goHero				= null;

	private bool _onSkillPopUp				= false;

	private GoTween _tweenStarAni			= null;

	/// <summary>
	/// Holds the unit most recently given to SetData with an id above 0. OnEnable uses its id to
	/// decide whether objDefault shows.
	/// </summary>
	private GdUnit	_gdUnit = new GdUnit();

	#endregion


	
	#region BASE METHODS

	public void OnDisable()
	{
		if (skillPopUp != null)
			skillPopUp.Hide();
	}

	public void OnEnable()
	{
		if (skillPopUp != null)
			skillPopUp.Hide();

		if (objDefault != null)
			objDefault.gameObject.SetActive(_gdUnit.id > 0);	
	}

	private void Update()
	{
		if (!_onSkillPopUp)
		{
			#region FIND OBJECT ON ANDROID
			// A touch is checked every frame the finger stays down, not only on its first frame.
			// The mouse is checked only when there are no touches.
			if (Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
				{
					Ray ray = UICamera.currentCamera.ScreenPointToRay(touch.position);
					RaycastHit hitInfo;
					// A tap that hits no collider leaves the tooltip as it is. Hits on a child of
					// "Obj_SkillInfo" also keep it open.
					if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity))
					{
						if (hitInfo.transform != null && hitInfo.transform.parent != null &&
							hitInfo.transform.parent.name.Equals("Obj_SkillInfo"))
						{
							// Do nothing
						}
						else
						{
							if (skillPopUp != null)
								skillPopUp.Hide();
						}
					}
				}
			}
			#endregion

			#region FIND OBJECT ON EDITOR
			else if (Input.GetMouseButtonDown(0))
			{
				Ray ray = UICamera.currentCamera.ScreenPointToRay(Input.mousePosition);
				RaycastHit hitInfo;
				if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity))
				{
					if (hitInfo.transform != null && hitInfo.transform.parent != null &&
						hitInfo.transform.parent.name.Equals("Obj_SkillInfo"))
					{
						// Do nothing
					}
					else
					{
						if (skillPopUp != null)
							skillPopUp.Hide();
					}
				}
			}
			#endregion
		}
	}

	#endregion


	
	#region POPUP METHODS
	public bool isShowingPopup
	{
		get
		{
			// Reports false when no popup object is assigned.
			if (objStatPopup != null)
				return objStatPopup.activeSelf;

			return false;
		}
	}

	public void ShowPopup()
	{
		_ShowPopup(true);
	}

	private void _ShowPopup(bool show)
	{
		if (objStatPopup != null)
			objStatPopup.SetActive(show);
	}

	public void HidePopup()
	{
		_ShowPopup(false);
	}
	#endregion



	#region PARENT METHODS

	public void SetData(GdUnit data)
	{
		// An id of 0 or less only hides objDefault and keeps the previously shown unit.
		if (objDefault != null)
			objDefault.gameObject.SetActive(data.id > 0);

		if (data.id > 0)
		{
			_gdUnit = data;

			SetDefault(data);

			// The regulator's Init shows its minimum, so SetLevel(_level) then pushes the level of
			// 60 set by SetDefault back to the label. The value is unchanged at that point, so no
			// refresh runs until the one at the end.
			if (regulatorLevel != null)
				regulatorLevel.Init(_minLevel, _maxLevel, SetLevel);
			SetLevel(_level);

			if (regulatorGrade != null)
				regulatorGrade.Init(_minGrade, _maxGrade, SetGrade);
			// Both the grade and the enchant regulators are first reset to their minimum and then
			// re-synced to the current value in the same way.
			SetGrade(_grade);

            if (regulatorUpgrade != null)
                regulatorUpgrade.Init(_minUpgrade, _maxUpgrade, SetUpgrade);
            SetUpgrade(_upgrade);

			SetSkill(data);

			RefreshStats();
		}
	}

	public void SetName(string name, int level, int upgrade)
	{
		if (labelName != null)
		{
			// For example, level 60 with enchant 2 gives "Lv.60 <name> +2", and enchant 0 drops
			// the suffix.
			if (upgrade > 0)
				labelName.text = string.Format("Lv.{0} {1} +{2}", level, name, upgrade);
			else
				labelName.text = string.Format("Lv.{0} {1}", level, name);
		}
	}

	public void SetDefault(GdUnit data)
	{
		// A new unit starts at the maximum level, its own base grade and no enchant.
		_level = _maxLevel;

		_minGrade = data.unitGrade;
		_maxGrade = data.unitMaxGrade;

		// The top grade is capped at 5. For example, a unitMaxGrade of 6 gives a range that ends
		// at 5.
		if (_maxGrade >= 6)
			_maxGrade = 5;
		
		_grade = _minGrade;
		
		_upgrade = 0;

		if (starGradeAni != null)
		{
			starGradeAni.Init(_minGrade, _maxGrade, _grade);
		}

		if (spriteClass != null)
		{
			// The sprite name is built from the class number. For example, classType 3 gives
			// "Ui_Nb_Hero_Attri_03_L".
			spriteClass.spriteName = string.Format("Ui_Nb_Hero_Attri_{0:00}_L", data.classType);
		}

		if (labelClass != null)
		{
			// The localization key is 284 plus the class number. For example, classType 2 looks up
			// "286".
			labelClass.text = LocalizationManager.GT_Etc((284 + data.classType).ToString());
		}

		if (labelVoice != null)
		{
			// The voice key pads the unit id to two digits. For example, id 7 gives "voice_07".
			labelVoice.text = "CV " + LocalizationManager.GT_Unit(string.Format("voice_{0:00}", data.id));
		}

		if (labelStory != null)
		{
			labelStory.text = LocalizationManager.GT_Unit(data.id, 2);
		}

		// A sequence of 0 makes _CreateHero build the model from game data rather than from a
		// player-owned unit.
		_CreateHero(data.id, 0);
	}

	/// <summary>
	/// This is called both by the regulator callback, with the value already clamped, and by
	/// SetData. It does not clamp the value itself.
	/// </summary>
	public void SetLevel(int value)
	{
		if (regulatorLevel != null)
		{
			regulatorLevel.SetValue(value);
		}

		if (_level != value)
		{
			_level = value;
			RefreshStats();
		}
	}

	public void SetGrade(int value)
	{
		if (regulatorGrade != null)
		{
			regulatorGrade.SetValue(value);
		}

		if (_grade != value)
		{
			_grade = value;

			// The star animation is updated only when the grade actually changes, before the stats
			// are redrawn.
			if (starGradeAni != null)
			{
				starGradeAni.SetGrade(_grade);
			}
			RefreshStats();
		}
	}

	public void SetUpgrade(int value)
	{
		if (regulatorUpgrade != null)
		{
			regulatorUpgrade.SetValue(value);
		}

		if (_upgrade != value)
		{
            _upgrade = value;
			RefreshStats();
		}
	}

	public void SetSkill(GdUnit gdUnit)
	{
		// The display order is remapped: slot 0 shows skill id 1, slot 1 shows id 2, slot 2 shows
		// id 0 and slot 3 shows id 3. Both arrays need at least four entries.
		int[]	skillID = gdUnit.GetSkillId();

		EvriViaSkill skill = null;
		Global.skillTriggerData.TryGetValue(skillID[1], out skill);
		_SetSkill(objSkills[0], skill);

		Global.skillTriggerData.TryGetValue(skillID[2], out skill);
		_SetSkill(objSkills[1], skill);

		Global.skillTriggerData.TryGetValue(skillID[0], out skill);
		_SetSkill(objSkills[2], skill);

		Global.skillTriggerData.TryGetValue(skillID[3], out skill);
		_SetSkill(objSkills[3], skill);
	}

	public void RefreshStats()
	{
		#region GET UNIT

		// Stats come from a default unit built from the stored game data and the current grade,
		// level and enchant, so every change redraws every label.
		UdUnit unit = UdUnit.DefaultValue(_gdUnit, _grade, _level, _upgrade);
		CytaTec.StatInfo	statInfo = unit.GetStatInfo(false, false);

		#endregion

		#region SET UI

		// Refresh AP
		if (labelAP != null)
		{
			labelAP.text = unit.GetCombatForce().ToString();
		}

		// Refresh HP
		if (labelHP != null)
		{
			labelHP.text = ((int)statInfo[CytaTec.StatType.HP]).ToString();
		}

		// Refresh Damage
		if (labelDamage != null)
		{
			if (labelDamageText != null)
			{
				// Mage and Priest units label their damage as magic. All other classes use the
				// attack label.
				if (_gdUnit.classType == (int)CytaTec.JobType.Mage ||
				    _gdUnit.classType == (int)CytaTec.JobType.Priest)
				{
					labelDamageText.text = LocalizationManager.GT_Etc("st_magic");
				}
				else
				{
					labelDamageText.text = LocalizationManager.GT_Etc("st_atk");
				}
			}

			labelDamage.text = ((int)statInfo.defaultDamage).ToString();
		}

		// Refresh Armor
		if (labelArmor != null)
		{
			labelArmor.text = ((int)statInfo[CytaTec.StatType.Armor]).ToString();
		}

		// Refresh Magic Defense
		if (labelResist != null)
		{
			labelResist.text = ((int)statInfo[CytaTec.StatType.Resist]).ToString();
		}

		SetName(_gdUnit.unitName, _level, _upgrade);
		#endregion
	}

	#endregion



	#region SELF METHODS

	private void _SetSkill(Transform parent, EvriViaSkill skill)
	{	
		Transform tr = null;

		UILabel	label = null;
		UI2DSprite spriteIcon = null;
		
		// A slot with no skill is hidden, and its children and press handler are left untouched.
		if (skill == null)
		{
			parent.gameObject.SetActive(false);
			return;
		}
		else
			parent.gameObject.SetActive(true);
		
		tr = parent.FindChild("Label_SkillName");
		label = tr.GetComponent<UILabel>();
		label.text = skill.GetName();
		
		tr = parent.FindChild("Sprite_FrameIcon");
		spriteIcon = tr.GetComponent<UI2DSprite>();
		spriteIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(skill.iconName);

		string skillName = skill.GetName();
		string explanation = skill.GetSkillExplanation(1);
		string skillLevel = "Lv.1";
		// Assigning onPress replaces any handler left by an earlier unit. Pressing sets
		// _onSkillPopUp, which pauses Update's hide check, and releasing clears it. The tooltip
		// stays open until the next tap elsewhere.
		UIEventListener.Get(parent.gameObject).onPress = (go, onPress) => {
			if (onPress == true)
			{
				if (skillPopUp != null)
				{
					_onSkillPopUp = true;
					// The tooltip always shows level 1 text and cooldown, whatever level is
					// selected above.
					skillPopUp.ShowSkillToolTip(skillName, skill.GetCooldown(1), explanation, null, null, skillLevel);
					skillPopUp.Show();
				}
			}
			else
			{
				_onSkillPopUp = false;
			}
		};
	}

	private void _PlayStarEffect()
	{

	}

	private void _CreateHero(int unitid, long unitSeq)
	{
		// Any previous model is destroyed first, so only one hero is shown under the parent.
		if (_goHero != null)
		{
			GameObject.Destroy(_goHero);
			_goHero = null;
		}

		UdUnit	unit = new UdUnit();

		if (unitSeq > 0)
		{
			DataManager.instance.UdUnitInfo.TryGetValue(unitSeq, out unit);
		}

		// The loading indicator shown here is hidden in _SetUnit when the async build calls back.
		EvriViaUIManager.Inst.ShowLoadingIndicator();
		if (unit.unitSeq != 0)
		{
			EvriViaObjectMaker.MakeHeroAsync(unit, (goObj) =>
			{
				_SetUnit(goObj);
			});
		}
		else
		{
			GdUnit gdUnit = DataManager.instance.GdUnitInfo[unitid];
			EvriViaObjectMaker.MakeHeroAsync(gdUnit, (goObj) =>
			{
				_SetUnit(goObj);
			}, 1);
		}
	}

	private void _SetUnit(GameObject goObj)
	{
		// The indicator is hidden before the null check, so a failed build still clears it.
		EvriViaUIManager.Inst.HideLoadingIndicator();
		if (goObj == null)
			return;

		// The "NPC" tag matches the target tag given to SpinObject, so the spinner acts on this
		// model.
		goObj.tag = "NPC";
		SpinObject spin = goObj.GetComponent<SpinObject>();
		if (spin == null)
		{
			spin = goObj.AddComponent<SpinObject>();
		}
		spin._camType = CameraType.UICamera;
		spin._targetTag = "NPC";
		heroModelParent.gameObject.layer = 0;
		// The model is reparented only when it has no parent or a different one. After that, its
		// local transform is reset relative to heroModelParent.
		if (goObj.transform.parent == null)
		{
			SceneManager.nParentTrans(goObj, heroModelParent.gameObject);
		}
		else if (!goObj.transform.parent.Equals(heroModelParent) )
		{
			SceneManager.nParentTrans(goObj, heroModelParent.gameObject);
		}
		NGUITools.SetLayer(goObj, 0);
		NGUITools.SetChildLayer(goObj.transform, 0);
		var collider = goObj.GetComponent<CapsuleCollider>();
		if (collider == null)
		{
			collider = goObj.AddComponent<CapsuleCollider>();
		}

		collider.center = new Vector3(0.0f, 1.2f, 0.0f);
		collider.radius = 0.7f;
		collider.height = 3;

		if (goObj.GetComponent<ParticleScale>() == null)
			goObj.AddComponent<ParticleScale>().isDestroy = false;

		goObj.transform.localPosition = Vector3.zero;		
		goObj.transform.localRotation = Quaternion.identity;
		goObj.transform.localScale = Vector3.one;
		
		Animation anim = goObj.GetComponent<Animation>();
		if (anim != null)
        {
			string animName = "idle_02";
			// The model prefers a looping "idle_02", falls back to "attack_03", and queues
			// "idle_01" once after it. With neither clip, it just plays "idle_01".
			if (anim.GetClip(animName) == null)
				animName = "attack_03";

			if (anim.GetClip(animName) != null)
			{
				anim[animName].wrapMode = WrapMode.Loop;
				anim.Play(animName);
				anim["idle_01"].wrapMode = WrapMode.Once;
				anim.PlayQueued("idle_01");
			}
			else
			{
				anim["idle_01"].wrapMode = WrapMode.Once;
				anim.Play("idle_01");
			}
		}

		_goHero = goObj;

		// Other sound effects are stopped before the hero's intro voice plays.
		SoundManager.StopSFX();
		GlobalFunc.PlayVoice(_gdUnit.id, "Introduce_00");

		if (characterCam != null)
		{
			spin.characterCam = characterCam;
		}

		if (unitCamera != null)
		{
			unitCamera.target = _FindHitPoint(goObj.transform);
		}

		// Two specific models get a vertical offset, applied after the position reset above.
		if (goObj.name.ToLower().Contains("adrian"))
		{
			goObj.transform.localPosition = new Vector3(0.0f, -0.65f, 0.0f);
		}
		else if (goObj.name.ToLower().Contains("senaria"))
		{
			goObj.transform.localPosition = new Vector3(0.0f, -0.2f, 0.0f);
		}
	}

	/// <summary>
	/// Finds a camera target. It prefers a direct "HitPoint" child, otherwise it walks a Bip01 or
	/// Bip001 rig down Pelvis, Spine, Spine1, Neck and Head, stopping at the deepest bone found.
	/// For example, a rig with Pelvis and Spine but no Spine1 returns "Bip01 Spine". With no rig,
	/// it returns the root.
	/// </summary>
	private Transform	_FindHitPoint(Transform root)
	{
		Transform tr = root.Find("HitPoint");
		if (tr == null)
		{
			tr = root;
			Transform tr2 = tr.Find("Bip01");
			if (tr2 == null)
			{
				tr2 = tr.Find("Bip001");
			}
			if (tr2 != null)
			{
				tr = tr2;

				string name = tr.name;

				tr2 = tr.Find(string.Format("{0} Pelvis", name));
				if (tr2 != null)
				{
					tr = tr2;
					tr2 = tr.Find(string.Format("{0} Spine", name));
					if (tr2 != null)
					{
						tr = tr2;
						tr2 = tr.Find(string.Format("{0} Spine1", name));
						if (tr2 != null)
						{
							tr = tr2;
							tr2 = tr.Find(string.Format("{0} Neck", name));
							if (tr2 != null)
							{
								tr = tr2;
								tr2 = tr.Find(string.Format("{0} Head", name));
								if (tr2 != null)
								{
									tr = tr2;
								}
							}
						}
					}
				}
			}
		}
		return tr;
	}
	#endregion
}
