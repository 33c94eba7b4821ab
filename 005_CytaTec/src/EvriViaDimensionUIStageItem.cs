/*
 * Drives one stage marker on the dimension map. Set loads the stage's 3D object when the number
 * changes. It then styles star, glow, dot, animation and colour by comparing the stage with the
 * dimension UI's current stage and the hasReward flag, and shows the treasure chest 0.5 s later
 * when there is a reward. OnClick opens the stage info panel, but only for the user's current
 * dimension stage. OnClickTreasure asks the server for the reward, stores the returned user data
 * and plays the chest sequence before `dimensionUI.ShowReward`. `dimensionUI` must be set before
 * Set, because Set reads its stage counts.
 */
using UnityEngine;
using System;

public class EvriViaDimensionUIStageItem : MonoBehaviour
{
	public UIWidget bottomEffect1;
	public UIWidget bottomEffect2;
	public UIWidget effect1;
	public UIWidget effect2;
	public UIWidget starEffect;
    public GameObject dotEffect;
	public UIButton treasureButton;
	public GameObject treasureChest;
    public UISprite romeNumber;
	
	/// <summary>
	/// A WeakReference does not keep the dimension UI alive, so the getter returns null if it is
	/// unset or collected.
	/// </summary>
	WeakReference _dimensionUI;
	
	GameObject _stageObject;
	AbstractGoTween _stageObjectRotationTween;
	Animation _animation;
    Animation _dotAnimation;
	Animation _treasureAnimation;
	
	//direct property
	
	public EvriViaDimensionUI dimensionUI {
		get {
			return _dimensionUI != null ? (EvriViaDimensionUI)_dimensionUI.Target : null;
		}
		set {
			if(_dimensionUI != null) _dimensionUI.Target = value;
			else _dimensionUI = new WeakReference(value);
		}
	}
	
	public int stageNumber {
		get;
		private set;
	}

    /// <summary>
    /// Recomputed on every access by mapping stageNumber to a dimension id and then to its data.
    /// </summary>
    public GdDimension gdDimension
    {
		get {
			int dimensionId = DataManager.instance.GdDimensionInfo.GetStageDimensionId(stageNumber);
			return DataManager.instance.GdDimensionInfo[dimensionId];
		}
	}
	
	/// <summary>
	/// Destroys the previous object before loading. Only the direct children get the object's
	/// layer, because iterating a Transform visits immediate children only.
	/// </summary>
	void _LoadObject()
	{
		if(_stageObject != null)
		{
			GameObject.Destroy(_stageObject);
			_stageObject = null;
		}
		
		GdDimension dimension = gdDimension;
		if(dimension.id != 0)
		{
			GameObject res = EvriViaResourceManager.Load<GameObject> (dimension.objName);
			if(res != null)
			{
				_stageObject = NGUITools.AddChild(starEffect.cachedGameObject, res);
				
				foreach(Transform child in _stageObject.transform)
				{
					child.gameObject.layer = _stageObject.layer;
				}
				
				_stageObject.SetActive(true);
			}
		}
	}
	public void Set (int newStageNumber, bool hasReward)
	{
		// The old tilt tween is removed first so it cannot keep rotating an object that Set
		// reuses.
		if(_stageObjectRotationTween != null)
		{
			Go.removeTween(_stageObjectRotationTween);
			_stageObjectRotationTween = null;
		}
		
		// The object reloads only when the number changes; stageNumber starts at 0, so the first
		// Set with a nonzero number always loads.
		if(stageNumber != newStageNumber)
		{
			stageNumber = newStageNumber;
			
			_LoadObject();
		}
		
		int total = dimensionUI.totalStageCount;
		int current = dimensionUI.currentStage;
		
		bool isCurrentStage = (stageNumber == current);
		
		// With total 5 and current 3, stages 1–3 show the star object, but only stage 3 without a
		// reward has it enabled. A current of 0 shows every star.
		starEffect.cachedGameObject.SetActive( (stageNumber <= current || current == 0) );
		starEffect.enabled = (isCurrentStage && !hasReward);
		
		bottomEffect1.cachedGameObject.SetActive(true);
		// Alpha is 1 for the current stage without a reward, 0.5 for later stages or the current
		// stage with a reward, and 0.25 for earlier ones. With current 3, stage 3 is 1, stage 4 is
		// 0.5 and stage 2 is 0.25.
		bottomEffect1.color = ((isCurrentStage && !hasReward) ? Color.white : 
			(stageNumber > current || (isCurrentStage && hasReward) ? new Color(1f,1f,1f, 0.5f) :
			new Color(1f,1f,1f, 0.25f) 
		));
		
		bottomEffect2.cachedGameObject.SetActive(isCurrentStage && !hasReward);
		effect1.cachedGameObject.SetActive(isCurrentStage && !hasReward);
		effect2.cachedGameObject.SetActive(isCurrentStage && !hasReward);
		

        // The number is padded to two digits, so stage 7 uses "Ui_Nb_Rome_07".
        romeNumber.spriteName = string.Format("Ui_Nb_Rome_{0:00}", stageNumber);
		

        // Dots show for passed stages, for every stage when current is 0, or when there is a
        // reward. Dots 03 and 04 are hidden on the last stage.
        bool showDots = stageNumber < current || current == 0 || hasReward;
        dotEffect.SetActive(showDots);

		if(showDots == true) {
			Transform dot_3 = dotEffect.transform.Find ("Sprite_Dot_03");
			if(dot_3 != null) {
				dot_3.gameObject.SetActive (!(total==stageNumber) ) ;
			}
			Transform dot_4 = dotEffect.transform.Find ("Sprite_Dot_04");
			if(dot_4 != null) {
				dot_4.gameObject.SetActive (!(total==stageNumber) ) ;
			}

			if(_dotAnimation == null)
			{
				_dotAnimation = dotEffect.GetComponent<Animation>();
			}
			if(_dotAnimation != null)
			{
				_dotAnimation.Stop();

				_dotAnimation["SpaceDot_Ani_01"].wrapMode = WrapMode.Once;
				// A reward plays the dot clip once; otherwise the clip's time is set to its end
				// instead of playing it.
				if(hasReward)
				{
					_dotAnimation.Play("SpaceDot_Ani_01");
				}
				else
				{
					_dotAnimation["SpaceDot_Ani_01"].normalizedTime = 1.0f;
				}
			}
		}
		
		if(_animation == null)
		{
			_animation = GetComponent<Animation>();
		}
		if(_animation != null)
		{
			_animation.Stop();
			
			// Ani_01 plays once, and the looping Ani_02 is queued to cross-fade in over 0.5 s
			// after other clips finish.
			_animation["SpaceStage_Ani_01"].wrapMode = WrapMode.Once;
			_animation.Play("SpaceStage_Ani_01");
			_animation["SpaceStage_Ani_02"].wrapMode = WrapMode.Loop;
			_animation.CrossFadeQueued("SpaceStage_Ani_02", 0.5f, QueueMode.CompleteOthers);
			_animation.clip = _animation.GetClip("SpaceStage_Ani_02");
		}
		
		// The object is placed only while its star parent is active. After a 1 s delay, it tilts
		// to -30° about X over 0.5 s.
		if(_stageObject != null && starEffect.cachedGameObject.activeSelf == true)
		{
			_stageObject.SetActive(true);
			_stageObject.transform.localPosition = new Vector3(0, 0, -80);
			_stageObject.transform.localRotation = Quaternion.identity;
			_stageObject.transform.localScale = Vector3.one * 540f;

			_stageObjectRotationTween = Go.to(_stageObject.transform, 0.5f, new GoTweenConfig()
				.setDelay(1f)
				.setEaseType(GoEaseType.SineOut)
				.localRotation(Quaternion.Euler(-30, 0, 0), false)
				);
			
			Renderer[] renderers = _stageObject.GetComponentsInChildren<Renderer>();
			foreach(Renderer ren in renderers)
			{
				Material[] mats = ren.materials;
				foreach(Material mat in mats)
				{
                    // Materials are white on the current stage without a reward and dark grey
                    // elsewhere, set through `_Color` or else `_MainColor`. The edited array is
                    // then assigned back to the renderer.
                    Color color = (isCurrentStage && !hasReward) ? Color.white : new Color(0.15f, 0.15f, 0.15f, 1.0f);

					if(mat.HasProperty("_Color"))
					{
                        mat.SetColor("_Color", color);
					}
                    else if (mat.HasProperty("_MainColor"))
                    {
                        mat.SetColor("_MainColor", color);
                    }
				}
				
				ren.materials = mats;
			}
		}
		
		// A pending ShowTreasure from an earlier Set is cancelled first, so a stage that no longer
		// has a reward never shows its chest.
		if(IsInvoking("ShowTreasure") == true)
		{
			CancelInvoke("ShowTreasure");
		}
		
		HideTreasure();
		if(hasReward == true)
		{
			Invoke("ShowTreasure", 0.5f);
		}
	}
	
	public void Hide ()
	{
		if(_stageObject != null)
		{
			_stageObject.SetActive(false);
		}
		
		HideTreasure();
	}
	
	public void HideTreasure()
	{
		treasureButton.gameObject.SetActive(false);
		
		treasureChest.SetActive(false);
	}
	
	public void ShowTreasure()
	{
		treasureButton.gameObject.SetActive(true);
		
		treasureChest.SetActive(true);
		// The chest starts at scale 20, which the reward sequence later grows to 32.5.
		treasureChest.transform.localScale = Vector3.one * 20f;
		
		if(_treasureAnimation == null)
		{
			_treasureAnimation = treasureChest.GetComponent<Animation>();
		}
		if(_treasureAnimation != null)
		{
			string animationName = "idle_02";
			if(_treasureAnimation.GetClip(animationName))
			{
				_treasureAnimation[animationName].wrapMode = WrapMode.Loop;
				
				_treasureAnimation.Play(animationName);
			}
		}
		
		Renderer[] renderers = treasureChest.GetComponentsInChildren<Renderer>();
		foreach(Renderer ren in renderers)
		{
			Material material = ren.material;
			if(material.HasProperty("_Diffuse_Color"))
			{
				material.SetColor("_Diffuse_Color", Color.white);
			}
			
			ren.material = material;
		}
	}
	
	/// <summary>
	/// Entry is allowed only when this marker's dimension is the user's current one. The opened
	/// panel is pushed to z = -250.
	/// </summary>
	public void OnClick()
	{
		//스테이지 진입 부분
		if(DataManager.instance.UdDimensionInfo.dimensionId == gdDimension.id)
		{
			SoundManager.PlaySFX("Click");
			
			EvriViaDimensionUIStageInfo ui = (EvriViaDimensionUIStageInfo)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Dimension_StageInfo, true);
			
            Vector3 pos = ui.transform.localPosition;
			
			pos.z = -250;
			
			ui.transform.localPosition = pos;
		}
	}
	
	public void OnClickTreasure()
	{
		// The button is disabled while the request runs so repeated taps send only one request. It
		// is re-enabled only when the result code is not "0".
		if(treasureButton.isEnabled == false)
		{
			return;
		}
		
		treasureButton.isEnabled = false;
		
		NetworkManager.RewardDimension(DataManager.instance.UdUserInfo.sNo, delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			bool isSuccess = false;
			
			NetworkManager.RewardDimensionResult result = res.GetData<NetworkManager.RewardDimensionResult>();
			if(result.Code.Equals("0"))
			{
				// On success, user, item, equipment, scroll and dimension data are all replaced
				// from the result, and a SendMail of "Y" sets the new-mail flag.
				DataManager.instance.UdUserInfo = result.UdUser;
				
				DataManager.instance.UpdateUdItemInfo(result.UdItem, false);
				DataManager.instance.UpdateUdEquipInfo(result.UdEquip, false);
				DataManager.instance.UpdateUdScrollInfo(result.UdScroll);
				DataManager.instance.UdDimensionInfo = result.UdDimension;
				
				if((result.SendMail ?? "N").Equals("Y"))
				{
					Global.NewMail = true;
				}
				
				if(_treasureAnimation != null)
				{
					_treasureAnimation.wrapMode = WrapMode.Once;
					_treasureAnimation.Play("action_01");

                    if(dimensionUI.rewardBoxEffect != null) {
                        // The effect moves to the chest's x and y but keeps its own z.
                        Vector3 effectPos = dimensionUI.rewardBoxEffect.transform.position;
                        Vector3 tcPos = treasureChest.transform.position;
                        effectPos.x = tcPos.x;
                        effectPos.y = tcPos.y;
                        dimensionUI.rewardBoxEffect.transform.position = effectPos;

					    dimensionUI.rewardBoxEffect.SetActive(true);
					
					    if(dimensionUI.objCollider != null)
					    {
						    dimensionUI.objCollider.SetActive(true);
					    }

					    // Sequence: a 0.5 s empty tween as a wait, then 0.35 s of ExpoOut scaling
					    // to 32.5, then a 0.15 s wait. objCollider stays active throughout and is
					    // turned off just before ShowReward.
					    Go.to (treasureChest, 0.5f, new GoTweenConfig()
							.onComplete(delegate (AbstractGoTween t1){
							Go.to (treasureChest.transform, 0.35f, new GoTweenConfig()
								.scale(32.5f, false)
								.setEaseType(GoEaseType.ExpoOut) 
									.onComplete(delegate(AbstractGoTween t2) {
								Go.to (treasureChest, 0.15f, new GoTweenConfig()
								              .onComplete(delegate(AbstractGoTween t3) {
									if(dimensionUI.objCollider != null)
									{
										dimensionUI.objCollider.SetActive(false);
									}	
									
									dimensionUI.ShowReward(result);
								})
								);
							})
							);
						})
						);
                    }
				}
				else
				{
					// Without a chest animation the reward is shown at once.
					dimensionUI.ShowReward(result);
				}
				
				isSuccess = true;
			}
			else
			{
				NetworkManager.APIError(result.Code, string.Empty);
			}
			
			if(isSuccess == false)
			{
				treasureButton.isEnabled = true;
			}
		});
		
	}
}
