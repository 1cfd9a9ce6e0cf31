using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Contracts.Log;
using System.Text;

namespace IxdaLia.Pure.Utils.Logs
{
    public abstract class ImmediateLoggerBase : LoggerBase, IImmediateLogger
    {
        private readonly object _writeLock = new object();

        public ImmediateLoggerBase(string logName, Encoding? encoding = null) : base(logName, encoding)
        {
        }

        protected override ILogger LogCore(string message, EnumLogLevel level = EnumLogLevel.Info)
        {
            var entry = new LogEntry(level, message);
            // The lock covers finding or opening the level's writer (and a day change closing the
            // writers) as well as the write, so concurrent calls neither open one file twice nor
            // write to a closed writer. Flushing inside it pushes each entry out before Log returns.
            lock (_writeLock)
            {
                var writer = EnsureWriter(entry);
                writer.Write(FormatEntry(entry));
                writer.Flush();
            }
            return this;
        }
    }
}
