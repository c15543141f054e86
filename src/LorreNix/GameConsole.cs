/*
 * Writes messages to Unity's console at info, warning or error level. Each message is a title,
 * plus details on a second line when there are any. Passing Verbose as false makes any method
 * write nothing. LogException reports an exception at error level as its type name and message.
 */
using System;

namespace LorreNix
{
    /// <summary>
    /// The project's console: a title and its details, written through the engine's Debug when
    /// verbose.
    /// </summary>
    public static class GameConsole
    {
        public static void Log(string title, string details = "", bool Verbose = true)
        {
            if (Verbose)
                UnityEngine.Debug.Log(Format(title, details));
        }

        public static void LogWarning(string title, string details = "", bool Verbose = true)
        {
            if (Verbose)
                UnityEngine.Debug.LogWarning(Format(title, details));
        }

        public static void LogError(string title, string details = "", bool Verbose = true)
        {
            if (Verbose)
                UnityEngine.Debug.LogError(Format(title, details));
        }

        public static void LogException(string title, Exception exception, bool Verbose = true)
        {
            // With a null exception both parts come out null, so the details read ": " and still
            // follow the title.
            if (Verbose)
                UnityEngine.Debug.LogError(Format(title, exception?.GetType().Name + ": " + exception?.Message));
        }

        private static string Format(string title, string details)
        {
            // Null or empty details leave the title alone: ("Saved", "") gives "Saved", with no
            // trailing newline.
            return string.IsNullOrEmpty(details) ? title : title + "\n" + details;
        }
    }
}
