// Stand-in for Unity (UnityEngine): Application (quit, paths, version, platform, log callback). Unity is not on these machines; see README.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event Action quitting;

        public static string persistentDataPath { get; set; } = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RailRoute");

        public static string version { get; set; } = "0.0.0";

        public static bool isPlaying { get; set; } = true;

        public static bool isEditor { get; set; }

        public static bool isFocused { get; set; } = true;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// This stub only writes the address to the console, whereas Unity opens it with the
        /// system's default handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("[Application.OpenURL] " + url);
        }

        public static void Quit()
        {
            PlayerLoop.QuitRequested = true;
        }

        public static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void RaiseQuitting()
        {
            isPlaying = false;
            quitting?.Invoke();
        }
    }
}
