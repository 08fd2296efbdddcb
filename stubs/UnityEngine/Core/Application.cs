// Stand-in for the engine's Application (UnityEngine): paths under the data folder EngineHost.Init was given,
// player facts (a Windows player, not the editor), quit requests and the log message events (logMessageReceived for
// the main thread's messages, logMessageReceivedThreaded for all).
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hungarian = 18
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        public static string dataPath { get; internal set; } = "Data";
        public static string streamingAssetsPath { get; internal set; } = ".";
        public static string persistentDataPath { get; internal set; } = "Persistent";
        public static string temporaryCachePath { get; internal set; } = "Temp";
        /// False as in a player; tests set it to take the code's editor-only paths (local servers).
        public static bool isEditor { get; set; }
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static string version => "1.0.0";
        public static string unityVersion => "2022.3.0f1";
        public static string productName => "VTS";
        public static string companyName => "DefaultCompany";
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    if (!handler())
                    {
                        return;
                    }
                }
            }
            EngineHost.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("[Application.OpenURL] " + url);
        }

        internal static void RaiseQuitting() => quitting?.Invoke();

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            if (System.Threading.Thread.CurrentThread == EngineHost.MainThread)
            {
                logMessageReceived?.Invoke(condition, stackTrace, type); // as in the engine: only for the main thread's messages
            }
        }

        internal static bool HasLogListeners => logMessageReceived != null || logMessageReceivedThreaded != null;

        internal static void ClearEvents()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
            quitting = null;
            wantsToQuit = null;
            runInBackground = true;
            targetFrameRate = -1;
        }
    }

}
