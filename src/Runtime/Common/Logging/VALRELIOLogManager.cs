/*
 * Provides loggers that write one timestamped line per entry to standard error. Each GetLogger
 * call builds a new ConsoleLog named after the type's short name. Every overload routes through
 * the string overload, which applies a level filter read once from the environment.
 */
using System;
using System.Diagnostics;

namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// Hands out loggers that write to standard error. Detail, Debug and Normal lines are written only
    /// when the environment variable VALRELIO_LOG_ALL is set.
    /// </summary>
    public static class VALRELIOLogManager
    {
        /// <summary>
        /// Read once when the class initializes; setting the variable later in the process has no
        /// effect.
        /// </summary>
        private static readonly bool _writeAll = Environment.GetEnvironmentVariable("VALRELIO_LOG_ALL") != null;

        public static IGTPLog GetLogger<T>()
        {
            return GetLogger(typeof(T));
        }

        public static IGTPLog GetLogger(Type type)
        {
            return new ConsoleLog(type.Name);
        }

        private class ConsoleLog : IGTPLog
        {
            private readonly string _name;

            public ConsoleLog(string name)
            {
                _name = name;
            }

            public void WriteTraceLog(LogLevel level, string message)
            {
                // Basic, Info, Warn and Error always pass; Detail, Debug and Normal pass only when
                // the variable is set.
                if (_writeAll || (level != LogLevel.Detail && level != LogLevel.Debug && level != LogLevel.Normal))
                {
                    Console.Error.WriteLine("{0:HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, _name, message);
                }
            }

            public void WriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback)
            {
                // The callback gets a handler that formats and writes, so a callback that never
                // calls it writes nothing.
                formatMessageCallback((format, args) => WriteTraceLog(level, string.Format(format, args)));
            }

            public long BeginWriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback)
            {
                WriteTraceLog(level, formatMessageCallback);
                // The ticket is a Stopwatch timestamp, taken after the start line is written.
                return Stopwatch.GetTimestamp();
            }

            public void EndWriteTraceLog(long ticket, LogLevel level, Action<FormatMessageHandler> formatMessageCallback)
            {
                // Converts ticks to milliseconds, multiplying before dividing to keep precision.
                // Example: with a frequency of 10,000,000, 25,000,000 elapsed ticks give
                // 25,000,000 × 1000 / 10,000,000 = 2500 ms.
                long elapsed = (Stopwatch.GetTimestamp() - ticket) * 1000 / Stopwatch.Frequency;
                formatMessageCallback((format, args) => WriteTraceLog(level, string.Format(format, args) + " (" + elapsed + " ms)"));
            }

            public void WriteExceptionLog(Exception exception)
            {
                WriteTraceLog(LogLevel.Error, exception.ToString());
            }

            public void WriteExceptionLog(Exception exception, Action<FormatMessageHandler> formatMessageCallback)
            {
                formatMessageCallback((format, args) => WriteTraceLog(LogLevel.Error, string.Format(format, args) + Environment.NewLine + exception));
            }
        }
    }
}
