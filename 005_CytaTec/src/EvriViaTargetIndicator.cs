/*
 * Draws a curved targeting line with the LineRenderer from the source unit `from` to either a
 * fixed world point or a target unit, and moves an attack-rune marker to the line's end. Setting
 * `toPos` drops any target unit and rebuilds the arc at once, while setting `to` moves the
 * highlight from the old target to the new one. Each frame `Update` highlights the source and
 * scrolls the line texture. While a target unit is set it also rebuilds the path so the arc
 * follows that unit, then eases the rune toward its goal. Disabling clears both ends; enabling
 * rebuilds the path and snaps the rune into place.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(LineRenderer))]
public class EvriViaTargetIndicator : MonoBehaviour
{
	public EvriViaUnit from;
    public Material material;

    /// <summary>
    /// Reused buffer of arc points, cleared on each rebuild so no new list is allocated per frame.
    /// </summary>
    private List<Vector3> _positions = new List<Vector3>();
    
    private LineRenderer _lineRenderer;
    /// <summary>
    /// End point of the arc; each rebuild overwrites it with the target unit's position while `_to`
    /// is set.
    /// </summary>
    private Vector3 _toPos;
    private EvriViaUnit _to;
    private Transform _attackRuneTf;
    private Material _attackRuneMat;
    /// <summary>
    /// Straight-line distance between the ends from the last rebuild; it sets the vertex count, the
    /// arc height and the texture tiling.
    /// </summary>
    private float _distance;
    private GameObject _cachedGameObject;

    /// <summary>
    /// Fetched lazily because RequireComponent guarantees a LineRenderer on this object.
    /// </summary>
    public LineRenderer lineRenderer
    {
        get
        {
            if(_lineRenderer == null)
            {
                _lineRenderer = GetComponent<LineRenderer>();
            }
            return _lineRenderer;
        }
    }

    public Vector3 toPos
    {
        get { return _toPos; }

        set 
        {
            // Clearing the unit first hides its highlight and stops `_RecalculatePath` from
            // overwriting the new point with a unit position.
            to = null;
            _toPos = value;
            _RecalculatePath();
            _ResetTargetRune();
        }
    }

    public EvriViaUnit to
    {
        get { return _to; }

        set
        {
            // Acting only on a change keeps a repeated assignment of the same unit from hiding and
            // reshowing its highlight.
            if(_to != value)
            {
                if(_to != null)
                {
                    _to.HideHighlight();
                }

                _to = value;

                // A unit targeting itself gets no target highlight; otherwise cyan marks the same
                // party and red another party.
                if(_to != null && from != to)
                {
                    _to.ShowHighlight(from.party == _to.party ? Color.cyan : Color.red);
                }
            }
        }
    }

	public bool isActive
	{
		get { return _cachedGameObject.activeSelf; }
   		set { _cachedGameObject.SetActive(value); }
   	}
	
	public GameObject attackRune
	{
		get { return _attackRuneTf != null ? _attackRuneTf.gameObject : null; }
	}

    void Awake()
    {
        _cachedGameObject = gameObject;

        // The rune prefab is optional: if it fails to load, `_attackRuneTf` stays null and
        // `_ResetTargetRune` does nothing.
        var targetRune = Resources.Load<GameObject>("Prefabs/Adventure/attackrune");

		if (targetRune != null)
		{
			var notTargetRune = GameObject.Instantiate(targetRune) as GameObject;
			notTargetRune.SetActive(true);
			_attackRuneTf = notTargetRune.transform;
			_attackRuneTf.parent = transform;
			var renderer = notTargetRune.GetComponentInChildren<Renderer>();
			if (renderer != null)
			{
				// Reading `Renderer.material` yields a per-renderer copy, so later color changes
				// tint only this rune.
				_attackRuneMat = renderer.material;
				renderer.material = _attackRuneMat;
			}
		}
	}

    void Start()
    {
        if(material == null)
        {
            material = Resources.Load<Material>("Prefabs/Adventure/Ui_Nb_Arrow");
        }

        lineRenderer.material = material;
        // Reading the material back gives the renderer's own instance, so the texture scrolling in
        // `Update` changes that copy and not the asset.
        material = lineRenderer.material;
    }

    void OnEnable()
    {
        _RecalculatePath();
		// Snapping immediately stops the rune from gliding in from where it was when the indicator
		// was last hidden.
		_ResetTargetRune(true);
    }

    void OnDisable()
    {
		if(from != null)
		{
			from.HideHighlight();
		}

        from = null;
        // Going through the `to` setter also hides the target's highlight.
        to = null;
    }

    void Update()
    {
        lineRenderer.enabled = from != null && from != to;

        if(from != null)
        {
            // The source glows orange when aiming at a unit of another party, and cyan otherwise.
            from.ShowHighlight(to == null || from.party == to.party ? Color.cyan : new Color(1.0f, 0.4f, 0.0f));
        }

        if(lineRenderer.enabled && material != null)
        {
            Vector2 textureScale = material.mainTextureScale;
            // Tiling follows the length, so the arrow texture repeats about once per world unit.
            // For example, a distance of 8 gives scale 8 and scrolls the offset by 1.6 per second.
            textureScale.x = Mathf.Max(1.0f, _distance);
            material.mainTextureScale = textureScale;

            Vector3 textureOffset = material.mainTextureOffset;
            textureOffset.x -= Time.unscaledDeltaTime * Mathf.Max(1.0f, _distance) * 0.2f;
            // Wrapping by one whole repeat keeps the offset bounded without a visible jump.
            if(textureOffset.x < -1.0f)
            {
                ++textureOffset.x;
            }
            material.mainTextureOffset = textureOffset;
        }

        // Only a target unit can move. A fixed point is rebuilt in the `toPos` setter.
        if(_to != null)
        {
            _RecalculatePath();
        }
        
        _ResetTargetRune();
    }

	/// <summary>
	/// Puts the rune 0.1 above the arc end. Without a target unit it uses scale 4 and green; with
	/// one it uses a larger scale, with cyan for the same party type and red otherwise, keeping the
	/// material's current alpha. Immediate mode sets these directly and restarts the rune's
	/// tweeners; otherwise it eases toward them.
	/// </summary>
	private void _ResetTargetRune(bool immediate = false)
	{
        if (_attackRuneTf != null)
        {
            _attackRuneTf.rotation = Quaternion.identity;

			Color resetColor = Color.red;
			string colorName = null;
			// `_TintColor` is preferred over `_Color`; if the shader has neither, the color is
			// left alone.
			if (_attackRuneMat.HasProperty("_TintColor"))
			{
				colorName = "_TintColor";
			}
			else if (_attackRuneMat.HasProperty("_Color"))
			{
				colorName = "_Color";
			}

            if(colorName != null)
            {
                resetColor = _attackRuneMat.GetColor(colorName);
            }

			Vector3 toPos = this.toPos + Vector3.up * 0.1f;
			Vector3 toScale = Vector3.one * 4;
			Color toColor = new Color(0.0f, 1.0f, 0.0f, resetColor.a);

            if (_to != null)
            {
				// Example: object size 10 gives scale 7.88, and any size up to 6 gives 6 × 0.788 =
				// 4.728.
				toScale = Vector3.one * Mathf.Max(6.0f, _to.currentObjectSize) * 0.788f;
				toColor = _to.GetParty(true).type == from.GetParty(true).type ? new Color(0.0f, 1.0f, 1.0f, resetColor.a) : new Color(1, 0, 0, resetColor.a);
			}

            if(immediate)
            {
				_attackRuneTf.position = toPos;
				_attackRuneTf.localScale = toScale;

				if(colorName != null)
				{
					_attackRuneMat.SetColor(colorName, toColor);
				}

				var objs = _attackRuneTf.GetComponentsInChildren<UITweener>();

				foreach(var obj in objs)
				{
					obj.ResetToBeginning();
				}
            }
            else
            {
				// At 60 fps t is about 0.33, so each frame covers a third of the remaining gap; on
				// long frames Lerp clamps t to 1.
				float t = Time.unscaledDeltaTime * 20;
				// Without a target unit the rune jumps straight to the point so it sits exactly on
				// the arc end.
				_attackRuneTf.position = _to != null ? Vector3.Lerp(_attackRuneTf.position, toPos, t) : toPos;
				_attackRuneTf.localScale = Vector3.Lerp(_attackRuneTf.localScale, toScale, t);
				if(colorName != null)
				{
					// Easing from the color just read makes repeated calls converge on the goal
					// color.
					_attackRuneMat.SetColor(colorName, Color.Lerp(resetColor, toColor, t));
				}
            }
        }
	}

    /// <summary>
    /// Does nothing without a source. It samples round(distance × 2) points along the straight line
    /// and lifts each by a half sine wave. The height is the larger of twice the source's y scale
    /// and a tenth of the distance. For example, distance 10 gives 20 points peaking at least 1
    /// unit high, while a distance under 0.25 gives zero points and an empty line.
    /// </summary>
    private void _RecalculatePath()
    {
        if(from != null)
        {
            Vector3 fromPos = from.cachedTransform.position;

            if(_to != null)
            {
                _toPos = to.cachedTransform.position;
            }

            _distance = (_toPos - fromPos).magnitude;

            float height = Mathf.Max(from.cachedTransform.localScale.y * 2.0f, _distance * 0.1f);
            int vertexCount = Mathf.RoundToInt(_distance * 2.0f);
            _positions.Clear();

            for(int i = 0; i < vertexCount; ++i)
            {
                // Dividing by at least 1 avoids a zero denominator with one point, and with
                // several points the last one lands exactly on the end.
                float radian = i / Mathf.Max(1, vertexCount - 1.0f);
                Vector3 p = Vector3.Lerp(fromPos, _toPos, radian) + Vector3.up * Mathf.Sin(Mathf.PI * radian) * height;
                _positions.Add(p);
            }

            lineRenderer.SetVertexCount(vertexCount);
        
            for (int i = 0; i < vertexCount; ++i)
            {
                lineRenderer.SetPosition(i, _positions[i]);
            }

            // Start and end colors: neutral for a plain point, orange to dark red for another
            // party, green to cyan for the same party.
            Color color = Color.cyan;
            Color color2 = new Color(0.4f, 0.4f, 0.0f, 0.25f);

            if(_to != null)
            {
                if(_to.party != from.party)
                {
                    color = new Color(1.0f, 0.4f, 0.0f);
                    color2 = new Color(0.5f, 0.0f, 0.0f, 0.25f);
                }
                else
                {
                    color = new Color(0.0f, 1.0f, 0.0f);
                    color2 = new Color(0.0f, 1.0f, 1.0f, 0.25f);
                }
            }

            lineRenderer.SetColors(color, color2);
            lineRenderer.SetWidth(0.6f, 0.4f);
        }
    }
}
