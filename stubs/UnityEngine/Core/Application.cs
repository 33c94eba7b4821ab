// Stand-in for UnityEngine.Application (Unity engine): the members the scripts call. Paths live under the data
// folder the player sets (EngineLoop.DataPath); Quit asks the frame loop to stop; the level calls go to SceneManager.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        public static void Quit() { Debug.Log("Application.Quit"); EngineLoop.QuitRequested = true; }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isWebPlayer { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        /// <summary>
        /// The platform is fixed as LinuxPlayer whatever system this runs on, unlike Unity, which
        /// reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Game";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static string persistentDataPath { get { return EngineLoop.DataPath; } }
        public static string temporaryCachePath { get { return Sub("Cache"); } }
        public static string dataPath { get { return Sub("Data"); } }
        public static string streamingAssetsPath { get { return Sub("StreamingAssets"); } }
        static string Sub(string name) { var p = Path.Combine(EngineLoop.DataPath, name); Directory.CreateDirectory(p); return p; }

        /// <summary>
        /// The URL is only logged; Unity opens it in the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
        public static void ExternalCall(string functionName, params object[] args) { Debug.Log("Application.ExternalCall: " + functionName); }

        public static int loadedLevel { get { return SceneManagement.SceneManager.GetActiveScene().buildIndex; } }
        public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }
        public static bool isLoadingLevel { get { return SceneManagement.SceneManager.IsLoading; } }
        public static int levelCount { get { return SceneManagement.SceneManager.sceneCountInBuildSettings; } }
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
        public static void LoadLevelAdditive(string name) { SceneManagement.SceneManager.LoadScene(name, LoadSceneMode.Additive); }
        public static void LoadLevelAdditive(int index) { SceneManagement.SceneManager.LoadScene(index, LoadSceneMode.Additive); }
        public static AsyncOperation LoadLevelAsync(string name) { return SceneManagement.SceneManager.LoadSceneAsync(name); }
        public static AsyncOperation LoadLevelAsync(int index) { return SceneManagement.SceneManager.LoadSceneAsync(index); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return SceneManagement.SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive); }
    }
}
