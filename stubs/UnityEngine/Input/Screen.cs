// Stand-in for the engine's Screen (UnityEngine): a 1920x1080 desktop window whose size and mode code may set.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public partial struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }
    }

    public static partial class Screen
    {
        private const int DisplayWidth = 1920;
        private const int DisplayHeight = 1080;

        static Screen()
        {
            EngineHost.Resetting += ResetState;
            ResetState();
        }

        public static int width { get; private set; }

        public static int height { get; private set; }

        public static bool fullScreen { get; set; }

        public static float dpi
        {
            get { return 96f; }
        }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = DisplayWidth, height = DisplayHeight, refreshRate = 60 }; }
        }

        public static ScreenOrientation orientation { get; set; }

        public static bool autorotateToPortrait { get; set; }

        public static bool autorotateToPortraitUpsideDown { get; set; }

        public static bool autorotateToLandscapeLeft { get; set; }

        public static bool autorotateToLandscapeRight { get; set; }

        public static int sleepTimeout { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        private static void ResetState()
        {
            width = DisplayWidth;
            height = DisplayHeight;
            fullScreen = false;
            orientation = ScreenOrientation.LandscapeLeft;
            autorotateToPortrait = true;
            autorotateToPortraitUpsideDown = true;
            autorotateToLandscapeLeft = true;
            autorotateToLandscapeRight = true;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }
}
