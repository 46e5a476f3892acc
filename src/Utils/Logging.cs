/*
 * Builds a log line from the caller's file name, line number and member name, which the compiler
 * supplies through the caller attributes. Each line goes to the console, the local log service and
 * AppCenterLogging. LogEvent appends an optional message. LogException appends the exception
 * message and stack trace, and passes the exception object itself to the crash logger.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Syrovex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Syrovex.Utils
{
    public static class Logging
    {
        /// <summary>
        /// Emits a debug message to Logcat.
        /// </summary>
        /// <param name="eventMessage">The event or call being logged.</param>
        public static void LogEvent(string eventMessage = "", [CallerFilePath] string callerFilePath = "Unknown", [CallerMemberName] string callerMethodName = "Unknown",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            var message = GeneratePrefix(callerFilePath, callerMethodName, callerLineNumber) +
                (string.IsNullOrEmpty(eventMessage) ? string.Empty : ": " + eventMessage);
           
            System.Console.WriteLine(message);
            LocalPropertiesStorage.WriteInLocalLog(message);
            AppCenterLogging.LogEvent(message);
        }

        /// <summary>
        /// Emits an error message to Logcat.
        /// </summary>
        /// <param name="ex">The exception.</param>
        public static void LogException(this Exception ex, [CallerFilePath] string callerFilePath = "Unknown", [CallerMemberName] string callerMethodName = "Unknown",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            var message = GeneratePrefix(callerFilePath, callerMethodName, callerLineNumber) + ": " +
                ex.Message + " - " + ex.StackTrace;

            System.Console.WriteLine(message);
            LocalPropertiesStorage.WriteInLocalLog(message);
            AppCenterLogging.LogCrash(ex);
        }

        /// <summary>
        /// Backslashes are turned into slashes before the file name is taken, because on
        /// non-Windows platforms Path treats only '/' as a separator. A path such as
        /// "C:\src\Utils\Foo.cs" becomes "C:/src/Utils/Foo.cs", which yields "Foo".
        /// </summary>
        private static string GeneratePrefix(string callerFilePath, string callerMethodName, int callerLineNumber)
        {
            // Extract the filename from the provided file path
            string fileName = Path.GetFileNameWithoutExtension(callerFilePath.Replace("\\", "/"));
            return $"{fileName}({callerLineNumber}) -> {callerMethodName}";
        }
    }
}
