// Stand-in for Unity (UnityEngine): Debug, writing to the console, and LogType. Unity is not on these machines; see README.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Lacks Assert, so Warning, Log and Exception are 1, 2, 3, not Unity's 2, 3, 4.
    /// </summary>
    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        /// <summary>
        /// Always false; in Unity it is true in the editor and development builds.
        /// </summary>
        public static bool isDebugBuild => false;

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, Format(format, args));

        public static void LogException(Exception exception) => Write(LogType.Exception, exception, exception.StackTrace ?? "");

        private static string Format(string format, object[] args) => args == null || args.Length == 0 ? format : string.Format(format, args);

        private static void Write(LogType type, object message, string stackTrace = "")
        {
            string text = message is Exception e ? $"{e.GetType().FullName}: {e.Message}" : message?.ToString() ?? "Null";
            switch (type)
            {
                case LogType.Log:
                    Console.Out.WriteLine(text);
                    break;
                case LogType.Warning:
                    Console.Out.WriteLine("Warning: " + text);
                    break;
                default:
                    Console.Error.WriteLine(type + ": " + text);
                    if (stackTrace.Length > 0)
                    {
                        Console.Error.WriteLine(stackTrace);
                    }
                    break;
            }
            Application.RaiseLog(text, stackTrace, type);
        }
    }
}
