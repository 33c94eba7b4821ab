/*
 * Lays out the active children of this object as fixed-size cells in a row or column, spaced by
 * interval and anchored by alignment. Refresh counts the active children, picks a starting offset
 * and a step direction from alignment, then places each active child one step further along.
 * Inactive children are skipped and take no slot.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EvriViaUIAlignmentHelper : MonoBehaviour
{
	public enum AlignmentDirection
	{
		horizontal,
		vertical,
	}

	public SpriteAlignment cellAlignment = SpriteAlignment.Center;
	public SpriteAlignment alignment = SpriteAlignment.Center;
	public AlignmentDirection direction = AlignmentDirection.horizontal;

	public float cellWidth = 100;
	public float cellHeight = 100;
	public float interval = 10;

	public void Refresh()
	{
		var childCount = this.transform.childCount;
		var activeCount = 0;
		for(int i=0; i<childCount; ++i) {
			var child = this.transform.GetChild(i);
			if(child.gameObject.activeSelf) {
				activeCount++;
			}
		}

		// With no active children, no positions change.
		if(activeCount <= 0) {
			return;
		}

		// For example, 3 cells of width 100 with interval 10 give 320, so the Center offset is
		// (320 - 100) * -0.5 = -110 and the centers fall at -110, 0 and 110.
		var totalWH = (cellWidth * activeCount) + (interval * (activeCount - 1));
		Vector3 offset = Vector3.zero;
		Vector3 direct = Vector3.zero;
		if(direction == AlignmentDirection.horizontal) {
			direct = new Vector3(1, 0, 0);
		}
		else {
			direct = new Vector3(0, 1, 0);
		}
		switch(alignment) {
			case SpriteAlignment.Center:
			case SpriteAlignment.TopCenter:
			case SpriteAlignment.BottomCenter:
				offset.x = (totalWH - cellWidth) * -0.5f;
				direct.x *= 1;
				break;

			case SpriteAlignment.TopLeft:
			case SpriteAlignment.LeftCenter:
			case SpriteAlignment.BottomLeft:
				// The first cell's center sits half a width right of the origin, so its left edge
				// lies on the origin.
				offset.x = cellWidth * 0.5f;
				direct.x *= 1;
				break;

			case SpriteAlignment.TopRight:
			case SpriteAlignment.RightCenter:
			case SpriteAlignment.BottomRight:
				offset.x = cellWidth * -0.5f;
				// Right alignment steps leftward, so children run right to left in child order.
				direct.x *= -1;
				break;
		}

		switch(alignment) {
			case SpriteAlignment.TopLeft:
			case SpriteAlignment.TopCenter:
			case SpriteAlignment.TopRight:
				offset.y = cellHeight * -0.5f;
				// Top alignment starts half a height below the origin and steps downward.
				direct.y *= -1;
				break;
			case SpriteAlignment.Center:
			case SpriteAlignment.LeftCenter:
			case SpriteAlignment.RightCenter:
				offset.y = 0f;
				direct.y *= -1f;
				break;
			case SpriteAlignment.BottomLeft:
			case SpriteAlignment.BottomCenter:
			case SpriteAlignment.BottomRight:
				offset.y = cellHeight * 0.5f;
				direct.y *= 1;
				break;
		}

		// The step is the cell size along the layout direction plus interval, for example 100 + 10
		// = 110.
		var addRange = ((direction == AlignmentDirection.horizontal) ? cellWidth : cellHeight) + interval;
		int index = 0;
		for(int i=0; i<childCount; ++i) {
			var child = this.transform.GetChild(i);
			if(child.gameObject.activeSelf) {
				// index counts only active children, so the positions have no gaps.
				child.localPosition = offset + (direct * addRange * index);
				index++;
			}
		}
	}
}
