// Stand-in for UnityEngine.Debug / ILogger (Unity engine): logs print to standard output and raise Application.logMessageReceived; drawing does nothing.
using System;

namespace UnityEngine
{
    public interface ILogger
    {
        void Log(object message);
    }

    public class Debug
    {
        sealed class UnityLogger : ILogger { public void Log(object message) => Debug.Log(message); }

        public static ILogger unityLogger { get; } = new UnityLogger();

        public static void Log(object message) => Write(message, LogType.Log, "");
        public static void LogWarning(object message) => Write(message, LogType.Warning, "Warning: ");
        public static void LogError(object message) => Write(message, LogType.Error, "Error: ");
        public static void LogException(Exception exception) => Write(exception, LogType.Exception, "Exception: ");

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }

        /// <summary>
        /// Unlike Unity, listeners always get an empty stack trace, and an exception arrives as its
        /// whole ToString text.
        /// </summary>
        static void Write(object message, LogType type, string prefix)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(prefix + text);
            Application.RaiseLog(text, "", type);
        }
    }
}
