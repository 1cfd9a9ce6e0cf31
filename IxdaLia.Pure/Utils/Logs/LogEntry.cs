/*
 * An immutable log record stamped with the local time when it is created. ToString gives the time
 * as yyyy-MM-dd HH:mm:ss.fff, then the level and the message, and ends the line with a newline.
 */
using IxdaLia.Pure.Contracts.Log;
using System;

namespace IxdaLia.Pure.Utils.Logs
{
    public readonly struct LogEntry
    {
        public LogEntry(EnumLogLevel level, string message)
        {
            Level = level;
            // A null message throws ArgumentNullException. Blank messages are filtered earlier, in
            // LoggerBase.Log.
            Message = message ?? throw new ArgumentNullException(nameof(message));
            // Local time, so file folders and day changes follow the machine's clock and time
            // zone.
            Time = DateTime.Now;
        }

        public DateTime Time { get; }
        public EnumLogLevel Level { get; }
        public string Message { get; }

        public override string ToString() => $"{Time:yyyy-MM-dd HH:mm:ss.fff} {Level} {Message}{Environment.NewLine}";
    }
}
