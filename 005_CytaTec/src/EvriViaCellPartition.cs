/*
 * Divides a rectangular field around centerPosition into square cells keyed by integer index
 * vectors (x, 0, z) and maps world positions to those cells. A position is clamped to the field
 * bounds, shifted by the grid offset, divided by cellSize and rounded to give a key. In circle
 * mode a cell is allowed only when its centre lies within radius of centerPosition.
 * FindAdjacentCell steps from a blocked target back toward a start cell to find an allowed one.
 * Awake calls Init; until then cells is empty and lookups return null.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaCellPartition : MonoBehaviour
{
    static int count = 0;
    private void Awake()
    {
        Init();
    }

    /// <summary>
    /// 오브젝트 리스트.
    /// </summary>
    public List<EvriViaEntity> members = new List<EvriViaEntity>();

    /// <summary>
    /// 셀 리스트.
    /// </summary>
    public Dictionary<Vector3, EvriViaCell> cells = new Dictionary<Vector3, EvriViaCell>();

    /// <summary>
    /// 셀 사이즈.
    /// </summary>
    public float cellSize = 2.0f;

    /// <summary>
    /// 필드의 가로길이.
    /// </summary>
    public float fieldWidth = 26f;

    /// <summary>
    /// 필드의 세로길이.
    /// </summary>
    public float fieldHeight = 26f;

    /// <summary>
    /// 기본 침입 임계치.
    /// </summary>
    public float defaultBoundarySize = 1.0f;

    /// <summary>
    /// 필드의 센터 위치.
    /// </summary>
    public Vector3 centerPosition = Vector3.zero;

    /// <summary>
    /// 원형 모드.
    /// </summary>
    public bool circle = true;
    /// <summary>
    /// 원형 모드의 지름.
    /// </summary>
    public float radius = 10.0f;

    private int _xCount;
    private int _zCount;
    private Vector3 _offset = Vector3.zero;
    private Vector3 _posBuffer = Vector3.zero;
    private float _left;
    private float _right;
    private float _top;
    private float _bottom;
    public void Init()
    {
        _xCount = (int)(Mathf.Ceil(fieldWidth / cellSize));
        _zCount = (int)(Mathf.Ceil(fieldHeight / cellSize));

        // _offset is the world centre of cell (0, 0, 0), chosen so the grid is centred: with 13
        // cells of size 2 around the origin it is (-12, 0, -12), and cell centres run from -12 to
        // 12.
        _offset = centerPosition - new Vector3((_xCount - 1) * cellSize / 2.0f, 0, (_zCount - 1) * (cellSize / 2.0f));

        _left = centerPosition.x - fieldWidth / 2.0f;
        // Right and top sit 1 unit inside the half-size edge while left and bottom do not; the
        // defaults give x and z ranges of -13 to 12.
        _right = centerPosition.x + fieldWidth / 2.0f - 1.0f;
        _top = centerPosition.z + fieldHeight / 2.0f - 1.0f;
        _bottom = centerPosition.z - fieldHeight / 2.0f;

        // A new dictionary replaces the old one, so EvriViaCell references held by entities from
        // before still point at cells of the previous grid.
        cells = new Dictionary<Vector3, EvriViaCell>();
        for (var x = 0; x < _xCount; x++)
        {
            for (var z = 0; z < _zCount; z++)
            {
                var key = new Vector3(x, 0, z);
                var pos = new Vector3(x * cellSize, 0, z * cellSize) + _offset;
                // Outside circle mode every cell is allowed; with the defaults, cell (6, 0, 6) at
                // the origin is allowed and corner cell (0, 0, 0), about 17 units away, is not.
                var cell = new EvriViaCell(pos, key, !circle || (circle && (centerPosition - pos).magnitude <= radius));
                cells.Add(key, cell);
            }
        }
    }

    public void AddMember(Transform transform, float boundary = -1)
    {

    }

    /// <summary>
    /// 해당 좌표를 인덱스 좌표로 바꾼다.
    /// </summary>
    ///<param name="tf">대상 Transform.</param>
    ///<returns>셀 인덱스.</returns>
    public Vector3 CoordinateTransformation(Transform tf)
    {
        // Rounds the world position to whole units before subtracting the offset, keeps its y and
        // leaves the quotient unrounded, so unlike the Vector3 overload the result need not match
        // a key in cells.
        Vector3 floatPosition = new Vector3(Mathf.RoundToInt(tf.position.x), tf.position.y, Mathf.RoundToInt(tf.position.z));
        Vector3 adjectiveFromOffset = (floatPosition - _offset) / cellSize;
        return adjectiveFromOffset;
    }

    public Vector3 CoordinateTransformation(Vector3 position)
    {
        // With the default grid, (3.2, 0, -4.6) gives (15.2 / 2, 7.4 / 2) = (7.6, 3.7), rounded to
        // key (8, 0, 4); y is forced to 0 to match the keys.
        Vector3 adjectiveFromOffset = (position - _offset) / cellSize;
        adjectiveFromOffset = new Vector3(Mathf.RoundToInt(adjectiveFromOffset.x), 0, Mathf.RoundToInt(adjectiveFromOffset.z));
        return adjectiveFromOffset;
    }

    /// <summary>
    /// 지정 좌표가 속해있는 셀을 가져온다.
    /// </summary>
    ///<param name="position">대상 좌표.</param>
    ///<returns>소속되어 있는 EvriViaCell 인스턴스.</returns>
    public EvriViaCell GetCell(Vector3 position)
    {
        // Clamps first so a point off the field maps to an edge cell; returns null if the rounded
        // key is not in cells.
        Vector3 movablePosition = position;
        movablePosition.x = Mathf.Clamp(movablePosition.x, _left, _right);
        movablePosition.z = Mathf.Clamp(movablePosition.z, _bottom, _top);

        Vector3 coord = CoordinateTransformation(movablePosition);
        if (cells.ContainsKey(coord))
        {
            EvriViaCell cell = cells[coord];
            return cell;
        }

        return null;
    }

    /// <summary>
    /// 이동 가능지점의 좌표로 변환해준다.
    /// </summary>
    ///<param name="position">해당 좌표.</param>
    ///<returns>변환된 좌표.</returns>
    public Vector3 GetMovalbleCoordinate(Vector3 position)
    {
        // Returns the clamped position with its y unchanged, so (20, 3, 5) becomes (12, 3, 5) on
        // the default field.
        Vector3 movablePosition = position;
        movablePosition.x = Mathf.Clamp(movablePosition.x, _left, _right);
        movablePosition.z = Mathf.Clamp(movablePosition.z, _bottom, _top);

        Vector3 coord = CoordinateTransformation(movablePosition);
        if (cells.ContainsKey(coord))
        {
            EvriViaCell cell = cells[coord];
            cells[coord] = cell;
        }
        return movablePosition;
    }

    /// <summary>
    /// 대상 좌표를 from ~ to 사이에 존재하는 이동 가능한 좌표로 변경해 반환한다.
    /// </summary>
    public EvriViaCell FindAdjacentCell(EvriViaCell from, EvriViaCell to, bool allowed = true)
    {
        // Returns from when there is no target or it equals from, and the target itself when
        // allowed. Otherwise it walks the cells on the line from to toward from and returns the
        // first allowed one, or from when there is none.
        if (to == null || from == to)
            return from;
        if (to.allowed)
            return to;

        Vector3 gap = from.index - to.index;
        int fromXIndex = (int)(from.index.x);
        int toXIndex = (int)(to.index.x);
        int fromZIndex = (int)(from.index.z);
        int toZIndex = (int)(to.index.z);
        int count = 0;
        // The gap is divided by its larger axis length so each step moves one cell on that axis:
        // from (2, 0, 2) and to (5, 0, 3) give gap (-1, 0, -1/3) and 3 steps checking (5, 0, 3),
        // (4, 0, 3) and (3, 0, 2), never from itself.
        if (Mathf.Abs(gap.x) > Mathf.Abs(gap.z))
        {
            count = (int)(Mathf.Abs(gap.x));
            gap /= count;
        }
        else
        {
            count = (int)(Mathf.Abs(gap.z));
            gap /= count;
        }
        for (int i = 0; i < count; i++)
        {
            EvriViaCell cell = cells[to.index + new Vector3(Mathf.RoundToInt(i * gap.x), 0, Mathf.RoundToInt(i * gap.z))];
            if (cell.allowed)
            {
                return cell;
            }
        }
        return from;
    }

    /// <summary>
    /// A grid cell: coordinate is its world centre, index is its key in cells, allowed is whether
    /// moves may end in it, and objects holds the entities registered in it.
    /// </summary>
    public class EvriViaCell
    {
        public List<EvriViaEntity> objects;
        public Vector3 coordinate;
        public Vector3 index;
        public bool allowed;
        public EvriViaCell(Vector3 coordinate, Vector3 index, bool allowed = true)
        {
            objects = new List<EvriViaEntity>();
            this.coordinate = coordinate;
            this.index = index;
            this.allowed = allowed;
        }

        public void Enter(EvriViaEntity entity)
        {
            // No duplicate check; EvriViaEntity calls Leave on its previous cell first to keep one
            // entry.
            objects.Add(entity);
        }

        public void Leave(EvriViaEntity entity)
        {
            objects.Remove(entity);
        }
    }
}
