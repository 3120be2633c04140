/*
 * A logging contract. Initialize takes the config manager. Messages are then written at info,
 * debug, warn and error level, optionally tagged with method and class names, and Enter and Exit
 * mark a method's bounds.
 */
using System;
using CydaRel.Tracker.Core.Common.ConfigManager;

namespace CydaRel.Tracker.Core.Common
{
    public interface ILoggingManager
    {
        void Initialize(IConfigManager configManager);
        void Enter(string methodName = null, string className = null);
        void Exit(string methodName = null, string className = null);
        void Info(string message, string methodName = null, string className = null);
        void Debug(string message);
        void Warn(string message);
        void Error(string message, Exception exception = null);
        void Error(string message, string methodName, string className);
        void Error(Exception exception, string methodName = null, string className = null);
        void FlushLog();

        /// <summary>The file the log is written to.</summary>
        string LogFilePath { get; }
    }
}
