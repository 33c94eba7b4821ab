/*
 * Builds a flat wedge-shaped ground indicator: a fan for the covered area, two line strips along
 * its edges and a bar along its centre axis. GenerateMesh runs the base step first.
 * GenerateMeshArc then writes the fan into the inherited _mesh. GenerateMeshLineAxis creates three
 * child objects once and rebuilds their meshes on every call. ApplyColor tints all three materials
 * from _color. Radius and angle (in degrees) come from the base size values. The line and axis
 * meshes and materials are owned here and destroyed in Cleanup.
 */
using UnityEngine;

public class EvriViaArcIndicator : EvriViaAreaIndicator {

    /// <summary>
    /// Half-angle limits in radians that decide how many sides of the square x, z in [-radius,
    /// radius] the fan reaches.
    /// </summary>
    const float RAD_45 = 0.7853975f;
    const float RAD_135 = 3 * Mathf.PI / 4;

    Material _matLine;
    Material _matAxis;

    Mesh _meshLine;
    Mesh _meshAxis;

    /// <summary>
    /// Index 0 and 1 hold the two edge line strips, index 2 holds the axis bar.
    /// </summary>
    MeshFilter[] _accMeshFilters = new MeshFilter[3];
    MeshRenderer[] _accMeshRenderers = new MeshRenderer[3];


    public float radius {
        get { return sizeValue1; }
    }

    public float angle {
        get { return sizeValue2; }
    }


    public override void Cleanup()
    {
        base.Cleanup();

        if(_meshLine!=null) {
            DestroyImmediate(_meshLine);
        }

        if(_matLine!=null) {
            DestroyImmediate(_matLine);
        }

        if(_meshAxis!=null) {
            DestroyImmediate(_meshAxis);
        }

        if(_matAxis!=null) {
            DestroyImmediate(_matAxis);
        }
    }

    public override void GenerateMesh()
    {
        base.GenerateMesh();

        GenerateMeshArc();
        GenerateMeshLineAxis();
        ApplyColor();
    }

    public void GenerateMeshArc()
    {
        // halfR is half the angle in radians. Up to 45 degrees the fan is one triangle. Past 45 it
        // adds two side points (3 triangles), and past 135 two more on the back edge (5
        // triangles).
        var halfR = angle * 0.5f * Mathf.Deg2Rad;
        int numV = 3, numT = 1;

        if(halfR>RAD_45) {
            numV += 2;
            numT = 3;
            if (halfR>RAD_135) {
                numV += 2;
                numT = 5;
            }
        }

        var vertices = new Vector3[numV];
        var triangles = new int[numT*3];
        var uvs = new Vector2[numV];

        // Vertex 0 keeps its default, the origin, and is the apex of every triangle. For angle 60
        // and radius 10, d = 10·tan 30° ≈ 5.77, giving (-5.77, 0, 10) and (5.77, 0, 10).
        if (halfR <= RAD_45) {
            var d = radius * Mathf.Tan(halfR);
            vertices[1] = new Vector3(-d, 0, radius);
            vertices[2] = new Vector3(d, 0, radius);
        }
        else {
            vertices[1] = new Vector3(-radius, 0, radius);
            vertices[2] = new Vector3(radius, 0, radius);
            if(halfR <= RAD_135) {
                // The edge ray at halfR from +z meets the side x = ±radius at z = radius /
                // tan(halfR); for angle 180 that is z = 0.
                var d = radius * Mathf.Tan(1.570797f - halfR);
                vertices[3] = new Vector3(-radius, 0, d);
                vertices[4] = new Vector3(radius, 0, d);
            }
            else {
                vertices[3] = new Vector3(-radius, 0, -radius);
                vertices[4] = new Vector3(radius, 0, -radius);
                // Past 135 degrees the edge meets the back side z = -radius, at an |x| set by the
                // angle left to 180 degrees. For angle 360 both points are (0, 0, -radius).
                var d = radius * Mathf.Tan(3.141592f - halfR);
                vertices[5] = new Vector3(-d, 0, -radius);
                vertices[6] = new Vector3(d, 0, -radius);
            }
        }

        triangles[0] = 0;
        triangles[1] = 1;
        triangles[2] = 2;
        // The extra triangles fan out from the origin: (0,3,1) and (0,2,4) cover the sides, and
        // (0,5,3) and (0,4,6) cover the back.
        if(numT > 1) {
            triangles[3] = 0;
            triangles[4] = 3;
            triangles[5] = 1;
            triangles[6] = 0;
            triangles[7] = 2;
            triangles[8] = 4;
            if(numT > 3) {
                triangles[9] = 0;
                triangles[10] = 5;
                triangles[11] = 3;
                triangles[12] = 0;
                triangles[13] = 4;
                triangles[14] = 6;
            }
        }

        // UVs map the square [-radius, radius] onto [0, 1], so the origin lands at (0.5, 0.5) and
        // (radius, radius) at (1, 1).
        for (int i = 0; i < numV; ++i) {
            uvs[i] = new Vector2((vertices[i].x + radius) / radius * 0.5f, (vertices[i].z + radius) / radius * 0.5f);
        }

        // _mesh, _meshFilter and _mat are inherited; the fan is shown through the base filter and
        // material.
        _mesh = new Mesh();
        _mesh.name = "arc_indicator_arc";
        _mesh.vertices = vertices;
        _mesh.triangles = triangles;
        _mesh.uv = uvs;
        _meshFilter.sharedMesh = _mesh;
        _mat.SetInt("_Type", 1);
        _mat.mainTexture = Resources.Load<Texture2D>("Ui_Nb_Battle_Nebi_Round_02");
    }

    public void GenerateMeshLineAxis()
    {
        for(int i = 0; i < 3; ++i) {
            if(_accMeshFilters[i]==null) {
                // Created once: three children lifted 0.035 above the fan, with acc1 mirrored in
                // x.
                var go = new GameObject("acc"+(i+1));
                go.transform.parent = transform;
                go.transform.localPosition = Vector3.up * 0.035f;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
                if(i==0) {
                    // Thanks to the mirror, acc1 at +angle/2 and acc2 at -angle/2 both spread
                    // their strip, which runs from -0.2w to 0.8w, mostly toward the inside of the
                    // wedge.
                    go.transform.localScale = new Vector3(-1,1,1);
                }
                _accMeshFilters[i] = go.AddComponent<MeshFilter>();
                _accMeshRenderers[i] = go.AddComponent<MeshRenderer>();
            }
        }

        // Materials are made once from the inherited _indicatorShader and shared: acc1 and acc2
        // use _matLine, and acc3 uses _matAxis.
        if(_matLine==null) {
            _matLine = new Material(_indicatorShader);
            _matLine.mainTexture = Resources.Load<Texture2D>("Ui_Nb_Battle_Nebi_Round_01");
            _accMeshRenderers[0].sharedMaterial = _accMeshRenderers[1].sharedMaterial = _matLine;
        }
        if(_matAxis==null) {
            _matAxis = new Material(_indicatorShader);
            _matAxis.mainTexture = Resources.Load<Texture2D>("Ui_Nb_Battle_Nebi_Squre_02");
            _accMeshRenderers[2].sharedMaterial = _matAxis;
        }

        // Meshes are rebuilt on every call, so the old ones are destroyed first.
        if (_meshLine != null) {
            DestroyImmediate(_meshLine);
            _meshLine = null;
        }
        if (_meshAxis != null) {
            DestroyImmediate(_meshAxis);
            _meshAxis = null;
        }

        // Generate mesh
        var verticesLine = new Vector3[6];
        var trianglesLine = new int[12];
        var uvsLine = new Vector2[6];

        // Strip width w is 15% of radius. For radius 10, w = 1.5: x runs from -0.3 to 1.2, and
        // rows sit at z 0, 7 and 10. UV v goes from 0.18 to 1 over the last 2w, so the upper part
        // of the texture fills the tip.
        var w = radius * 0.15f;
        verticesLine[0] = new Vector3(-w*0.2f, 0, 0);
        verticesLine[1] = new Vector3(-w*0.2f, 0, radius - w * 2);
        verticesLine[2] = new Vector3(-w*0.2f, 0, radius);
        verticesLine[3] = new Vector3(w * 0.8f, 0, 0);
        verticesLine[4] = new Vector3(w * 0.8f, 0, radius - w * 2);
        verticesLine[5] = new Vector3(w * 0.8f, 0, radius);

        // Two quads, each split into two triangles: rows 0–1/3–4 and 1–2/4–5.
        trianglesLine[0] = 0;
        trianglesLine[1] = 1;
        trianglesLine[2] = 3;
        trianglesLine[3] = 1;
        trianglesLine[4] = 4;
        trianglesLine[5] = 3;
        trianglesLine[6] = 1;
        trianglesLine[7] = 2;
        trianglesLine[8] = 4;
        trianglesLine[9] = 2;
        trianglesLine[10] = 5;
        trianglesLine[11] = 4;

        uvsLine[0] = new Vector2(0, 0);
        uvsLine[1] = new Vector2(0, 0.18f);
        uvsLine[2] = new Vector3(0, 1);
        uvsLine[3] = new Vector3(1, 0);
        uvsLine[4] = new Vector2(1, 0.18f);
        uvsLine[5] = new Vector3(1, 1);

        _meshLine = new Mesh();
        _meshLine.name = "arc_indicator_line";
        _meshLine.vertices = verticesLine;
        _meshLine.triangles = trianglesLine;
        _meshLine.uv = uvsLine;
        _accMeshFilters[0].sharedMesh = _accMeshFilters[1].sharedMesh = _meshLine;
        // A positive AngleAxis turns +z toward +x, so acc1 lies on the wedge's +x edge and acc2 on
        // the -x edge.
        _accMeshFilters[0].transform.localRotation = Quaternion.AngleAxis(angle * 0.5f, Vector3.up);
        _accMeshFilters[1].transform.localRotation = Quaternion.AngleAxis(-angle * 0.5f, Vector3.up);

        var verticesAxis = new Vector3[8];
        var trianglesAxis = new int[18];
        var uvsAxis = new Vector2[8];

        // The bar is 0.4·radius wide and runs from z = -0.325·radius to 1.3·radius. For radius 10:
        // x is ±2 and rows are at z -3.25, 2.25, 8 and 13.
        verticesAxis[0] = new Vector3(-radius * 0.2f, 0, -radius * 0.325f);
        verticesAxis[1] = new Vector3(-radius * 0.2f, 0, radius*0.225f);
        verticesAxis[2] = new Vector3(-radius * 0.2f, 0, radius - radius*0.2f);
        verticesAxis[3] = new Vector3(-radius * 0.2f, 0, radius + radius*0.3f);
        verticesAxis[4] = new Vector3(radius * 0.2f, 0, -radius * 0.325f);
        verticesAxis[5] = new Vector3(radius * 0.2f, 0, radius * 0.225f);
        verticesAxis[6] = new Vector3(radius * 0.2f, 0, radius - radius*0.2f);
        verticesAxis[7] = new Vector3(radius * 0.2f, 0, radius + radius*0.3f);

        trianglesAxis[0] = 0;
        trianglesAxis[1] = 5;
        trianglesAxis[2] = 4;
        trianglesAxis[3] = 0;
        trianglesAxis[4] = 1;
        trianglesAxis[5] = 5;
        trianglesAxis[6] = 1;
        trianglesAxis[7] = 6;
        trianglesAxis[8] = 5;
        trianglesAxis[9] = 1;
        trianglesAxis[10] = 2;
        trianglesAxis[11] = 6;
        trianglesAxis[12] = 2;
        trianglesAxis[13] = 7;
        trianglesAxis[14] = 6;
        trianglesAxis[15] = 2;
        trianglesAxis[16] = 3;
        trianglesAxis[17] = 7;

        // The middle section, z 0.225·radius to 0.8·radius, samples only v 0.49–0.51, stretching a
        // thin band of the texture, while each end gets half the texture.
        uvsAxis[0] = new Vector2(0, 0);
        uvsAxis[1] = new Vector2(0, 0.49f);
        uvsAxis[2] = new Vector2(0, 0.51f);
        uvsAxis[3] = new Vector2(0, 1);
        uvsAxis[4] = new Vector2(1, 0);
        uvsAxis[5] = new Vector2(1, 0.49f);
        uvsAxis[6] = new Vector2(1, 0.51f);
        uvsAxis[7] = new Vector2(1, 1);

        _meshAxis = new Mesh();
        _meshAxis.name = "arc_indicator_axis";
        _meshAxis.vertices = verticesAxis;
        _meshAxis.triangles = trianglesAxis;
        _meshAxis.uv = uvsAxis;
        _accMeshFilters[2].sharedMesh = _meshAxis;
        // Moves acc3 back to the parent origin, dropping the 0.035 lift that the line strips keep.
        _accMeshFilters[2].transform.localPosition = Vector3.zero;
    }

    public override void ApplyColor()
    {
        if (_mat != null) {
            // Multiplying a Color by 0.86 scales alpha too: (1, 0, 0, 1) becomes (0.86, 0, 0,
            // 0.86), so the fan is dimmer than the lines and bar.
            _mat.color = _color * 0.86f;
        }

        if(_matLine!=null) {
            _matLine.color = _color;
        }

        if(_matAxis!=null) {
            _matAxis.color = _color;
        }
    }
}
