// Stands in for the SDK's static engine logger (LiveSyncNET.Logger, LoggerLevel): the stand-in's own
// messages go to the handler the add-in installs, filtered by Level.
using System;

namespace LiveSyncNET
{
    public enum LoggerLevel { DEBUG_VERBOSE, DEBUG_STANDARD, DEBUG_MINIMAL, INFO, WARNING, ERROR }

    public static class Logger
    {
        public static Action<string, LoggerLevel>? ConsoleHandler { get; set; }
        public static LoggerLevel Level { get; set; } = LoggerLevel.INFO;

        internal static void Log(LoggerLevel level, string message)
        {
            if (level >= Level)
                ConsoleHandler?.Invoke(message, level);
        }
    }
}
