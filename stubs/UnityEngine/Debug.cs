// Stand-in for UnityEngine.Debug and its logger: messages go to Application.logMessageReceived; errors also to stderr.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public class Logger : ILogHandler
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        public ILogHandler logHandler { get; set; }

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            Application.Report(message, Environment.StackTrace, logType, logEnabled);
        }

        public void LogException(Exception exception, Object context)
        {
            Application.Report(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception, logEnabled);
        }
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { unityLogger.LogFormat(LogType.Log, null, Str(message)); }
        public static void Log(object message, Object context) { unityLogger.LogFormat(LogType.Log, context, Str(message)); }
        public static void LogFormat(string format, params object[] args) { unityLogger.LogFormat(LogType.Log, null, format, args); }
        public static void LogWarning(object message) { unityLogger.LogFormat(LogType.Warning, null, Str(message)); }
        public static void LogWarning(object message, Object context) { unityLogger.LogFormat(LogType.Warning, context, Str(message)); }
        public static void LogWarningFormat(string format, params object[] args) { unityLogger.LogFormat(LogType.Warning, null, format, args); }
        public static void LogError(object message) { unityLogger.LogFormat(LogType.Error, null, Str(message)); }
        public static void LogError(object message, Object context) { unityLogger.LogFormat(LogType.Error, context, Str(message)); }
        public static void LogErrorFormat(string format, params object[] args) { unityLogger.LogFormat(LogType.Error, null, format, args); }
        public static void LogException(Exception exception) { unityLogger.LogException(exception, null); }
        public static void LogException(Exception exception, Object context) { unityLogger.LogException(exception, context); }
        public static void Assert(bool condition) { if (!condition) unityLogger.LogFormat(LogType.Assert, null, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) unityLogger.LogFormat(LogType.Assert, null, Str(message)); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
        public static void Break() { }

        static string Str(object message) { return message == null ? "Null" : message.ToString(); }
    }
}
