using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Container to contain snapshots and timelines.
/// </summary>
public class CameraAnimFile
{    
    /// <summary>
    /// Location of the camera timeline file.
    /// </summary>
    public enum Directory
    { 
        Application, // Application.persistence 
        Resources    // resources://
    }


    /// <summary>
    /// Location of the camera timeline file where stored.
    /// </summary>
    private Directory _directory;


    /// <summary>
    /// Name of the camera timeline file.
    /// </summary>
    private string _fileName = string.Empty;


    /// <summary>
    /// 스냅샷 리스트.
    /// </summary>
    private List<CameraAnimSnapshot> _snapshots = new List<CameraAnimSnapshot>();    


    /// <summary>
    /// 타임라인 리스트. (최대 5 개로 고정)
    /// </summary>
    private List<CameraAnimTimeline> _timelines = new List<CameraAnimTimeline>();


    /// <summary>
    /// 자주 갱신되므로 캐슁해둔다.
    /// </summary>
    private Dictionary<CameraAnimSnapshot, int> _snapshotRefCountInTimelinesDict = new Dictionary<CameraAnimSnapshot, int>();


    /// <summary>
    /// Constructor.
    /// </summary>
    public CameraAnimFile(string newFileName, Directory newDir, List<CameraAnimSnapshot> newSnapshots, List<CameraAnimTimeline> newTimelines)
    {
        _fileName = newFileName;
        _directory = newDir;

        // The lists are copied into this file's own lists, but the snapshot and timeline objects
        // themselves are shared with the caller.
        if (newSnapshots != null) { _snapshots.AddRange(newSnapshots); }

        if (newTimelines != null)
        {
            _timelines.AddRange(newTimelines);

            // [Note] Fills items until per-file timeline count to 5.
            for (int i = _timelines.Count; i < 5; ++i)
            {
                _timelines.Add(new CameraAnimTimeline(i + 1, string.Empty));
            }
        }
        else
        {
            _timelines.Add(new CameraAnimTimeline(1, string.Empty));
            _timelines.Add(new CameraAnimTimeline(2, string.Empty));
            _timelines.Add(new CameraAnimTimeline(3, string.Empty));
            _timelines.Add(new CameraAnimTimeline(4, string.Empty));
            _timelines.Add(new CameraAnimTimeline(5, string.Empty));
        }
        
        // Counts are cached and rebuilt only by RecalculateSnapshotsReferenceCounts. Call it again
        // after editing any timeline, or GetSnapshotReferenceCountInTimelines returns stale
        // values.
        RecalculateSnapshotsReferenceCounts();
    }


    /// <summary>
    /// Gets the file name.
    /// </summary>
    public string fileName
    {
        get { return _fileName; }
    }


    /// <summary>
    /// Directory type where this file stored.
    /// </summary>
    public Directory directory
    {
        get { return _directory; }
    }

	
    /// <summary>
    /// Total count of snapshots that 5 timelines uses.
    /// </summary>
    public List<CameraAnimSnapshot> snapshots 
    { 
        // This is the live list, so edits change the file directly. Reference counts do not follow
        // until they are recalculated.
        get { return _snapshots; } 
    }


    /// <summary>
    /// Contains the number of timelines. 
    /// Always have 5 elements in it.
    /// </summary>
    public List<CameraAnimTimeline> timelines 
    {
        get { return _timelines; } 
    }
    
    
    /// <summary>
    /// Force recalculate reference count of snapshots in timelines.
    /// </summary>
    public void RecalculateSnapshotsReferenceCounts()
    {        
        _snapshotRefCountInTimelinesDict.Clear();

        // [Note] Calculates reference counts of snapshots included from keyframes in timelines.
        for (int i = 0, iend = _timelines.Count; i < iend; ++i)
        {
            CameraAnimTimeline timeline = _timelines[i];

            for (int j = 0, jend = timeline.nodeCount; j < jend; ++j)
            {
                // Counts come only from timeline nodes. Snapshots in the snapshots list that no
                // node uses are absent.
                CameraAnimTimeline.Node node = timeline.GetNode(j);
                CameraAnimSnapshot snapshot = node.snapshot;

                // [Note] If specified snapshot exists in dictionary, increase its reference count.
                if (_snapshotRefCountInTimelinesDict.ContainsKey(snapshot))
                {
                    // Each node counts once, so a snapshot used twice in one timeline counts 2.
                    _snapshotRefCountInTimelinesDict[snapshot]++;                    
                }
                else // [Note] Otherwise, add new item to the dictionary.
                {
                    _snapshotRefCountInTimelinesDict[snapshot] = 1;
                }
            }
        }
    }


    /// <summary>
    /// Gets reference count in timeline.
    /// </summary>
    /// <param name="snapshot">Snapshot object to get number of referenced counts from</param>
    public int GetSnapshotReferenceCountInTimelines(CameraAnimSnapshot snapshot)
    {
        // Null and unreferenced snapshots give 0.
        int result = 0;

        // [Note] If specified snapshot exists in dictionary, set its reference count.
        if ((snapshot != null) && (_snapshotRefCountInTimelinesDict.ContainsKey(snapshot)))
        {
            result = _snapshotRefCountInTimelinesDict[snapshot];
        }

        return result;
    }
}
