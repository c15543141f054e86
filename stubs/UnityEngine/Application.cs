// Stand-in for the Unity engine's Application, Screen and Debug: paths from the running program,
// quitting through the player loop (OnApplicationQuit may call CancelQuit), logs on the console.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        static readonly string exe = Assembly.GetEntryAssembly()?.Location ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Player");
        static string dataPath_;

        public static bool isPlaying => true;
        // <folder of the program>/<program name>_Data; settable by the host.
        public static string dataPath
        {
            get => dataPath_ ?? Path.Combine(Path.GetDirectoryName(exe), Path.GetFileNameWithoutExtension(exe) + "_Data").Replace('\\', '/');
            set => dataPath_ = value;
        }
        public static string productName { get; } = Path.GetFileNameWithoutExtension(exe);
        public static SystemLanguage systemLanguage { get; } = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? SystemLanguage.French : SystemLanguage.Unknown;

        public static void Quit() => EngineHost.Quit();
        public static void CancelQuit() => EngineHost.CancelQuit();
    }

    public enum SystemLanguage { French, Unknown }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    // Console's writers are synchronised, so scripts' own threads may log too.
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }
}
