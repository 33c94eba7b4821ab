/*
 * Drives the stage-selection panel shown over the 3D world map for one zone at a time. It builds
 * pooled stage nodes from game data and the user's progress, and places the user's delegate hero
 * model beside the furthest reached stage. It switches zones with a camera tween and starts a
 * stage either through a quest scenario or through the sub-stage panel. InitData feeds
 * InitStageInfo, which calls _InitSubStage, then CreateUnit and SetBasicUnit, with
 * _AnimateSubStage fading the nodes in. The current zone lives in static fields on
 * EvriViaWorldMapController, so every reader sees the same value. Tutorial scenarios are picked
 * from the user's tutorial status before normal play resumes.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public class EvriViaWorldMap3DStageObjUI : EvriViaUI {
	#region Fields

	public override Layer layer { get { return Layer.Common; } }

	/// <summary>
	/// Prefab cloned under _goParent by CreateObj whenever the pool of spare stage nodes is empty.
	/// </summary>
	public GameObject _goResource;
	public GameObject _goParent;

	//Line에 쓰이는 Texture게임오브젝트
	public UITexture _uiTexture;

	/// <summary>
	/// Handle of _AnimateSubStage, which is started on the world map controller rather than on this
	/// component.
	/// </summary>
	private Coroutine _routine;
	/// <summary>
	/// Handle of the InitTexture coroutine, started on this component.
	/// </summary>
	private Coroutine _routineTexture;
	private GoTween _tween;
	private GoTween _tweenAlpha;
	
	/// <summary>
	/// Stage nodes in use, in the same order as the zone's stages from GetGdStages; the
	/// Tutorial_GetStageObj getters index into this order.
	/// </summary>
	private List<GameObject> _list = new List<GameObject>();
	/// <summary>
	/// Spare deactivated nodes that Clear returns and CreateObj reuses, last in first out.
	/// </summary>
	private List<GameObject> _listTemp = new List<GameObject>();

	/// <summary>
	/// Delegate hero model; its name is set to the unit sequence number so CreateUnit can tell
	/// whether the loaded model still matches.
	/// </summary>
	private GameObject _goNowHero;
	/// <summary>
	/// Node of the highest-id stage the user has data for, set only while the shown zone is the
	/// difficulty's last zone; null otherwise.
	/// </summary>
	private GameObject _goLastZone;

	/// <summary>
	/// Camera move tween started by SetStageInfo; _goTweenZoneObj raises the selected zone object
	/// once that move ends.
	/// </summary>
	private GoTween _goTween;
	private GoTween _goTweenZoneObj;

   	/// <summary>
   	/// Makes InitData call SetStageInfo on its first run only.
   	/// </summary>
   	private	bool _isInit;

	#endregion
	#region Properties

	/// <summary>
	/// Read and written through static controller fields, so any instance and the controller share
	/// one current zone.
	/// </summary>
	public int zoneId { get { return EvriViaWorldMapController.zoneId; } set { EvriViaWorldMapController.zoneId = value; } }
	public int lastZoneId { get { return EvriViaWorldMapController.lastZoneId; } }
	public byte difficultyType { get { return EvriViaWorldMapController.difficultyType; } }

	public Transform NormalStageParent { get { return EvriViaWorldMapController.sharedInstance.worldMap3D.normalStageParent; } }
	public Transform SubCam { get { return EvriViaWorldMapController.sharedInstance.worldMap3D.camRoot; } }

	#endregion
	#region Methods
	/// <summary>
	/// On fade-in the hero reappears only when the shown zone is the difficulty's last zone,
	/// looping its idle clip; on fade-out it is always hidden.
	/// </summary>
	public override void FadeInOut(bool isFadeIn, float duration = 0.3f, EventDelegate.Callback action = null)
	{
		base.FadeInOut(isFadeIn, duration, action);

        if (_goNowHero != null)
	    {
		    if (isFadeIn)
		    {
				if (UdZone.GetLastZone(difficultyType) == zoneId)
					{
					    _goNowHero.SetActive(isFadeIn);
					    _goNowHero.GetComponent<Animation>().Play("idle_01");
					    _goNowHero.GetComponent<Animation>().wrapMode = WrapMode.Loop;
				    }
		    }
		    else
		    {
			    _goNowHero.SetActive(false);
		    }
	    }
	}

	/// <summary>
	/// Nodes are returned to the pool first so the rebuild below starts from an empty _list.
	/// </summary>
	public override void InitData() {
		base.InitData();

		Clear();

		var tParent = transform.Find("Obj_Parent");
		if(tParent != null)
		{
			tParent.localScale = Vector3.one;
		}

		transform.localPosition = Vector3.forward * 1000f;
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_WorldStageLabel);
		
		// On this first call zoneId equals its own argument, so SetStageInfo takes its early
		// branch and only touches zone heights; no camera tween or recursion into InitData
		// happens.
		if( !_isInit )
		{
		   _isInit = true;

		   SetStageInfo(zoneId);       
        }

		// Handlers are assigned, not added, so repeated InitData calls do not stack click
		// callbacks.
		InitAddEvent();
        InitStageInfo(true);	
	}

	//튜토리얼 씬 시나리오 처리
	public bool ShowTutorialSceanrio()
	{		
		// Returns true when a tutorial scenario was started or a stage was launched automatically.
		// gdStage keeps id 0 unless status 13 picks the easy stage of zone 1, and only a non-zero
		// id triggers the launch below.
		var bResult = false;
		GdStage gdStage = new GdStage();
		// 튜토리얼 진행 상태 처리
		if(!DataManager.instance.UdUserInfo.IsCompletedTutorial())
		{
			// Statuses 13 to 18 each map to a step; any other unfinished status starts nothing
			// here.
			var statusTutorial = DataManager.instance.UdUserInfo.statusTutorial;
			if(statusTutorial == 13) // 퀘스트 1-1 
			{
			 	var gdZone = DataManager.instance.GdZoneInfo[1]; // 스테이지 1
			 	gdStage = DataManager.instance.GdStageInfo[gdZone.easyStageId];
			}
			else if(statusTutorial == 14 ) // 파티셋 (파티)
			{
				// A first party member of 0 selects the first party-set scenario; any other value
				// selects the variant used for status 15.
				if(EvriViaUserSettings.GetPartyFirstMember(EvriViaUserSettings.partyNumber) == 0 )
				{
					_Tutorial_PartySet();
					bResult = true;
				}
				else
				{
				   _Tutorial_PartySet2();    
				   bResult = true;
				}
			}
			else if(statusTutorial == 15)		// 힐패스몬(파티)
			{
			 	_Tutorial_PartySet2();
				bResult = true;
			}
			else if(statusTutorial == 16 || statusTutorial == 17) // 기사단 교육실
			{
			 	_Tutorial_PartySet_10103();
				bResult = true;
			}
			else if(statusTutorial == 18) // 마을이동
			{
			 	_Tutorial_GoTown();
				bResult = true;
			}
		}
		else
		{
			// These two flag checks exclude each other, since one needs TownEquip done and the
			// other needs it undone. The booster follow-up runs when the first booster scenario's
			// load has set Global.isTutorialEXPBooster.
			if(DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Quest1_6) &&
				!DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.TownEquip))
			{
			 	_Tutorial_GoTown2();			 
				bResult = true;
			}
			
			if(DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.TownEquip) &&
				!DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.EXPBooster))
			{
			 	_Tutorial_EXPBooster();			 
				bResult = true;
			}
			else if (Global.isTutorialEXPBooster)
			{
				_Tutorial_EXPBooster3();
				bResult = true;
			}
		}

		// 튜토리얼 완료 후 스테이지 진행 처리
        if (gdStage.id != 0)
        {
			// Nodes are rebuilt without the fade, and the panel is faded out at once so ClickStage
			// can start the tutorial stage immediately.
			InitStageInfo(false);
	        FadeInOut(false, 0, null);
	        ClickStage(gdStage.id.ToString());
			bResult = true;
        }
		else
		{
			// Normal path: rebuild with the staggered fade, then possibly show the one-time
			// announcement.
			InitStageInfo(true);
			// 2015-12-28 CBT2 20레벨까지 도달시 30레벨 안내 팝업 처리
			_CheckCBT2StageAnnounce();
		}
		
		return bResult;
	}

	/// <summary>
	/// The flag is cleared and saved before the stage check, so the check runs at most once even
	/// when the popup condition is not met.
	/// </summary>
	private void _CheckCBT2StageAnnounce()
	{
		if (EvriViaUserSettings.cbt2StageAnnounce)
		{
			EvriViaUserSettings.cbt2StageAnnounce = false; // 한번만 출력
			EvriViaUserSettings.Save();

			var gdZone = DataManager.instance.GdZoneInfo[1]; // 스테이지 1

		 	// 20레벨 까지 도달시
			if(DataManager.instance.UdMaxPlayedInfo.stageId == gdZone.normalStageId )
			{
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("stage_level_announce"));
			}
		}
	}

	/// <summary>
	/// Nodes go back to the pool and the stage label hides before pending texture work and tweens
	/// are cancelled.
	/// </summary>
	public override void Hide() {
		
		base.Hide();

		Clear();
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Obj_WorldStageLabel);

		DestroyCoroutineTween();
	}

	/// <summary>
	/// Cancels the node animation handle, the line texture load and the alpha tweens, then hides
	/// the line texture. The arrow handlers call this before changing zone so the old zone's
	/// texture does not appear over the new one.
	/// </summary>
	private void DestroyCoroutineTween()
	{
		if (this._routine != null)
		{
			StopCoroutine(this._routine);
			this._routine = null;
		}
		if (this._routineTexture != null)
		{
			StopCoroutine(this._routineTexture);
			this._routineTexture = null;
		}
		if (this._tween != null)
		{
			this._tween.destroy();
			this._tween = null;
		}
		if (this._tweenAlpha != null)
		{
			this._tweenAlpha.destroy();
			this._tweenAlpha = null;
		}
		this.SetTextureActive(false);
	}

	public void SetTextureActive( bool isActive )
	{
		this._uiTexture.gameObject.SetActive( isActive );
	}

	/// <summary>
	/// Reuses the most recently pooled node when one exists. For example, with three spare nodes
	/// the third is taken and two remain; otherwise a fresh clone is made. Either way the node is
	/// appended to _list.
	/// </summary>
	private GameObject CreateObj() {
		GameObject go = null;
		if (this._listTemp.Count == 0) {
			go = NGUITools.AddChild(this._goParent, this._goResource);
		}
		else {
			go = this._listTemp[this._listTemp.Count - 1];
			this._listTemp.RemoveAt(this._listTemp.Count - 1);
		}
		this._list.Add(go);
		return go;
	}

	/// <summary>
	/// Every node is deactivated, its hero frame hidden, and the node moved to the pool, so _list
	/// indexes restart at 0 on the next build.
	/// </summary>
	public void Clear() {
		Transform trans = null;

		for (int i = 0; i < this._list.Count; i++) {
			this._list[i].SetActive(false);

			trans = this._list[i].transform.FindChild("Sprite_HeroFrame");
			if (trans != null && trans.gameObject.activeSelf) {
				trans.gameObject.SetActive(false);
			}

			this._listTemp.Add(this._list[i]);
		}

		this._list.Clear();

		if (_goNowHero != null)
		{
			_goNowHero.SetActive(false);
		}

		this.SetTextureActive( false );
	}

	/// <summary>
	/// StopAllCoroutines only stops coroutines started on this component, such as InitTexture; the
	/// node animation runs on the world map controller.
	/// </summary>
	public void CoroutineStopAll()
	{
		StopAllCoroutines();

		if(_tween != null)
		{
			_tween.destroy();
			_tween = null;
		}
	}

	/// <summary>
	/// The animation is started and stopped on the controller; when _InitSubStage returns false
	/// there is nothing to animate.
	/// </summary>
	private void InitStageInfo(bool animate) {
		if (this._routine != null) {
			EvriViaWorldMapController.sharedInstance.StopCoroutine(this._routine);
			this._routine = null;
		}

		Clear();

		if (_InitSubStage() && animate) {
			this._routine = EvriViaWorldMapController.sharedInstance.StartCoroutine(this._AnimateSubStage());
		}
	}

	private void InitAddEvent()
	{
		Transform trans = null;

		trans = this.gameObject.transform.FindChild("Right");
		UIEventListener.Get(trans.gameObject).onClick = OnClickRight;

		trans = this.gameObject.transform.FindChild("Left");
		UIEventListener.Get(trans.gameObject).onClick = OnClickLeft;
	}

	/// <summary>
	/// The texture is hidden at alpha 0, one frame passes, and then the zone's line image loads.
	/// For example, zone 3 gives "Ui_St_03_Line" and zone 12 gives "Ui_St_12_Line". The image then
	/// fades to alpha 0.6 over 0.1 seconds.
	/// </summary>
	private IEnumerator InitTexture(Transform tParent, int stageid)
	{
		if(!_uiTexture.gameObject.activeSelf)
		{
			this.SetTextureActive( true );
		}

		_uiTexture.alpha = 0f;
		yield return new WaitForSeconds(0f);
		_uiTexture.mainTexture = Resources.Load(string.Format("Ui_St_{0:00}_Line", stageid)) as Texture;
		_uiTexture.alpha = 0f;
		_tweenAlpha = Go.to( _uiTexture, 0.1f, new GoTweenConfig().floatProp("alpha", 0.6f));
	}

	/// <summary>
	/// Rebuilds every stage node of the current zone and difficulty. It sets each node's look from
	/// static stage data plus the user's stage and quest records, tracks the furthest reached
	/// stage, and then places the hero.
	/// </summary>
	private bool _InitSubStage() {
		GdStage[] gdStages = DataManager.instance.GetGdStages(this.difficultyType, this.zoneId);
		Dictionary<int, UdStage> stages = null;
	
		Transform tParent = null;
		Transform trans = null;
		GameObject goTemp = null;
		GameObject go = null;
		Transform tNode = null;
		UISprite spr = null;

		tParent = this.gameObject.transform.FindChild("Obj_Parent");
		
		goTemp = tParent.FindChild("Temp").gameObject;
		goTemp.SetActive(false);

		GdZone gdZone = DataManager.instance.GdZoneInfo[this.zoneId];

		EvriViaWorldMap3DLabelUI ui = EvriViaUIManager.Inst.GetUI<EvriViaWorldMap3DLabelUI>(EvriViaUIManager.Kind.Obj_WorldStageLabel);
		if(ui != null)
		{
			ui.label.text = gdZone.zoneName;	
		}

		// The line texture starts loading before the user-data check, so it still appears when no
		// nodes are built.
		this._routineTexture = StartCoroutine(InitTexture(tParent, this.zoneId));
        
		stages = UdQuest.GetZoneStage(difficultyType, this.zoneId);

		// Without user stage data for the zone, only the zone id is logged; no nodes are built and
		// the hero is left as it was.
		if (stages == null) {
			Debug.LogError( this.zoneId);
			return false;
		}

		int len = gdStages.Length;
		int lastZone = UdZone.GetLastZone( this.difficultyType );
		int currentZoneId = this.zoneId;

		_goLastZone  = null;
		int lastStageId = 0;
		GdStage stage = new GdStage();

		for (int i = 0; i < len; i++) {
			// A stage missing from the user's records keeps a default UdStage, whose stageId and
			// clearType read as 0 below.
			UdStage udStage = new UdStage();

			if (stages.ContainsKey(gdStages[i].id)) {
				udStage = stages[gdStages[i].id];
			}

			GdQuest[] arrQuest = DataManager.instance.GetGdQuests(gdStages[i].id);
			int questClearCount = 0;
			bool isBossStage = false;
			// Quest clear counts are summed across the stage. The stage counts as a boss stage
			// when the head NPC of any quest's last monster group has npcType 91.
			foreach( GdQuest quest in arrQuest )
			{
				questClearCount += DataManager.instance.GetUdQuest( quest.id ).clearCount;
				GdMonsterGroup monsterGroup = DataManager.instance.GdMonsterGroupInfo[quest.GetLastMonsterGroup()];
				isBossStage = isBossStage || ( monsterGroup.GetHeadNpc().npcType == 91 );
			}
			
			go = this.CreateObj();
			// OnClickStage reads the stage id back from this name after the first underscore.
			go.name = string.Format("StageIdx_{0}", gdStages[i].id);
			tNode = go.transform;
			tNode.localPosition = gdStages[i].GetStageUiPos();

			go.SetActive(true);
			// A reused node may have stopped mid-fade, so sampling at 1 makes it fully visible
			// before the tween is disabled.
			TweenAlpha ta = go.GetComponent<TweenAlpha>();
			if(ta != null && ta.enabled == true)
			{
				ta.Sample( 1.0f, true );
				ta.enabled = false;	
			}		
			
			trans = tNode.Find("Sprite_Back");
			if (trans != null) {
				trans.gameObject.SetActive(!isBossStage);
			}

			trans = tNode.Find("Sprite_BossArea");
			if (trans != null) {
				trans.gameObject.SetActive(isBossStage);
			}

			// The stage name goes on the boss banner or on the normal number plate, whichever of
			// the two was just enabled.
			if(isBossStage)
			{
				trans = tNode.Find("Sprite_BossArea/Label_BossStage");
			}
			else
			{
				trans = tNode.Find("Sprite_Back/Label_StageNumber");
			}

			if(trans != null)
			{
				UILabel lbl = trans.GetComponent<UILabel>();

				if(lbl != null)
				{
					lbl.text = gdStages[i].stageName;
				}		
			}

			trans = tNode.Find("Sprite_GateImage");
			spr = trans.GetComponent<UISprite>();
			// Falls back to a generic slot sprite when the atlas has no sprite named by the
			// stage's stageUi.
			if (spr.atlas.GetSprite( gdStages[i].stageUi ) == null) {
				spr.spriteName = "Img_stage_slot_on";
			} else {
				spr.spriteName = gdStages[i].stageUi;
			}
			spr.MakePixelPerfect();

			trans = tNode.Find("Sprite_IconScenario");
			if (trans != null) {
				// stageMode 0 marks a scenario stage, which ClickStage routes to
				// _ShowStageScenario.
				trans.gameObject.SetActive(gdStages[i].stageMode == 0);
			}

			trans = tNode.Find("Sprite_New");
			if (trans != null) {
				// "New" requires a user record, clearType 0, and no clears on any of the stage's
				// quests.
				trans.gameObject.SetActive(udStage.stageId != 0 && udStage.clearType == 0
					 && questClearCount == 0);
			}
			
			trans = tNode.Find("Sprite_Clear");
			if (trans != null) {
				// "Clear" and "Complete" split by mode. For example, stageMode 1 with clearType 2
				// shows Clear, while stageMode 1 with clearType 3 shows only Complete.
				trans.gameObject.SetActive(gdStages[i].stageMode != 0 && ( udStage.clearType == 1 || udStage.clearType == 2 ));
			}

			trans = tNode.Find("Sprite_Complete");
			if (trans != null) {
				trans.gameObject.SetActive((gdStages[i].stageMode == 0 && udStage.clearType != 0) || udStage.clearType == 3);
			}

			// A user record means the stage is open. Only open stages in the difficulty's last
			// zone compete for _goLastZone, with the highest stage id winning.
			if (stages.ContainsKey(gdStages[i].id)) {
				if (lastStageId < gdStages[i].id && lastZone == currentZoneId) {
					stage = gdStages[i];
					lastStageId = gdStages[i].id;
					_goLastZone = go;
				}

				// Open stages with retry other than 1 are grayed and unclickable; CreateUnit later
				// re-enables the _goLastZone node regardless.
				if (gdStages[i].retry == 1) {
					UIEventListener.Get(go).onClick = OnClickStage;
					spr.color = Color.white;
				} else {
					UIEventListener.Get(go).onClick = null;
					spr.color = Color.gray;
				}
			}
			else {
				// Stages without a user record show the locked slot sprite and take no clicks.
				spr.color = Color.white;
				spr.spriteName = "Img_stage_slot_off";

				UIEventListener.Get(go).onClick = null;
			}

			trans = tNode.Find( "Sprite_HeroFrame/Sprite_HeroImage");

			if(trans != null)
			{
				// The portrait frame is shown only when stageUi names a character object;
				// otherwise the whole frame is hidden.
				if(EvriViaResourceManager.IsMatchCHObjName(gdStages[i].stageUi))
				{
					trans.parent.gameObject.SetActive(true);

					trans.gameObject.SetActive(true);
					
					UI2DSprite ts = trans.GetComponent<UI2DSprite>();

					if(ts != null)
					{					
						ts.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(gdStages[i].stageUi);			
						ts.alpha = 1.0f;
					}			
				}
				else
				{
					trans.parent.gameObject.SetActive(false);
				}
			}
		}

		long heroSeq = DataManager.instance.UdUserInfo.userDelegateUnit;
		// The hero is loaded or reused for the user's delegate unit, then shown only when a
		// furthest-reached node exists.
		CreateUnit(heroSeq);

		if ( _goNowHero != null )
		{
			_goNowHero.SetActive( _goLastZone != null );
		}

		// Reaching this point always reports success, which lets InitStageInfo start the fade.
		return true;
	}

	/// <summary>
	/// Each node fades from 0 to 1 over 0.1 seconds, delayed by 0.0333 seconds per index. With 7
	/// nodes the last fade starts after about 0.2 seconds, which is also the wait below. The hero
	/// stays hidden until then.
	/// </summary>
	private IEnumerator _AnimateSubStage() {
		for (int i = 0; i < this._list.Count; i++) {
			var go = this._list[i];
			var ta = TweenAlpha.Begin( go, 0.1f, 1f);
			ta.from = 0f;
			ta.delay = 0.0333f * i;
			ta.ResetToBeginning();
			ta.PlayForward();
		}

		if ( _goNowHero != null )
		{
			_goNowHero.SetActive( false );
		}

		yield return new WaitForSeconds(0.0333f * Mathf.Max(0, this._list.Count - 1));

		if ( _goNowHero != null )
		{
			_goNowHero.SetActive( _goLastZone != null );
		}
		
		this._routine = null;
	}


	//히어로 생성 전부 다 이쪽으로 합침
	public void CreateUnit(long unitSeq)
	{
		// Without a furthest-reached node nothing happens here and any existing hero is left
		// untouched. Otherwise that node is made clickable and white even when its retry flag
		// grayed it out.
		if ( _goLastZone != null )
		{
			UIEventListener.Get(_goLastZone).onClick = OnClickStage;

			UISprite usp = _goLastZone.transform.FindChild("Sprite_GateImage").GetComponent<UISprite>();
			
			usp.color = Color.white;

			// A model loaded for another unit is destroyed; a matching one is only repositioned by
			// SetBasicUnit.
			if( _goNowHero != null && _goNowHero.name != unitSeq.ToString() )
			{
				Destroy(_goNowHero);
				_goNowHero = null;
			}

			if( _goNowHero == null )
			{
				// The load is async; the callback destroys any hero created meanwhile so only one
				// hero object exists, then places it at _goLastZone as read when the callback
				// runs, or hides it when there is none.
				EvriViaObjectMaker.MakeHeroAsync( DataManager.instance.UdUnitInfo[unitSeq], (go) => {

					if(_goNowHero != null)
					{
						Destroy(_goNowHero);	
						_goNowHero = null;
					}					

					_goNowHero = go;
					_goNowHero.name = unitSeq.ToString();

					_goNowHero.transform.parent = this.gameObject.transform;

					NGUITools.SetLayer(_goNowHero, 8);

					if( _goLastZone != null )
						SetBasicUnit( _goLastZone );
					else
						_goNowHero.SetActive(false);
					
				});
			}
			else
			{
				SetBasicUnit( _goLastZone );
			}		
		}
	}

	/// <summary>
	/// Offsets the hero by (-60, -15, -90) from the stage node and caps y at 20% of the first
	/// UIRoot's active height. For example, an active height of 720 gives a cap of 144, so a node
	/// at y 170 gives y 155, which becomes 144 with x shifted 10 left. The hero stays hidden while
	/// the panel alpha is below 1, and FadeInOut reveals it on fade-in.
	/// </summary>
	void SetBasicUnit( GameObject goLastObj )
	{
		Vector3 v = Vector3.zero;
		
		v = goLastObj.transform.localPosition;
		v += new Vector3(-60, -15, -90);			// Zone 에서 히어로 이미지에 마진을 줌
		
		float maxY = UIRoot.list[0].activeHeight * 0.2f;	// 화면 위쪽 가로줄 표시 영역 침범 체크
		if(v.y > maxY)
		{
			v.x -= 10;
			v.y = maxY;
		}

		_goNowHero.transform.localPosition = v;	

		_goNowHero.transform.localScale = Vector3.one * 50;
	
		UIPanel gp = this.GetComponent<UIPanel>();
		if(gp != null && gp.alpha < 1.0f)
			_goNowHero.SetActive(false);
		else
			_goNowHero.SetActive(true);

		_goNowHero.transform.localEulerAngles = Vector3.up * 180.0f;
		_goNowHero.GetComponent<Animation>().Play("idle_01");
		_goNowHero.GetComponent<Animation>().wrapMode = WrapMode.Loop;
	}
	/// <summary>
	/// The stage id is the node name after its first underscore. For example, "StageIdx_10203"
	/// gives "10203".
	/// </summary>
	private void OnClickStage(GameObject go) {
		string stageId = string.Empty;
		int idx = 0;

		SoundManager.PlaySFX( "Click" );

		idx = go.name.IndexOf('_');
		if (idx == -1) {
			Debug.LogError("Error!");
			return;
		}

		stageId = go.name.Remove(0, idx + 1);

		ClickStage(stageId);
	}

	/// <summary>
	/// With only one zone the arrows do nothing. Otherwise the zone index wraps; for example,
	/// zoneId 1 with lastZoneId 5 moves to 5. The zone being left is lowered to y -11, and
	/// SetStageInfo then handles the new zone.
	/// </summary>
	private void OnClickLeft(GameObject go) {
		if(lastZoneId == 1)
			return;

		var idx = zoneId;

		idx --;
		if(idx < 1)
			idx = lastZoneId;

		DestroyCoroutineTween();

		var t = this.NormalStageParent.FindChild(string.Format("worldmap_stage_1_{0}", zoneId ));
		if(  t != null )
		{
			var v = t.transform.localPosition;
			v.y = -11f;
			t.transform.localPosition = v;
		}

		SetStageInfo(idx);
	}

	private void OnClickRight(GameObject go) {
		if(lastZoneId == 1)
			return;

		var idx = zoneId;

		idx ++;
		// Wraps past the last zone; for example, zoneId 5 with lastZoneId 5 moves to 1.
		if(idx > lastZoneId)
			idx = 1;

		DestroyCoroutineTween();

		var t = this.NormalStageParent.FindChild(string.Format("worldmap_stage_1_{0}", zoneId ));
		if(  t != null )
		{
			var v = t.transform.localPosition;
			v.y = -11f;
			t.transform.localPosition = v;
		}

		SetStageInfo(idx);
	}

	// 아지트 교육장 파티셋
	private void _Tutorial_PartySet()
	{
		// Each tutorial scenario opener hides the loading indicator once the scenario loads and
		// disables its skip button.
		EvriViaUIManager.Inst.ShowLoadingIndicator();

		EvriViaScenarioUI.Show("tutorial_9_partyset", (load) => {
			EvriViaUIManager.Inst.HideLoadingIndicator();
			EvriViaScenarioUI.current.disablesSkipButton = true;
		}, (end) => {
			// do nothing
		});
	}

	// 아지트 교육장 파티셋 힐패스몬 잇는 버전
	private void _Tutorial_PartySet2()
	{
		EvriViaUIManager.Inst.ShowLoadingIndicator();

		EvriViaScenarioUI.Show("tutorial_9_partyset_2", (load) => {
			EvriViaUIManager.Inst.HideLoadingIndicator();
			EvriViaScenarioUI.current.disablesSkipButton = true;
		}, (end) => {	
			// do nothing
		});
	}

	// 아지트 교육장 (기사단 교육실)
	private void _Tutorial_PartySet_10103()
	{
		EvriViaUIManager.Inst.ShowLoadingIndicator();

		EvriViaScenarioUI.Show("tutorial_9_partyset_10103", (load) => {
			EvriViaUIManager.Inst.HideLoadingIndicator();
			EvriViaScenarioUI.current.disablesSkipButton = true;
		}, (end) => {	
			// do nothing
		});
	}

	private void _Tutorial_GoTown()
	{
		EvriViaUIManager.Inst.ShowLoadingIndicator();

		EvriViaScenarioUI.Show("tutorial_17_gotown", (load) => {
			EvriViaUIManager.Inst.HideLoadingIndicator();
			EvriViaScenarioUI.current.disablesSkipButton = true;
		}, (end) => {	
			// do nothing
		});
	}

	private void _Tutorial_GoTown2()
	{
		EvriViaUIManager.Inst.ShowLoadingIndicator();

		EvriViaScenarioUI.Show("tutorial_19_gotown2", (load) => {
			EvriViaUIManager.Inst.HideLoadingIndicator();
			EvriViaScenarioUI.current.disablesSkipButton = true;
		}, (end) => {	
			// do nothing
		});
	}

	/// <summary>
	/// Returns the second stage node of the current build, or null when fewer nodes exist; the
	/// other two getters work the same way with the third and seventh nodes.
	/// </summary>
	public GameObject Tutorial_GetStageObj1_2()
	{
		return _list.Count > 1 ? _list[1] : null;
	}

	public GameObject Tutorial_GetStageObj1_3()
	{
		return _list.Count > 2 ? _list[2] : null;
	}

	public GameObject Tutorial_GetStageObj1_7()
	{
		return _list.Count > 6 ? _list[6] : null;
	}

	private void _Tutorial_EXPBooster()
	{
		// Setting the flag on load lets ShowTutorialSceanrio start the follow-up scenario on a
		// later call.
		EvriViaScenarioUI.Show("tutorial_38_buster", (load) => {
			EvriViaScenarioUI.current.disablesSkipButton = true;
			Global.isTutorialEXPBooster = true;
		}, (end) => {
		});
	}

	private void _Tutorial_EXPBooster3()
	{
		if (Global.isTutorialEXPBooster)
		{
			EvriViaScenarioUI.Show("tutorial_38_buster3", (load) => {
				EvriViaScenarioUI.current.disablesSkipButton = true;
			}, (end) => {
				// The flag is cleared only when the follow-up scenario ends, so it repeats on each
				// call until finished.
				Global.isTutorialEXPBooster = false;
			});
		}
	}

	/// <summary>
	/// The panel fades out first. Scenario stages (stageMode 0) start the quest's scenario, and
	/// every other mode opens the sub-stage panel.
	/// </summary>
	public void ClickStage(string stageId) {
        FadeInOut(false, 0.1f, null);

		GdStage gdStage = DataManager.instance.GdStageInfo[stageId];

		// stage mode
		if (gdStage.stageMode == 0) {
			this._ShowStageScenario(ref gdStage, gdStage.gdQuest.GetQuestScenario());
		} else {
			this._ShowSubStageInfo(stageId);
		}
	}

	private void _ShowStageScenario(ref GdStage gdStage, string scenarioName)
	{
		// Only the first quest of the stage is started on the server. Success hides the world UIs
		// and stores the quest uuid, mode and stamina before the scenario plays. A failed scenario
		// load is handled like a finished one, and a server error or a stage with no quests fades
		// the panel back in.
		GdQuest[] gdQuests = DataManager.instance.GetGdQuests(gdStage.id);					
		if (gdQuests.Length > 0) {
			NetworkManager.StartQuest(DataManager.instance.UdUserInfo.sNo, gdQuests[0].id, 0, string.Empty, 0, 0,
			(NetworkManager.APIRequest req, NetworkManager.APIResponse res) => {

				NetworkManager.StartQuestResult result = res.GetData<NetworkManager.StartQuestResult>();
				if (result.Code.Equals("0")) {
					
					EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Obj_WorldButton);
					EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Obj_WorldStageLabel);
					EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_CommonTop);
					EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.CommonTopAdventure);

					Global.stageUUID = result.UdQuestTemporary[0].uuid;
					Global.SetModeStageID(GameMode.Quest, result.UdQuestTemporary[0].questId, 1);

					DataManager.instance.UdStaminaInfo = result.UdStamina;
					EvriViaUserPointManager.Init(result.CurrentDate);

					EvriViaScenarioUI.Show(scenarioName, (load) => {
						if (load == false) {
							Debug.LogError(string.Format("Failed to load scenario \"{0}\".", scenarioName));
							this._CompleteStageScenario();
						}
					}, (complete) => {
						this._CompleteStageScenario();
					});
				} else {
					NetworkManager.APIError(result.Code);					
					FadeInOut(true, 0.3f);
				}
			});
		} else {
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("20001"));
			FadeInOut(true, 0.3f);
		}
	}

	private void _CompleteStageScenario()
	{
		// The tutorial status is read before the response replaces UdUserInfo, since that
		// replacement may change it.
		bool changeStatusTutorial = DataManager.instance.UdUserInfo.statusTutorial == 13;

		NetworkManager.ClearedQuest(DataManager.instance.UdUserInfo.sNo, Global.GetModeStageID(GameMode.Quest), Global.stageUUID, string.Empty,
			EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, (NetworkManager.APIRequest req, NetworkManager.APIResponse res) => {

			NetworkManager.ClearedQuestResult result = res.GetData<NetworkManager.ClearedQuestResult>();
			if (result.Code.Equals("0")) {
				DataManager.instance.UdUserInfo = result.UdUser;
				DataManager.instance.UpdateUdUnitInfo(result.UdUnit, false);
				DataManager.instance.UpdateUdItemInfo(result.UdItem, false);
				DataManager.instance.UpdateUdEquipInfo(result.UdEquip, false);
				DataManager.instance.UpdateUdScrollInfo(result.UdScroll);
				DataManager.instance.UpdateUdZoneInfo(result.UdZone);
				DataManager.instance.UpdateUdStageInfo(result.UdStage);
				DataManager.instance.UpdateUdQuestInfo(result.UdQuest);
				DataManager.instance.UpdateUdQuestSubInfo(result.UdQuestSub);
				DataManager.instance.UdLastPlayedInfo = result.UdLastPlayed;
				DataManager.instance.UdMaxPlayedInfo = result.UdMaxPlayed;
				
				// A missing SendMail value counts as "N".
				if ((result.SendMail ?? "N").Equals("Y")) {
					Global.NewMail = true;
				}

				if( result.UserRankUp.rankUp > 0 )
				{
					EvriViaAppTracker.TraceLevelUp(result.UserRankUp.userRank);
				}
			} else if (result.Code.Equals("1093")) {
				FadeInOut(true, 0.3f);
			} else {
				NetworkManager.APIError(result.Code);
			}
			
			

			// Whatever the result code, flow continues: to the tutorial status update when the
			// player was at status 13, otherwise to the normal completion.
			if( changeStatusTutorial )
			{
				this._ChangeStatusTutorial_Quest_1_1();
				return;
			}

			this._OnCompleteStageScenario();
		});
	}


	// 스테이지 1-1 클리어 시점.
	private void _ChangeStatusTutorial_Quest_1_1()
	{
		// Reports status 13 to the server. On failure the error dialog's retry button repeats this
		// call until it succeeds.
		NetworkManager.ChangeStatusTutorial(DataManager.instance.UdUserInfo.sNo, 
			13 , 
			(NetworkManager.APIRequest rep, NetworkManager.APIResponse res) => {
				NetworkManager.ChangeStatusTutorialResult result = res.GetData<NetworkManager.ChangeStatusTutorialResult>();
				if (result.Code.Equals("0")) {
					DataManager.instance.UdUserInfo.statusTutorial = result.statusTutorial;
					this._OnCompleteStageScenario();
				} else {
					NetworkManager.APIError(result.Code, string.Empty, () => {this._ChangeStatusTutorial_Quest_1_1();}, LocalizationManager.GT_Etc("Retry"));
				}
			}
		);
	}

	/// <summary>
	/// Rebuilds the panel from the fresh user data, restores the world UIs hidden when the quest
	/// started, and notifies the controller.
	/// </summary>
	private void _OnCompleteStageScenario() {
		Clear();
		FadeInOut(true, 0f);
		InitData();

		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_WorldButton, false);
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_WorldStageLabel, false);
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.CommonTopAdventure, true);

		EvriViaWorldMapController.sharedInstance.CompleteStageScenario();
		EvriViaWorldMapController.sharedInstance.ShowWorldMapStartUI();
	}

	private void _ShowSubStageInfo(string stageId)
	{
		EvriViaUIManager.Inst.ShowLoadingIndicator();
		// The panel opens asynchronously; game mode and the target stage are set only once it
		// exists.
		EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.SubStageInfo, (ui) => {
			EvriViaUIManager.Inst.HideLoadingIndicator();
			
			Global.SetGameMode(GameMode.Quest);
			
			var subStageInfo = (EvriViaSubStageInfo)ui;
			//그니까 stage == quest, subStage == stage 다.
			subStageInfo.StageID = stageId.ToString();
			// "0" opens the sub-stage panel at its first entry.
			subStageInfo.SubStageIdx = "0";			

			subStageInfo.ShowSubPanel(EvriViaSubStageInfo.STATE.Quest);
		});
	}

	/// <summary>
	/// Choosing the zone already shown returns early with no rebuild or camera move; only zone
	/// object heights are rewritten.
	/// </summary>
	private void SetStageInfo(int zoneID)
	{		
		if(zoneId == zoneID)
		{
			Transform t = null;
			Vector3 v = Vector3.zero;

			for(int i=0; i<NormalStageParent.childCount ; ++i)
			{			
				t = this.NormalStageParent.FindChild(string.Format("worldmap_stage_1_{0}", zoneID ));

				if(t == null) continue;

				v = t.localPosition;
				
				if(i == zoneID)
				{
					v.y = -11.0f;						
				}
				else
				{
					v.y = 0.0f;		
				}
				
				t.localPosition = v;			
			}
			return;
		}

		GdZone gz = DataManager.instance.GdZoneInfo[zoneID];

		Vector3 vTemp = Vector3.zero;

		// For a new zone, nodes are pooled, the previous tweens are cancelled and the target zone
		// object is lowered to y -11.
		Clear();

		if(_goTweenZoneObj != null)
		{
			_goTweenZoneObj.destroy();
			_goTweenZoneObj = null;
		}
		
		Transform tZoneObj = this.NormalStageParent.FindChild(string.Format("worldmap_stage_1_{0}", zoneID ));
		if(tZoneObj != null)
		{
			vTemp = tZoneObj.transform.localPosition;
			vTemp.y = -11f;
			tZoneObj.transform.localPosition = vTemp;
		}


		Transform t2 = this.NormalStageParent.FindChild(string.Format("worldmap_stage_1_{0}", gz.id ));

		if(_goTween!=null)
		{
			_goTween.destroy();
			_goTween = null;
		}

		// zoneId changes before the 0.4-second camera move, so anything reading it during the move
		// already sees the new zone.
		this.zoneId = zoneID;
		_goTween = Go.to(SubCam, 0.4f, new GoTweenConfig()
			.localPosition(gz.GetCameraPos())
			.localRotation(Quaternion.Euler( gz.GetCameraRot() ))
			.setEaseType(GoEaseType.QuadOut)			
			.onComplete(( c ) => {
				// When the camera arrives, InitData rebuilds the nodes (skipping SetStageInfo,
				// since _isInit is already set), the panel shows, and the zone object rises to y 0
				// over 0.5 seconds.
				this._goTween.destroy();
				this._goTween = null;
				this.InitData();
				this.Show();

				tZoneObj = this.NormalStageParent.FindChild(string.Format("worldmap_stage_1_{0}", zoneID ));
				if(tZoneObj != null)
				{
					vTemp = tZoneObj.transform.localPosition;
					vTemp.y = 0;					
					
					_goTweenZoneObj = GoKitTweenExtensions.localPositionTo(tZoneObj, 0.5f, vTemp);
				}

			}));
	}

	#endregion
}
