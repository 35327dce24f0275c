namespace Shared.Debug
{
    /// <summary>
    /// Log levels from the most verbose to the most severe. The numbers are handed to the native
    /// SDP proxy as its log threshold and come back from it, so they must not change.
    /// </summary>
    public enum LogLevel
    {
        Dump = 0,
        Trace = 1,
        Debug = 2,
        Info = 3,
        Warn = 4,
        Error = 5,
        Fatal = 6
    }
}
