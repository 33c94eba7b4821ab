using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Contains a collection of camera keyframes and their corresponding 
/// time information that are ready to be played. 
/// </summary>
public class CameraAnimTimeline
{
    #region Members.

    /// <summary>
    /// Internally used unique id for each timeline in timeline file.
    /// </summary>
    private int _id;    


    /// <summary>
    /// Name of the timeline.
    /// </summary>
    private string _name = string.Empty;


    /// <summary>
    /// A collection to contain all the keyframes added.
    /// </summary>
    private List<Node> _sequence = new List<Node>(8);
    #endregion


    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="id">A new identifier.</param>
    public CameraAnimTimeline(int id)
    {
        _id = id;
    }


    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="id">A new identifier.</param>
    /// <param name="name">A new name for the timeline.</param>
    public CameraAnimTimeline(int id, string name)
    {
        _id = id;
        // Null and empty names are both stored as an empty string, never null.
        _name = string.IsNullOrEmpty(name) ? string.Empty : name;
    }


    #region Properties.

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    public int id
    {
        get { return _id; }
    }


    /// <summary>
    /// Name of the timeline.
    /// </summary>
    public string name
    {
        get { return _name; } 
        set 
        { 
            if (string.IsNullOrEmpty(value)) 
            { 
              _name = string.Empty; 
            } else 
            {
              _name = value;
            }

        }
    }


    /// <summary>
    /// Gets a set of keyframe sequence.
    /// </summary>
    public List<Node> sequence 
    { 
        // Returns the live list, so edits through it change the timeline directly.
        get { return _sequence; } 
    }


    /// <summary>
    /// Gets the total count of the nodes in the sequence.
    /// </summary>
    public int nodeCount 
    { 
        get { return _sequence.Count; } 
    }


    /// <summary>
    /// Gets the total duration to playback all the keyframes in the sequence.
    /// </summary>
    public float duration 
    {         
        get 
        { 
            float result = 0f;

            // Each node's duration is the time to move from it to the next node, so the last
            // node's duration is never counted. Disabled nodes add nothing. Example: durations of
            // 1, 2 and 5 seconds give 3 seconds.
            for (int i = 0, iEnd = _sequence.Count - 1; i < iEnd; ++i)
            {
                if (_sequence[i].enabled) result += _sequence[i].duration;
            }

            return result;
        }
    }
    #endregion


    /// <summary>
    /// Adds a keyframe to interpolate at the end of the sequence.
    /// </summary>
    /// <param name="snapshot">A specific keyframe to add.</param>
    public Node AddNode(CameraAnimSnapshot snapshot)
	{
        // A null snapshot adds nothing and returns null. The node keeps a reference to the
        // snapshot itself, so several nodes, even in other timelines, can share and edit one
        // snapshot.
        if (snapshot != null)
        {
            Node node = new Node(this, snapshot); 
            _sequence.Add(node);
            return node;
        }

        return null;
    }


    /// <summary>
    /// Inserts a keyframe to interpolate into the sequence.
    /// </summary>
    /// <param name="idx">Index of the node to insert into.</param>
    /// <param name="snapshot">A specific keyframe to insert.</param>
    public Node InsertNode(int idx, CameraAnimSnapshot snapshot)
    {
        if (snapshot != null)
        {
            Node node = new Node(this, snapshot);
            // List.Insert throws ArgumentOutOfRangeException unless idx is between 0 and nodeCount
            // inclusive. An idx equal to nodeCount appends.
            _sequence.Insert(idx, node);
            return node;
        }

        return null;
    }


    /// <summary>
    /// Retrieves a keyframe from the sequence.
    /// </summary>
    /// <param name="idx">Index of the node to get from.</param>
    public Node GetNode(int idx)
    {
        // Throws ArgumentOutOfRangeException for an index outside 0 to nodeCount - 1.
        return _sequence[idx];
    }


    /// <summary>
    /// Checks whether the sequence contains the node.
    /// </summary>
    /// <param name="node">Node to look for.</param>
    public bool Contains(Node node)
    {
        return _sequence.Contains(node);
    }


    /// <summary>
    /// Removes a keyframe from the sequence.
    /// </summary>
    public void RemoveNode(Node node)
    {
        // Removes only the first occurrence. A node that is not in the list is ignored.
        _sequence.Remove(node);
    }


    /// <summary>
    /// Gets the enum value (graph type) from a string.
    /// </summary>
    /// <param name="str">The string to convert to a graph type.</param>
    public static CameraAnimGraphType GetGraphTypeFromString(string str)
    {
        if (!string.IsNullOrEmpty(str))
        {
            // Matching is case-insensitive and accepts forms with or without the hyphen. Null,
            // empty and unknown strings all map to Linear.
            str = str.ToLower();
            if (str.Equals("linear"))
            {
                return CameraAnimGraphType.Linear;
            } else if ((str.Equals("ease-in")) || (str.Equals("easein"))) {
                return CameraAnimGraphType.EaseIn;
            } else if ((str.Equals("ease-out")) || (str.Equals("easeout"))) {
                return CameraAnimGraphType.EaseOut;
            } else if ((str.Equals("ease-inout")) || (str.Equals("easeinout"))) {
                return CameraAnimGraphType.EaseInOut;
            }
        }

        return CameraAnimGraphType.Linear;
    }


    /// <summary>
    /// Gets the string from a graph type.
    /// </summary>
    /// <param name="graphType">The graph type to convert to a string.</param>
    public static string GetStringFromGraphType(CameraAnimGraphType graphType)
    {
        // Writes the hyphenated forms, which GetGraphTypeFromString reads back. An unlisted value
        // falls back to "linear".
        string result = "linear";

        switch (graphType)
        {
        case CameraAnimGraphType.Linear:
            result = "linear";
            break;
        case CameraAnimGraphType.EaseIn:
            result = "ease-in";
            break;
        case CameraAnimGraphType.EaseOut:
            result = "ease-out";
            break;
        case CameraAnimGraphType.EaseInOut:
            result = "ease-inout";
            break;
        }

        return result;
    }


    /// <summary>
    /// Container to hold all the information for a keyframe like transform, duration, etc.
    /// </summary>
    public class Node
    {
        private CameraAnimTimeline _timeline;       
        private CameraAnimSnapshot _snapshot;
        public bool enabled = true;        



        /// <summary>
        /// Default transition time, in seconds, until the next node is reached.
        /// </summary>
        private float _duration = 1f;

        
        /// <summary>
        /// The animation style of a keyframe.
        /// </summary>
        public CameraAnimGraphType graphType;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="timeline">Timeline that owns this node.</param>
        /// <param name="snapshot">Snapshot to animate.</param>
        public Node(CameraAnimTimeline timeline, CameraAnimSnapshot snapshot)
        {
            _timeline = timeline;
            _snapshot = snapshot;
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="timeline">Timeline that owns this node.</param>
        /// <param name="snapshot">Snapshot to animate.</param>
        /// <param name="graphType">Animation graph type of the animation</param>
        /// <param name="duration">Duration of the animation in seconds</param>
        public Node(CameraAnimTimeline timeline, CameraAnimSnapshot snapshot, CameraAnimGraphType graphType, float duration)
        {
            _timeline = timeline;
            _snapshot = snapshot; 
            this.graphType = graphType;
            this.duration = duration;
        }


        /// <summary>
        /// Timeline owns this node.
        /// </summary>
        public CameraAnimTimeline timeline
        {
            get { return _timeline; }
        }


        /// <summary>
        /// Snapshot of the animation.
        /// </summary>
        public CameraAnimSnapshot snapshot
        {
            get { return _snapshot; } 
        }


        /// <summary>
        /// Duration of the animation in seconds.
        /// </summary>
        public float duration
        {
            get { return _duration; } 
            // Kept between 0 and 100 seconds, e.g. 150 becomes 100 and -1 becomes 0. The animator
            // passes over a node with 0 duration at once.
            set { _duration = Mathf.Clamp(value, 0f, 100f); }
        }
    }
}
