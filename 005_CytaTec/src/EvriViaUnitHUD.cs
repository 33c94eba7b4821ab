/*
 * Builds and manages the battle HUD for both parties: an HP bar and a select marker for each unit,
 * plus short-lived speech bubbles. Init reconciles the four per-party maps, keyed by unit id,
 * against the current party lists. It creates missing entries through CreateHPBarHUD and
 * CreateSelectHUD, and hides entries whose unit has left. Every LateUpdate re-sorts the showing HP
 * bars by camera distance and renumbers widget depths, then places the queued speech bubbles above
 * them. ShowTargetHUD, Show and Hide switch visibility afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 168,219

public class EvriViaUnitHUD : MonoBehaviour 
{
	/// <summary>
	/// HUD 우선순위 설정을 위해 Widget의 Depth를 관리한다.
	/// 매프레임 Depth값을 바꾸어주기 떄문에 널리 사용되는 NGUI UIPanel 을 쓰면
	/// 성능저하가 예상된다.
	/// </summary>
	public UIWidget		objMyParty;
	public UIWidget		objOtherParty;
	public UIWidget		objHUDMyParty;
	/// <summary>
	/// Parents for select markers; CreateSelectHUD uses these only when both are set.
	/// </summary>
	public UIWidget		objHUDOtheParty;
	
	private GameObject	_hpBarHeroPrefab		= null;
	private GameObject	_hpBarEnemyPrefab		= null;
	private GameObject	_selectHUDPrefab		= null;


	#region Cached Objects
	
	GameObject			_cachedGameObject		= null;
	
	#endregion


	public EvriViaPlayManager	gamePlayManager 		{ get { return (EvriViaController.sharedInstance==null)? null : EvriViaController.sharedInstance.playManager; } }
	public EvriViaDirector		gameDirector			{ get { return (EvriViaController.sharedInstance==null)? null : EvriViaController.sharedInstance.gameDirector; } }
	
	/// <summary>
	/// Keyed by unit id; a value can be null because CreateHPBarHUD returns null for raid NPCs, so
	/// every reader checks for null.
	/// </summary>
	Dictionary<int,EvriViaUnitHPBarHUD>	_myUnitHPBars	= new Dictionary<int, EvriViaUnitHPBarHUD>();
	Dictionary<int,EvriViaUnitHPBarHUD>	_otherUnitHPBars= new Dictionary<int, EvriViaUnitHPBarHUD>();

	Dictionary<int,EvriViaUnitSelectHUD>	_myUnitSelectHUD= new Dictionary<int, EvriViaUnitSelectHUD>();
	Dictionary<int,EvriViaUnitSelectHUD>	_otherUnitSelectHUD	= new Dictionary<int, EvriViaUnitSelectHUD>();
	
	/// <summary>
	/// Last state passed to ShowTargetHUD; repeated calls with the same state return at once.
	/// </summary>
	bool			_showHUD;
	
	// Speech Bubbles
	Queue<UIWidget[]> _speechBubbleWidgets = new Queue<UIWidget[]>();
		
	
	/// <summary>
	/// Raises the enable event.
	/// </summary>
	public void OnEnable()
	{
		// Skipped when no controller or play manager exists yet; Init has the same guard.
		if ( gamePlayManager == null )
		{
			return;
		}
		
		// Hide HP Bar
		bool	hideHUD			= EvriViaUnitSelectHUD.show;
		EvriViaParty	myParty		= gamePlayManager.myParty;
		for ( int i=0; i<myParty.members.Count; ++i )
		{
			EvriViaUnit			gameUnit= myParty.members[i];
			int					unitId	= gameUnit.id;
			if ( _myUnitHPBars.ContainsKey(unitId) && _myUnitHPBars[unitId] != null )
			{
				EvriViaUnitHPBarHUD	hp	= _myUnitHPBars[unitId];
						
				// EvriViaUnitSelectHUD.show is always false, so this branch never runs and bars for
				// my party are re-shown on enable if they were hidden.
				if ( hideHUD )
				{
					if ( hp.isShowing )
					{
						hp.Hide();
					}
				}
				else
				{
					if ( !hp.isShowing )
					{
						hp.Show(gameUnit);
					}
				}
			}
		}
	}
	
	public void OnDisable()
	{
		// Stopping the coroutines first means no pending _DestroyBubble dequeues after the queue
		// is cleared below.
		StopAllCoroutines();
		
		foreach ( var widgets in _speechBubbleWidgets )
		{
			Destroy(widgets[0].cachedGameObject);
		}
		
		_speechBubbleWidgets.Clear();
	}
	
	/// <summary>
	/// LateUpdate this instance.
	/// </summary>
	public void LateUpdate()
	{
		// Update Depths
		_UpdateDepths();
	}
	
	
	/// <summary>
	/// 각 UnitHPBarHUD의 Depths를 갱신한다.
	/// </summary>
	void _UpdateDepths()
	{
		// Sort
		var list	= new List<EvriViaUnitHPBarHUD>();
		foreach ( var key in _myUnitHPBars.Keys )
		{
			if ( _myUnitHPBars[key] != null && _myUnitHPBars[key].isShowing )
			{
				list.Add(_myUnitHPBars[key]);
			}
		}
		foreach ( var key in _otherUnitHPBars.Keys )
		{
			if ( _otherUnitHPBars[key] != null && _otherUnitHPBars[key].isShowing )
			{
				list.Add(_otherUnitHPBars[key]);
			}
		}
		
		// Sorts farthest-first: returning dB.CompareTo(dA) puts larger distances earlier, so
		// nearer units get higher depths and draw on top. A bar whose unit is null sorts toward
		// the front.
		list.Sort((EvriViaUnitHPBarHUD a, EvriViaUnitHPBarHUD b) => {
			if ( a.gameUnit==null )
			{
				return	-1;
			}
			if ( b.gameUnit==null )
			{
				return	1;
			}
			float	dA	= (a.gameUnit.cachedTransform.position - gameDirector.mainCamera.transform.position).sqrMagnitude;
			float	dB	= (b.gameUnit.cachedTransform.position - gameDirector.mainCamera.transform.position).sqrMagnitude;
			return dB.CompareTo(dA);
		});
		
		// Set Depths
		int			depth		= 0;
		for ( int i=0; i<list.Count; ++i )
		{
			EvriViaUnitHPBarHUD hpBars	= list[i];
			UIWidget[]	widgets			= hpBars.widgets;
			
			int			count			= widgets.Length;
			for ( int widgetIndex=0, maxWidgetIndex=count; widgetIndex<maxWidgetIndex; ++widgetIndex )
			{
				hpBars.widgets[widgetIndex].depth	= ++depth;
			}
		}
		
		// speech bubbles
		foreach ( var widgets in _speechBubbleWidgets )
		{
			for ( int widgetIndex=0, maxWidgetIndex=widgets.Length; widgetIndex<maxWidgetIndex; ++widgetIndex )
			{
				widgets[widgetIndex].depth	= ++depth;
			}
		}
	}
	
	/// <summary>
	/// Can be called repeatedly: existing entries are kept, new unit ids get a bar and marker, and
	/// ids no longer in a party are hidden rather than destroyed.
	/// </summary>
	public void Init()
	{
		if ( gamePlayManager == null )
		{
			return;
		}
		
		HashSet<int>	visibleIds	= new HashSet<int>();



		// My Party HP
		var	myParty		= gamePlayManager.myParty;
		for ( int i=0; i<myParty.Count; ++i )
		{
			var gameUnit	= myParty[i];
			if ( gameUnit != null )
			{
				int	unitId		= gameUnit.id;
				visibleIds.Add(unitId);

				if ( !_myUnitHPBars.ContainsKey(unitId) )
				{
					_myUnitHPBars.Add(unitId, CreateHPBarHUD(gameUnit));
				}

				if ( !_myUnitSelectHUD.ContainsKey(unitId) )
				{
					_myUnitSelectHUD.Add(unitId, CreateSelectHUD(gameUnit));
				}
			}
		}

		// Keys are copied to a list first so the maps can be read, or changed in the other-party
		// pass, while looping.
		var keys	= new List<int>(_myUnitHPBars.Keys);
		for ( int i=0; i<keys.Count; ++i )
		{
			int	key	= keys[i];
			if ( !visibleIds.Contains(key) && _myUnitHPBars[key] != null )
			{
				_myUnitHPBars[key].Hide();
			}
		}

		keys.Clear();
		keys.AddRange(_myUnitSelectHUD.Keys);
		for ( int i=0; i<keys.Count; ++i )
		{
			int	key	= keys[i];
			// Unlike the HP-bar pass above, this has no null check on the stored marker.
			if ( !visibleIds.Contains(key) )
			{
				_myUnitSelectHUD[key].Hide();
			}
		}
		visibleIds.Clear();





		// Other Party HP
		var otherParty	= gamePlayManager.otherParty;
		for ( int i=0; i<otherParty.Count; ++i )
		{
			var gameUnit	= otherParty[i];
			if ( gameUnit != null )
			{
				int	unitId		= gameUnit.id;
				visibleIds.Add(unitId);
				
				if ( !_otherUnitHPBars.ContainsKey(unitId) )
				{
					_otherUnitHPBars.Add(unitId, CreateHPBarHUD(gameUnit));
				}
				
				if ( !_otherUnitSelectHUD.ContainsKey(unitId) )
				{
					_otherUnitSelectHUD.Add(unitId, CreateSelectHUD(gameUnit));
				}
			}
		}
		
		keys.Clear();
		keys.AddRange(_otherUnitHPBars.Keys);
		for ( int i=0; i<keys.Count; ++i )
		{
			int	key	= keys[i];
			// For the other party a stale id whose HUD is gone is dropped from the map; one still
			// present is only hidden.
			if ( !visibleIds.Contains(key) )
			{
				if (_otherUnitHPBars[key] != null)
				{
					_otherUnitHPBars[key].Hide();
				}
				else
				{
					_otherUnitHPBars.Remove(key);
				}
			}
		}


		keys.Clear();
		keys.AddRange(_otherUnitSelectHUD.Keys);
		for ( int i=0; i<keys.Count; ++i )
		{
			int	key	= keys[i];
			if ( !visibleIds.Contains(key) )
			{
				if (_otherUnitSelectHUD[key] != null)
				{
					_otherUnitSelectHUD[key].Hide();
				}
				else
				{
					_otherUnitSelectHUD.Remove(key);
				}
			}
		}
	}
	

	/// <summary>
	/// Loads both prefabs once and caches them. Chooses the hero or enemy bar by the unit's party
	/// type, then parents it under the matching party widget, or under this object.
	/// </summary>
	public EvriViaUnitHPBarHUD	CreateHPBarHUD(EvriViaUnit gameUnit)
	{
		bool		isMyHUD		= (gameUnit.party.type==EvriViaParty.Type.My);
		
		// Raid NPCs get no bar; callers store this null in the map.
		if ( gameUnit.npcType == CytaTec.NPCType.Raid )
		{
			
			return null;
		}

		if ( _hpBarHeroPrefab == null )
		{
			_hpBarHeroPrefab	= EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/HPBarHero");
		}
		if ( _hpBarEnemyPrefab == null )
		{
			_hpBarEnemyPrefab	= EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/HPBarEnemy");
		}
		
		if ( _cachedGameObject == null )
		{
			_cachedGameObject	= gameObject;
		}
		
		GameObject		hudPrefab	= (isMyHUD ? _hpBarHeroPrefab : _hpBarEnemyPrefab);

		EvriViaUnitHPBarHUD	hpBar	= null;
		if ( objMyParty != null && objOtherParty != null )
		{
			hpBar	= NGUITools.AddChild( 
				(isMyHUD ? objMyParty.gameObject : objOtherParty.gameObject),
				hudPrefab
			).GetComponent<EvriViaUnitHPBarHUD>();
		}
		else
		{
			hpBar	= NGUITools.AddChild(
				_cachedGameObject,
				hudPrefab
			).GetComponent<EvriViaUnitHPBarHUD>();
		}
		
		// With show fixed at false, a new bar is always shown for its unit.
		if ( isMyHUD && EvriViaUnitSelectHUD.show )
		{
			hpBar.Hide();
		}
		else
		{
			hpBar.Show(gameUnit);
		}
		
		return	hpBar;
	}

	/// <summary>
	/// Enters or leaves target-selection mode. On entry, each party not being targeted is dimmed to
	/// 0.2 alpha and its markers stay hidden. The targeted parties' markers are shown; other-party
	/// markers are touchable only when their unit is not invincible. Leaving restores alpha 1 and
	/// hides every marker.
	/// </summary>
	public void ShowTargetHUD(bool on, bool myParty=true, bool otherParty=true, bool touchable=true)
	{
		if ( _showHUD == on )
		{
			return;
		}
		_showHUD	= on;
		if ( on )
		{
			objMyParty.alpha	= (myParty ? 1f : 0.2f);
			objOtherParty.alpha	= (otherParty ? 1f : 0.2f);
			if ( EvriViaUnitSelectHUD.show )
			{
				objHUDMyParty.alpha		= (myParty ? 1f : 0.2f);
				objHUDOtheParty.alpha	= (otherParty ? 1f : 0.2f);
			}
			else
			{
				if ( myParty )
				{
					foreach ( var pair in _myUnitSelectHUD ) 
					{
						pair.Value.Show(touchable);
					}
				}
				
				if ( otherParty )
				{
					foreach ( var pair in _otherUnitSelectHUD ) 
					{
						pair.Value.Show(touchable && !pair.Value.gameUnit.isInvincible);
					}
				}
			}
		}
		else
		{
			objMyParty.alpha	= objOtherParty.alpha	= 1f;
			if ( EvriViaUnitSelectHUD.show )
			{
				objHUDMyParty.alpha	= objHUDOtheParty.alpha	= 1f;
			}
			else
			{
				foreach ( var pair in _myUnitSelectHUD ) 
				{
					pair.Value.Hide();
				}
				
				foreach ( var pair in _otherUnitSelectHUD ) 
				{
					pair.Value.Hide();
				}
			}
		}
	}
	
	/// <summary>
	/// Loads the marker prefab once. The gameUnit assignment at the end triggers the marker's own
	/// setup: die subscription, icon, position and depth.
	/// </summary>
	public EvriViaUnitSelectHUD	CreateSelectHUD(EvriViaUnit gameUnit)
	{
		bool		isMyHUD		= (gameUnit.party.type==EvriViaParty.Type.My);

		if ( _selectHUDPrefab == null )
		{
			_selectHUDPrefab	= EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/HoldHero");
		}
		
		EvriViaUnitSelectHUD	hud	= null;
		if ( objHUDMyParty != null && objHUDOtheParty != null )
		{
			hud = NGUITools.AddChild(
				(isMyHUD ? objHUDMyParty.gameObject : objHUDOtheParty.gameObject),
				_selectHUDPrefab
			).GetComponent<EvriViaUnitSelectHUD>();
		}
		else
		{
			hud = NGUITools.AddChild(
				_cachedGameObject,
				_selectHUDPrefab
			).GetComponent<EvriViaUnitSelectHUD>();
		}
		hud.gameUnit	= gameUnit;
		return	hud;
	}
	
	public void Show(EvriViaUnit gameUnit)
	{
		if ( gameUnit == null )
		{
			return;
		}
		
		// Party is read with GetParty(true) here, while creation uses gameUnit.party.
		bool							isMyHUD	= (gameUnit.GetParty(true).type==EvriViaParty.Type.My);
		Dictionary<int,EvriViaUnitHPBarHUD>	bars= (isMyHUD ? _myUnitHPBars : _otherUnitHPBars);
		
		// No bar exists for raid units or ids never passed to Init; that case only logs when debug
		// logging is on.
		if ( bars.ContainsKey(gameUnit.id) && bars[gameUnit.id]!=null )
		{
			var	hpBar	= bars[gameUnit.id];
			if (!isMyHUD || !EvriViaUnitSelectHUD.show)
			{
				hpBar.Show(gameUnit);
			}
		}
		else if ( Global.useDebugLog )
		{
			Debug.Log(" ### Target Unit is Died or Null Exception");
		}
	}
	
	/// <summary>
	/// With no argument hides every HP bar in both maps; the select markers are left untouched.
	/// </summary>
	public void Hide(GameObject hud=null)
	{
		if ( hud == null )
		{
			foreach ( var pair in _myUnitHPBars )
			{
				var hpBar	= pair.Value;
				if (hpBar != null)
				{
					hpBar.Hide();
				}
			}
			foreach ( var pair in _otherUnitHPBars )
			{
				var hpBar	= pair.Value;
				if (hpBar != null)
				{
					hpBar.Hide();
				}
			}
		}
		else
		{
			ResetHUD(hud);
		}
		return;
	}
	
	void ResetHUD(GameObject hud)
	{
		return;
	}

	/// <summary>
	/// Shows the same text above every member of the chosen party, each as a separate bubble with
	/// its own timer.
	/// </summary>
	public void ShowSpeech(EvriViaParty.Type partyType, string text)
	{
		EvriViaPlayManager	playManager	= EvriViaController.sharedInstance.playManager;
		EvriViaParty			party		= (partyType==EvriViaParty.Type.My ? playManager.myParty : playManager.otherParty);
		
		for ( int i=0; i<party.members.Count; ++i )
		{
			ShowSpeech(party.members[i], text);
		}
	}

	public void ShowSpeech(EvriViaUnit unit, string text)
	{
		// Requires a living unit and an active HUD. _cachedGameObject is only set once
		// CreateHPBarHUD has run, so bubbles appear only after at least one bar was created.
		if ( unit != null && unit.isAlive && _cachedGameObject != null && _cachedGameObject.activeInHierarchy )
		{
			var resource = EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/SkillName");
			var gObject	= NGUITools.AddChild(gameObject, resource);
			gObject.transform.localPosition	= new Vector3(-30, 30);
			
			var widget	= gObject.GetComponent<UIWidget>();
			
			if ( widget!=null )
			{
				// Anchors to a child named "HudPoint" when the unit has one, else to the unit's
				// own transform, padded 10 units on each side.
				Transform	trBubbleAnchor	= (unit.cachedTransform.Find("HudPoint") ?? unit.cachedTransform);
				widget.SetAnchor(trBubbleAnchor);
				
				widget.leftAnchor.absolute		= -10;
				widget.rightAnchor.absolute		= 10;
				widget.bottomAnchor.absolute	= -10;
				widget.topAnchor.absolute		= 10;
			}
					
			var label	= gObject.GetComponentInChildren<UILabel>();
			if ( label != null )
			{
				label.text	= (text ?? string.Empty);
				label.MakePixelPerfect();
				
				// Background sprite is sized to the text plus 20; a label 80 wide gives a sprite
				// 100 wide.
				gObject.transform.Find("Sprite").GetComponent<UISprite>().width = label.width + 20;
			}
				
			var widgets	= gObject.GetComponentsInChildren<UIWidget>();
			// Sorted so _UpdateDepths can renumber the bubble's widgets in their original relative
			// order; the first entry is also the one _DestroyBubble destroys.
			System.Array.Sort(widgets, delegate(UIWidget a, UIWidget b) {
				return a.depth.CompareTo(b.depth);
			});
			
			_speechBubbleWidgets.Enqueue(widgets);
			
			StartCoroutine(_DestroyBubble(1.0f));
		}
	}
	
	/// <summary>
	/// Removes the oldest queued bubble rather than a specific one, which works because each bubble
	/// uses the same 1 second delay.
	/// </summary>
	IEnumerator _DestroyBubble(float time)
	{
		yield return new WaitForSeconds(time);
		
		var widgets	= _speechBubbleWidgets.Dequeue();		
		Destroy(widgets[0].cachedGameObject);
	}
}
