// Stand-in for iTween (tween library), as PathITween uses it: Hash, PutOnPath (a point a given fraction
// along a curve through the path's points) and MoveTo (moves the object along "path", or to "position",
// over "time" seconds after "delay", then sends the "oncomplete" message to it). Ease types are not applied.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    Vector3[] _path;
    float _time, _delay, _elapsed;
    string _onComplete;
    bool _orientToPath;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void PutOnPath(GameObject target, Transform[] path, float percent)
    {
        target.transform.position = PointOnPath(positions(path), percent);
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        var tween = target.AddComponent<iTween>();
        var position = args["position"];
        tween._path = args["path"] is Transform[] ? positions((Transform[])args["path"])
            : args["path"] is Vector3[] ? (Vector3[])args["path"]
            : new[] { target.transform.position, position is Transform ? ((Transform)position).position : (Vector3)position };
        tween._time = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
        tween._delay = args.ContainsKey("delay") ? System.Convert.ToSingle(args["delay"]) : 0f;
        tween._onComplete = args["oncomplete"] as string;
        tween._orientToPath = args.ContainsKey("orienttopath") && (bool)args["orienttopath"];
    }

    static Vector3[] positions(Transform[] path)
    {
        var points = new Vector3[path.Length];
        for (int i = 0; i < path.Length; i++) points[i] = path[i].position;
        return points;
    }

    /// <summary>Catmull-Rom through the points (ends extended straight), percent spread evenly over the segments.</summary>
    public static Vector3 PointOnPath(Vector3[] points, float percent)
    {
        if (points.Length == 1) return points[0];
        int segments = points.Length - 1;
        float scaled = Mathf.Clamp01(percent) * segments;
        int i = Mathf.Min((int)scaled, segments - 1);
        float u = scaled - i;
        Vector3 p1 = points[i], p2 = points[i + 1];
        Vector3 p0 = i > 0 ? points[i - 1] : p1 - (p2 - p1);
        Vector3 p3 = i + 2 < points.Length ? points[i + 2] : p2 + (p2 - p1);
        return 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u * u + (3f * p1 - p0 - 3f * p2 + p3) * u * u * u);
    }

    void Update()
    {
        _elapsed += Time.deltaTime;
        if (_elapsed < _delay) return;
        float percent = _time > 0f ? Mathf.Clamp01((_elapsed - _delay) / _time) : 1f;
        var point = PointOnPath(_path, percent);
        if (_orientToPath && percent < 1f) transform.LookAt(PointOnPath(_path, Mathf.Min(1f, percent + 0.01f)));
        transform.position = point;
        if (percent < 1f) return;
        Destroy(this);
        if (!string.IsNullOrEmpty(_onComplete)) gameObject.SendMessage(_onComplete, SendMessageOptions.DontRequireReceiver);
    }
}
