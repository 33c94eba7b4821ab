/*
 * Shows the enemy line-up of the user's current dimension stage and opens the party screen for it.
 * Show runs Refresh and then Ready. Refresh fills five enemy slots from the stage's unit info and
 * rebuilds the `_enemyModels` records, reusing slots and records from earlier calls. `_LoadModels`
 * then walks those records one index at a time, each step continuing only from `CreateModel`'s
 * async callback, with a loading indicator shown while the chain runs. Hide closes the party
 * screen and fades the dimension title back in, undoing what Show did.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EvriViaDimensionUIStageInfo : EvriViaUI
{
	public UILabel stageNameLabel;
	public Transform[] slotPos;
	public Transform[] unitPos;
	public UIWidget[] spriteX;
	
	List<EvriViaUnitSlot> _enemySlots = new List<EvriViaUnitSlot>();
	
	List<Model> _enemyModels = new List<Model>();
	int _numberOfLoadedModels = 0; //데이터를 불러오는 모델 수, 데이터를 읽다가 말았을 경우를 대비해서,
	
	//View Data property
	public int stageID {
		get {
			return DataManager.instance.UdDimensionInfo.dimensionId;
		}
	}
	
	public override void Show ()
	{
		base.Show ();
		
		Refresh ();		
		Ready();
		
		// 스테이지 정보 창이 뜰때 선택한 스테이지가 진행한 스테이지가 아니라면 해당 스테이지 번호 출력되지 않도록 숨김.
		EvriViaDimensionUI dimensionUI = (EvriViaDimensionUI)EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Dimension);
		if(dimensionUI != null && dimensionUI.titleLabel != null)
		{
			// Fades the title's parent to alpha 0 over 0.1 s; ignoreTimeScale keeps the fade
			// running even if the game's time scale is zero.
			var tween = TweenAlpha.Begin(dimensionUI.titleLabel.parent.cachedGameObject, 0.1f, 0.0f );
            tween.ignoreTimeScale = true;
		}
	}
	
	public override void Back ()
	{
		Hide();
	}
	
	public override void Hide ()
	{
        // Ready opens the party manager as part of Show, so it is closed here before this panel
        // hides.
        var partyManager = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.PartyManager) as PartyManager;
        if (partyManager != null && partyManager.isShowing)
            partyManager.Hide();

        
		
		base.Hide ();
		
		// 스테이지 정보 창이 뜰때 숨겼던 스테이지 번호 표시.
		EvriViaDimensionUI dimensionUI = (EvriViaDimensionUI)EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Dimension);
		if(dimensionUI != null && dimensionUI.titleLabel != null)
		{
			var tween = TweenAlpha.Begin(dimensionUI.titleLabel.parent.cachedGameObject, 0.1f, 1.0f );
            tween.ignoreTimeScale = true;
		}
	}
	
	
	
	public void Refresh()
	{
		// A dimension id of 0 is taken as "no data", and then neither slots nor models are
		// touched.
		GdDimension gDimension = DataManager.instance.GdDimensionInfo[stageID];
		UdDimension udDimension = DataManager.instance.UdDimensionInfo;
		
		EvriViaUnitSlot slotRes = EvriViaResourceManager.Load<EvriViaUnitSlot>("UI/Battle/Obj_EnemySlot");
		if(gDimension.id != 0)
		{
			stageNameLabel.text = gDimension.stageName;
			
			const int slotCount = 5;
			
			// The slot count is fixed at five, so slotPos, unitPos and spriteX each need at least
			// five entries.
			for(int i=0, cnt=slotCount; i<cnt; ++i)
			{		
				EvriViaUnitSlot slot = null;
				UdDimension.UnitInfo udUnit = udDimension.GetUnitInfo(i);
				GdNpc gNpc = DataManager.instance.GdNpcInfo[udUnit.id];
				
				// Slots are created only once and reused by later Refresh calls; a new slot is
				// parented under slotPos[i] at zero local offset.
				if(i < _enemySlots.Count)
				{
					slot = _enemySlots[i];
					slot.gameObject.SetActive(true);
				}
				else
				{
					slot = NGUITools.AddChild(slotPos[i].gameObject, slotRes.gameObject).GetComponent<EvriViaUnitSlot>();
					slot.transform.localPosition = Vector3.zero;
					_enemySlots.Add(slot);
				}
				
				if(slot != null)
				{
					slot.Set(gNpc, udUnit.level);
					slot.SetSize(75);
					slot.button.isEnabled = false;
				}
				
				// Dead units get a grey face and the X marker, while living units get white and no
				// marker.
				slot.faceSprite.color = udUnit.isAlive ? Color.white : Color.gray;
				
				NGUITools.SetActive(spriteX[i].cachedGameObject, !udUnit.isAlive);
		
				//3D model
				int id = gNpc.id;
                // An empty name means "no model". A unit that died between two Shows changes from
                // its object name to empty, so its old model is destroyed below and replaced by an
                // empty record that `_LoadModels` skips.
                string name = gNpc.objName ?? string.Empty;
                if (udUnit.isAlive == false) {
                    name = string.Empty;  //죽었음, 캐릭터 안보이게
                }
				
				if(_enemyModels.Count > i)
				{
					//변경 되는지 점검
					if( _enemyModels[i].name.Equals(name) == false )
					{
						if(_enemyModels[i].gameObject != null)
						{
							GameObject.Destroy(_enemyModels[i].gameObject);
						}
						
						if(_enemyModels[i].name.Equals(string.Empty) == false ) //비어있지 않으면
						{
							_numberOfLoadedModels--;
						}
												
						//변경되었으면, 바꿔줌
						_enemyModels[i] = new Model(id, name);
					}
					else
					{
						//변경된게 없으면 그대로
						continue;
					}
				}
				else
				{
					//이전에 할당된 곳이 없으면, 데이터 할당하고, 로드 카운트 증가시킴.
					_enemyModels.Add(new Model(id, name));
					
					if(name.Equals(string.Empty))
					{
						_numberOfLoadedModels++;//비어있으면, 작업 끝난걸로
					}
				}
			}
			
			// The chain starts only after every record is set, since `_LoadModels` reads
			// `_enemyModels` by index.
			_LoadModels(0);	//로드 시작
		}
	}
	
	/// <summary>
	/// Each step either starts an async load whose callback calls idx + 1, or moves on to idx + 1
	/// at once. Index 0 shows the loading indicator, and the first index past the end hides it and
	/// stops the chain.
	/// </summary>
	void _LoadModels(int idx)
	{
		if(idx == 0)
		{
			EvriViaUIManager.Inst.ShowLoadingIndicator();
		}
		else if(idx >= _enemyModels.Count)
		{
			EvriViaUIManager.Inst.HideLoadingIndicator();
			return;
		}
		
		Model model = _enemyModels[idx];
		if(model.name.Length > 0 && model.gameObject == null)
		{
			EvriViaUIManager.Inst.ShowLoadingIndicator();
			
			GdNpc gNpc = DataManager.instance.GdNpcInfo[model.npcId];
            CreateModel(ref gNpc, delegate (GameObject go) {
                if (go != null) {
                    // The model goes under unitPos[idx], 175 units toward negative z, turned 180°
                    // about Y and scaled by 100; names containing "adrian" in any case sit a
                    // further 70 units lower.
                    go.transform.parent = unitPos[idx];
                    go.transform.localPosition = new Vector3(0f, 0f, -175f);
                    go.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                    go.transform.localScale = Vector3.one * 100f;

                    _enemyModels[idx].gameObject = go;
                    if (go.name.ToLower().Contains("adrian"))
                        go.transform.localPosition = new Vector3(0f, -70f, -175f);
                }
                // The chain goes on even when the load returned null, so one failed model does not
                // block the rest.
                _LoadModels(idx + 1);
            });
        } else {
            _LoadModels (idx + 1);  //값 없으니 넘어감
        }
		
	}
	
	/// <summary>
	/// Prepares a loaded enemy for the panel. Every child gets the panel's layer. The object is
	/// tagged "Stage", which is the tag its SpinObject targets, and it gets a capsule collider. A
	/// looping idle_01 starts at a random time: for a 2 s clip, Range(0, 2000) × 0.001 gives a
	/// start between 0 and 2 s.
	/// </summary>
	public void CreateModel (ref GdNpc gdNpc, Action<GameObject> handler)
	{
		EvriViaObjectMaker.MakeEnemyAsync(gdNpc, (go) =>
        {
            // If the panel went inactive before the async load finished, the handler is not
            // called, so the load chain stops there and the loading indicator is hidden; the next
            // Show refreshes and starts the chain again.
            if (gameObject.activeInHierarchy == false)
            {
                EvriViaUIManager.Inst.HideLoadingIndicator();
                return;
            }

            GameObject obj = go;
            if (obj != null)
            {
                obj.SetActive(true);

                //오브젝트 레이어 변경
                Transform[] trans = obj.GetComponentsInChildren<Transform>();
                foreach (var tran in trans)
                {
                    tran.gameObject.layer = gameObject.layer;
                }

                //태그 변경
                obj.tag = "Stage";

                //콜라이더 추가
                CapsuleCollider col = obj.AddComponent<CapsuleCollider>();
                col.height = 2.0f;
                col.center = new Vector3(0, 1, 0);
                col.radius = 0.65f;

                SpinObject spinObject = obj.AddComponent<SpinObject>();
                spinObject._camType = CameraType.UICamera;
                spinObject._targetTag = "Stage";

                //애니메이션 설정
                Animation animation = obj.GetComponent<Animation>();
                if (animation != null)
                {
                    animation.wrapMode = WrapMode.Loop;
                    if (animation.GetClip("idle_01") != null)
                    {
                        animation["idle_01"].time = UnityEngine.Random.Range(0f, animation["idle_01"].length * 1000f) * 0.001f;
                        animation.Play("idle_01");
                        animation.clip = animation.GetClip("idle_01");
                        animation.playAutomatically = true;
                    }
                }
            }

            // The handler gets null too, which lets the caller move its chain on.
            if (handler != null)
                handler(obj);

            return;
        }, null, true, true);
	}

	
	/// <summary>
	/// The handler removes itself first, because Ready adds it again on every Show.
	/// </summary>
	void _OnPartyManagerClose()
	{
		PartyManager puim = EvriViaUIManager.Inst.GetUI<PartyManager>(EvriViaUIManager.Kind.PartyManager);
		if(puim != null)
		{
			puim.onClose -= _OnPartyManagerClose;
		}
		
		Back();
	}
	
	/// <summary>
	/// Sets dimension mode and stage, and drops dead units from the saved dimension party. It then
	/// opens the party manager with the stage id and stamina cost and listens for its close.
	/// </summary>
	public void Ready()
	{
		if(stageID > 0)
		{
			GdDimension gDimension = DataManager.instance.GdDimensionInfo[stageID];
			
			Global.SetGameMode(GameMode.Dimension);
			Global.SetCurrentModeStageID(stageID, 1);
			
			long[] activeUnits = EvriViaUserSettings.GetParty(EvriViaUserSettings.PARTY_NUMBER_DIMENISON);
            bool unitDeleted = false;

			for(int i = 0; i < activeUnits.Length; ++i)
			{
				long unitId = activeUnits[i];
				
                if (unitId != 0) {
                    UdDimensionUnit unit = DataManager.instance.GetUdDimensionUnit(unitId);
                    // A missing isAlive counts as alive. For example, party [12, 0, 34] with unit
                    // 34 marked "N" becomes [12, 0, 0], and it is saved only because something
                    // changed.
                    if ((unit.isAlive ?? "Y").Equals("N")) {
					    activeUnits[i] = 0;
					    unitDeleted = true;
				    }
                }
			}
			
			if (unitDeleted)
			{
				EvriViaUserSettings.SetPartyMembers(EvriViaUserSettings.PARTY_NUMBER_DIMENISON, activeUnits);
			}
			
			PartyManager puim = (PartyManager)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.PartyManager, false);
			puim.stageID = stageID;
			puim.NeedStamina = gDimension.needStamina;
			
			puim.onClose += _OnPartyManagerClose;
			puim.InitData();
		}
	}
	
	public void BackButton()
	{
		SoundManager.PlaySFX("Click");
		Back();
	}
	
	/// <summary>
	/// One record per enemy slot. An empty name means nothing to show, and gameObject stays null
	/// until `_LoadModels` fills it.
	/// </summary>
	public class Model
	{
		public int npcId;
		public string name;
		public GameObject gameObject;
		
		public Model(int newId, string newName)
		{
			npcId = newId;
			name = newName;
			gameObject = null;
		}
	}

}
