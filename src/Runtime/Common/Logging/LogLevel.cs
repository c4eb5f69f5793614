/*
 * Lists the log levels, valued from zero (Basic) to six (Error).
 */
namespace VALRELIO.Runtime.Common.Logging
{
    public enum LogLevel
    {
        Basic,
        Normal,
        Info,
        Detail,
        Debug,
        Warn,
        Error
    }
}
