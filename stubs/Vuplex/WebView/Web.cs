// Stand-in for Vuplex 3D WebView's static Web class: keeps the global settings that are set on it.
namespace Vuplex.WebView
{
    public static partial class Web
    {
        public static string UserAgent { get; private set; }
        public static int TargetFrameRate { get; private set; } = 30;
        public static int ClearAllDataCount { get; private set; }

        public static void SetUserAgent(string userAgent)
        {
            UserAgent = userAgent;
        }

        public static void ClearAllData()
        {
            ClearAllDataCount++;
        }

        public static void SetTargetFrameRate(int frameRate)
        {
            TargetFrameRate = frameRate;
        }
    }
}
