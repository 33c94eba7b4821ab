/*
 * Drives a unit's select marker: a UI panel that follows the unit on screen, shows its face icon,
 * and fades in and out. Instances share a static list and a cached main camera. Each frame, the
 * first LateUpdate checks whether the camera moved. Every instance moves its panel when the camera
 * or its own unit moved. The last instance re-sorts panel depths by distance once, if anything
 * moved. Assigning gameUnit subscribes to the unit's death, which hides the marker, and Hide
 * deactivates the object when its fade ends.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 168, 219

public class EvriViaUnitSelectHUD : MonoBehaviour 
{
	/* public - field */

	/*	start of HUD	*/

	public UIPanel panel;
	public UI2DSprite faceSprite;
	public UISprite frameSprite;

	/*	end of HUD	*/
		
	
	/* private - field */	
	
	EvriViaUnit _gameUnit = null;
	/// <summary>
	/// Assigned nowhere here.
	/// </summary>
	bool _dragOut = false;
	UIWidget[] _widgets;
	Color _frameColor;

	/// <summary>
	/// Camera and its last seen position and rotation are shared by all markers; only the first
	/// LateUpdate of each frame compares and updates them.
	/// </summary>
	static Camera _mainCam;
    static Transform _mainCamTf;
    static Vector3 _mainCamPos;
    static Quaternion _mainCamRot;

    static bool _init = false;

	Vector3 _prevUnitPos;

	/// <summary>
	/// All live markers, active or not; _UpdateDepths sorts this list in place, so order changes
	/// over time.
	/// </summary>
	static List<EvriViaUnitSelectHUD> _list = new List<EvriViaUnitSelectHUD>();

    /// <summary>
    /// Set by any marker that moved this frame and read by the last marker to run LateUpdate, which
    /// sorts once and clears it.
    /// </summary>
    static bool _updateDepths = false;
    static bool _changedMainCameraViewing = false;

    /// <summary>
    /// _active counts enabled markers. _index counts LateUpdate calls in the current frame, so the
    /// call where _index reaches _active is the last one.
    /// </summary>
    static int _active = 0;
    static int _index = 0;

	/* get/set */
	
	public EvriViaUnit gameUnit 
	{ 
		get { return _gameUnit; }
		// Moves the death subscription from the old unit to the new one, so a marker never reacts
		// to a unit it no longer tracks.
		set {
			if (_gameUnit != null)
			{
				_gameUnit.onDie -= OnUnitDie;
			}

			_gameUnit = value;

			if (_gameUnit != null)
			{
				_gameUnit.onDie += OnUnitDie;

				if (!_init)
				{
					_Init();
				}

				// Icon, screen position and depth are set immediately, so a new marker is correct
				// before its first LateUpdate.
				Refresh();
                _UpdatePosition();
                _UpdateDepths();

				gameObject.name = string.Format("UnitSelectHUD(#{0:0000})", _gameUnit.infoId);
                _prevUnitPos = _gameUnit.cachedTransform.position;
            }
			else
			{
				_prevUnitPos = Vector3.zero;
			}
		}
	}

	/// <summary>
	/// Fixed at false, so callers always take their per-marker show and hide paths.
	/// </summary>
	public static bool show { get { return false; } }
	
	public bool isShowing { get; private set; }

	public static EvriViaPlayManager gamePlayManager { get { return (EvriViaController.sharedInstance!=null && EvriViaController.sharedInstance.playManager!=null) ? EvriViaController.sharedInstance.playManager : null; } }
	public static EvriViaDirector gameDirector { get { return (EvriViaController.sharedInstance!=null && EvriViaController.sharedInstance.gameDirector!=null) ? EvriViaController.sharedInstance.gameDirector : null; } }
	
	public bool isTouchable { get; private set; }


	/* public - method */

	public void Awake()
	{
		if (_list.Count == 0)
		{
			_active 
			= _index 
			= 0;
		}

		// Original frame colour is kept so Update can return to it after a charm or drag tint.
		_frameColor = frameSprite.color;
		
		_list.Add(this);

		_widgets = GetComponentsInChildren<UIWidget>(true);
		
		// Markers start inactive; Show activates them.
		gameObject.SetActive(false);
	}

	public void OnEnable()
	{
		++_active;

		if (!_init)
		{
			_Init();
		}
	}

    public void OnDisable()
    {
		--_active;
    }

	void _Init()
	{
		if (!_init)
		{
			_init = true;

			// Prefers the director's camera and falls back to Camera.main; the position and
			// rotation taken here are the baseline LateUpdate compares against.
			_mainCam = (gameDirector != null) ? gameDirector.mainCamera : Camera.main;
			_mainCamTf = (_mainCam != null) ? _mainCam.transform : null;
			_mainCamPos = _mainCamTf.position;
			_mainCamRot = _mainCamTf.rotation;
		}
	}
	
	public void OnDestroy()
	{
		gameUnit = null;

		_list.Remove(this);

		// When the last marker is destroyed the shared camera cache is cleared, and the next assignment
		// or enable reads the camera again.
		if (_list.Count == 0)
		{
			_init = false;
			_mainCam = null;
			_mainCamTf = null;
			_mainCamPos = Vector3.zero;
			_mainCamRot = Quaternion.identity;
		}
	}

	public void Update()
	{
		Color frameColor = _frameColor;

		// Charm tints the frame red and overrides drag highlights. While dragging, green marks the
		// drag source and orange marks the skill source.
		if ( gameUnit.isCharmed )
		{
			frameColor = Color.red;
		}
		else if ( gamePlayManager != null && gamePlayManager.isDragging )
		{
			if ( gamePlayManager.dragIndicator.isActive && gamePlayManager.dragIndicator.from == gameUnit )
			{
				frameColor = new Color(0, 1, 0, 1);
			}
			else if ( gamePlayManager.skillIndicator.isActive && gamePlayManager.skillIndicator.from == gameUnit )
			{
				frameColor = new Color(1, 0.5f, 0, 1);
			}
		}

		frameSprite.color = frameColor;
	}

	public void LateUpdate()
	{
		// Camera movement counts only beyond 0.025 per position axis or 0.01 per quaternion
		// component. The baseline is updated only when this is exceeded, so slow drift builds up
		// until it crosses the threshold.
		if (_index == 0 && _mainCamTf != null)
		{
			var camPos = _mainCamTf.position;
			var camRot = _mainCamTf.rotation;

			_changedMainCameraViewing = Mathf.Abs(camPos.x - _mainCamPos.x) > 0.025f || Mathf.Abs(camPos.y - _mainCamPos.y) > 0.025f || Mathf.Abs(camPos.z - _mainCamPos.z) > 0.025f;

			if (!_changedMainCameraViewing)
			{
				_changedMainCameraViewing = Mathf.Abs(camRot.x - _mainCamRot.x) > 0.01f || Mathf.Abs(camRot.y - _mainCamRot.y) > 0.01f || Mathf.Abs(camRot.z - _mainCamRot.z) > 0.01f || Mathf.Abs(camRot.w - _mainCamRot.w) > 0.01f;
				if (_changedMainCameraViewing)
				{
					_mainCamRot = camRot;
				}
			}
			else
			{
				_mainCamPos = camPos;
			}
		}

		if (_gameUnit != null)
		{
			bool changed = _changedMainCameraViewing;

			if (!changed)
			{
				var unitPos = _gameUnit.cachedTransform.position;

				// A unit must move more than 0.1 on an axis before the panel is repositioned;
				// _prevUnitPos is updated only then.
				changed = Mathf.Abs(unitPos.x - _prevUnitPos.x) > 0.1f || Mathf.Abs(unitPos.y - _prevUnitPos.y) > 0.1f || Mathf.Abs(unitPos.z - _prevUnitPos.z) > 0.1f;
				if (changed)
				{
					_prevUnitPos = unitPos;
				}
			}

			if (changed)
			{
                _UpdatePosition();
                _updateDepths = true;
			}
		}

        ++_index;

        // The last marker this frame re-sorts once if any marker moved, then resets the shared
        // flags and the counter for the next frame.
        if (_index == _active)
        {
            if ( _updateDepths )
            {
                _UpdateDepths();
            }

            _updateDepths = false;
            _changedMainCameraViewing = false;

            _index = 0;
        }
    }

    void _UpdatePosition()
	{
		if (_mainCam != null && _gameUnit != null)
		{
			var mainCamRect	 = _mainCam.rect;
			// Projects a point 1 unit above the unit's hudPoint into main-camera viewport
			// coordinates. It then maps that into the first UI camera's world space with z
			// flattened to 0.
			var mainCamPos		= _mainCam.WorldToViewportPoint(_gameUnit.hudPoint.position + Vector3.up*1); // Y 오프셋
			
			var uiCamPos		= mainCamPos;
			var worldPos		= UICamera.list[0].cachedCamera.ViewportToWorldPoint(uiCamPos);
			worldPos.z			= 0;
			panel.cachedTransform.position	= worldPos;
		}
	}
	
	void _UpdateDepths()
	{
		if (_mainCamTf != null)
		{
			// Sorts farthest-first, as the HP-bar sort does. For three markers the depths are 6, 7
			// and 8, with the nearest on top; markers without a unit sort toward the front.
			_list.Sort((a, b) =>
			{
				if (a.gameUnit == null)
				{
					return -1;
				}

				if (b.gameUnit == null)
				{
					return 1;
				}

                var dA = (a.gameUnit.cachedTransform.position - _mainCamTf.position).sqrMagnitude;
                var dB = (b.gameUnit.cachedTransform.position - _mainCamTf.position).sqrMagnitude;

                return dB.CompareTo(dA);
			});

			for (var i = 0; i < _list.Count; ++i)
			{
				var unitSelectHud = _list[i];
				unitSelectHud.panel.depth = 6 + i;
			}
		}
	}

	public void Refresh()
	{
		if ( gameUnit != null )
		{
			string	iconName		= null;
			UdUnit	udUnit			= DataManager.instance.GetUdUnitOfUnit(_gameUnit);
			// Uses the player-unit icon when a unit record exists (nonzero unitId), otherwise the
			// NPC record's icon. If neither matches, iconName stays null.
			if ( udUnit.unitId != 0 )
			{
				iconName			= udUnit.GetIconName();
			}
			else
			{
				GdNpc	gdNpc		= DataManager.instance.GetGdNpcOfUnit(_gameUnit);
				if ( gdNpc.id != 0 )
				{
					iconName		= gdNpc.iconName;
				}
			}
			
			faceSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(iconName);

			// Anchors are reset because a new unit can change the icon and widget layout.
			for ( int i=0; i<_widgets.Length; ++i )
			{
				_widgets[i].ResetAndUpdateAnchors();
			}
		}
	}
	
	/// <summary>
	/// Does nothing when already showing, in tutorial mode, when the unit is missing or dead, or
	/// outside battle. Otherwise it fades from 0 to 0.7 alpha over 0.15 seconds, unaffected by time
	/// scale.
	/// </summary>
	public void Show(bool touchable)
	{
		if (isShowing)
		{
			return;
		}
		
		if ( Global.gameMode == GameMode.Tutorial )
		{
			// 튜토리얼시 보여지지 말아야할 영역이 보여진 이슈 2014.7.9
			
			return;
		}
		
		if ( gameUnit == null || !gameUnit.isAlive )
		{
			return;
		}
		
		if ( !gamePlayManager.inBattle )
		{
			// # NGBM-1620.
			return;
		}
		
		isTouchable	= touchable;
		isShowing = true;
		
		gameObject.SetActive(true);
		
		var tweenAlpha = TweenAlpha.Begin(gameObject, 0.15f, 0.7f);
		tweenAlpha.from = 0;
		tweenAlpha.ignoreTimeScale = true;
		tweenAlpha.ResetToBeginning();
		tweenAlpha.PlayForward();
		tweenAlpha.SetOnFinished(_OnShow);

		// Frame anchors follow every frame only while the fade runs; _OnShow and _OnHide set them
		// back to update on enable.
		frameSprite.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
	}
	
	void _OnShow()
	{
		frameSprite.updateAnchors = UIRect.AnchorUpdate.OnEnable;
	}
	
	public void Hide()
	{
		if (!isShowing)
		{
			return;
		}
		
		isShowing = false;
		
		var tweenAlpha = TweenAlpha.Begin(gameObject, 0.15f, 0);
		tweenAlpha.SetStartToCurrentValue();
		tweenAlpha.ignoreTimeScale = true;
		tweenAlpha.ResetToBeginning();
		tweenAlpha.PlayForward();
		tweenAlpha.SetOnFinished(_OnHide);

		frameSprite.updateAnchors = UIRect.AnchorUpdate.OnUpdate;

		// Hiding also cancels a drag that started from this unit.
		_EndDrag(true);
	}
	
	void _OnHide()
	{
		frameSprite.updateAnchors = UIRect.AnchorUpdate.OnEnable;
		gameObject.SetActive(false);
	}
	
	public void OnPress(bool pressed)
	{
		if ( !isTouchable )
		{
			return;
		}
		// Pressing raises alpha to 1 and releasing returns it to 0.7. The empty finished callback
		// replaces a pending _OnShow or _OnHide.
		var tweenAlpha = TweenAlpha.Begin(gameObject, 0.15f, pressed ? 1.0f : 0.7f );
		tweenAlpha.SetStartToCurrentValue();
		tweenAlpha.ignoreTimeScale = true;
		tweenAlpha.ResetToBeginning();
		tweenAlpha.SetOnFinished((EventDelegate.Callback) delegate {} );
		tweenAlpha.PlayForward();
		
		if ( !pressed )
		{
			// On release the unit's control ends at the default position. During resurrection this
			// happens only for dead units.
			if (EvriViaController.sharedInstance.playManager.isResurrection) 
			{
				if ( !gameUnit.isAlive )
				{
					EvriViaController.sharedInstance.playManager.EndUnitControl(gameUnit, EvriViaSkillBase.defaultPosition, false);
				}
			}
			else
			{
				EvriViaController.sharedInstance.playManager.EndUnitControl(gameUnit, EvriViaSkillBase.defaultPosition, false);
			}
		}
	}

	void _EndDrag(bool cancel=false)
	{
		if ( !isTouchable )
		{
			return;
		}

		if ( gamePlayManager != null && gamePlayManager.isDragging && gamePlayManager.dragIndicator.isActive && gamePlayManager.dragIndicator.from == gameUnit )
		{
			gamePlayManager.EndDrag(cancel);
		}
	}

	public void OnUnitDie(EvriViaUnit me, EvriViaUnit from)
	{
		Hide();
	}
	public void OnUnitRegen()
	{
		Show(true);
	}
}
