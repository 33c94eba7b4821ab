/*
 * Runs the top-level post window. InitData opens the one sub-panel that matches the stored state
 * (only POST is handled), sets the window's local z, and refreshes the shared top bar without a
 * tween. Show clears the screen first by hiding, or backing out of, many other UIs registered with
 * EvriViaUIManager. Back and Hide close both the sub-panel and this window. Two accessors hand
 * back list entries from inside the post sub-panel.
 */
using UnityEngine;

public class EvriViaPost : EvriViaUI
{
	public enum STATE
	{
		NONE,
		POST,
		END,
	}

	/// <summary>
	/// Sub-panel used for STATE.POST. ShowSubUI initializes and shows it, and Back hides it. The
	/// two GetListItem methods need it to be an EvriViaPost_Post.
	/// </summary>
	public EvriViaUI _uiPost; 

	public EvriViaBossRanking_CommonTop commonTop;
	
	/// <summary>
	/// Starts at POST, so the first InitData opens the post panel. ShowSubUI overwrites this value
	/// before its switch, so an unhandled state is still stored.
	/// </summary>
	private STATE _nowState = STATE.POST;

	public string ClickKey { get; set; }


	#region overrideMehtods
	public override void InitData()
	{
		base.InitData();

		// Opens the panel for the stored state before the position is adjusted. Only z changes; x
		// and y keep their scene values.
		ShowSubUI(_nowState);
		Vector3 v = transform.localPosition;
		v.z = -1450f;
		transform.localPosition = v;

		CommonTopRefresh (false);
	}

	public override void Back()
	{
		base.Back();

		// Only POST has a close path. Any other state logs an error and leaves this window and the
		// sub-panel as they were.
		switch (_nowState)
		{
		case STATE.POST:
			_uiPost.Hide();
			Hide();
			break;
		default:
			Debug.LogError("Error!");
			break;
		}
	}
	
	/// <summary>
	/// Closing the mailbox fades the world-map stage UI back in if it is active but still faded
	/// (alpha &lt; 1). That UI must be an EvriViaWorldMap3DStageObjUI for the cast.
	/// </summary>
	public override void Hide()
	{
		base.Hide ();

		SoundManager.PlaySFX("WindowClose");

		EvriViaUI ui = EvriViaUIManager.Inst.GetUI (EvriViaUIManager.Kind.WorldMapStageObj);
		if (ui != null && ui.gameObject.activeSelf && ui.GetComponent<UIPanel> ().alpha < 1.0F) {
			((EvriViaWorldMap3DStageObjUI)ui).FadeInOut (true);	
		}
	}

	public override void Show()
	{
		base.Show ();

		// Clears competing screens before this window appears. Most are hidden whenever the
		// manager returns them. HeroSide, HeroSell, SubStageInfo, Shop, Shop_Item, HeroSkill and
		// the two PartyManager sub-screens are hidden only if their object is active.
		EvriViaUI ui;

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgrade);
		if(ui != null) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center);
		if(ui != null) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Inventory);
		if(ui != null) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgradeSelect);
		if(ui != null) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Inventory_InvenSide);
		if(ui != null) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroManagementList);
		if(ui != null) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroSide);
		if(ui != null && ui.gameObject.activeSelf) ui.Hide();

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroSell);
		if(ui != null && ui.gameObject.activeSelf) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.PartyManager);
		if(ui != null) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SubStageInfo);
		if(ui != null && ui.gameObject.activeSelf) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SpecialStage);
		if(ui != null) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroUpgrade);
		if(ui != null) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Dimension_StageInfo);
		if(ui != null) ui.Hide();
		
		// Town is closed through Back rather than Hide, so its own back handling runs.
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
		if(ui != null) ui.Back();

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Shop);
		if( ui != null && ui.gameObject.activeSelf ) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Shop_Item);
		if( ui != null && ui.gameObject.activeSelf ) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_CraftItem);
		if( ui != null) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroSkill);
		if( ui != null && ui.gameObject.activeSelf ) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_EquipItem);
		if( ui != null )ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI( EvriViaUIManager.Kind.PartyManager_ChangeFormation );
		if( ui != null && ui.gameObject.activeSelf ) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI( EvriViaUIManager.Kind.PartyManager_PartyManagerEdit );
		if( ui != null && ui.gameObject.activeSelf ) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroEnhanced);
		if( ui != null ) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemRefinement);
		if( ui != null ) ui.Hide();
		
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.FriendsManagement);
		if( ui != null ) ui.Hide();

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Mission);
		if( ui != null ) ui.Hide();

		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Mission_MissionMenu);
		if( ui != null ) ui.Hide();
	}
	#endregion
	
	#region Method

	public void CommonTopRefresh( bool isTween = false )
	{
		commonTop.Refresh ( isTween );
	}
	
	
	/// <summary>
	/// Records the state first. For POST it re-runs InitData on the sub-panel, then calls Show and
	/// returns the panel; any other state logs an error and returns null.
	/// </summary>
	public EvriViaUI ShowSubUI(STATE kind)
	{
		_nowState = kind;
		
		switch (_nowState)
		{
		case STATE.POST:
			_uiPost.InitData();
			_uiPost.Show();
			return _uiPost;

		default:
				Debug.LogError("Error!!");
			break;
		}
		return null;
	}
	#endregion Method

	/// <summary>
	/// Returns null when no sub-panel is assigned; otherwise it delegates to the post panel's list.
	/// </summary>
	public GameObject GetListItemEXPBooster()
	{
		if (_uiPost != null)
		{
			// Direct cast: _uiPost must be an EvriViaPost_Post, or this throws.
			EvriViaPost_Post uiPost = (EvriViaPost_Post)_uiPost;
			if (uiPost != null)
			{
				return uiPost.GetListItemEXPBooster();
			}
		}
		return null;
	}

	public GameObject GetListItemPotion()
	{
		if (_uiPost != null)
		{
			EvriViaPost_Post uiPost = (EvriViaPost_Post)_uiPost;
			if (uiPost != null)
			{
				return uiPost.GetListItemPotion();
			}
		}
		return null;
	}
}
