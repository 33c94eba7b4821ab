/*
 * Converts formation data, which are lists of local offsets keyed by id in the Global enemy,
 * player and gimmick tables, into world positions. Two helper objects do the math: a parent placed
 * at the center and rotated to face a direction, and a child under it whose local position is set
 * to an offset. Reading the child's world position then applies the rotation and translation. Init
 * must run before any lookup, because every getter writes to both dummies. EvriViaFormation parses
 * one formation record from a string-keyed dictionary.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class EvriViaUnitFormation : MonoBehaviour
{
    /// <summary>
    /// Found by name in the scene, so several instances of this component reuse the same pair of
    /// objects.
    /// </summary>
    GameObject _parentDummy;
    GameObject _childDummy;

    Dictionary<int, EvriViaFormation> _enemyFormations => Global.enemyFormations;
    Dictionary<int, EvriViaFormation> _playerFormations => Global.playerFormations;
    Dictionary<int, EvriViaFormation> _gimmickFormations => Global.gimmickFormations;

    /// <summary>
    /// Offset list loaded by the last successful player lookup; it stays in use when a later id is
    /// missing from the player table.
    /// </summary>
    List<Vector3> _positions;

    int _lastId = -1;

    /// <summary>
    /// Reuses existing scene objects or creates them at the origin. The child is parented only when
    /// it is newly created.
    /// </summary>
    public void Init()
    {
        if (_parentDummy == null)
        {
            string name = "Formation Dummy (parent)";
            _parentDummy = GameObject.Find(name);
            if (_parentDummy == null)
            {
                _parentDummy = new GameObject(name);
                _parentDummy.transform.position = Vector3.zero;
            }
        }

        if (_childDummy == null)
        {
            string name = "Formation Dummy (child)";
            _childDummy = GameObject.Find(name);
            if (_childDummy == null)
            {
                _childDummy = new GameObject(name);
                _childDummy.transform.position = Vector3.zero;
                if (_parentDummy != null)
                    _childDummy.transform.parent = _parentDummy.transform;
            }
        }

        _lastId = -1;
    }

    /// <summary>
    /// target is used as a look direction, not a point to look at. An idx past the end of the list
    /// returns Vector3.zero.
    /// </summary>
    public Vector3 GetPlayerFormationPosition(Vector3 center, Vector3 target, int id, int idx)
    {
        if (_playerFormations == null)
            return Vector3.zero;

        Vector3 result = Vector3.zero;

        _parentDummy.transform.position = center;
        _parentDummy.transform.localRotation = Quaternion.LookRotation(target);

        center.y = Mathf.Clamp(center.y, 0.03f, float.MaxValue);

        if (id != _lastId)
        {
            if (_playerFormations.ContainsKey(id))
                _positions = _playerFormations[id].formation;
        }

        if (_positions != null && _positions.Count > idx)
        {
            _childDummy.transform.localPosition = _positions[idx];
            result = _childDummy.transform.position;
        }

        return result;
    }

    /// <summary>
    /// Returns null when the enemy table is absent and an empty array for an unknown id; otherwise
    /// it returns one world position per offset, in order.
    /// </summary>
    public Vector3[] GetFormationPositions(int id, Vector3 center, Vector3 direction)
    {
        if (_enemyFormations == null)
            return null;

        List<Vector3> positions = new List<Vector3>();
        // Keeps the anchor at least 0.03 high; for example, a y of -1 becomes 0.03.
        center.y = Mathf.Clamp(center.y, 0.03f, float.MaxValue);
        _parentDummy.transform.position = center;
        _parentDummy.transform.localRotation = Quaternion.LookRotation(direction);
        if (_enemyFormations.ContainsKey(id))
        {
            for (int i = 0; i < _enemyFormations[id].formation.Count; ++i)
            {
                _childDummy.transform.localPosition = _enemyFormations[id].formation[i];
                positions.Add(_childDummy.transform.position);
            }
        }
        return positions.ToArray();
    }

    /// <summary>
    /// idx is not bounds-checked, so it must be a valid index into the formation for a known id.
    /// </summary>
    public Vector3 GetFormationPosition(Vector3 center, Vector3 direction, int id, int idx)
    {
        if (_enemyFormations == null)
            return Vector3.zero;

        Vector3 result = Vector3.zero;
        center.y = Mathf.Clamp(center.y, 0.03f, float.MaxValue);
        _parentDummy.transform.position = center;
        _parentDummy.transform.localRotation = Quaternion.LookRotation(direction);

        if (_enemyFormations.ContainsKey(id))
        {
            _childDummy.transform.localPosition = _enemyFormations[id].formation[idx];
            result = _childDummy.transform.position;
        }

        return result;
    }

    /// <summary>
    /// Uses only the first offset of the gimmick formation; that list must be non-empty.
    /// </summary>
    public Vector3 GetGimmickFormationPosition(Vector3 center, Vector3 direction, int id)
    {
        if (_gimmickFormations == null)
            return Vector3.zero;

        Vector3 result = Vector3.zero;
        center.y = Mathf.Clamp(center.y, 0.03f, float.MaxValue);
        _parentDummy.transform.position = center;
        _parentDummy.transform.localRotation = Quaternion.LookRotation(direction);

        if (_gimmickFormations.ContainsKey(id))
        {
            _childDummy.transform.localPosition = _gimmickFormations[id].formation[0];
            result = _childDummy.transform.position;
        }

        return result;
    }


    public struct EvriViaFormation
    {
        public int id;
        public string name;
        public List<Vector3> formation;
        public List<Vector3> uiPositions;
        public int skillId;
        public List<int> slotType;

        /// <summary>
        /// Keys that are missing or empty leave their defaults of 0 or null. The id and skillId
        /// values must be integer text, because int.Parse throws otherwise.
        /// </summary>
        public EvriViaFormation(Dictionary<string, object> data)
        {
            id = 0;
            skillId = 0;
            name = null;
            formation = null;
            uiPositions = null;
            slotType = null;

            if (data.ContainsKey("id") && !string.IsNullOrEmpty(data["id"].ToString()))
                id = int.Parse(data["id"].ToString());

            if (data.ContainsKey("name") && !string.IsNullOrEmpty(data["name"].ToString()))
                name = data["name"].ToString();

            if (data.ContainsKey("formations"))
            {
                // Formation offsets arrive as a JSON list of strings, each converted by
                // _StringToVector3.
                List<string> _formation = DataManager.instance.JsonToObject<List<string>>(data["formations"]);
                if (_formation != null)
                {
                    formation = new List<Vector3>();
                    for (int i = 0; i < _formation.Count; i++)
                        formation.Add(_StringToVector3(_formation[i]));
                }
            }

            if (data.ContainsKey("uiPositions"))
            {
                List<string> _uiPositions = DataManager.instance.JsonToObject<List<string>>(data["uiPositions"]);
                if (_uiPositions != null)
                {
                    uiPositions = new List<Vector3>();
                    for (int i = 0; i < _uiPositions.Count; i++)
                        uiPositions.Add(_StringToVector3(_uiPositions[i]));
                }
            }

            if (data.ContainsKey("skillId") && !string.IsNullOrEmpty(data["skillId"].ToString()))
                skillId = int.Parse(data["skillId"].ToString());
            if (data.ContainsKey("slotType"))
            {
                List<int> _slotType = DataManager.instance.JsonToObject<List<int>>(data["slotType"]);
                if (_slotType != null)
                    slotType = _slotType;
            }
        }

        /// <summary>
        /// Removes parentheses and spaces, splits on commas and parses each part with the invariant
        /// culture. For example, "(1.5, 0, -2)" gives (1.5, 0, -2), and "3,4" gives (3, 4, 0).
        /// Parts that are missing or fail to parse become 0.
        /// </summary>
        Vector3 _StringToVector3(object value)
        {
            if (value != null)
            {
                string[] conv = value.ToString().Replace("(", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty).Split(',');
                Vector3 temp = Vector3.zero;
                if (conv.Length > 0)
                    float.TryParse(conv[0], NumberStyles.Float, CultureInfo.InvariantCulture, out temp.x);
                if (conv.Length > 1)
                    float.TryParse(conv[1], NumberStyles.Float, CultureInfo.InvariantCulture, out temp.y);
                if (conv.Length > 2)
                    float.TryParse(conv[2], NumberStyles.Float, CultureInfo.InvariantCulture, out temp.z);
                return temp;
            }
            return Vector3.zero;
        }
    }
}
