// Stand-in for UnityEngine.Debug and LogType (Unity is not available here): log lines to the console with their level.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.WriteLog(LogType.Log, message); }
        /// <summary>
        /// Every context argument in this class is ignored here. In Unity it links the console
        /// entry to that object.
        /// </summary>
        public static void Log(object message, Object context) { Engine.WriteLog(LogType.Log, message); }
        public static void LogWarning(object message) { Engine.WriteLog(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Engine.WriteLog(LogType.Warning, message); }
        public static void LogError(object message) { Engine.WriteLog(LogType.Error, message); }
        public static void LogError(object message, Object context) { Engine.WriteLog(LogType.Error, message); }
        public static void LogException(Exception exception)
        {
            Engine.WriteLog(LogType.Exception, exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            Engine.WriteLog(LogType.Exception, exception);
        }

    }
}
