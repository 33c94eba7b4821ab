// Stand-in for NGUI's NGUITools: adding children (fresh or from a prefab) under a parent, activation, layers,
// lookups up the hierarchy, destroying (detached first, so layouts stop counting the object at once), raycast depth
// and CreateUI (a UI root with a panel and a UI camera).
using UnityEngine;

public static class NGUITools
{
	/// <summary>A new empty object under the parent, on the parent's layer, at its origin.</summary>
	public static GameObject AddChild(GameObject parent)
	{
		var go = new GameObject();
		Attach(parent, go);
		return go;
	}

	/// <summary>A copy of the prefab under the parent, named as the prefab, on the parent's layer, at its origin.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		var go = Object.Instantiate(prefab) as GameObject;
		go.name = prefab.name;
		Attach(parent, go);
		return go;
	}

	public static T AddChild<T>(GameObject parent) where T : Component
	{
		var go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	static void Attach(GameObject parent, GameObject go)
	{
		if (parent == null) return;
		var t = go.transform;
		t.SetParent(parent.transform, false);
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	public static void SetActive(GameObject go, bool state) { if (go != null) go.SetActive(state); }

	public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }
	public static bool GetActive(Behaviour mb) { return mb != null && mb.enabled && mb.gameObject.activeInHierarchy; }

	/// <summary>The component on the object or the nearest parent that has one.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go == null ? null : FindInParents<T>(go.transform);
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (var t = trans; t != null; t = t.parent)
		{
			var c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		SetChildLayer(go.transform, layer);
	}

	public static void SetChildLayer(Transform t, int layer)
	{
		foreach (Transform child in t)
		{
			child.gameObject.layer = layer;
			SetChildLayer(child, layer);
		}
	}

	/// <summary>Destroys the object; a GameObject leaves its parent first.</summary>
	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		var go = obj as GameObject;
		if (go != null) go.transform.SetParent(null, false);
		Object.Destroy(obj);
	}

	public static void DestroyChildren(this Transform t)
	{
		foreach (Transform child in t) Destroy(child.gameObject);
	}

	/// <summary>A widget's depth counted with its panel's (panel depth * 1000 + widget depth); the smallest of the
	/// child widgets when the object has none itself; int.MaxValue when there is no widget at all.</summary>
	public static int CalculateRaycastDepth(GameObject go)
	{
		var w = go.GetComponent<UIWidget>();
		if (w != null) return RaycastDepth(w);
		int depth = int.MaxValue;
		foreach (var cw in go.GetComponentsInChildren<UIWidget>())
			if (cw.enabled) depth = Mathf.Min(depth, RaycastDepth(cw));
		return depth;
	}

	static int RaycastDepth(UIWidget w)
	{
		var p = w.panel;
		return p != null ? p.depth * 1000 + w.depth : w.depth;
	}

	/// <summary>A new UI root (with a panel) holding an orthographic camera with a UICamera, on that layer.</summary>
	public static UIPanel CreateUI(bool advanced3D, int layer)
	{
		var rootGo = new GameObject(advanced3D ? "UI Root (3D)" : "UI Root");
		if (layer >= 0) rootGo.layer = layer;
		var root = rootGo.AddComponent<UIRoot>();
		var panel = rootGo.AddComponent<UIPanel>();
		var camGo = AddChild(rootGo);
		camGo.name = "Camera";
		var cam = camGo.AddComponent<Camera>();
		cam.orthographic = !advanced3D;
		cam.orthographicSize = 1f;
		if (layer >= 0) cam.cullingMask = 1 << layer;
		camGo.AddComponent<UICamera>();
		root.UpdateScale();
		return panel;
	}
}
