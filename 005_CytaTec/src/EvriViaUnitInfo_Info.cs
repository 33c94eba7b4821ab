/*
 * Shows the details of one owned unit, chosen by UnitSeq before InitData runs: name and level,
 * four skill slots, four equipment slots with grade-based locks, experience, grade stars, class,
 * stats and element, plus a 3D model that is loaded asynchronously. InitData runs Init, which
 * fetches the owned and base unit records and passes them to InitSkill, InitEquip, InitLeftInfo
 * and CreateHero in turn. The model arrives later through SetUnit, which parents it, starts its
 * animation and aims the camera. Skill slots open a tooltip while pressed, and the _onSkillPopUp
 * flag set by that press handler stops Update from hiding the tooltip until release.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EvriViaUnitInfo_Info : EvriViaUI
{
	/// <summary>
	/// Seconds each star takes to scale from zero to full size in StarEffect. Stars pop in one
	/// after another, so the whole row takes about this value times the star count.
	/// </summary>
	public float _stardelay = 0.01f;
	/// <summary>
	/// Holds the star tween that is currently running, so InitLeftInfo can destroy it before
	/// restarting the row.
	/// </summary>
	private GoTween _tween;
	/// <summary>
	/// Seconds for the count-up tweens on the experience, power and stat labels and on the
	/// experience bar.
	/// </summary>
	public float Delay = 0.3f;

    private long _unitSeq;

	public long UnitSeq
	{
		get { return _unitSeq; }
		set { _unitSeq = value; }
	}

    /// <summary>
    /// Hiding on both disable and enable keeps a tooltip opened for an earlier unit from staying up
    /// when the panel is shown again.
    /// </summary>
    public void OnDisable()
    {
        if (skillPopUp != null)
        {
            skillPopUp.Hide();
        }
    }

    public void OnEnable()
    {
        if (skillPopUp != null)
        {
            skillPopUp.Hide();
        }
    }

    /// <summary>
    /// Closes the skill tooltip when the user presses anywhere whose raycast hit is not a child of
    /// an object named Obj_SkillInfo. Touch is checked first: while any touch is present the mouse
    /// is ignored. A touch counts in every phase except ended and cancelled, so a held finger keeps
    /// testing each frame. A press that hits no collider leaves the tooltip open.
    /// </summary>
    private void Update()
    {
        // While a skill slot is held down the tooltip must stay, so no hiding is done.
        if (!_onSkillPopUp)
        {
            if (Input.touchCount > 0)
            {
                Touch t = Input.GetTouch(0);
                if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                {
                    Ray ray = UICamera.currentCamera.ScreenPointToRay(t.position);
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                    {
                        if (hit.transform == null || hit.transform.parent == null || !hit.transform.parent.name.Equals("Obj_SkillInfo"))
                        {
                            if (skillPopUp != null)
                            {
                                skillPopUp.Hide();
                            }
                        }
                    }
                }
            }
            else if (Input.GetMouseButtonDown(0))
            {
                Ray ray = UICamera.currentCamera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                {
                    if (hit.transform == null || hit.transform.parent == null || !hit.transform.parent.name.Equals("Obj_SkillInfo"))
                    {
                        if (skillPopUp != null)
                        {
                            skillPopUp.Hide();
                        }
                    }
                }
            }
        }
    }

	/// <summary>
	/// The four equipment icon instances, built once by Init and then reused. Index i matches
	/// equipment dummy type i + 1 in InitEquip.
	/// </summary>
	List<GameObject> _listEquip = new List<GameObject>();

	public override void InitData() 
	{
		base.InitData ();
		Init ();
	}

	public UnityEngine.Transform[] _parentSkill;
	public UIGrid _gridSkill;
	public UnityEngine.Transform[] _parentEquip;

	public UnityEngine.GameObject[] _equipLock;
	public UILabel _labelMaxLv;

	public UnityEngine.GameObject[] _goStar;

	public UISprite _spriteEM;
	public UILabel _labelJob;
	public UILabel _labelPower;
	public UILabel _labelAtk;
	public UILabel _labelDef;
	public UILabel _labelRes;

	public UILabel _labelHP;
	public UILabel _labelEle;
	public UILabel _labelName;

	public Transform _heroModelParent;

	public UISprite _spriteEle;
	public UILabel _labelExp;
	public UISprite _spriteExp;

	public Camera characterCam;
	public EvriViaUnitInfo_Camera unitCamera;

	/// <summary>
	/// Stops with an error log when UnitSeq is not among the owned units, which leaves the previous
	/// contents on screen.
	/// </summary>
	void Init()
	{
		UdUnit udUnit = default(UdUnit);

		if(DataManager.instance.UdUnitInfo.TryGetValue(_unitSeq, out udUnit) == false)
		{
			Debug.LogError("미보유 유닛 빠짐");
			return;
		}

		GdUnit unitData = DataManager.instance.GdUnitInfo[udUnit.unitId];

		// Icons are created only on the first Init, so later calls for other units reuse them.
		// _parentEquip needs at least four entries.
		if(_listEquip.Count == 0)
		{
			GameObject goChild = Resources.Load("UI/Icon/Obj_AllIcon") as GameObject;
			for(int i = 0; i < 4; i++)
			{			
				GameObject go = NGUITools.AddChild(_parentEquip[i].gameObject, goChild);
				_listEquip.Add(go);
			}
		}

		_labelName.text = string.Format("Lv.{0} {1}", udUnit.unitLevel, udUnit.GetUnitName());

		InitSkill(unitData, udUnit);
		InitEquip(unitData, udUnit);
		InitLeftInfo(udUnit, unitData);
		CreateHero(unitData.id, udUnit.unitSeq);

	}

	/// <summary>
	/// Display order differs from the skill arrays: slot 0 shows skill index 1, slot 1 shows index
	/// 2, slot 2 shows index 0 and slot 3 shows index 3, each with the matching level entry. Unit
	/// grade is the owned grade, or the base grade when the owned value is zero.
	/// </summary>
	void InitSkill(GdUnit gdUnit, UdUnit udUnit)
	{
		int[] skillIds = gdUnit.GetSkillId();
		int[] skillLvs = udUnit.GetSkillLv();
		int skillMaxLv = GdUnitSkillCost.MaxSkillLevel(udUnit.unitLevel);
		int unitGrade = udUnit.unitGrade != 0 ? udUnit.unitGrade : gdUnit.unitGrade;
		EvriViaSkill skillData = null;

		Global.skillTriggerData.TryGetValue(skillIds[1], out skillData);
		SetSkill(_parentSkill[0], 1, skillData, skillLvs[1], skillMaxLv, unitGrade, 0);

		Global.skillTriggerData.TryGetValue(skillIds[2], out skillData);
		SetSkill(_parentSkill[1], 2, skillData, skillLvs[2], skillMaxLv, unitGrade, Global.SKILL_OPEN_UNIT_GRADE[0]);

		Global.skillTriggerData.TryGetValue(skillIds[0], out skillData);
		SetSkill(_parentSkill[2], 3, skillData, skillLvs[0], skillMaxLv, unitGrade, Global.SKILL_OPEN_UNIT_GRADE[1]);

		Global.skillTriggerData.TryGetValue(skillIds[3], out skillData);
		SetSkill(_parentSkill[3], 4, skillData, skillLvs[3], skillMaxLv, unitGrade, Global.SKILL_OPEN_UNIT_GRADE[2]);

		// Repositioning after the slots are toggled lets the grid close up the gaps left by hidden
		// slots.
		_gridSkill.repositionNow = true;
		_gridSkill.Reposition();
	}

    public EvriViaUIToolTip skillPopUp;
    /// <summary>
    /// True between press and release on a skill slot. Update reads it to keep the tooltip open.
    /// </summary>
    private bool _onSkillPopUp = false;
	/// <summary>
	/// A null skill hides the whole slot. Name, explanation and level text are computed here and
	/// captured by the press handler, so the tooltip shows the level passed to this call. Assigning
	/// onPress replaces any handler from an earlier call rather than adding a second one.
	/// </summary>
	void SetSkill(UnityEngine.Transform parent, int skillType, EvriViaSkill skill, int skillLv, int skillMaxLv, int unitGrade, int openGrade)
	{
		UnityEngine.Transform t = null;
		UILabel label = null;
		UI2DSprite sprite = null;

		if(skill == null)
		{
			parent.gameObject.SetActive(false);
			return;
		}
		else
			parent.gameObject.SetActive(true);


		t = parent.FindChild("Label_SkillName");
		label = t.GetComponent<UILabel>();
		label.text = skill.GetName();

		t = parent.FindChild("Sprite_FrameIcon");
		sprite = t.GetComponent<UI2DSprite>();

		sprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(skill.iconName);

        string skillName = skill.GetName();
        string explanation = skill.GetSkillExplanation(skillLv);
        string skillLevel = "Lv." + skillLv.ToString();
        UIEventListener.Get(parent.gameObject).onPress = (go, onPress) => { 
            if (onPress)
            {
                if (skillPopUp != null)
                {
                    _onSkillPopUp = true;
                    // The cooldown for the given level is cast to int, which drops any fraction;
                    // for example 7.8 shows as 7.
                    skillPopUp.ShowSkillToolTip(skillName, (int)skill.GetCooldown(skillLv), explanation, null, null, skillLevel, new Vector3());                            
                    
                    skillPopUp.Show();
                }
            }
            else
            {
                _onSkillPopUp = false;
            }
        
        };
	}

	/// <summary>
	/// Equipment indexes 2 and 3 are accessory slots opened by grade. At or above
	/// UNIT_ACC_OPEN_GRADE[1] both are open, at or above [0] only the first is open, and below that
	/// both show their lock objects.
	/// </summary>
	void InitEquip(GdUnit gdUnit, UdUnit udUnit)
	{
		if(udUnit.unitGrade >= Global.UNIT_ACC_OPEN_GRADE[1])
		{
			_listEquip[2].SetActive(true);
			_listEquip[3].SetActive(true);
			_equipLock[0].SetActive(false);
			_equipLock[1].SetActive(false);
		}
		else if(udUnit.unitGrade >= Global.UNIT_ACC_OPEN_GRADE[0])
		{
			_listEquip[2].SetActive(true);
			_listEquip[3].SetActive(false);
			_equipLock[0].SetActive(false);
			_equipLock[1].SetActive(true);
		}
		else
		{
			_listEquip[2].SetActive(false);
			_listEquip[3].SetActive(false);
			_equipLock[0].SetActive(true);
			_equipLock[1].SetActive(true);
		}

		// Each lock opens an explanation popup, and the index passed selects which message.
		if(_equipLock[0] != null)
		{
			UIEventListener.Get(_equipLock[0]).onClick = delegate(GameObject go) { _OnClickLockButton(go, 1); };
		}

		if(_equipLock[1] != null)
		{
			UIEventListener.Get(_equipLock[1]).onClick = delegate(GameObject go) { _OnClickLockButton(go, 2); };
		}

		// Dummy types 1 to 4 map to icons 0 to 3. InitEquipObj sets each icon active again
		// depending on whether its equipment is found, so that call decides the icon's final
		// visibility.
		for(int i = 1; i <= 4; i++)
		{
			UdEquip udEquip = DataManager.instance.GetUdEquipOfUnit(udUnit.unitSeq, (UdEquipDummyType)i);
			InitEquipObj(_listEquip[i - 1], udEquip.equipSeq);
		}
	}

	/// <summary>
	/// An equipSeq that is not in the equipment table hides the icon. A found one fills the slot,
	/// sizes it to 85 by 85 and routes its click to OnClickItemslot.
	/// </summary>
	void InitEquipObj(GameObject goObj, long equipSeq)
	{
		UdEquip udEquip = default(UdEquip);

		InventoryItemSlot itemslot = goObj.GetComponent<InventoryItemSlot>();
		itemslot.widget.width = 85;
		itemslot.widget.height = 85;

		if(DataManager.instance.UdEquipInfo.TryGetValue(equipSeq, out udEquip))
		{
			itemslot.gameObject.SetActive(true);
			itemslot.SetItem(udEquip, false, true, false);
			itemslot.onClick = delegate() { OnClickItemslot(itemslot); };
		}
		else
		{
			itemslot.gameObject.SetActive(false);
		}
	}

    List<UISprite> _listStar = new List<UISprite>();

	/// <summary>
	/// Animates the queued stars one at a time. The first star scales up over _stardelay; its
	/// completion callback pins its scale to one, drops it from the list and calls this method
	/// again. The chain ends when the list is empty.
	/// </summary>
	void StarEffect()
	{
		if(_listStar.Count == 0)
		{
			return;
		}

		_tween = Go.to(_listStar[0].transform , _stardelay, new GoTweenConfig().scale(Vector3.one, false).onComplete(delegate(AbstractGoTween tween){
			
			_listStar[0].transform.localScale = Vector3.one;
			_listStar.RemoveAt(0);
			StarEffect();
		}));
	}

	/// <summary>
	/// The experience ratio is progress within the current level, taken from cumulative totals, so
	/// a level-exp entry for unitLevel - 1 must also exist. Example: previous total 100, current
	/// total 300 and unit exp 150 give (150 - 100) / (300 - 100) = 0.25, so the label counts to 25
	/// and the bar fills a quarter. A current total of zero gives a ratio of 0.
	/// </summary>
	void InitLeftInfo(UdUnit udUnit, GdUnit gdUnit)
	{
		GdUnitLevelExp data = DataManager.instance.GdUnitLevelExpInfo[udUnit.unitLevel];

		long beforeNeedExp = DataManager.instance.GdUnitLevelExpInfo[udUnit.unitLevel - 1].needExpSum;
		long needExp = data.needExpSum;

		float ratio = needExp != 0 ? (float)(udUnit.unitExp - beforeNeedExp)/(float)(needExp-beforeNeedExp) : 0.0f;
		// "Max" stays only at max level; otherwise the tween replaces it with the percentage.
		_labelExp.text = "Max";

        if (udUnit.IsMaxLevel())
        {
            ratio = 1.0f;
            _spriteExp.fillAmount = 1.0f;
        }
        else
            Go.to(_labelExp, Delay, new GoTweenConfig().stringIntProp("text", (int)(ratio * 100), false, true, false, false));

        Go.to(_spriteExp, Delay, new GoTweenConfig().floatProp("fillAmount", ratio, false));

		int unitMaxGrade = gdUnit.unitMaxGrade;	//최대 승급 단계.
		int unitMaxLvAfterGrade = Math.Max(udUnit.unitGrade, gdUnit.unitGrade);

        if (udUnit.unitLevel == Global.MAX_UNIT_LEVEL)
        {
            _labelMaxLv.text = "MAX";
        }
        else
        {
            _labelMaxLv.text = string.Format("{0}/{1}", udUnit.unitLevel, Global.MAX_UNIT_LEVEL);
        }

		// Stars from the previous unit are shrunk, the list is emptied and the running tween is
		// destroyed before the new row is queued, so the old chain cannot keep removing entries
		// from the new list.
		for(int i = 0; i < _listStar.Count; i++)
		{
			_listStar[i].transform.localScale = Vector3.zero;
		}
		_listStar.Clear();
		if(_tween != null)
		{
			_tween.destroy();
			_tween = null;
		}

		int currGrade = Math.Max(udUnit.unitGrade, gdUnit.unitGrade);
		// Grade 6 gives every star an empty sprite name; other grades get the standard star
		// sprite.
		string spriteName = currGrade == 6 ? string.Empty : "Img_unit_grade";

		UISprite sp = null;
		// At most five stars are queued. For example, grade 3 queues stars 0 to 2 at zero scale,
		// and the next loop deactivates stars from index 3 onward.
		for(int i = 0; i < Mathf.Min(currGrade, 5); i ++)
		{
			sp = _goStar[i].GetComponent<UISprite>();
			sp.spriteName = spriteName;
			_goStar[i].SetActive(true);
			_listStar.Add(sp);
			_goStar[i].transform.localScale = Vector3.zero;
		}

		for(int i = Math.Max(udUnit.unitGrade, gdUnit.unitGrade); i < _goStar.Length; i++)
		{
			_goStar[i].SetActive(false);
		}

		StarEffect();

		// The class type is padded to two digits, so class 2 gives Ui_Nb_Hero_Attri_02_L. The job
		// text key is 284 plus the class type.
		_spriteEM.spriteName = string.Format("Ui_Nb_Hero_Attri_{0:00}_L", gdUnit.classType);
        _labelJob.text = LocalizationManager.GT_Etc((284 + (int)gdUnit.classType).ToString(), false);

		// Each value label is set to 0 and then tweened to its value, so the numbers count up over
		// Delay.
		_labelPower.text = "0";
		Go.to(_labelPower, Delay, new GoTweenConfig().stringIntProp("text", udUnit.GetCombatForce(), true, false, false, false));

		CytaTec.StatInfo statInfo = udUnit.GetStatInfo(true, true);

		_labelAtk.text = "0";

		UILabel _statTitle = this.gameObject.transform.FindChild("Obj_EmInfo/StatInfo/Label/Label_ATKTEXT").GetComponent<UILabel>();

        // Mage and Priest show spell power under the magic title; every other class shows attack
        // power under the attack title.
        if (gdUnit.classType == (byte)CytaTec.JobType.Mage || gdUnit.classType == (byte)CytaTec.JobType.Priest)
        {
            _statTitle.text = LocalizationManager.GT_Etc("st_magic",false);
			Go.to(_labelAtk, Delay, new GoTweenConfig().stringIntProp("text", (int)Math.Round(statInfo.outputs[CytaTec.StatType.SpellPower]), true, false, false, false));
        }
		else
		{

            _statTitle.text = LocalizationManager.GT_Etc("st_atk", false);
			Go.to(_labelAtk, Delay, new GoTweenConfig().stringIntProp("text", (int)Math.Round(statInfo.outputs[CytaTec.StatType.AttackPower]), true, false, false, false));
		}

		_labelDef.text = "0";
		Go.to(_labelDef, Delay, new GoTweenConfig().stringIntProp("text", (int)Math.Round(statInfo.outputs[CytaTec.StatType.Armor]), true, false, false, false));

        _labelRes.text = "0";
        Go.to(_labelRes, Delay, new GoTweenConfig().stringIntProp("text", (int)Math.Round(statInfo.outputs[CytaTec.StatType.Resist]), true, false, false, false));

        _labelHP.text = "0";
        Go.to(_labelHP, Delay, new GoTweenConfig().stringIntProp("text", (int)Math.Round(statInfo.outputs[CytaTec.StatType.HP]), true, false, false, false));

		// Element values outside the five cases keep the text "none", while the sprite and colour
		// still use the element value.
		string strEle = "none";

		Color eleColor = GlobalFunc.GetInstance().GetElementColor(statInfo.element);
		switch(statInfo.element)
		{
		case CytaTec.ElementType.Fire: 	strEle = LocalizationManager.GT_Etc("st_elemental_fire",false);	break;
		case CytaTec.ElementType.Water: 	strEle = LocalizationManager.GT_Etc("st_elemental_water",false);	break;
		case CytaTec.ElementType.Earth: 	strEle = LocalizationManager.GT_Etc("st_elemental_nature",false);	break;
		case CytaTec.ElementType.Light: 	strEle = LocalizationManager.GT_Etc("st_elemental_light",false);	break;
		case CytaTec.ElementType.Dark: 	strEle = LocalizationManager.GT_Etc("st_elemental_dark",false);	break;
		}

		_spriteEle.spriteName = string.Format("Ui_Nb_Elemental_{0:00}", (int)statInfo.element);
		_labelEle.text = strEle;
		_labelEle.color = eleColor;
	}

	GameObject _goHero;
	/// <summary>
	/// Destroys the previous model first. The owned record is preferred; if the lookup leaves a
	/// record whose sequence is zero, the model is built from base data for unitid instead. The
	/// loading indicator shown here is hidden by SetUnit when the build calls back.
	/// </summary>
	void CreateHero(int unitid, long unitSeq)
	{
		if(_goHero != null)
		{
			UnityEngine.Object.Destroy(_goHero);
			_goHero = null;
		}

        UdUnit udUnit;
        DataManager.instance.UdUnitInfo.TryGetValue(unitSeq, out udUnit);

        EvriViaUIManager.Inst.ShowLoadingIndicator ();

        if (udUnit.unitSeq != 0)
        {
            EvriViaObjectMaker.MakeHeroAsync(udUnit, delegate(GameObject goObj)
            {
                SetUnit(goObj);
            }
            , null, true, true);
        }
        else
        {
            GdUnit gdUnit = DataManager.instance.GdUnitInfo[unitid];

            EvriViaObjectMaker.MakeHeroAsync(gdUnit, delegate(GameObject goObj)
            {
                SetUnit(goObj);
            }
            , 1, null);            
        }
	}

    /// <summary>
    /// The loading indicator is hidden before the null check, so a failed build still clears it.
    /// </summary>
    void SetUnit(GameObject goObj)
    {
        EvriViaUIManager.Inst.HideLoadingIndicator();

        if (goObj == null)
            return;


        // The NPC tag matches the target tag given to SpinObject, and the capsule collider added
        // below gives the model a body to hit.
        goObj.tag = "NPC";
        SpinObject s = goObj.GetComponent<SpinObject>();

        if (s == null)
           s =  goObj.AddComponent<SpinObject>();

        s._camType = CameraType.UICamera;
        s._targetTag = "NPC";

        // The model is re-parented only when it is not already under the hero parent. All its
        // objects then move to layer 0.
        _heroModelParent.gameObject.layer = 0;
        if (goObj.transform.parent == null)
            SceneManager.nParentTrans(goObj, _heroModelParent.gameObject);
        else
        {
            if(!goObj.transform.parent.Equals(_heroModelParent))
                SceneManager.nParentTrans(goObj, _heroModelParent.gameObject);
        }

        NGUITools.SetLayer(goObj, 0);
        NGUITools.SetChildLayer(goObj.transform, 0);

        CapsuleCollider cc = goObj.GetComponent<CapsuleCollider>();

        if (cc == null)
            cc = goObj.AddComponent<CapsuleCollider>();

       cc.center = new Vector3(0, 1.2f, 0);
       cc.radius = 0.7f;
       cc.height = 3.0f;     

		if(goObj.GetComponent<ParticleScale>() == null)
        {
			goObj.AddComponent<ParticleScale>().isDestroy = false;
		}

		// The local transform is reset after parenting, so the model sits at the parent's origin.
		// The name checks at the end override this position.
		goObj.transform.localPosition = Vector3.zero;
		goObj.transform.localRotation = Quaternion.identity;
		goObj.transform.localScale = Vector3.one;

        Animation ani = goObj.GetComponent<Animation>();
		if(ani != null)
		{
			// Plays idle_02 once, or attack_03 when idle_02 is missing, and then queues a looping
			// idle_01. When neither clip exists, idle_01 loops at once.
			string wait = "idle_02";
			
			if(ani.GetClip(wait) == null)
				wait = "attack_03";

			if(ani.GetClip(wait) != null)
			{
				ani[wait].wrapMode = WrapMode.Once;
				ani.Play(wait);
				ani["idle_01"].wrapMode = WrapMode.Loop;
				ani.PlayQueued("idle_01");
			}
			else
			{
				ani["idle_01"].wrapMode = WrapMode.Loop;
				ani.Play("idle_01");
			}
		}

		// Stored so that the next CreateHero can destroy it.
		_goHero = goObj;
        UdUnit udUnit = DataManager.instance.UdUnitInfo[_unitSeq];
		
		// Other sound effects are stopped before the unit's introduction voice plays.
		SoundManager.StopSFX();
		GlobalFunc.PlayVoice(udUnit.unitId, "Introduce_00", 0.0f, null);


        if (characterCam != null)
        {
            s.characterCam = characterCam;
        }

        if (unitCamera != null)
        {
            // The camera aims at the bone found by _FindHitPoint.
            unitCamera.target = _FindHitPoint(goObj.transform);
        }

        // Models whose names contain these strings are lowered by a fixed offset.
        if(goObj.name.ToLower().Contains("adrian"))
        {
            goObj.transform.localPosition = new Vector3(0f, -0.65f, 0f);
        }
        else if (goObj.name.ToLower().Contains("senaria"))
        {
            goObj.transform.localPosition = new Vector3(0f, -0.2f, 0f);
        }
    }

    /// <summary>
    /// Returns a child named HitPoint when one exists. Otherwise it walks from Bip01 (or Bip001)
    /// down through Pelvis, Spine, Spine1, Neck and Head, each prefixed with that root bone's name,
    /// and stops at the deepest one found. For example, Bip01 with Pelvis and Spine but no Spine1
    /// returns "Bip01 Spine". With no biped root it returns root.
    /// </summary>
    private Transform _FindHitPoint(Transform root)
    {

        Transform target = root.Find("HitPoint");
        if (target == null)
        {
            target = root;
            Transform finder = target.Find("Bip01");
            if (finder == null)
                finder = target.Find("Bip001");

            if (finder != null)
            {
                target = finder;

                string name = target.name;
                finder = target.Find(string.Format("{0} Pelvis", name));
                if (finder != null)
                {
                    target = finder;
                    finder = target.Find(string.Format("{0} Spine", name));
                    if (finder != null)
                    {
                        target = finder;
                        finder = target.Find(string.Format("{0} Spine1", name));
                        if (finder != null)
                        {
                            target = finder;
                            finder = target.Find(string.Format("{0} Neck", name));
                            if (finder != null)
                            {
                                target = finder;
                                finder = target.Find(string.Format("{0} Head", name));
                                if (finder != null)
                                {
                                    target = finder;
                                }
                            }
                        }
                    }
                }
            }
        }
        return target;
    }	

	/// <summary>
	/// Indexes 1 and 2 match the two accessory locks bound in InitEquip; any other index only plays
	/// the click.
	/// </summary>
	void _OnClickLockButton(GameObject go, int lockIdx)
	{	
		SoundManager.PlaySFX("Click" , false, 0.0f, float.MaxValue, float.MaxValue, new Vector3(), null, SoundDuckingSetting.DoNotDuck);

		if(lockIdx == 1)
		{	
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("unit_popup_accslot1_error"));
		}
		else if(lockIdx == 2)
		{
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("unit_popup_accslot2_error"));
		}
	}

    /// <summary>
    /// A slot whose equipment sequence is 0 does nothing. Otherwise it opens the center panel,
    /// switches it to the hero equipment info sub panel and sets that panel's variables before its
    /// InitData runs.
    /// </summary>
    private void OnClickItemslot(InventoryItemSlot slot)
	{
        long userItemId = (long)slot.userItemId;
		UdEquip equip = DataManager.instance.UdEquipInfo[userItemId];
		
		if(equip.equipSeq == 0)
		{
			return;
		}
		
		SoundManager.PlaySFX("Click" , false, 0.0f, float.MaxValue, float.MaxValue, new Vector3(), null, SoundDuckingSetting.DoNotDuck);
		
		GdEquip data = equip.CallItemEquipData;
		
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Panel_Center , true);
		EvriViaUI _subUI = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center);	
		_subUI = ((EvriViaPanelCenter)_subUI).ShowSubPanel(EvriViaPanelCenter.KIND.HERO_EQUIP_INFO, true);
		
		EvriViaPanelHeroEquipInfo panel = (EvriViaPanelHeroEquipInfo)_subUI;
		
		panel.NowBtnType = EvriViaPanelHeroEquipInfo.BTN_TYPE.BTN_04;
        panel.InitVariables(data.id, (long)equip.equipSeq, (long)equip.unitSeq, true, false, true, 0, 0,true,"604");
		panel.InitData();		
	}
}
