/*
 * Keeps the camera snapshots of the loaded animation file and shows them as NGUI grid items.
 * Assigning file moves the id counter past the file's highest id and rebuilds the items.
 * CaptureSnapshot reads the target camera's world and local transform and field of view, then
 * renders a thumbnail. Adding, deleting and reordering first change file.snapshots, then save the
 * file through CameraAnimFileManager and refresh the grid. A separate "first" snapshot with id -1
 * records the camera state whenever the camera is assigned or the component is enabled, and is the
 * default current snapshot.
 */
using UnityEngine;
using System.Collections.Generic;


// 动画视野编辑器
public class CameraAnimSnapshotEditor:MonoBehaviour
{
	public UIScrollView itemListScrollView;
	public UIGrid itemListGrid;
	public CameraAnimSnapshotEditorItem snapshotItemRef;
	
	private Camera _targetCamera;
	private Transform _targetCameraTf;
	private CameraAnimFile _file;
	private CameraAnimSnapshot _firstCameraStateSnapshot = new CameraAnimSnapshot(-1, "first"); // 与当前目标相机参数相同的镜头参数（起始参照，不可删除，不可修改）
	private CameraAnimSnapshot _currentSnapshot; // 当前选中的快照，默认快照为 firstCameraStateSnapshot 属性（快捷操作参照）
	private List<CameraAnimSnapshotEditorItem> _items = new List<CameraAnimSnapshotEditorItem>();	
	/// <summary>
	/// Next id for captured snapshots; it starts at 1, so it stays clear of the -1 reserved for
	/// "first".
	/// </summary>
	private int _nextSnapshotId = 1;
	
	public Camera targetCamera
	{
		get { return _targetCamera; }
		set
		{
			_targetCamera = value;
			if (_targetCamera != null)
			{
				_targetCameraTf = _targetCamera.transform;
				
				_firstCameraStateSnapshot = CaptureSnapshot("first");
			}
		}
	}
	
	public CameraAnimFile file
	{
		get { return _file; }
		set
		{
			_file = value;
			// Example: file ids 3 and 7 leave the counter at 8. The counter never goes down, so
			// loading a file with lower ids keeps the higher value.
			for (int i = 0, imax = _file.snapshots.Count; i < imax; ++i)
			{
				_nextSnapshotId = Mathf.Max(_nextSnapshotId, _file.snapshots[i].id + 1);
			}
			
			Refresh();
		}
	}

	public List<CameraAnimSnapshot> snapshots
	{
		// Without a file, each call returns a new empty list, so Add or RemoveAt on it changes
		// nothing stored.
		get { return _file != null ? _file.snapshots : new List<CameraAnimSnapshot>(); }
	}

	public CameraAnimSnapshot firstCameraStateSnapshot
	{
		get { return _firstCameraStateSnapshot; }
	}

	public CameraAnimSnapshot currentSnapshot
	{
		get
		{
			if (_currentSnapshot == null)
			{
				_currentSnapshot = firstCameraStateSnapshot;
			}

			return _currentSnapshot;
		}
	}

	public void Awake ()
	{
		itemListGrid.onReposition = delegate () 
		{
			itemListScrollView.ResetPosition();
		};
	}
	
	public void OnEnable ()
	{
		_firstCameraStateSnapshot = CaptureSnapshot("first");
	}
	
	public void Refresh ()
	{
		// The template item is hidden, and with hideInactive the grid leaves it out of layout and
		// ordering.
		snapshotItemRef.name = "__ref(SnapshotItem)";
		snapshotItemRef.gameObject.SetActive(false);
		
		itemListGrid.hideInactive = true;
		// Walks the longer of the two lists. Slots with a snapshot reuse an item or clone the
		// template. Items past the snapshot count are deactivated rather than destroyed, so they
		// can be reused later.
		for (int i = 0, imax = Mathf.Max(_items.Count, snapshots.Count); i < imax; ++i)
		{
			if (i < snapshots.Count)
			{
				CameraAnimSnapshot snapshot = snapshots[i];
				
				CameraAnimSnapshotEditorItem item = null;
				if (i < _items.Count)
				{
					item = _items[i];
				}
				else
				{
					item = NGUITools.AddChild(itemListGrid.gameObject, snapshotItemRef.gameObject).GetComponent<CameraAnimSnapshotEditorItem>();
					item.snapshotEditor = this;
					// Temporary placement 400 units below the last item until the grid
					// repositions.
					item.transform.localPosition = _items.Count > 0 ? _items[_items.Count - 1].transform.localPosition + Vector3.down * 400f : Vector3.zero;
					_items.Add(item);
				}
				
				if (item != null)
				{
					item.name = snapshot.name;
					item.gameObject.SetActive(true);
					// Assigning a different snapshot already runs the item's Refresh, so a direct
					// call is only needed when it is unchanged.
					if (item.snapshot != snapshot)
					{
						item.snapshot = snapshot;
					}
					else
					{
						item.Refresh();
					}
				}
			}
			else
			{
				GameObject go = _items[i].gameObject;
				go.SetActive(false);
			}
		}
		
		itemListGrid.repositionNow = true;
	}

	public CameraAnimSnapshot CaptureSnapshot (string name)
	{
		CameraAnimSnapshot snapshot = null;
		if (!string.IsNullOrEmpty(name))
		{
			// The name "first" yields id -1 and leaves the counter alone. A null or empty name
			// takes the next id with the unnamed constructor.
			if (name.Equals("first"))
			{
				snapshot = new CameraAnimSnapshot(-1, "first");
			}
			else
			{
				snapshot = new CameraAnimSnapshot(_nextSnapshotId++, name);
			}
		}
		else
		{
			snapshot = new CameraAnimSnapshot(_nextSnapshotId++);
		}

		// With no camera, the snapshot holds only id and name and gets no thumbnail.
		if (targetCamera != null)
		{
			snapshot.position = _targetCameraTf.position;
			snapshot.localPosition = _targetCameraTf.localPosition;
			snapshot.angles = _targetCameraTf.eulerAngles;
			snapshot.localAngles = _targetCameraTf.localEulerAngles;
			snapshot.FOV = targetCamera.fieldOfView;

			_CaptureThumbnail(snapshot);
		}
		
		return snapshot;
	}
	
	
	/// <summary>
	/// Renders the target camera once into a temporary 640x480 texture, copies it into a Texture2D,
	/// and stores it with CameraAnimFileManager under the file name. The camera's target texture
	/// and the active render texture are both restored.
	/// </summary>
	private void _CaptureThumbnail (CameraAnimSnapshot snapshot)
	{
		int width = 640;
		int height = 480;
		
		RenderTexture tmpRT = RenderTexture.GetTemporary(width, height, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
		
		RenderTexture prevTargetRT = targetCamera.targetTexture;
		targetCamera.targetTexture = tmpRT;
		targetCamera.Render();
		targetCamera.targetTexture = prevTargetRT;
		
		Texture2D snapshotThumbTexture = new Texture2D(width, height, TextureFormat.RGB24, true);
		prevTargetRT = RenderTexture.active;
		RenderTexture.active = tmpRT;
		snapshotThumbTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		snapshotThumbTexture.Apply();
		RenderTexture.active = prevTargetRT;
		
		RenderTexture.ReleaseTemporary(tmpRT);
		
		CameraAnimFileManager.SetThumbnailTexture(file.fileName, snapshot, snapshotThumbTexture);
	}

	public void CaptureNewSnapshotAndAddToList()
	{
		System.DateTime now = System.DateTime.Now;
		// Two digits each for month, day, hour, minute and second, with no year. Names are unique
		// only to the second; ids tell snapshots apart.
		string snapshotName = string.Format("Capture{0:00}{1:00}{2:00}{3:00}{4:00}", now.Month, now.Day, now.Hour, now.Minute, now.Second);
		CameraAnimSnapshot snapshot = CaptureSnapshot(snapshotName);
	    snapshots.Add(snapshot);
        CameraAnimFileManager.Save(file);

		Refresh();
	}
	
	public void SetToSnapshot (CameraAnimSnapshot snapshot)
	{
		// 终止有可能正在运行的动画，切换到这个镜头参数（快捷编辑）
		CameraAnimTimelineAnimator.Stop(targetCamera);
		// Stored so that currentSnapshot returns this snapshot instead of "first".
		_currentSnapshot = snapshot;
		_currentSnapshot.Apply(targetCamera);
	}

	public void DeleteItem (CameraAnimSnapshotEditorItem item)
	{
		// A snapshot still used by any timeline is not removed.
		if (item != null && file.GetSnapshotReferenceCountInTimelines(item.snapshot) == 0)
		{
			GameObject go = item.gameObject;
			// The item's place in the grid is used as the index into snapshots. This holds while
			// grid order matches the list, which SortSnapshotsByItemList restores after drags.
			int index = itemListGrid.GetIndex(go.transform);
			if (index > -1)
			{
				snapshots.RemoveAt(index);
			}
            CameraAnimFileManager.Save(file);

			Refresh();
		}
	}

	public void SortSnapshotsByItemList()
	{
		// Rebuilds the list in the grid's current child order, so a dragged item's new place
		// becomes its place in the file.
		snapshots.Clear();
		
		List<Transform> tfList = itemListGrid.GetChildList();
		for (int i = 0, imax = tfList.Count; i < imax; ++i)
		{
			CameraAnimSnapshotEditorItem item = tfList[i].GetComponent<CameraAnimSnapshotEditorItem>();
			snapshots.Add(item.snapshot);
		}

        CameraAnimFileManager.Save(file);
	}
}
