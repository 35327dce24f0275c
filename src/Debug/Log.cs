using System;

namespace Shared.Debug
{
    /// <summary>
    /// The process-wide logger. A message is written to standard error when its level is at or
    /// above Level; the UI can change Level at run time.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Held around each write so that lines from threads logging at once do not interleave on
        /// standard error.
        /// </summary>
        private static readonly object WriteLock = new object();

        public static LogLevel Level { get; set; } = LogLevel.Info;

        public static bool IsDumpEnabled => IsEnabled(LogLevel.Dump);
        public static bool IsTraceEnabled => IsEnabled(LogLevel.Trace);
        public static bool IsDebugEnabled => IsEnabled(LogLevel.Debug);

        public static void Dump(string message) => Write(LogLevel.Dump, message);
        public static void Trace(string message) => Write(LogLevel.Trace, message);
        public static void Debug(string message) => Write(LogLevel.Debug, message);
        public static void Info(string message) => Write(LogLevel.Info, message);
        public static void Warn(string message) => Write(LogLevel.Warn, message);
        public static void Error(string message) => Write(LogLevel.Error, message);
        public static void Fatal(string message) => Write(LogLevel.Fatal, message);

        /// <summary>
        /// A level is on when it sorts at or above Level in the enum, so a change to Level takes
        /// effect on the next call and in the Is...Enabled properties.
        /// </summary>
        private static bool IsEnabled(LogLevel level) => level >= Level;

        private static void Write(LogLevel level, string message)
        {
            if (!IsEnabled(level))
            {
                return;
            }

            lock (WriteLock)
            {
                // Local time to the millisecond, with no zone offset in the text.
                Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
            }
        }
    }
}
