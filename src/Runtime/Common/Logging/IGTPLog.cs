using System;

namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// Formats a log line, as string.Format does.
    /// </summary>
    public delegate void FormatMessageHandler(string format, params object[] args);

    public interface IGTPLog
    {
        void WriteTraceLog(LogLevel level, string message);

        void WriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback);

        /// <summary>
        /// Writes the start of a timed step and gives the ticket that EndWriteTraceLog takes.
        /// </summary>
        long BeginWriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback);

        void EndWriteTraceLog(long ticket, LogLevel level, Action<FormatMessageHandler> formatMessageCallback);

        void WriteExceptionLog(Exception exception);

        void WriteExceptionLog(Exception exception, Action<FormatMessageHandler> formatMessageCallback);
    }
}
