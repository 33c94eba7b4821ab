/*
 * Lazily creates one hidden object that persists across scenes on the first read of current; its
 * Update counts frames and turns each checkTime window into a whole frames-per-second figure.
 */
using UnityEngine;

public class FPSCheck : MonoBehaviour
{
	public static float checkTime = 1.0f;

	private int _current;
	public static int current
	{
		get { return instance._current; }
	}

	static FPSCheck _instance;
	private static FPSCheck instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("FPSCheck");
				DontDestroyOnLoad(go);
				go.hideFlags = HideFlags.HideInHierarchy;

				_instance = go.AddComponent<FPSCheck>();
			}
			return _instance;
		}
	}

	private float _currentTime;
	private int _count;

	public void Update()
	{
		if (_instance == this)
		{
			if (FPSCheck.checkTime <= _currentTime)
			{
				// Only checkTime is subtracted, so time past the window carries into the next one;
				// with checkTime 1.0 and 58 frames counted, current becomes 58.
				_currentTime -= FPSCheck.checkTime;
				_current = Mathf.RoundToInt(_count / FPSCheck.checkTime);
				_count = 0;
			}

			_currentTime += Mathf.Min(Time.maximumDeltaTime, Time.unscaledDeltaTime);
			++_count;
		}
	}
}
