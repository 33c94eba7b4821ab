// Stand-in for the HUD Text add-on of NGUI: HUDRoot (marks the object HUD texts go under), HUDText (floating
// texts: each Add shows a label child that stays for stayDuration, then fades out and goes) and UIFollowTarget
// (keeps a UI object over a 3D target through the game and UI cameras).
using System.Collections.Generic;
using UnityEngine;

public class HUDRoot : MonoBehaviour
{
	public static GameObject go;

	void Awake() { go = gameObject; }
	void OnDestroy() { if (go == gameObject) go = null; }
}

public class HUDText : MonoBehaviour
{
	class Entry
	{
		public UILabel label;
		public float time;
		public float stay;
	}

	public UIFont bitmapFont;
	public Font trueTypeFont;
	public int fontSize = 20;
	public FontStyle fontStyle = FontStyle.Normal;
	public bool applyGradient = false;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
	public UILabel.Effect effect = UILabel.Effect.None;
	public Color effectColor = Color.black;
	public bool scattered = false;
	public float fadeDuration = 0.5f;

	readonly List<Entry> mList = new List<Entry>();

	public bool isVisible { get { return mList.Count != 0; } }

	/// <summary>Shows the value as a new floating text of that colour, kept for stayDuration before it fades.</summary>
	public void Add(object obj, Color c, float stayDuration)
	{
		if (!enabled || obj == null) return;
		var label = NGUITools.AddChild<UILabel>(gameObject);
		label.trueTypeFont = trueTypeFont;
		label.bitmapFont = bitmapFont;
		label.fontSize = fontSize;
		label.fontStyle = fontStyle;
		label.effectStyle = effect;
		label.effectColor = effectColor;
		label.applyGradient = applyGradient;
		label.gradientTop = gradientTop;
		label.gradientBottom = gradientBottom;
		label.overflowMethod = UILabel.Overflow.ResizeFreely;
		label.color = c;
		label.text = obj is float || obj is double ? System.Convert.ToDouble(obj).ToString("0") : obj.ToString();
		if (scattered) label.cachedTransform.localPosition = new Vector3(Random.Range(-50f, 50f), Random.Range(-20f, 20f), 0f);
		mList.Add(new Entry { label = label, time = Time.time, stay = stayDuration });
	}

	void Update()
	{
		float now = Time.time;
		for (int i = mList.Count; i-- > 0; )
		{
			var e = mList[i];
			float age = now - e.time - e.stay;
			if (e.label == null) { mList.RemoveAt(i); continue; }
			if (age <= 0f) continue;
			e.label.alpha = fadeDuration > 0f ? Mathf.Clamp01(1f - age / fadeDuration) : 0f;
			if (age >= fadeDuration)
			{
				NGUITools.Destroy(e.label.gameObject);
				mList.RemoveAt(i);
			}
		}
	}

	void OnDisable()
	{
		foreach (var e in mList) if (e.label != null) NGUITools.Destroy(e.label.gameObject);
		mList.Clear();
	}
}

public class UIFollowTarget : MonoBehaviour
{
	public Transform target;
	public Camera gameCamera;
	public Camera uiCamera;
	public bool disableIfInvisible = true;

	void Start()
	{
		if (target == null) return;
		if (gameCamera == null) gameCamera = Camera.main;
		if (uiCamera == null && UICamera.list.size > 0) uiCamera = UICamera.list[0].cachedCamera;
	}

	/// <summary>Puts the object where the target shows on screen, in the UI camera's world.</summary>
	void LateUpdate()
	{
		if (target == null) return;
		if (gameCamera == null || uiCamera == null) Start();
		if (gameCamera == null || uiCamera == null) return;
		var vp = gameCamera.WorldToViewportPoint(target.position);
		bool visible = vp.z > 0f && vp.x > 0f && vp.x < 1f && vp.y > 0f && vp.y < 1f;
		if (disableIfInvisible)
			foreach (Transform child in transform) child.gameObject.SetActive(visible);
		if (!visible) return;
		var pos = uiCamera.ViewportToWorldPoint(vp);
		pos.z = transform.position.z;
		transform.position = pos;
	}
}
