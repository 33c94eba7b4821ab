// Stand-in for NGUI's UIDragDropItem: an item dragged by the pointer's drag events (OnPress, OnDragStart, OnDrag,
// OnDragEnd as UICamera.Notify delivers them). While dragged it sits under the UI root and follows the drag; on
// release it goes back under its parent (whose grid/table lays it out again), or, when it was a clone, goes away.
// A clone made on drag gets the rest of the drag (OnDrag, OnDragEnd), as NGUI's camera hands it the touch.
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
	public enum Restriction { None, Horizontal, Vertical, PressAndHold }

	public Restriction restriction = Restriction.None;
	public bool cloneOnDrag = false;

	protected Transform mTrans;
	protected Transform mParent;
	protected Collider mCollider;
	protected UIRoot mRoot;
	protected UIGrid mGrid;
	protected UITable mTable;
	protected UIDragScrollView mDragScrollView;
	protected bool mPressed = false;
	protected bool mDragging = false;
	protected UICamera.MouseOrTouch mTouch;
	UIDragDropItem mClone;

	protected virtual void Awake()
	{
		mTrans = transform;
		mCollider = GetComponent<Collider>();
	}

	protected virtual void OnDisable() { if (mDragging) StopDragging(UICamera.hoveredObject); }

	protected virtual void Start()
	{
		if (mTrans == null) Awake();
		mDragScrollView = GetComponent<UIDragScrollView>();
	}

	protected virtual void OnPress(bool isPressed)
	{
		mPressed = isPressed;
		if (isPressed) mTouch = UICamera.currentTouch;
	}

	protected virtual void Update() { }

	protected virtual void OnDragStart()
	{
		if (!enabled || mTouch != UICamera.currentTouch) return;
		if (restriction != Restriction.None && mTouch != null)
		{
			var d = mTouch.totalDelta;
			if (restriction == Restriction.Horizontal && Mathf.Abs(d.x) < Mathf.Abs(d.y)) return;
			if (restriction == Restriction.Vertical && Mathf.Abs(d.x) > Mathf.Abs(d.y)) return;
			if (restriction == Restriction.PressAndHold) return;
		}
		StartDragging();
	}

	/// <summary>Starts the drag: of a clone when cloneOnDrag (the original stays), else of this item.</summary>
	public virtual void StartDragging()
	{
		if (mDragging) return;
		if (cloneOnDrag)
		{
			mPressed = false;
			var clone = NGUITools.AddChild(mTrans.parent != null ? mTrans.parent.gameObject : null, gameObject);
			clone.transform.localPosition = mTrans.localPosition;
			clone.transform.localRotation = mTrans.localRotation;
			clone.transform.localScale = mTrans.localScale;
			var item = clone.GetComponent<UIDragDropItem>();
			if (item != null)
			{
				item.Start();
				item.mTouch = mTouch;
				item.mPressed = true;
				item.mDragging = true;
				mClone = item;
				item.OnClone(gameObject);
				item.OnDragDropStart();
				if (UICamera.currentTouch == null) UICamera.currentTouch = mTouch;
				mTouch = null;
				UICamera.Notify(gameObject, "OnPress", false);
				UICamera.Notify(gameObject, "OnHover", false);
			}
		}
		else
		{
			mDragging = true;
			OnDragDropStart();
		}
	}

	protected virtual void OnClone(GameObject original) { }

	protected virtual void OnDrag(Vector2 delta)
	{
		if (mClone != null) { mClone.OnDrag(delta); return; }
		if (!mDragging || !enabled || mTouch != UICamera.currentTouch) return;
		float k = mRoot != null ? mRoot.pixelSizeAdjustment : 1f;
		OnDragDropMove(delta * k);
	}

	protected virtual void OnDragEnd()
	{
		if (mClone != null) { var clone = mClone; mClone = null; clone.OnDragEnd(); return; }
		if (!enabled || mTouch != UICamera.currentTouch) return;
		StopDragging(UICamera.hoveredObject);
	}

	public void StopDragging(GameObject go)
	{
		if (!mDragging) return;
		mDragging = false;
		OnDragDropRelease(go);
	}

	/// <summary>Lifts the item out of its parent (to the UI root) and turns off what would catch the pointer.</summary>
	protected virtual void OnDragDropStart()
	{
		if (mDragScrollView != null) mDragScrollView.enabled = false;
		if (mCollider != null) mCollider.enabled = false;
		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);
		if (mRoot != null) mTrans.SetParent(mRoot.transform, true);
		if (mGrid != null) mGrid.repositionNow = true;
		if (mTable != null) mTable.repositionNow = true;
	}

	protected virtual void OnDragDropMove(Vector2 delta) { mTrans.localPosition += new Vector3(delta.x, delta.y, 0f); }

	/// <summary>Puts the item back under its parent where it was let go (a clone is destroyed instead).</summary>
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mTouch = null;
		mPressed = false;
		if (!cloneOnDrag)
		{
			if (mCollider != null) mCollider.enabled = true;
			if (mParent != null) mTrans.SetParent(mParent, true);
			if (mGrid != null) mGrid.repositionNow = true;
			if (mTable != null) mTable.repositionNow = true;
			if (mDragScrollView != null) mDragScrollView.enabled = true;
			OnDragDropEnd();
		}
		else
		{
			OnDragDropEnd();
			NGUITools.Destroy(gameObject);
		}
	}

	protected virtual void OnDragDropEnd() { }
}
