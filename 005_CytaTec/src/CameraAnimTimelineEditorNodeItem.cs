/*
 * Shows one timeline node in the timeline editor: its snapshot's thumbnail and name and, when
 * another node follows, the graph type and duration of the move to that next node. Graph type and
 * duration edits are written to the node and saved through the owning editor, and deletion is
 * handed to that editor too.
 */
using System;
using UnityEngine;

public class CameraAnimTimelineEditorNodeItem : MonoBehaviour
{
	public UITexture previewUITexture = null;
	public UILabel nameLabel = null;
	public UIWidget connectionContainer = null;
	public UILabel graphTypeLabel = null;
	public UIWidget graphTypeListContainer = null;
	public UISprite graphSprite = null;
	public UIInput durationInput = null;
	public UISprite line = null;
	
	/// <summary>
	/// Held weakly so the item does not keep the editor alive. The getter returns null when the
	/// reference is unset or the target has been collected.
	/// </summary>
	private WeakReference _timelineEditor = null;
	private CameraAnimTimeline.Node _node = null;
	
	public	CameraAnimTimelineEditor	timelineEditor	{	get { return this._timelineEditor != null ? this._timelineEditor.Target as CameraAnimTimelineEditor : null; }
																		set
																		{
																			if ( this._timelineEditor == null ) { this._timelineEditor = new WeakReference(value); }
																			else { this._timelineEditor.Target = value; }
																		}	}
	
	public	CameraAnimTimeline.Node	node	{	get { return this._node; }
													set
													{
														if ( this._node != value )
														{
															this._node = value;
															this.Refresh();
														}
													}	}
	public	CameraAnimSnapshot	snapshot	{	get { return this._node != null ? this._node.snapshot : null; }	}
	
	public	void	Refresh()
	{
		if ( this.snapshot != null )
		{
			// Needs timelineEditor set whenever the node has a snapshot, because the thumbnail is
			// looked up by the editor's file name.
			this.previewUITexture.mainTexture = CameraAnimFileManager.GetThumbnailTexture(this.timelineEditor.file.fileName, this.snapshot);
			this.nameLabel.text = this.snapshot.name;
		}
		else
		{
			this.previewUITexture.mainTexture = null;
			this.nameLabel.text = "null";
		}
		
		var hasNextSnapshot = false;
				
		if ( this.node != null )
		{
			var currentNodeIndex_ = this.node.timeline.sequence.IndexOf(this.node);
			
			// Only a node with a successor gets a connection. In a three-node timeline the first
			// two show graph and duration and the last shows none, with the line's right edge
			// anchored to the item itself.
			if ( currentNodeIndex_ + 1 < this.node.timeline.nodeCount )
			{
				hasNextSnapshot = true;
				graphSprite.spriteName = string.Format("graph_{0}", CameraAnimTimeline.GetStringFromGraphType(this.node.graphType).Replace("-", string.Empty));
				graphTypeLabel.text = CameraAnimTimeline.GetStringFromGraphType(this.node.graphType).ToUpper().Replace("-", string.Empty);
				durationInput.value = string.Format("{0:0.0}s", this.node.duration);
			}
		}
		
		graphTypeListContainer.cachedGameObject.SetActive(false);
		connectionContainer.cachedGameObject.SetActive(hasNextSnapshot);
		
		if ( hasNextSnapshot )
		{
			line.rightAnchor.target = connectionContainer.cachedTransform;
		}
		else
		{
			line.rightAnchor.target = transform;
		}
		
		line.ResetAndUpdateAnchors();
	}
	
	public	void	ShowGraphTypeList()
	{
		graphTypeListContainer.cachedGameObject.SetActive(!graphTypeListContainer.cachedGameObject.activeSelf);
	}
	
	public	void	ChangeGraphType( GameObject go )
	{
		// Drops the first two characters of the clicked object's name and parses the rest as a
		// graph type.
		var type_ = go.name.Substring(2, go.name.Length - 2);
		var type = CameraAnimTimeline.GetGraphTypeFromString(type_);
		
		if ( node.graphType != type )
		{
			node.graphType = type;
			graphSprite.spriteName = string.Format("graph_{0}", CameraAnimTimeline.GetStringFromGraphType(type).Replace("-", string.Empty));
			graphTypeLabel.text = CameraAnimTimeline.GetStringFromGraphType(type).ToUpper().Replace("-", string.Empty);
			graphTypeListContainer.cachedGameObject.SetActive(false);
			
			if ( this.timelineEditor != null ) { this.timelineEditor.Save(); }
		}
	}
	
	public	void	ChangeDuration()
	{
		var duration = 1.0f;
		
		// A trailing s is stripped before parsing. Text that does not parse leaves the node and
		// the field as they are. On a change the field is rewritten to one decimal, so typing 2.34
		// shows "2.3s" while the node keeps 2.34.
		if ( float.TryParse(durationInput.value.Replace("s", string.Empty), out duration) )
		{
			if ( Mathf.Abs(node.duration - duration) > 0 )
			{
				node.duration = duration;
				durationInput.value = string.Format("{0:0.0}s", node.duration);
				durationInput.RemoveFocus();
				
				if ( this.timelineEditor != null ) { this.timelineEditor.Save(); }
			}
		}
	}
	
	public	void	Delete()
	{
		if ( this.timelineEditor != null ) { this.timelineEditor.DeleteItem(this); }
	}
}
