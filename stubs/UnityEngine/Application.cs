// Stand-in for UnityEngine.Application: the player's paths, identity and log events. The paths lie under
// PlayerLoop.dataRoot, a folder of this machine (set by the host or a test before the game starts).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian,
        Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai,
        Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.rentalia.dallenia";
        public static string productName { get; set; } = "DalleNia";
        public static string companyName { get; set; } = "RentaLia";
                public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string dataPath { get { return Folder("data"); } }
        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string temporaryCachePath { get { return Folder("cache"); } }
        public static string streamingAssetsPath { get { return Folder("streaming"); } }
        public static string lastOpenedURL { get; private set; }
        public static bool quitRequested { get; private set; }

        static string Folder(string name)
        {
            string path = Path.Combine(PlayerLoop.dataRoot, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static void OpenURL(string url) { lastOpenedURL = url; }

        public static void Quit() { Quit(0); }
        public static void Quit(int exitCode)
        {
            quitRequested = true;
            quitting?.Invoke();
        }

        internal static void Report(string message, string stackTrace, LogType type, bool echo)
        {
            logMessageReceivedThreaded?.Invoke(message, stackTrace, type);
            PlayerLoop.Post(() => logMessageReceived?.Invoke(message, stackTrace, type));
            if (echo && (type == LogType.Error || type == LogType.Exception || type == LogType.Assert))
            {
                Console.Error.WriteLine(type + ": " + message + (type == LogType.Exception ? "\n" + stackTrace : ""));
            }
        }
    }
}
