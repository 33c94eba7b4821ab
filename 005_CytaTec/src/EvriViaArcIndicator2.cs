/*
 * Builds a wedge fan clipped to a square and a curved fan stepped in 10-degree increments, each on
 * a child renderer of a prefab instance parented to this object. Each Set passes the sizes to the
 * base and then runs _Init. _Init loads the shared prefab once, instantiates it only while _go is
 * null, picks up the arc1 and fan1 renderers with their own material copies, and rebuilds both
 * meshes. ApplyColor tints the base material and both copies. Cleanup destroys the meshes,
 * materials and instance, so a later Set starts over.
 */
using UnityEngine;

/// <summary>
/// Runs in the editor as well as in play mode; DestroyImmediate, used throughout, works in both.
/// </summary>
[ExecuteInEditMode]
public class EvriViaArcIndicator2 : EvriViaAreaIndicator {

    const float RAD_45 = 0.7853975f;
    const float RAD_135 = 3 * Mathf.PI / 4;

    /// <summary>
    /// Loaded once and shared by every instance.
    /// </summary>
    static GameObject _prefab;

    MeshFilter _mfArc;
    MeshFilter _mfSide;

    MeshRenderer _mrArc;
    MeshRenderer _mrSide;

    Mesh _meshArc;
    Mesh _meshSide;

    Material _matArc;
    Material _matSide;

    GameObject _go;


    public float radius {
        get { return sizeValue1; }
    }

    public float angle {
        get { return sizeValue2; }
    }

    public override void Cleanup()
    {
        base.Cleanup();

        // The filters and renderers belong to _go, which is destroyed below, so they are only
        // dropped.
        _mfArc = _mfSide = null;
        _mrArc = _mrSide = null;

        if (_meshArc != null) {
            DestroyImmediate(_meshArc);
            _meshArc = null;
        }
        if (_meshSide != null) {
            DestroyImmediate(_meshSide);
            _meshSide = null;
        }
        if(_matArc!=null) {
            DestroyImmediate(_matArc);
            _matArc = null;
        }
        if(_matSide!=null) {
            DestroyImmediate(_matSide);
            _matSide = null;
        }
        if(_go!=null) {
            DestroyImmediate(_go);
            _go = null;
        }
    }

    public override void Set(float newSize1, float newSize2)
    {
        base.Set(newSize1, newSize2);

        _Init();
    }

    void _Init()
    {
        if(_prefab==null) {
            _prefab = EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/Eff_Indicator_Arc2");
        }

        if(_go==null) {
            // Instantiated only while _go is null, so repeated Set calls reuse the same instance.
            _go = Instantiate(_prefab) as GameObject;
            var tf = _go.transform;
            tf.parent = transform;
            tf.localPosition = Vector3.zero;
            tf.localRotation = Quaternion.identity;
            tf.localScale = Vector3.one;

            var t1 = tf.Find("arc1");
            if(t1!=null) {
                if(_mfArc==null) {
                    _mfArc = t1.GetComponent<MeshFilter>();
                    _mrArc = t1.GetComponent<MeshRenderer>();
                    if(_mrArc!=null) {
                        // Renderer.material returns a per-renderer copy. Storing it as
                        // sharedMaterial and in _matArc lets ApplyColor change only this indicator
                        // and lets Cleanup destroy it.
                        _matArc = _mrArc.material;
                        _mrArc.sharedMaterial = _matArc;
                    }
                }

                // The side fan is looked up under arc1, as fan1.
                if(_mrSide==null) {
                    var t2 = t1.Find("fan1");
                    if(t2!=null) {
                        _mfSide = t2.GetComponent<MeshFilter>();
                        _mrSide = t2.GetComponent<MeshRenderer>();
                        if(_mrSide!=null) {
                            _matSide = _mrSide.material;
                            _mrSide.sharedMaterial = _matSide;
                        }
                    }
                }
            }
        }

        // Both meshes are rebuilt on every Set, even when _go already existed.
        GenerateMeshArc();
        GenerateMeshSide();
    }

    public void GenerateMeshArc()
    {
        // Same square-clipped fan as EvriViaArcIndicator.GenerateMeshArc.
        var halfR = angle * 0.5f * Mathf.Deg2Rad;
        int numV = 3, numT = 1;

        if (halfR > RAD_45) {
            numV += 2;
            numT = 3;
            if (halfR > RAD_135) {
                numV += 2;
                numT = 5;
            }
        }

        var vertices = new Vector3[numV];
        var triangles = new int[numT * 3];
        var uvs = new Vector2[numV];

        if (halfR <= RAD_45) {
            var d = radius * Mathf.Tan(halfR);
            vertices[1] = new Vector3(-d, 0, radius);
            vertices[2] = new Vector3(d, 0, radius);
        }
        else {
            vertices[1] = new Vector3(-radius, 0, radius);
            vertices[2] = new Vector3(radius, 0, radius);
            if (halfR <= RAD_135) {
                var d = radius * Mathf.Tan(1.570797f - halfR);
                vertices[3] = new Vector3(-radius, 0, d);
                vertices[4] = new Vector3(radius, 0, d);
            }
            else {
                vertices[3] = new Vector3(-radius, 0, -radius);
                vertices[4] = new Vector3(radius, 0, -radius);
                var d = radius * Mathf.Tan(3.141592f - halfR);
                vertices[5] = new Vector3(-d, 0, -radius);
                vertices[6] = new Vector3(d, 0, -radius);
            }
        }

        triangles[0] = 0;
        triangles[1] = 1;
        triangles[2] = 2;
        if (numT > 1) {
            triangles[3] = 0;
            triangles[4] = 3;
            triangles[5] = 1;
            triangles[6] = 0;
            triangles[7] = 2;
            triangles[8] = 4;
            if (numT > 3) {
                triangles[9] = 0;
                triangles[10] = 5;
                triangles[11] = 3;
                triangles[12] = 0;
                triangles[13] = 4;
                triangles[14] = 6;
            }
        }

        for (int i = 0; i < numV; ++i) {
            uvs[i] = new Vector2((vertices[i].x + radius) / radius * 0.5f, (vertices[i].z + radius) / radius * 0.5f);
        }

        // The previous _meshArc is destroyed before it is replaced on each Set.
        if (_meshArc != null) {
            DestroyImmediate(_meshArc);
        }
        _meshArc = new Mesh();
        _meshArc.name = "arc_indicator_2_arc";
        _meshArc.vertices = vertices;
        _meshArc.triangles = triangles;
        _meshArc.uv = uvs;
        _mfArc.sharedMesh = _meshArc;
    }

    public void GenerateMeshSide()
    {
        // a is the half-angle in degrees, floored at 0.
        var a = Mathf.Max(0, angle * 0.5f);

        // One rim point per roughly 10 degrees on each side, doubled. For angle 90, a = 45 gives
        // RoundToInt(5) = 5, so numV = 10, with 12 vertices and 10 triangles.
        int numV = Mathf.RoundToInt(a * 0.1f + 0.5f) * 2;
        var vertices = new Vector3[2 + numV];
        var triangles = new int[3 * numV];
        var uvs = new Vector2[vertices.Length];
        var normals = new Vector3[vertices.Length];

        // The first loop walks down from 90 + a in 10-degree steps, clamped at 90, filling indices
        // 1 to halfLen + 1. For angle 90 the angles are 135, 125, 115, 105, 95, 90, 90.
        var startAngle = 90 + a;
        int halfIdx = 0;
        int halfLen = vertices.Length / 2;
        vertices[0] = Vector3.zero;
        normals[0] = Vector3.up;
        while (halfIdx <= halfLen) {
            var v = Vector3.zero;
            float theta = Mathf.Max(90, startAngle - 10 * halfIdx) * Mathf.Deg2Rad;
            // The 0.99 factor keeps the points just inside radius.
            v.x = Mathf.Cos(theta) * radius * 0.99f;
            v.z = Mathf.Sin(theta) * radius * 0.99f;
            vertices[halfIdx + 1] = v;
            normals[halfIdx + 1] = Vector3.up;
            var uv = Vector2.zero;
            // The UV angle runs down from 90 in 10-degree steps but stops at 90 - a, so for a = 45
            // the last two points both use 45 degrees.
            var theta2 = Mathf.Max(0, 90 - a, 90 - 10 * halfIdx) * Mathf.Deg2Rad;
            uv.x = Mathf.Cos(theta2);
            uv.y = Mathf.Sin(theta2);
            uvs[halfIdx + 1] = uv;
            ++halfIdx;
        }
        // The second loop starts at halfLen + 1, overwriting the last point of the first loop, and
        // mirrors points halfLen - 1 down to 1 across x. For angle 90, indices 7 to 11 become 85,
        // 75, 65, 55 and 45 degrees. This gives one sweep from 135 to 45, with the 90-degree point
        // at index 6.
        int br = halfLen - 1;
        int len = vertices.Length;
        while (halfIdx < len) {
            vertices[halfIdx] = vertices[br];
            vertices[halfIdx].x = -vertices[halfIdx].x;
            normals[halfIdx] = Vector3.up;
            // UVs are copied without mirroring, so both halves sample the same texture region.
            uvs[halfIdx] = uvs[br];
            ++halfIdx;
            --br;
        }

        // Triangle k is (0, k+1, k+2), fanning consecutive rim points around the origin.
        for (int i = 0; i < triangles.Length; i += 3) {
            triangles[i] = 0;
            triangles[i + 1] = 1 + i / 3;
            triangles[i + 2] = triangles[i + 1] + 1;
        }

        if (_meshSide != null) {
            DestroyImmediate(_meshSide);
        }
        _meshSide = new Mesh();
        _meshSide.name = "arc_indicator_2_side";
        _meshSide.vertices = vertices;
        _meshSide.triangles = triangles;
        _meshSide.normals = normals;
        _meshSide.uv = uvs;
        _mfSide.sharedMesh = _meshSide;
    }

    public override void ApplyColor()
    {
        if (_mat != null) {
            // Scaling by 0.86 also lowers alpha, leaving the base material dimmer and more
            // transparent than the arc and side.
            _mat.color = _color * 0.86f;
        }

        if(_matArc!=null) {
            _matArc.color = _color;
        }

        if(_matSide!=null) {
            _matSide.color = _color;
        }
    }
}
