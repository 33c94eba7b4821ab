/*
 * Draws a colored area indicator on its GameObject and keeps a static registry of indicators
 * grouped by unit id. Set stores the two size values and calls GenerateMesh, which loads the
 * shared shader once, finds or adds a MeshFilter and MeshRenderer, creates a per-instance
 * material, discards any previous mesh and reapplies the stored color. In the editor, while not
 * playing, Update repeats this every frame. OnDestroy frees the mesh and material and takes the
 * indicator out of the registry.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class EvriViaAreaIndicator : MonoBehaviour
{
	/// <summary>
	/// Maps a unit id to every indicator registered for it through MakeManagedByUnit.
	/// </summary>
	public static Dictionary<int, HashSet<EvriViaAreaIndicator>> _indicatorDict = new Dictionary<int, HashSet<EvriViaAreaIndicator>>();
    /// <summary>
    /// Setting the color before the material exists only stores it; GenerateMesh applies it later.
    /// </summary>
    public Color color
    {
        get
        {
            return _color;
        }
        set
        {
            _color = value;
            ApplyColor();
        }
    }
    public int unitId { get; private set; }
    public int skillId { get; private set; }
    /// <summary>
    /// A unit id of 0 is ignored, so the indicator stays out of the registry and OnDestroy skips
    /// removal.
    /// </summary>
    public void MakeManagedByUnit(int newUnitId, int newSkillId)
    {
        if (newUnitId != 0)
        {
            unitId = newUnitId;
            skillId = newSkillId;
            HashSet<EvriViaAreaIndicator> indicatorSet = null;
            if (_indicatorDict.TryGetValue(unitId, out indicatorSet) == false)
            {
                indicatorSet = new HashSet<EvriViaAreaIndicator>();
                _indicatorDict.Add(unitId, indicatorSet);
            }
            indicatorSet.Add(this);
        }
    }

    /// <summary>
    /// With unit 3 holding indicators of skill 1, 1 and 2, skillId 2 returns one of them and
    /// skillId 0 returns all three. An unknown unit gives an empty array, never null.
    /// </summary>
    public static EvriViaAreaIndicator[] GetList(int unitId, int skillId = 0)
    {
        HashSet<EvriViaAreaIndicator> indicatorSet = null;
        if (_indicatorDict.TryGetValue(unitId, out indicatorSet) == true)
        {
            var newResult = new List<EvriViaAreaIndicator>();
            foreach (var item in indicatorSet)
            {
                //skillId 가 0 이면 전부 다, 아니면 skillId에 해당하는 인디케이터만
                if (skillId == 0 || item.skillId == skillId)
                {
                    newResult.Add(item);
                }
            }
            return newResult.ToArray();
        }
        return new EvriViaAreaIndicator[0];
    }
    protected Material _mat;
    protected Mesh _mesh;
    protected MeshFilter _meshFilter;
    protected MeshRenderer _meshRenderer;
    /// <summary>
    /// Static, so the shader is loaded from Resources once and shared by every instance.
    /// </summary>
    protected static Shader _indicatorShader;

    public float sizeValue1 = 5.0f;
    public float sizeValue2 = 2.5f;

    protected Color _color = Color.red;
    /// <summary>
    /// Only runs outside play mode, so edits to the size fields in the inspector take effect at
    /// once.
    /// </summary>
    public virtual void Update()
    {
        if (Application.isPlaying == false)
        {
            Set(sizeValue1, sizeValue2);
        }
    }
    public virtual void Set(float newSize1, float newSize2)
    {
        sizeValue1 = newSize1;
        sizeValue2 = newSize2;
        GenerateMesh();
    }
    public virtual void GenerateMesh()
    {
        if (_indicatorShader == null)
        {
            _indicatorShader = Resources.Load<Shader>("GOR_EvriViaIndicator");
        }

        if(_meshFilter == null)
        {
            _meshFilter = GetComponent<MeshFilter>();
            if (_meshFilter == null)
            {
                _meshFilter = gameObject.AddComponent<MeshFilter>();
            }
        }
        if(_meshRenderer == null)
        {
            _meshRenderer = GetComponent<MeshRenderer>();
            if (_meshRenderer == null)
            {
                _meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }
        }
        // The material is built once per instance and then reused on later rebuilds.
        if (_mat == null)
        {
            _mat = new Material(_indicatorShader);
            _meshRenderer.sharedMaterial = _mat;
        }

        if(_mesh != null)
        {
            DestroyImmediate(_mesh);
            _mesh = null;
        }
        ApplyColor();
    }
    public virtual void ApplyColor()
    {
        if(_mat != null)
        {
            _mat.color = _color;
        }
    }
    public virtual void Cleanup()
    {
        if(_mesh != null)
        {
            DestroyImmediate(_mesh);
            _mesh = null;
        }
        if(_mat != null)
        {
            DestroyImmediate(_mat);
            _mat = null;
        }
    }
    /// <summary>
    /// Frees the mesh and material before leaving the registry.
    /// </summary>
    public void OnDestroy()
    {
        Cleanup();
        
        if (unitId != 0)
        {
            HashSet<EvriViaAreaIndicator> indicatorSet = null;
            if (_indicatorDict.TryGetValue(unitId, out indicatorSet) == true)
            {
                indicatorSet.Remove(this);
            }
        }
    }
}
