// Stand-in for UnityEngine.Application / LogType (Unity engine): paths set by the Player, a player build (not the editor); OpenURL and Quit print what they were asked.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static string s_dataPath = "", s_persistentDataPath = "", s_streamingAssetsPath = "";
        internal static bool s_quitRequested;

        public static string dataPath => s_dataPath;
        public static string persistentDataPath => s_persistentDataPath;
        public static string streamingAssetsPath => s_streamingAssetsPath;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Always English here, unlike Unity, which reports the operating system's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        public static void OpenURL(string url) => Console.WriteLine("Application.OpenURL: " + url);

        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            // Nothing ends here, unlike Unity; EngineRuntime.QuitRequested reads this flag.
            s_quitRequested = true;
        }
    }
}
