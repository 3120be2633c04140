/*
 * Writes level-tagged, timestamped lines to one file stream shared by all instances. Each public
 * method joins its parts with Join and hands a level and a message to Write, which appends under
 * the static lock. Initialize must run first: until the writer exists, Write drops its lines
 * silently.
 */
using System;
using System.IO;
using System.Threading;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;

namespace CydaRel.Tracker.Windows.Common
{
    /// <summary>
    /// Writes the log to %localappdata%&lt;CydaRelDBPathNew&gt;\&lt;module&gt;\Logs\Tracker.log. Lines
    /// are written under one lock, so every thread may log; FlushLog puts them on disk. The file
    /// is opened once per process, so every instance writes through the same stream.
    /// </summary>
    public class WindowsLoggingManager : ILoggingManager
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Shared by every instance and null until the first Initialize call opens it.
        /// </summary>
        private static StreamWriter _writer;

        public string LogFilePath { get; private set; }

        public void Initialize(IConfigManager configManager)
        {
            // The configured path is appended to the LocalApplicationData folder by plain
            // concatenation, not Path.Combine, so it must begin with a separator; for example,
            // "\Data" gives "...\Local\Data\<module>\Logs".
            var logFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + configManager.CydaRelDBPathNew,
                configManager.ProductModuleName,
                "Logs");
            Directory.CreateDirectory(logFolder);
            // LogFilePath is set on every call, but only the first call opens the writer, so later
            // calls keep writing to the first file.
            LogFilePath = Path.Combine(logFolder, "Tracker.log");

            lock (_lock)
            {
                // FileMode.Append adds to an existing log, and FileShare.ReadWrite lets other
                // processes open the file while it is held.
                _writer ??= new StreamWriter(new FileStream(LogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            }
        }

        public void Enter(string methodName = null, string className = null)
        {
            Write("ENTER", Join(className, methodName));
        }

        public void Exit(string methodName = null, string className = null)
        {
            Write("EXIT", Join(className, methodName));
        }

        public void Info(string message, string methodName = null, string className = null)
        {
            // Example: class "App", method "Start" and message "ready" give "App Start ready";
            // with no class or method only the message is written.
            Write("INFO", Join(Join(className, methodName), message));
        }

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Warn(string message)
        {
            Write("WARN", message);
        }

        public void Error(string message, Exception exception = null)
        {
            Write("ERROR", Join(message, exception?.ToString()));
        }

        public void Error(string message, string methodName, string className)
        {
            Write("ERROR", Join(Join(className, methodName), message));
        }

        public void Error(Exception exception, string methodName = null, string className = null)
        {
            Write("ERROR", Join(Join(className, methodName), exception?.ToString()));
        }

        public void FlushLog()
        {
            lock (_lock)
            {
                _writer?.Flush();
            }
        }

        private void Write(string level, string message)
        {
            // Formatted outside the lock so the lock covers only the write; the time is local,
            // with milliseconds, and the number is the managed thread id.
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{Thread.CurrentThread.ManagedThreadId}] {message}";
            lock (_lock)
            {
                _writer?.WriteLine(line);
            }
        }

        private static string Join(string first, string second)
        {
            // Null or empty parts are dropped; if both are empty the result is the second part,
            // and the line then ends after the thread id.
            if (string.IsNullOrEmpty(first))
            {
                return second;
            }

            return string.IsNullOrEmpty(second) ? first : first + " " + second;
        }
    }
}
