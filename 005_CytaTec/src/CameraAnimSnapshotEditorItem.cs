/*
 * Shows one snapshot as a draggable grid entry with name, thumbnail, id-derived colour and
 * timeline reference count. Dropping it on a CameraAnimTimelineEditor adds the snapshot to that
 * timeline and returns the item to its start. Dropping it elsewhere lets the owning editor re-read
 * the grid order.
 */
using UnityEngine;

// 快照编辑信息
public class CameraAnimSnapshotEditorItem:UIDragDropItem
{
	public UILabel title;
	public UITexture previewUITexture;
	public UIButton button;
	public UIButton deleteButton;
	public UILabel refCountLabel;
	
	private CameraAnimSnapshot _snapshot;
	/// <summary>
	/// Held weakly, so snapshotEditor yields null once the editor is gone; the drag and button
	/// handlers check for that.
	/// </summary>
	private System.WeakReference _snapshotEditor;
	private Vector3 _dragStartPos = Vector3.zero;

	public CameraAnimSnapshot snapshot
	{
		get { return _snapshot; }
		set
		{
			if (_snapshot != value)
			{
				_snapshot = value;
				Refresh();
			}
		}
	}

	public CameraAnimSnapshotEditor snapshotEditor
	{
		get { return _snapshotEditor == null ? null : _snapshotEditor.Target as CameraAnimSnapshotEditor; }
		set
		{
			if (_snapshotEditor == null)
			{
				_snapshotEditor = new System.WeakReference(value);
			}
			else
			{
				_snapshotEditor.Target = value;
			}
		}
	}
	
	protected override void Start ()
	{
		base.Start();
	}
	
	public void Refresh ()
	{
		Color buttonColor = Color.white;
		if (_snapshot != null)
		{
			title.text = _snapshot.name;
			previewUITexture.mainTexture = CameraAnimFileManager.GetThumbnailTexture(snapshotEditor.file.fileName, _snapshot);
			
			// Example: id 2 gives (354%255, 488%255, 116) = (99, 233, 116).
			buttonColor = new Color32((byte)(_snapshot.id * 177 % 255), (byte)(_snapshot.id * 244 % 255), (byte)(_snapshot.id * 58 % 255), (byte)255);
			
			int refCnt = snapshotEditor.file.GetSnapshotReferenceCountInTimelines(snapshot);
			refCountLabel.text = refCnt.ToString();
			// Deleting is offered only for unreferenced snapshots other than the id -1 "first"
			// one.
			deleteButton.isEnabled = refCnt == 0 && _snapshot.id > -1;
		}
		else
		{
			title.text = "null";
			previewUITexture.mainTexture = null;
			button.isEnabled = false;
			deleteButton.isEnabled = false;
			refCountLabel.text = "0";
		}

		// Every button state gets the same colour, so the id colour shows in all states.
		button.defaultColor = buttonColor;
		button.hover = button.defaultColor;
		button.pressed = button.defaultColor;
		button.disabledColor = button.defaultColor;
	}

	protected override void OnDragDropStart ()
	{
		// Saved so a drop onto a timeline can put the item back where it was.
		_dragStartPos = transform.position;
		base.OnDragDropStart();
	}

	protected override void OnDragDropRelease (GameObject surface)
	{
		CameraAnimTimelineEditor timelineEditor = null;
		if (surface != null)
		{
			timelineEditor = surface.GetComponentInParent<CameraAnimTimelineEditor>();
		}
		if (timelineEditor != null)
		{
			timelineEditor.AddItem(snapshot);
			transform.position = _dragStartPos;
			// Passing null makes the base release treat it as no surface, so the item stays in the
			// list.
			base.OnDragDropRelease(null);
			
			Refresh();
			if (snapshotEditor != null)
			{
				snapshotEditor.Refresh();
			}
		}
		else
		{
			// The editor copies the new grid order into snapshots and saves.
			base.OnDragDropRelease(surface);
			if (snapshotEditor != null)
			{
				snapshotEditor.SortSnapshotsByItemList();
			}
		}
	}
	
	public void Focus ()
	{
		// 关键帧镜头不可修改
		if (snapshot != null && snapshot.id > -1 && snapshotEditor != null)
		{
			snapshotEditor.SetToSnapshot(snapshot);
		}
	}
	
	public void Delete ()
	{
		// 关键帧镜头不可删除
		if (snapshot != null && snapshot.id > -1 && snapshotEditor != null)
		{
			snapshotEditor.DeleteItem(this);
		}
	}
}
