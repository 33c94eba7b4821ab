/*
 * Drops to quality level 0 at start, then caps the frame rate at fps while lowFPS is set, or at 60
 * otherwise.
 */
using UnityEngine;

public class LowFPSTest : MonoBehaviour {
    public bool lowFPS = true;
    [Range(1f, 60f)]
    public int fps = 30;

    void Start()
    {
        QualitySettings.SetQualityLevel(0);
    }

	void Update () {
        Application.targetFrameRate = lowFPS ? fps : 60;
	}
}
