/*
 * Keeps every scene camera at a preferred aspect ratio by letterboxing or pillarboxing its
 * viewport, and one instance persists across scenes. Awake on the first instance applies frame
 * rate, quality, vsync and a resolution cap. _UpdateResolution then sets NGUI roots to fit height,
 * gives each camera cameraRect, and keeps a hidden black camera behind them to fill the bars. The
 * pass runs again after every level load and on Refresh. The static geometry properties are
 * recomputed from Screen on every read.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResolutionManager : MonoBehaviour
{
    private static ResolutionManager self = null;
    private Camera _emptyCamera;
    /// <summary>
    /// Target width-to-height ratio. fitsAspectRatio treats any screen within 0.00777 of it as
    /// matching.
    /// </summary>
    private static float _preferredAspectRatio = 1.7777f;

    public static float aspectRatio { get { return (float)Screen.width / (float)Screen.height; } }

    public static bool fitsAspectRatio { get { return Mathf.Abs(aspectRatio - _preferredAspectRatio) < 0.00777f; } }
    /// <summary>
    /// Normalized viewport that centres the preferred ratio on screen. Example for a wider screen:
    /// 2400x1080 gives ratio 2.2222 and x = (2.2222 - 1.7777) / 2.2222 * 0.5 ≈ 0.1, so the rect
    /// (0.1, 0, 0.8, 1) spans 1920x1080 pixels.
    /// </summary>
    public static Rect cameraRect
    {
        get
        {
            if (fitsAspectRatio)
            {
                return new Rect(0.0f, 0.0f, 1.0f, 1.0f);
            }

            if (aspectRatio > _preferredAspectRatio)
            {
                float x = (aspectRatio - _preferredAspectRatio) / aspectRatio * 0.5f;
                return new Rect(x, 0.0f, 1.0f - x * 2.0f, 1.0f);
            }
            else
            {
                // Example for a taller screen: 1024x768 gives ratio 1.3333 and h = (1.7777 -
                // 1.3333) / 1.7777 * 0.5 = 0.125, so the rect (0, 0.125, 1, 0.75) spans 1024x576
                // pixels.
                float h = (_preferredAspectRatio - aspectRatio) / _preferredAspectRatio * 0.5f;
                return new Rect(0.0f, h, 1.0f, 1.0f - h * 2.0f);
            }


        }
    }

    /// <summary>
    /// Pixel bounds of that viewport, derived from cameraRect on each read.
    /// </summary>
    public static float xMin { get { return Screen.width * cameraRect.xMin; } }
    public static float xMax { get { return Screen.width * cameraRect.xMax; } }
    public static float yMin { get { return Screen.height * cameraRect.yMin; } }
    public static float yMax { get { return Screen.height * cameraRect.yMax; } }
    public static float width { get { return xMax - xMin;  } }
    public static float height { get { return yMax - yMin; } }

    /// <summary>
    /// Screen size captured in Awake, before the resolution cap below is requested.
    /// </summary>
    public static float screenWidth { get; private set; }
    public static float screenHeight { get; private set; }

    void Awake()
    {
        // Only the first instance initializes and survives scene loads. Any later instance
        // destroys its own GameObject.
        if (self == null)
        {
            self = this;
            DontDestroyOnLoad(this.gameObject);
            ResolutionManager.screenWidth = Screen.width;
            ResolutionManager.screenHeight = Screen.height;

            Time.timeScale = 1;

            Application.targetFrameRate = EvriViaUserSettings.framerate;
            QualitySettings.SetQualityLevel(EvriViaUserSettings.graphicsQuality);
            // Vsync is changed only if it is already on. A target of 45 or more syncs every
            // vertical blank, and a lower target syncs every second one.
            if (QualitySettings.vSyncCount != 0)
            {
                if (EvriViaUserSettings.framerate >= 45)
                {
                    QualitySettings.vSyncCount = 1;
                }
                else
                {
                    QualitySettings.vSyncCount = 2;
                }
            }

            // Screens wider than 1280 are capped at 1280 wide in fullscreen. A non-matching ratio
            // keeps its shape through a derived height: for example, 2400x1080 gives round(1280 /
            // 2.2222) = 576.
            if(Screen.width > 1280)
            {
                float curAspectRatio = (float)Screen.width / (float)Screen.height;
                int width = 1280;
                int height = 720;
                if (Mathf.Abs(curAspectRatio - 1.77777f) > 0.00777f)
                {
                    height = Mathf.RoundToInt(width / curAspectRatio);
                }

                Screen.SetResolution(width, height, true, 30);
            }

            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            _UpdateResolution();
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Runs the pass again after each level load so that cameras in the new scene also get
    /// cameraRect. Only the surviving instance does this.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        if (self == this)
        {
            _UpdateResolution();
        }
    }

    public static void Refresh()
    {
        if (self != null)
        {
            self._UpdateResolution();
        }
    }

    private void _UpdateResolution()
    {
        _UpdateEmptyCamera(aspectRatio, fitsAspectRatio);

        _UpdateUIRoot();

        // Camera.allCameras lists enabled cameras. The filler camera is skipped so it keeps
        // covering the whole screen, bars included.
        foreach (var c in Camera.allCameras)
        {
            if (c != _emptyCamera)
            {
                c.rect = cameraRect;
            }
        }
    }

    private void _UpdateUIRoot()
    {
        List<UIRoot> list = new List<UIRoot>(GameObject.FindObjectsOfType<UIRoot>());
        for (int i = 0; i < list.Count; ++i)
        {
            UIRoot comp = list[i];
            comp.fitWidth = false;
            comp.fitHeight = true;
        }
    }

    /// <summary>
    /// The filler camera is created lazily, on the first call that sees a mismatched ratio, and
    /// later calls only turn it on or off. Depth -1000 makes it render before the other cameras,
    /// and a zero culling mask means it only clears to black.
    /// </summary>
    private void _UpdateEmptyCamera(float aspectRatio, bool fitsAspectRatio)
    {
        if (_emptyCamera == null)
        {
            if (!fitsAspectRatio)
            {
                GameObject go = new GameObject("_camera");
                go.transform.parent = transform;
                go.hideFlags = HideFlags.HideInHierarchy;

                _emptyCamera = go.AddComponent<Camera>();
                _emptyCamera.backgroundColor = Color.black;
                _emptyCamera.clearFlags = CameraClearFlags.SolidColor;
                _emptyCamera.cullingMask = 0;
                _emptyCamera.depth = -1000;
                _emptyCamera.orthographic = true;
                _emptyCamera.orthographicSize = 1.0f;
            }
        }
        else
        {
            if (fitsAspectRatio)
            {
                _emptyCamera.enabled = false;
            }
            else
            {
                _emptyCamera.enabled = true;
            }
        }
    }
}
