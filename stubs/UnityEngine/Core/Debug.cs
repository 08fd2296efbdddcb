// Stand-in for the engine's Debug and logger (UnityEngine): writes to the console and raises
// Application.logMessageReceived(Threaded) with the stack trace text.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public enum LogOption
    {
        None,
        NoStacktrace
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void Log(LogType logType, string tag, object message);
        void Log(object message);
        void Log(string tag, object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogFormat(LogType logType, string format, params object[] args);
        void LogException(Exception exception);
    }

    internal sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            Debug.Write(logType, args == null || args.Length == 0 ? format : string.Format(format, args), null);
        }

        public void LogException(Exception exception, Object context)
        {
            string stack = exception.StackTrace ?? "";
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                stack += "\nRethrow as " + inner.GetType().Name + ": " + inner.Message + "\n" + inner.StackTrace;
            }
            Debug.Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, stack);
        }
    }

    internal sealed class EngineLogger : ILogger
    {
        public EngineLogger(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
        }

        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;

        public bool IsLogTypeAllowed(LogType logType) =>
            logEnabled && (logType == LogType.Exception || filterLogType == LogType.Exception || logType <= filterLogType);

        public void Log(LogType logType, object message) => Log(logType, message, null);

        public void Log(LogType logType, object message, Object context)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, context, "{0}", Debug.Text(message));
            }
        }

        public void Log(LogType logType, string tag, object message) => Log(logType, tag + ": " + Debug.Text(message));
        public void Log(object message) => Log(LogType.Log, message);
        public void Log(string tag, object message) => Log(LogType.Log, tag, message);
        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag, message);
        public void LogError(string tag, object message) => Log(LogType.Error, tag, message);

        public void LogFormat(LogType logType, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, null, format, args);
            }
        }

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, context, format, args);
            }
        }

        public void LogException(Exception exception) => LogException(exception, null);

        public void LogException(Exception exception, Object context)
        {
            if (logEnabled)
            {
                logHandler.LogException(exception, context);
            }
        }
    }

    public static partial class Debug
    {
        static readonly object writeLock = new object();
        [ThreadStatic] static bool inHandler;

        public static ILogger unityLogger { get; } = new EngineLogger(new ConsoleLogHandler());
        public static bool isDebugBuild => false;
        public static bool developerConsoleVisible { get; set; }

        internal static string Text(object message) => message == null ? "Null" : message.ToString();

        internal static void Write(LogType type, string text, string stackTrace)
        {
            lock (writeLock)
            {
                string prefix = type == LogType.Log ? "" : "[" + type + "] ";
                if (type == LogType.Log || type == LogType.Warning)
                {
                    Console.Out.WriteLine(prefix + text);
                }
                else
                {
                    Console.Error.WriteLine(prefix + text);
                    if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
                    {
                        Console.Error.WriteLine(stackTrace);
                    }
                }
            }
            if (inHandler || !Application.HasLogListeners)
            {
                return;
            }
            inHandler = true;
            try
            {
                Application.RaiseLog(text, stackTrace ?? CallerStack(), type);
            }
            catch (Exception)
            {
            }
            finally
            {
                inHandler = false;
            }
        }

        // The caller's stack in the engine's "Type:Method () (at file:line)" form, without the logging frames.
        static string CallerStack()
        {
            var text = new System.Text.StringBuilder();
            foreach (StackFrame frame in new StackTrace(2, true).GetFrames())
            {
                System.Reflection.MethodBase method = frame.GetMethod();
                Type type = method?.DeclaringType;
                if (type == null || type == typeof(Debug) || typeof(ILogHandler).IsAssignableFrom(type))
                {
                    continue;
                }
                text.Append(type.FullName).Append(':').Append(method.Name).Append(" ()");
                if (frame.GetFileName() != null)
                {
                    text.Append(" (at ").Append(frame.GetFileName()).Append(':').Append(frame.GetFileLineNumber()).Append(')');
                }
                text.Append('\n');
            }
            return text.ToString();
        }

        public static void Log(object message) => unityLogger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => unityLogger.Log(LogType.Log, message, context);
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => unityLogger.Log(LogType.Warning, message, context);
        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => unityLogger.Log(LogType.Error, message, context);
        public static void LogAssertion(object message) => unityLogger.Log(LogType.Assert, message);
        public static void LogException(Exception exception) => unityLogger.LogException(exception);
        public static void LogException(Exception exception, Object context) => unityLogger.LogException(exception);
        public static void LogFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Log, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Log, format, args);
        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args) =>
            unityLogger.LogFormat(logType, format, args);
        public static void LogWarningFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Warning, format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Warning, format, args);
        public static void LogErrorFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Error, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Error, format, args);

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                unityLogger.Log(LogType.Assert, "Assertion failed");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                unityLogger.Log(LogType.Assert, message);
            }
        }

        public static void Assert(bool condition, object message, Object context) => Assert(condition, message);

        public static void AssertFormat(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                unityLogger.LogFormat(LogType.Assert, format, args);
            }
        }

        public static void Break()
        {
        }

        public static void ClearDeveloperConsole()
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }
    }
}
