/*
 * Previews a skill's targeting while the player aims. Show records the caster and target area and
 * picks one of four lazily built area indicators by area type, or an attack rune when none fits.
 * It colors the marker by the caster's party and decides whether an arced line is drawn to the aim
 * point. to and toPos are public so they can be set before Refresh, which moves the indicator or
 * rune, recomputes which units are highlighted, recolors the line and rebuilds its arc.
 * _highlightedUnits holds the units this component has lit so that later refreshes and Hide can
 * clear them. Refresh depends on from and targetInfo set by Show, so Show must come first.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(LineRenderer))]
public class EvriViaSkillIndicator : MonoBehaviour {
	GameObject _cachedGameObject;
	LineRenderer _lineRenderer;
	List<Vector3> _linePositions = new List<Vector3>();
	/// <summary>
	/// Uniform scale of the attack rune when Show has no area indicator to use.
	/// </summary>
	float _defaultScale = 4f;
	Transform _attackRuneTf;
	Material _attackRuneMat;
	/// <summary>
	/// Units currently highlighted by this component, also exposed as targets.
	/// </summary>
	HashSet<EvriViaUnit> _highlightedUnits = new HashSet<EvriViaUnit>();
	EvriViaRectangleIndicator _rectIndicator;
	EvriViaArcIndicator2 _arcIndicator;
	EvriViaCircleIndicator _circleIndicator;
	EvriViaCircleIndicator2 _circleIndicator2;
	public Material _lineMaterial;
	float _distance;

	public GameObject cachedGameObject {
		get {
			if( _cachedGameObject == null ) {
				_cachedGameObject = gameObject;
			}
			return _cachedGameObject;
		}
	}

	public LineRenderer lineRenderer {
		get {
			if( _lineRenderer == null ) {
				_lineRenderer = GetComponent<LineRenderer>();
			}
			return _lineRenderer;
		}
	}

	public EvriViaUnit from { get; private set; }

	public EvriViaUnit to { get; set; }
	
	public Vector3 toPos { get; set; }

	public EvriViaUnit.TargetAreaInfo targetInfo { get; private set; }
	
	/// <summary>
	/// Flat aim direction from the caster to toPos, which falls back to the caster's forward when
	/// the two points coincide. The y component is zeroed after normalizing, so the result is
	/// shorter than 1 when heights differ: a difference of (3, 4, 0) gives (0.6, 0, 0).
	/// </summary>
	public Vector3 direction {
		get {
			var result = Vector3.zero;
			if( from != null ) {
				var unit = from;
				result = ( toPos - unit.cachedTransform.position ).normalized;
				if( result == Vector3.zero ) {
					result = unit.cachedTransform.forward;
				}
				result.y = 0f;
			}
			return result;
		}
	}
	
	public bool isActive { get; private set; }
	
	public EvriViaAreaIndicator indicator { get; private set; }
	
	public HashSet<EvriViaUnit> targets {
		get { return _highlightedUnits; }
	}
	
	public void Show( EvriViaUnit from, EvriViaUnit.TargetAreaInfo targetInfo ) {
		if( from == null ) {
			return;
		}
		isActive = true;
		this.from = from;
		to = null;
		this.targetInfo = targetInfo;
		// The aim starts on the caster until toPos is moved or to is set.
		toPos = from.cachedTransform.position;
		_highlightedUnits.Clear();
		
		_Init();
		
		// Every marker is hidden first, so only the one chosen below is shown.
		_attackRuneTf.gameObject.SetActive( false );
		_arcIndicator.gameObject.SetActive( false );
		_rectIndicator.gameObject.SetActive( false );
		_circleIndicator.gameObject.SetActive( false );
		_circleIndicator2.gameObject.SetActive( false );
		
		if( targetInfo.area == EvriViaUnit.TargetAreaInfo.Area.Arc ) {
			indicator = _arcIndicator;
		}
		else if( targetInfo.area == EvriViaUnit.TargetAreaInfo.Area.Rectangle ) {
			indicator = _rectIndicator;
		}
		else if( targetInfo.area == EvriViaUnit.TargetAreaInfo.Area.Circle ) {
			indicator = _circleIndicator2;
			// The axis is shown only when the skill targets the caster itself.
			_circleIndicator2.showsAxis = ( targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Self );
			_circleIndicator2.rotateAxis = false;
		}
		else if( targetInfo.area == EvriViaUnit.TargetAreaInfo.Area.All ) {
			indicator = _circleIndicator;
			_circleIndicator.type = EvriViaCircleIndicator.Type.All;
			_circleIndicator.showsAxis = false;
			// Area All calls Set with a fixed size of 80, and a single self-target calls it with 4
			// and 0, in place of the skill's own sizes.
			targetInfo.sizeValue1 = 80f;
		}
		else if( targetInfo.area == EvriViaUnit.TargetAreaInfo.Area.Single && targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Self ) {
			indicator = _circleIndicator;
			_circleIndicator.type = EvriViaCircleIndicator.Type.Single;
			_circleIndicator.showsAxis = true;
			targetInfo.sizeValue1 = 4f;
			targetInfo.sizeValue2 = 0f;
		}
		else {
			// Any other combination, such as a single target that is not the caster, falls back to
			// the attack rune below.
			indicator = null;
		}
		
		if( indicator != null ) {
			indicator.gameObject.SetActive( true );
			indicator.Set( targetInfo.sizeValue1, targetInfo.sizeValue2 );
			indicator.transform.position = from.cachedTransform.position;
			indicator.transform.rotation = from.cachedTransform.rotation;
			// Cyan for the player's own party, red for any other.
			if( from.party.type == EvriViaParty.Type.My ) {
				indicator.color = Color.cyan;
			} else {
				indicator.color = Color.red;
			}
		}
		else {
			_attackRuneTf.gameObject.SetActive( true );
			_attackRuneTf.position = from.cachedTransform.position;
			_attackRuneTf.localScale = _defaultScale * Vector3.one;
		}
		
		// The line is hidden for self-targeted skills, except for area All, which always draws it.
		// A self-targeted Circle therefore gets no line, and its indicator follows the caster
		// instead.
		lineRenderer.enabled = ( targetInfo.target != EvriViaUnit.TargetAreaInfo.Target.Self || targetInfo.area == EvriViaUnit.TargetAreaInfo.Area.All );
		if( lineRenderer.enabled ) {
			_RecalculatePath();
		}
		
		cachedGameObject.SetActive( true );
		// Runs once here so that highlights, colors and positions are set before any later update.
		Refresh();
	}
	
	void _Init() {
		if( _attackRuneTf == null ) {
			// Each piece is created once and kept as a child, and later Show calls reuse it.
			var prefab = Resources.Load<GameObject>( "Prefabs/Adventure/attackrune" );
			if( prefab != null ) {
				var go = Instantiate( prefab ) as GameObject;
				go.SetActive( true );
				_attackRuneTf = go.transform;
				_attackRuneTf.parent = transform;
				var renderer = go.GetComponentInChildren<Renderer>();
				if( renderer != null ) {
					_attackRuneMat = renderer.material;
					renderer.material = _attackRuneMat;
				}
			}
		}
		if( _lineMaterial == null ) {
			// Loaded only when the inspector field is empty; the renderer's own material copy is
			// then stored back in the field.
			_lineMaterial = Resources.Load<Material>( "Prefabs/Adventure/Ui_Nb_Arrow" );
			lineRenderer.material = _lineMaterial;
			_lineMaterial = lineRenderer.material;
		}
		if( _arcIndicator == null ) {
			_arcIndicator = new GameObject( "arc_indicator" ).AddComponent<EvriViaArcIndicator2>();
			_arcIndicator.transform.parent = transform;
		}
		if( _rectIndicator == null ) {
			_rectIndicator = new GameObject( "rect_indicator" ).AddComponent<EvriViaRectangleIndicator>();
			_rectIndicator.transform.parent = transform;
		}
		if( _circleIndicator == null ) {
			_circleIndicator = new GameObject( "circle_indicator" ).AddComponent<EvriViaCircleIndicator>();
			_circleIndicator.transform.parent = transform;
		}
		if( _circleIndicator2 == null ) {
			_circleIndicator2 = new GameObject( "circle_indicator2" ).AddComponent<EvriViaCircleIndicator2>();
			_circleIndicator2.transform.parent = transform;
		}
	}
	
	public void Refresh() {
		if( indicator != null ) {
			// With a line, the indicator sits on the aim point. Without one, it stays on the
			// caster and turns toward the aim. In both cases it is raised 0.25 above that point.
			if( lineRenderer.enabled ) {
				indicator.transform.position = toPos + ( Vector3.up * 0.25f );
			} else {
				indicator.transform.position = from.cachedTransform.position + ( Vector3.up * 0.25f );
				indicator.transform.forward = direction;
			}
		} else {
			// With no area indicator, the attack rune eases toward the target instead.
			_ResetTargetRune();
		}
		_RefreshTargets();
		_ChangeColor();
		
		if( lineRenderer.enabled ) {
			_RecalculatePath();
		}
	}
	
	void _RefreshTargets() {
		// For area All, the candidate list is queried while the set is empty, which in practice is
		// the first refresh after Show. Later refreshes re-apply the same highlight color to that
		// set.
		if( targetInfo.area == EvriViaUnit.TargetAreaInfo.Area.All ) {
			if( _highlightedUnits.Count == 0 ) {
				// Ally skills list party My and any other skills list party Other; the caster is
				// skipped.
				var units = EvriViaUnit.GetList( targetInfo.party == EvriViaUnit.TargetAreaInfo.Party.Ally ? EvriViaParty.Type.My : EvriViaParty.Type.Other );
				for( int i = 0, max = units.Count; i < max; ++i ) {
					if( units[ i ] != from ) {
						units[ i ].ShowHighlight( targetInfo.party == EvriViaUnit.TargetAreaInfo.Party.Ally ? Color.cyan : Color.red );
						_highlightedUnits.Add( units[ i ] );
					}
				}
			}
			else {
				foreach( var unit in _highlightedUnits ) {
					unit.ShowHighlight( targetInfo.party == EvriViaUnit.TargetAreaInfo.Party.Ally ? Color.cyan : Color.red );
				}
			}
		}
		else if( targetInfo.area == EvriViaUnit.TargetAreaInfo.Area.Single ) {
			// Hides every highlighted unit except to, and highlights to only if it was not already
			// lit. The set ends up holding just to, or it is empty when to is null.
			bool foundEnemy = false;
			foreach( var unit in _highlightedUnits ) {
				if( unit != to ) {
					unit.HideHighlight();
				} else {
					foundEnemy = true;
				}
			}
			_highlightedUnits.Clear();
			if( to != null ) {
				if( !foundEnemy ) {
					to.ShowHighlight( targetInfo.party == EvriViaUnit.TargetAreaInfo.Party.Ally ? Color.cyan : Color.red );
				}
				_highlightedUnits.Add( to );
			}
		}
		else {
			foreach( var unit in _highlightedUnits ) {
				unit.HideHighlight();
			}
			_highlightedUnits.Clear();
			// Other areas ask the caster's FindTargets, with the target set to Position unless it
			// is Self, the position set to toPos and the current direction.
			var info = targetInfo;
			if( info.target != EvriViaUnit.TargetAreaInfo.Target.Self ) {
				info.target = EvriViaUnit.TargetAreaInfo.Target.Position;
			}
			info.position = toPos;
			info.direction = direction;
			var units = from.FindTargets( info, false );
			foreach( var unit in units ) {
				if( unit != from ) {
					// Colored by each unit's own party rather than by the skill's party setting.
					unit.ShowHighlight( ( unit.party.type == EvriViaParty.Type.My ) ? Color.cyan : Color.red );
					_highlightedUnits.Add( unit );
				}
			}
		}
	}
	
	void _ChangeColor() {
		Color startColor = Color.cyan;
		Color endColor = Color.cyan;
		// Ally-targeted skills with at least one highlighted unit switch the caster and the line
		// to an orange-to-red gradient; otherwise both stay cyan.
		if( targetInfo.party == EvriViaUnit.TargetAreaInfo.Party.Ally && _highlightedUnits.Count > 0 ) {
			startColor = new Color( 1, 0.4f, 0 );
			endColor = Color.red;
		}
		from.ShowHighlight( startColor );
		if( lineRenderer.enabled ) {
			lineRenderer.SetColors( startColor, endColor );
		}
	}
	
	void _ResetTargetRune( bool immediate = false ) {
		if( _attackRuneTf != null ) {
			_attackRuneTf.rotation = Quaternion.identity;
			
			var originColor = Color.red;
			string prop = null;
			// The current tint is read back from whichever of _TintColor or _Color exists, so each
			// frame's lerp starts from the color set in the frame before.
			if( _attackRuneMat.HasProperty( "_TintColor" ) ) {
				prop = "_TintColor";
			} else if( _attackRuneMat.HasProperty( "_Color" ) ) {
				prop = "_Color";
			}
			if( prop != null ) {
				originColor = _attackRuneMat.GetColor( prop );
			}
			
			var currPos = toPos + ( Vector3.up * 0.15f );
			var currSize = Vector3.one * 4f;
			// Green keeps the material's alpha. With no target, the rune sits 0.15 above toPos at
			// scale 4.
			var currColor = new Color( 0, 1, 0, originColor.a );
			
			if( to != null ) {
				currPos = to.cachedTransform.position;
				// The scale is the larger of 6 and the unit's size, times 0.788: size 10 gives
				// 7.88 and size 3 gives 4.728. The color is green for the caster's own party and
				// red for others.
				currSize = Vector3.one * Mathf.Max( 6f, to.currentObjectSize ) * 0.788f;
				currColor = ( to.GetParty( true ).type == from.GetParty( true ).type ) ? new Color( 0, 1, 0, originColor.a ) : new Color( 1, 0, 0, originColor.a );
			}
			if( immediate ) {
				_attackRuneTf.position = currPos;
				_attackRuneTf.localScale = currSize;
				if( prop != null ) {
					_attackRuneMat.SetColor( prop, currColor );
				}
				var effs = _attackRuneTf.GetComponentsInChildren<UITweener>();
				foreach( var eff in effs ) {
					eff.ResetToBeginning();
				}
			}
			else {
				// Moves a fraction of the remaining gap each frame: at 60 fps t is about 0.33.
				// With a frame time above 1/20 s, t exceeds 1 and Lerp clamps it, so the rune
				// snaps. Without a target the position snaps while scale and color still ease.
				var t = Time.unscaledDeltaTime * 20f;
				_attackRuneTf.position = ( to != null ) ? Vector3.Lerp( _attackRuneTf.position, currPos, t ) : currPos;
				_attackRuneTf.localScale = Vector3.Lerp( _attackRuneTf.localScale, currSize, t );
				if( prop != null ) {
					_attackRuneMat.SetColor( prop, Color.Lerp( originColor, currColor, t ) );
				}
			}
		}
	}

	public void Hide() {
		// Highlights are hidden, but the set is kept until the next Show clears it.
		isActive = false;
		if( from != null ) {
			from.HideHighlight();
		}
		if( _attackRuneTf != null ) {
			_attackRuneTf.gameObject.SetActive( false );
		}
		foreach( var unit in _highlightedUnits ) {
			unit.HideHighlight();
		}
		cachedGameObject.SetActive( false );
	}
	
	void _RecalculatePath() {
		if( from != null ) {
			var startPos = from.cachedTransform.position;
			// A target unit overrides toPos with its current position.
			if( to != null ) {
				toPos = to.cachedTransform.position;
			}
			_distance = ( toPos - startPos ).magnitude;
			// The arc peak is the larger of twice the caster's y scale and a tenth of the
			// distance, and there are two vertices per unit of distance. For distance 10 and y
			// scale 1 this gives height 2 and 20 vertices with t = i / 19, peaking near the
			// middle. Below a distance of 0.25 the count rounds to 0 and the line is empty.
			var height = Mathf.Max( from.cachedTransform.localScale.y * 2f, _distance * 0.1f );
			var vertices = Mathf.RoundToInt( _distance * 2f );
			_linePositions.Clear();
			for( int i = 0; i < vertices; ++i ) {
				// Max keeps a single vertex from dividing by zero.
				var t = i / Mathf.Max( 1f, vertices - 1 );
				var pos = Vector3.Lerp( startPos, toPos, t ) + ( Vector3.up * Mathf.Sin( Mathf.PI * t ) * height );
				_linePositions.Add( pos );
			}
			lineRenderer.SetVertexCount( vertices );
			for( int i = 0; i < vertices; ++i ) {
				lineRenderer.SetPosition( i, _linePositions[ i ] );
			}
			const float startWidth = 0.6f;
			const float endWidth = 0.4f;
			// The line tapers from 0.6 at the caster to 0.4 at the aim point.
			lineRenderer.SetWidth( startWidth, endWidth );
		}
	}
}
