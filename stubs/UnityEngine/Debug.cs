// Stand-in for the Unity engine: Debug writes "[Log]", "[Warning]", "[Error]" or "[Exception]"
// lines to standard output and raises Application's log events, as Unity's console does. Not
// Unity's code.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Debug
    {
        /// <summary>The stand-in runs as a development build.</summary>
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context object is ignored in this stub, unlike Unity, which ties the log entry to
        /// that object so the editor can highlight it.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }

        public static void LogException(Exception exception)
        {
            Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        static void Write(LogType type, object message)
        {
            Emit(type, message == null ? "Null" : message.ToString(), new StackTrace(2, false).ToString());
        }

        static void Emit(LogType type, string condition, string stackTrace)
        {
            Console.WriteLine("[" + type + "] " + condition);
            Application.RaiseLog(condition, stackTrace, type);
        }
    }
}
