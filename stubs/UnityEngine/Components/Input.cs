// Stand-in for UnityEngine.Input, Screen and SystemInfo (Unity engine device side). No device is read: no key or touch
// is down and the mouse stays where it is unless something sets them through the stand-in's setters (Input.SetKey,
// SetMousePosition, SetTouches, SetAxis); Screen is 1280x720 unless set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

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

        // ---- stand-in setters (what a device would report, between frames); a key goes down or up in the next frame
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
        // A stable identifier for this machine and user (hash of their names), as a device's would be.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (m_Id == null)
                    using (var sha = SHA1.Create())
                        m_Id = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName)).Select(b => b.ToString("x2")).ToArray());
                return m_Id;
            }
        }
        public static string deviceModel { get; set; } = "PC";
    }
}
