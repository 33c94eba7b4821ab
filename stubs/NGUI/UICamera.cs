// Stand-in for NGUI's UICamera: the event system's state (current camera, touch, hovered object, last positions)
// and Notify, which delivers an event (OnClick, OnPress, OnHover, OnDrag, ...) to an object as a message, the way
// the buttons, toggles and UIEventListener receive it. There is no input device: whoever presses calls Notify, and
// asks IsCovered first: NGUI's raycast gives a touch to the top-most collider, so a screen-wide one in a panel above
// (a touch blocker such as the common UI collider) takes the touches meant for what lies below it.
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>One pointer (mouse button or finger) and what it is doing.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject current;
		public GameObject pressed;
	}

	static readonly BetterList<UICamera> mList = new BetterList<UICamera>();
	static readonly Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();

	/// <summary>The UI cameras (destroyed ones dropped).</summary>
	public static BetterList<UICamera> list { get { for (int i = mList.size; i-- > 0; ) if (mList[i] == null) mList.RemoveAt(i); return mList; } }

	public static UICamera current;
	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -100;
	public static GameObject hoveredObject;
	public static Vector2 lastEventPosition;
	public static Vector3 lastWorldPosition;

	public LayerMask eventReceiverMask = -1;
	public float rangeDistance = -1f;
	public bool useMouse = true;
	public bool useTouch = true;
	public bool useKeyboard = true;
	public bool useController = true;
	public bool allowMultiTouch = true;

	Camera mCam;

	public Camera cachedCamera { get { if (mCam == null) mCam = GetComponent<Camera>(); return mCam; } }

	/// <summary>The pointer with that id; made on demand when createIfMissing.</summary>
	public static MouseOrTouch GetTouch(int id, bool createIfMissing = false)
	{
		MouseOrTouch t;
		if (mTouches.TryGetValue(id, out t) || !createIfMissing) return t;
		return mTouches[id] = new MouseOrTouch();
	}

	/// <summary>Whether a touch on the object goes to a shown widget, with its collider on, that covers the screen from a
	/// panel of greater depth.</summary>
	public static bool IsCovered(GameObject go)
	{
		var panel = NGUITools.FindInParents<UIPanel>(go);
		return Object.FindObjectsOfType<UIWidget>().Any(w => w.isVisible && w.width >= Screen.width && w.height >= Screen.height
			&& w.GetComponent<Collider>() != null && w.GetComponent<Collider>().enabled && !go.transform.IsChildOf(w.transform)
			&& w.panel != null && (panel == null || w.panel.depth > panel.depth));
	}

	/// <summary>Sends the event to the object as a message with the argument. Outside an input event (no current
	/// touch) the mouse pointer (id -1) stands in as the current touch meanwhile.</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		bool own = currentTouch == null;
		if (own)
		{
			currentTouchID = -1;
			currentTouch = GetTouch(-1, true);
			currentTouch.current = go;
			if (funcName == "OnPress") currentTouch.pressed = obj is bool && (bool)obj ? go : null;
		}
		try { go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver); }
		finally
		{
			if (own) { currentTouch = null; currentTouchID = -100; }
		}
	}

	void Awake()
	{
		if (!mList.Contains(this)) mList.Add(this);
		if (current == null) current = this;
		if (currentCamera == null) currentCamera = cachedCamera;
	}

	void OnDestroy()
	{
		mList.Remove(this);
		if (current == this) current = list.size > 0 ? list[0] : null;
		if (currentCamera == mCam) currentCamera = current != null ? current.cachedCamera : null;
	}
}
