// Stand-in for UnityEngine.Input, Screen and SystemInfo (Unity engine device side). No device is read: no key or touch
// is down and the mouse stays where it is unless something sets them through the stand-in's setters (Input.SetKey,
// SetMousePosition, SetTouches, SetAxis); Screen is 1280x720 unless set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> upFrame = new Dictionary<KeyCode, int>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] m_Touches = new Touch[0];
        static Vector3 m_MousePosition;

        // ---- stand-in setters (what a device would report); a key goes down or up in the next frame (read at its start)
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && held.Add(key)) downFrame[key] = Time.frameCount + 1;
            else if (!down && held.Remove(key)) upFrame[key] = Time.frameCount + 1;
        }
        public static void SetMousePosition(Vector3 position) { m_MousePosition = position; }
        public static void SetTouches(params Touch[] current) { m_Touches = (Touch[])(current ?? new Touch[0]).Clone(); }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        // ---- Unity's reads
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { int f; return downFrame.TryGetValue(key, out f) && f == Time.frameCount; }
        public static bool GetKeyUp(KeyCode key) { int f; return upFrame.TryGetValue(key, out f) && f == Time.frameCount; }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static float GetAxisRaw(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
        public static Vector3 mousePosition { get { return m_MousePosition; } }
        public static int touchCount { get { return m_Touches.Length; } }
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= m_Touches.Length) throw new ArgumentException("Index out of bounds.");
            return m_Touches[index];
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
        }
    }

    public static class SystemInfo
    {
        static string m_Id;
        // The device's own identifier: made once in the data folder (EngineLoop.DataPath) and read back, so each data
        // folder is one device; kept for the process, as a running device's does not change.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (m_Id == null)
                {
                    var file = System.IO.Path.Combine(EngineLoop.DataPath, "deviceUniqueIdentifier.txt");
                    if (!System.IO.File.Exists(file))
                        System.IO.File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                    m_Id = System.IO.File.ReadAllText(file);
                }
                return m_Id;
            }
        }
        public static string deviceModel { get; set; } = "PC";
    }
}
