// Stand-in for the maker's logging tool (Jalmenex.Common.Tools.Logging): writes each entry as one
// line to System.Diagnostics.Trace and appends it to the log file LogFilePath.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Jalmenex.Common.Tools.Logging
{
    public static class JalmenexLogging
    {
        private static readonly object FileLock = new object();

        /// <summary>File the lines are appended to; null or empty writes to Trace only.</summary>
        public static string LogFilePath { get; set; } = Path.Combine(Path.GetTempPath(), "Jalmenex", "Jalmenex.log");

        public static void LogErrorMessage(Type type, string method, string parameter, string message, string additionalInfo = "")
        {
            Write("ERROR", type, method, parameter, message, additionalInfo, null);
        }

        public static void LogInfoMessage(Type type, string method, string parameter, string message)
        {
            Write("INFO", type, method, parameter, message, null, null);
        }

        public static void LogErrorException(Type type, string method, string parameter, Exception exception, string additionalInfo = "")
        {
            Write("ERROR", type, method, parameter, exception?.Message, additionalInfo, exception);
        }

        public static void LogErrorException(Type type, string method, string parameter, string message, Exception exception, string additionalInfo = "")
        {
            Write("ERROR", type, method, parameter, message, additionalInfo, exception);
        }

        public static void LogInfoException(Type type, string method, string parameter, Exception exception, string additionalInfo = "")
        {
            Write("INFO", type, method, parameter, exception?.Message, additionalInfo, exception);
        }

        /// <summary>Marks the start (isStarting true) or the end of a method.</summary>
        public static void LogMethodStartingFinished(Type type, string method, string parameter, bool isStarting = true)
        {
            Write("INFO", type, method, parameter, isStarting ? "Started" : "Finished", null, null);
        }

        public static void LogElapsedTime(Type type, string method, TimeSpan elapsed)
        {
            Write("INFO", type, method, null, $"Elapsed {elapsed.TotalMilliseconds.ToString("F0", CultureInfo.InvariantCulture)} ms", null, null);
        }

        private static void Write(string level, Type type, string method, string parameter, string message,
            string additionalInfo, Exception exception)
        {
            var line = $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} {level} {type?.FullName}.{method}";
            if (!string.IsNullOrEmpty(parameter))
                line += $" [{parameter}]";
            if (!string.IsNullOrEmpty(message))
                line += " " + message;
            if (!string.IsNullOrEmpty(additionalInfo))
                line += " | " + additionalInfo;
            if (exception != null)
                line += Environment.NewLine + exception;

            Trace.WriteLine(line);

            var path = LogFilePath;
            if (string.IsNullOrEmpty(path))
                return;
            lock (FileLock)
            {
                try
                {
                    var folder = Path.GetDirectoryName(Path.GetFullPath(path));
                    if (!string.IsNullOrEmpty(folder))
                        Directory.CreateDirectory(folder);
                    File.AppendAllText(path, line + Environment.NewLine);
                }
                catch (IOException ex)
                {
                    // A log file that cannot be written must not break the caller.
                    Trace.WriteLine($"Log file {path} could not be written: {ex.Message}");
                }
                catch (UnauthorizedAccessException ex)
                {
                    Trace.WriteLine($"Log file {path} could not be written: {ex.Message}");
                }
            }
        }
    }
}
