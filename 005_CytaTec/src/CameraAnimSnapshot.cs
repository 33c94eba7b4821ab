using UnityEngine;

/// <summary>
/// Snapshot information at a specific point from the timeline.
/// </summary>
public class CameraAnimSnapshot
{
    /// <summary>
    /// Id of the snapshot that indicating begin of the animation.
    /// </summary>
    public const int kSnapshotIDFirst = -1;


    /// <summary>
    /// Id of the snapshot that indicating during playing a timeline.
    /// </summary>
    public const int kSnapshotIDAnimated = -10;


    /// <summary>
    /// Name of the timeline snapshot.
    /// </summary>
    public string name;

    /// <summary>
    /// World position of the snapshot.
    /// </summary>
    public Vector3 position;

    /// <summary>
    /// World angles of the snapshot.
    /// </summary>
    public Vector3 angles;

    /// <summary>
    /// Local position of the snapshot.
    /// </summary>
    public Vector3 localPosition;

    /// <summary>
    /// Local angles of the snapshot.
    /// </summary>     
    public Vector3 localAngles;

    /// <summary>
    /// Field of view of the snapshot.
    /// </summary>
    public float FOV;
    
    /// <summary>
    /// Internally used unique id for each snapshot in timeline file.
    /// </summary>
    private int _id;
    

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="newId">A new identifier.</param>
    public CameraAnimSnapshot(int newId) {
        // Default name is the id padded to four digits, e.g. id 7 gives "#0007".
        _id = newId;
        name = string.Format("#{0:0000}", _id);        
        Clear();
    }
    
    
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="newId">A new identifier.</param>
    /// <param name="newName">A new name for the snapshot.</param>
    public CameraAnimSnapshot(int newId, string newName) {
        _id = newId;
        // A null or empty name falls back to the same padded-id form as the one-argument
        // constructor.
        name = string.IsNullOrEmpty(newName) ? string.Format("#{0:0000}", _id) : newName;        
        Clear();
    }
    

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    public int id {
        get { return _id; }
    }


    /// <summary>
    /// Clear this snapshot.
    /// </summary>
    public void Clear()
    {
        position = Vector3.zero;
        angles = Vector3.zero;
        localPosition = Vector3.zero;
        localAngles = Vector3.zero;
        // A cleared snapshot sits at the origin with no rotation and a 60-degree field of view.
        FOV = 60f;
    }


    /// <summary>
    /// Copies the data from another snapshot.
    /// </summary>
    /// <param name="other">Snapshot to copy from.</param>
    public void CopyFrom(CameraAnimSnapshot other)
    {
        // Only pose and field of view are copied. Id and name keep their own values, so the
        // snapshot's identity in the timeline file is unchanged.
        position = other.position;
        localPosition = other.localPosition;
        angles = other.angles;
        localAngles = other.localAngles;
        FOV = other.FOV;
    }
        

    /// <summary>
    /// Capture the state of the specified target camera to this snapshot.
    /// </summary>
    public void Capture(Camera target)
    {
        // With a null camera nothing is captured and the previous values remain.
        if (target != null)
        {
            Transform trans = target.transform;

            position = trans.position;
            localPosition = trans.localPosition;
            angles = trans.eulerAngles;
            localAngles = trans.localEulerAngles;
            FOV = target.fieldOfView;
        }
    }


    /// <summary>
    /// Applies the state of this snapshot to specified target camera.
    /// </summary>
    /// <param name="target">The target camera</param>
    public void Apply(Camera target)
    {
        Apply(target, null, Vector3.zero);
    }


    /// <summary>
    /// Applies the state of this snapshot to specified target camera.
    /// </summary>
    /// <param name="target">The target camera</param>
    /// <param name="offset">Offset from the position of the current snapshot.</param>
    public void Apply(Camera target, Vector3 offset)
    {
        Apply(target, null, offset);
    }


    /// <summary>
    /// Applies the state of this snapshot to specified target camera.
    /// </summary>
    /// <param name="target">The target camera.</param>
    /// <param name="parent">Parent of the animation.</param>
    /// <param name="offset">Offset from the position of the current snapshot.</param>
	public void Apply(Camera target, Transform parent, Vector3 offset)
    {
        if (target != null) {
            Transform trans = target.transform;

            // [Note] Set local position/rotation if parent is specified.
            if (parent != null)
            {
                // The offset is added before TransformPoint, so it is read in the parent's local
                // space and follows the parent's rotation and scale. For example, a parent scaled
                // by 2 doubles it.
                trans.position = parent.TransformPoint(localPosition + offset);
                trans.rotation = parent.rotation * Quaternion.Euler(localAngles);
            }
            else
            {
                // Without a parent the world position is used and the offset is in world space.
                trans.position = position + offset;
                trans.rotation = Quaternion.Euler(angles);
            }

            target.fieldOfView = FOV;
        }
    }
}
