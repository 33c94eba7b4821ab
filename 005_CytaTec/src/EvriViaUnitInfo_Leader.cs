/*
 * Confirms a change of the user's leader unit by showing the current and the proposed leader side
 * by side with their leader skills. Callers set BeforeUnitId and AfterUnitSeq; InitData then fills
 * both halves, shows the popup and binds the buttons once. Pressing OK sends the change to the
 * server. On success the local leader is updated and each open screen that shows the leader is
 * refreshed.
 */
using UnityEngine;

public class EvriViaUnitInfo_Leader : EvriViaUI
{
	/// <summary>
	/// Looked up in the owned-unit table as the current leader for the left side.
	/// </summary>
	long _beforeUnitId;
	public long BeforeUnitId
	{
		get { return _beforeUnitId; }
		set { _beforeUnitId = value; }
	}

	long _afterUnitSeq;
	/// <summary>
	/// Init looks this unit sequence up in the owned-unit table.
	/// </summary>
	public long AfterUnitSeq
	{
		get { return _afterUnitSeq; }
		set { _afterUnitSeq = value; }
	}

	public override void InitData ()
	{
		base.InitData ();
		Init();

		InitAddEvent();
	}

	public UnityEngine.Transform _skillBefore;
	public UnityEngine.Transform _skillAfter;

	public UILabel _label;
	public override void Hide() 
    {
		base.Hide();
		SoundManager.PlaySFX("WindowClose" , false, 0.0f, float.MaxValue, float.MaxValue, new Vector3(), null, SoundDuckingSetting.DoNotDuck);
	}

	/// <summary>
	/// Keeps the buttons from being bound again when InitData runs for later leader changes. The
	/// handlers read fields, so they always act on the current values.
	/// </summary>
	bool _isInit;
	void InitAddEvent()
	{
		if(_isInit)
			return;

		_isInit = true;

		UnityEngine.Transform t = null;
		t = this.gameObject.transform.FindChild("Btn_Ok");
		UIEventListener.Get(t.gameObject).onClick = OnClickOk;

		t = this.gameObject.transform.FindChild("Sprite_BlackLayer");
		// Clicking the dark backdrop and clicking cancel both close the popup without changes.
		UIEventListener.Get(t.gameObject).onClick = delegate(GameObject go) { Hide(); };

		t = this.gameObject.transform.FindChild("Btn_Cancle");
		UIEventListener.Get(t.gameObject).onClick = delegate(GameObject go) { Hide(); };

	}

	/// <summary>
	/// The popup is shown only when both leader skills are found. A missing current skill only logs
	/// an error, a missing new skill shows an error popup, and in either case Show is skipped.
	/// </summary>
	void Init()
	{
		UdUnit beforeData = default(UdUnit);
		GdUnit beforeUnitData = default(GdUnit);

		if(DataManager.instance.UdUnitInfo.TryGetValue(_beforeUnitId, out beforeData))
			beforeUnitData = beforeData.gdUnit;

		UdUnit afterData = DataManager.instance.UdUnitInfo[_afterUnitSeq];
		GdUnit afterUnitData = afterData.gdUnit;
		// Stores the sequence from the record, and OnClickOk sends this value.
		_afterUnitSeq = afterData.unitSeq;

		_label.text = string.Format(LocalizationManager.GT_Etc("unit_setlader") ,afterUnitData.unitName);

		EvriViaSkill skillData = null;
		if(!Global.skillTriggerData.TryGetValue(beforeUnitData.skill01Id, out skillData))
		{
			Debug.LogError("Skill idx Error!");
			return;
		}
		
		SetSkillInfo(_skillBefore, skillData, beforeData, beforeUnitData , beforeData.GetUnitName());

		if(!Global.skillTriggerData.TryGetValue(afterUnitData.skill01Id, out skillData))
		{
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("unit_leaderskill_error"));
			return;
		}
		
		SetSkillInfo(_skillAfter, skillData, afterData, afterUnitData , afterData.GetUnitName());

		Show();
	}

	void SetSkillInfo(UnityEngine.Transform tParent, EvriViaSkill skillData, UdUnit udUnit, GdUnit gdUnit , string unitName)
	{		
		UnityEngine.Transform t = null;
		UILabel label = null;
		
		EvriViaHeroSlot heroSlot = null;
		UI2DSprite sprite = null;
		
		
		t = tParent.FindChild("Obj_HeroSlot_S");
		
		heroSlot = t.GetComponent<EvriViaHeroSlot>();
        heroSlot.Set(udUnit.unitSeq, false, true);
		
		t = tParent.FindChild("Label_HeroName");		
		label = t.GetComponent<UILabel>();		
		label.text = unitName;
		
		t = tParent.FindChild("Obj_LeaderSkill/Label_SkillName");
		label = t.GetComponent<UILabel>();
		label.text = skillData.GetName();
		
		t = tParent.FindChild("Label_SkillInfo");
		label = t.GetComponent<UILabel>();
		// The skill explanation is shown at level 1.
		label.text = skillData.GetSkillExplanation(1);

		t = tParent.FindChild("Obj_LeaderSkill/Sprite_FrameIcon");

		sprite = t.GetComponent<UI2DSprite>();			
		sprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(skillData.iconName);
	}

	/// <summary>
	/// The old leader is saved before the field is overwritten, so the refreshes receive both the
	/// old and the new leader. The new value is written before the refreshes so that each screen
	/// reads it.
	/// </summary>
	void OnClickOk(GameObject go)
	{
		NetworkManager.ModifyUserLeaderUnit(DataManager.instance.UdUserInfo.sNo, _afterUnitSeq, delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
		{		
			NetworkManager.ModifyUserLeaderUnitResult packet = res.GetData<NetworkManager.ModifyUserLeaderUnitResult>();

			// A code of "0" means success; any other code is passed to the common error handler.
			if(packet.Code.Equals("0"))
			{
				long beforeLeaderUnit = DataManager.instance.UdUserInfo.userLeaderUnit;
				DataManager.instance.UdUserInfo.userLeaderUnit = _afterUnitSeq;

				EvriViaUnitList unitListUI = EvriViaUIManager.Inst.GetUI<EvriViaUnitList>(EvriViaUIManager.Kind.HeroManagementList);

				if(unitListUI != null)
				{
					unitListUI.RefreshLeader(beforeLeaderUnit, DataManager.instance.UdUserInfo.userLeaderUnit);
				}

				EvriViaUnitInfo unitInfoUI = EvriViaUIManager.Inst.GetUI<EvriViaUnitInfo>(EvriViaUIManager.Kind.HeroInfo);

				if(unitInfoUI != null)
				{
					unitInfoUI.RefreshUnit(DataManager.instance.UdUserInfo.userLeaderUnit, beforeLeaderUnit);
				}
				// Closes the hero info UI only when it is open, like the refresh just above.
				EvriViaUI heroInfoUI = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroInfo);
				if(heroInfoUI != null)
					heroInfoUI.Back();

				EvriViaUserInfoUI userInfoUI = EvriViaUIManager.Inst.GetUI<EvriViaUserInfoUI>(EvriViaUIManager.Kind.Common_UserInfo);

				if(userInfoUI != null)
				{
					userInfoUI.Refresh();
				}

				EvriViaPartyManagementUI partyUI = EvriViaUIManager.Inst.GetUI<EvriViaPartyManagementUI>(EvriViaUIManager.Kind.Arena_PartyEdit);
		
				if(partyUI != null)
				{
					partyUI.partyManageView.Refresh(false);
				}

				if(EvriViaWorldMapController.sharedInstance != null)
				{
					EvriViaWorldMapController.sharedInstance.ChangeLeaderUnit(_afterUnitSeq);
				}

                EvriViaUI worldMapUnit = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.WorldMapStageObj);
                if (worldMapUnit != null)
                {
                    ((EvriViaWorldMap3DStageObjUI)worldMapUnit).CreateUnit(_afterUnitSeq);
                }
			}
			else
			{
				NetworkManager.APIError(packet.Code);
			}
		});
	}
}
