// Stand-in for the engine's Time (UnityEngine): the frame clock EngineHost advances (real clock, or fixed steps
// of EngineHost.StepSeconds; with steps, realtimeSinceStartup follows the stepped clock too).
using System.Diagnostics;

namespace UnityEngine
{
    public static partial class Time
    {
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static double stepped;
        internal static bool inFixed;
        static float dt, unscaledDt, fixedDt = 0.02f;

        public static float time { get; internal set; }
        public static double timeAsDouble => time;
        public static float deltaTime
        {
            get => inFixed ? fixedDt : dt;
            internal set => dt = value;
        }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime
        {
            get => inFixed ? fixedDt : unscaledDt;
            internal set => unscaledDt = value;
        }
        public static float smoothDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime
        {
            get => fixedDt;
            set => fixedDt = value > 0f ? value : 0.0001f;
        }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float timeSinceLevelLoad => time - levelLoadTime;
        internal static float levelLoadTime;

        public static double realtimeSinceStartupAsDouble =>
            EngineHost.StepSeconds >= 0f ? stepped : clock.Elapsed.TotalSeconds;

        public static float realtimeSinceStartup => (float)realtimeSinceStartupAsDouble;

        internal static void ResetClock()
        {
            clock.Restart();
            stepped = 0;
            time = unscaledTime = fixedTime = levelLoadTime = 0f;
            dt = unscaledDt = smoothDeltaTime = 0f;
            fixedDt = 0.02f;
            timeScale = 1f;
            frameCount = 0;
            inFixed = false;
        }
    }
}
