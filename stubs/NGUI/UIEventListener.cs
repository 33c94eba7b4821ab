// Stand-in for NGUI's UIEventListener and UIEventTrigger: components that turn the event messages an object
// receives (OnClick, OnPress, OnHover as UICamera.Notify delivers them) into delegate calls / EventDelegate lists.
using System.Collections.Generic;
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);

	[System.NonSerialized] public VoidDelegate onClick;
	[System.NonSerialized] public BoolDelegate onHover;
	[System.NonSerialized] public BoolDelegate onPress;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }

	/// <summary>The object's listener, added if it has none.</summary>
	public static UIEventListener Get(GameObject go)
	{
		var listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

public class UIEventTrigger : MonoBehaviour
{
	public static UIEventTrigger current;

	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();

	/// <summary>A press runs onPress, its release onRelease, with UIEventTrigger.current set meanwhile.</summary>
	void OnPress(bool pressed)
	{
		if (current != null) return;
		current = this;
		try { EventDelegate.Execute(pressed ? onPress : onRelease); }
		finally { current = null; }
	}
}
