/*
 * Edits one timeline of a camera animation file in an NGUI panel. Setting file selects its first
 * timeline, and Refresh mirrors that timeline's nodes into a pool of node item widgets cloned from
 * a hidden template. Adding or deleting a node saves the file, recounts snapshot references, and
 * refreshes the snapshot list and then the node items. Slider and popup callbacks keep playback
 * settings in one shared properties object, which Play and PlayReverse hand to the animator for
 * the main camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraAnimTimelineEditor : MonoBehaviour
{
	public CameraAnimTimelineEditorNodeItem nodeItemRef = null;
	public UIScrollView nodeItemScrollView = null;
	public UITable nodeItemTable = null;
	public UIPopupList graphPopup = null;
	public UISprite graphSprite = null;
	public UISlider speedSlider = null;
	public UILabel speedLabel = null;
	public UISlider delaySlider = null;
	public UILabel delayLabel = null;
	public CameraAnimSnapshotEditor snapshotEditor = null;

	private CameraAnimFile _file = null;
	private GameObject _cachedGameObject = null;
	private bool _initialized = false;
	/// <summary>
	/// Starts as an empty timeline so the Refresh in Start can run before any file is set.
	/// _SelectTimeline replaces it and may set it to null.
	/// </summary>
	private CameraAnimTimeline _selectedTimeline = new CameraAnimTimeline(0);
	private List<CameraAnimTimelineEditorNodeItem> _items = new List<CameraAnimTimelineEditorNodeItem>();
	private CameraAnimTimelineAnimator.AnimationProperties _properties = new CameraAnimTimelineAnimator.AnimationProperties(1.0f, CameraAnimGraphType.Linear);

	public	CameraAnimFile	file	{
		get
		{
			return _file;
		}
		set
		{
			_file = value;
			
			_SelectTimeline(0);
		}
	}
	
	public	CameraAnimTimeline	selectedTimeline	{	get { return _selectedTimeline; }	}
	
	public	GameObject	cachedGameObject	{
		get
		{
			if ( _cachedGameObject == null ) { _cachedGameObject = gameObject; }
			return _cachedGameObject;
		}
	}
	
	public void Start()
	{
		this._initialized = true;

		this.nodeItemTable.onReposition = delegate()
		{
			this.nodeItemScrollView.ResetPosition();
		};
		
		// Through ChangeSpeed's mapping this gives 0.183673459 * 4.9 + 0.1 ≈ 1.0, so the label
		// starts at "1.0x".
		this.speedSlider.value = 0.183673459f;
		this.ChangeSpeed();
		
		if ( this.delaySlider != null )
		{
			this.delaySlider.value = 0;
			this.ChangeDelay();
		}
		
		this.Refresh();
	}
	
	private	void	_SelectTimeline( int idx )
	{
		if ( this._file != null && this._file.timelines.Count > 0)
		{
			// An out-of-range index is clamped. With three timelines, 5 selects the last one and
			// -1 the first.
			this._selectedTimeline = this._file.timelines[Mathf.Clamp(idx, 0, this._file.timelines.Count - 1)];
		}
		else
		{
			this._selectedTimeline = null;
		}
		
		this.Refresh();
	}
	
	public	void	Refresh()
	{
		this.nodeItemRef.gameObject.SetActive(false);
		
		var nodeCount = this.selectedTimeline != null ? this.selectedTimeline.nodeCount : 0;
		// Walks the larger of the pool size and the node count. Slots below the node count are
		// reused or newly created, and the rest are hidden and kept for later.
		for ( int i = 0, imax = Mathf.Max(this._items.Count, nodeCount); i < imax; ++i )
		{
			if ( i < nodeCount )
			{
				var node = this.selectedTimeline.GetNode(i);
				CameraAnimTimelineEditorNodeItem item = null;
		
				if ( i < this._items.Count ) { item = this._items[i]; }
				else
				{
					item = NGUITools.AddChild(this.nodeItemTable.gameObject, this.nodeItemRef.gameObject).GetComponent<CameraAnimTimelineEditorNodeItem>();
					// Assigned before node, because the item's Refresh reads the editor's file
					// name to look up the thumbnail.
					item.timelineEditor = this;
			
					if ( this._items.Count > 0 )
					{
						item.transform.localPosition = this._items[this._items.Count - 1].transform.localPosition + (Vector3.right * 300.0f);
					}
					
					this._items.Add(item);
				}
		
				if ( item != null )
				{
					item.gameObject.SetActive(true);
					item.name = node.snapshot.name;
					
					// The node setter refreshes only when the node changes, so the else branch
					// makes sure every shown item refreshes once.
					if ( item.node != node ) { item.node = node; }
					else { item.Refresh(); }
				}
			}
			else
			{
				this._items[i].gameObject.SetActive(false);
			}
		}
		this.nodeItemTable.repositionNow = true;
	}
	
	public void	Play()
	{
		this._properties.parent = Camera.main.transform.parent;
		this._properties.offset = Vector3.zero;
		CameraAnimTimelineAnimator.Play(Camera.main, this.selectedTimeline, this._properties);
	}
	
	public void	PlayReverse()
	{
		this._properties.parent = Camera.main.transform.parent;
		this._properties.offset = Vector3.zero;
		
		// Plays a copy with the nodes in reverse order. A node's duration and graph type belong to
		// the move to the next node, so each move keeps its own after the order is turned round.
		CameraAnimTimeline reversed = null;
		if ( this.selectedTimeline != null )
		{
			reversed = new CameraAnimTimeline(this.selectedTimeline.id, this.selectedTimeline.name);
			for ( int i = this.selectedTimeline.nodeCount - 1; i >= 0; --i )
			{
				var node = reversed.AddNode(this.selectedTimeline.GetNode(i).snapshot);
				// With nodes A, B, C the copy is C, B, A. C takes B's settings for the move C to
				// B, B takes A's for B to A, and A, now last, keeps whatever AddNode gives it.
				if ( i > 0 )
				{
					var move = this.selectedTimeline.GetNode(i - 1);
					node.duration = move.duration;
					node.graphType = move.graphType;
					node.enabled = move.enabled;
				}
			}
		}
		CameraAnimTimelineAnimator.Play(Camera.main, reversed, this._properties);
	}
	
	public void	ChangeGraphType()
	{
		// Must run as a UIPopupList callback, since it reads UIPopupList.current. The sprite name
		// is graph_ plus the type string with hyphens removed.
		var type = CameraAnimTimeline.GetGraphTypeFromString(UIPopupList.current.value);
		
		if ( this._properties.graphType != type )
		{
			this._properties.graphType = type;
			this.graphSprite.spriteName = string.Format("graph_{0}", CameraAnimTimeline.GetStringFromGraphType(type).Replace("-", string.Empty));
		}
	}
	
	public void	ChangeSpeed()
	{
		// Maps slider 0..1 to 0.1x..5.0x: 0 gives "0.1x" and 1 gives "5.0x".
		var val = this.speedSlider.value * 4.9f + 0.1f;
		
		if ( Mathf.Abs(this._properties.speed - val) > 0 )
		{
			this._properties.speed = val;
			this.speedLabel.text = string.Format("{0:0.0}x", val);
		}
	}
	
	public void	ChangeDelay()
	{
		// Maps slider 0..1 to a delay of 0..5 seconds, so 0.2 shows "1.0s".
		var val = this.delaySlider.value * 5.0f;
		
		if ( Mathf.Abs(this._properties.delay - val) > 0 )
		{
			this._properties.delay = val;
			this.delayLabel.text = string.Format("{0:0.0}s", val);
		}
	}
	
	public void	AddItem( CameraAnimSnapshot snapshot )
	{
		if ( snapshot != null && this.selectedTimeline != null )
		{
			this.selectedTimeline.AddNode(snapshot);
			this.Save();
						
			// Recalculate reference counts
			this.file.RecalculateSnapshotsReferenceCounts();
			
			// Refresh snapshot item list
			if ( this.snapshotEditor != null ) { this.snapshotEditor.Refresh(); }
			
			this.Refresh();
		}
	}
	
	public void	DeleteItem( CameraAnimTimelineEditorNodeItem item )
	{
		if ( this.selectedTimeline != null && this.selectedTimeline.Contains(item.node) )
		{
			this.selectedTimeline.RemoveNode(item.node);
			this.Save();
			
			// Recalculate reference counts
			this.file.RecalculateSnapshotsReferenceCounts();
			
			// Refresh snapshot item list
			if ( this.snapshotEditor != null ) { this.snapshotEditor.Refresh(); }
			
			this.Refresh();
		}
	}
	
	public void	Save()
	{
		if ( this._file != null ) { CameraAnimFileManager.Save(this._file); }
	}
	
	public void SelectTimelineFromTap(UIToggle toggle)
	{
		// Reacts only when a toggle is switched on, and only after Start. This skips the
		// switch-off event of the previous toggle and any toggle events fired during setup.
		if (_initialized && toggle != null && toggle.value)
		{
			int id = 0;
			// Toggle names are read as 1-based, so a toggle named "2" selects index 1. A name that
			// is not a number leaves id at 0, which selects the first timeline.
			if (int.TryParse(toggle.name,out id)){
				id--;
			}
			_SelectTimeline(id);
		}
	}
}
