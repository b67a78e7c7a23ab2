using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// The library's log: one line per entry, appended to PrintScanDoctor.log in the temp folder.
    /// Entry and exit lines are verbose and written only when VerboseEnabled; the marker character
    /// a caller gives ('#', '*', ...) makes its lines easy to find.
    /// </summary>
    public static class LoggerUtil
    {
        /// <summary>Marker of the entry and exit lines of the tests' own steps.</summary>
        public const char EntryExitDebugLevel = '~';

        private static readonly object lockObj = new object();

        /// <summary>Path of the log file.</summary>
        public static string LogFilePath { get; } = Path.Combine(Path.GetTempPath(), "PrintScanDoctor.log");

        /// <summary>Whether entry and exit lines are written.</summary>
        public static bool VerboseEnabled { get; set; }

        public static void LogEntry(char marker, [CallerMemberName] string methodName = "")
        {
            LogEntry("", marker, methodName);
        }

        public static void LogEntry(string message = "", [CallerMemberName] string methodName = "")
        {
            LogEntry(message, ' ', methodName);
        }

        public static void LogEntry(string message, char marker, [CallerMemberName] string methodName = "")
        {
            if (VerboseEnabled)
            {
                Write("ENTRY", marker, methodName, message);
            }
        }

        public static void LogExit(char marker, [CallerMemberName] string methodName = "")
        {
            LogExit("", marker, methodName);
        }

        public static void LogExit(string message = "", [CallerMemberName] string methodName = "")
        {
            LogExit(message, ' ', methodName);
        }

        public static void LogExit(string message, char marker, [CallerMemberName] string methodName = "")
        {
            if (VerboseEnabled)
            {
                Write("EXIT", marker, methodName, message);
            }
        }

        public static void LogInfo(string message, [CallerMemberName] string methodName = "")
        {
            Write("INFO", ' ', methodName, message);
        }

        /// <summary>Writes a message of several lines, each line as its own entry.</summary>
        public static void LogMultiLineInfo(string message, [CallerMemberName] string methodName = "")
        {
            foreach (string line in message.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                Write("INFO", ' ', methodName, line);
            }
        }

        public static void LogError(string message, [CallerMemberName] string methodName = "")
        {
            Write("ERROR", ' ', methodName, message);
        }

        /// <summary>Writes the exception, its context (AddErrorContext) and its inner exceptions.</summary>
        public static void LogException(Exception exception, string message = "", [CallerMemberName] string methodName = "")
        {
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                Write("ERROR", ' ', methodName, $"{message}{e.GetType().Name}: {e.Message} {e.Data[ErrorContextKey]}".Trim());
            }
        }

        private const string ErrorContextKey = "ErrorContext";

        /// <summary>Records where the exception was handled in its Data, logs it and returns it.</summary>
        public static Exception AddErrorContext(Exception exception, [CallerMemberName] string methodName = "",
            [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            exception.Data[ErrorContextKey] = $"[{methodName} {Path.GetFileName(filePath.Replace('\\', '/'))}:{lineNumber}]";
            LogException(exception, "", methodName);
            return exception;
        }

        private static void Write(string level, char marker, string methodName, string message)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Thread.CurrentThread.ManagedThreadId}] {level} {marker} {methodName}: {message}";
            lock (lockObj)
            {
                File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
        }
    }
}
