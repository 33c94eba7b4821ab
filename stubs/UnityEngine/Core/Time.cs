// Stand-in for UnityEngine.Time (Unity engine): frame time kept by the frame loop (EngineLoop.Step's delta),
// scaled by timeScale and clamped by maximumDeltaTime; realtimeSinceStartup also advances with the wall clock
// inside a long frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static float _timeScale = 1f;
        static double _realBase;
        static readonly Stopwatch _frameWatch = Stopwatch.StartNew();
        internal static float fixedAccumulator;
        internal static float levelLoadTime;

        public static float time { get; private set; }
        public static float deltaTime { get; internal set; }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = value < 0f ? 0f : value; }
        }
        public static float realtimeSinceStartup { get { return (float)(_realBase + _frameWatch.Elapsed.TotalSeconds); } }

        internal static void BeginFrame(float dt)
        {
            // the real clock counts at least the simulated frame, more when the frame took longer
            _realBase += System.Math.Max(dt, _frameWatch.Elapsed.TotalSeconds);
            _frameWatch.Restart();
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = System.Math.Min(dt, maximumDeltaTime) * _timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            _timeScale = 1f; _realBase = 0; _frameWatch.Restart();
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = fixedAccumulator = levelLoadTime = 0f;
            fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f; frameCount = 0;
        }
    }
}
