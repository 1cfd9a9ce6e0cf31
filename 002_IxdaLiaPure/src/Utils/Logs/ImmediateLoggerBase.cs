using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Contracts.Log;
using System.Text;

namespace IxdaLia.Pure.Utils.Logs
{
    public abstract class ImmediateLoggerBase : LoggerBase, IImmediateLogger
    {
        public ImmediateLoggerBase(string logName, Encoding? encoding = null) : base(logName, encoding)
        {
        }

        protected override ILogger LogCore(string message, EnumLogLevel level = EnumLogLevel.Info)
        {
            var entry = new LogEntry(level, message);
            var writer = EnsureWriter(entry);
            // The lock keeps concurrent writes to one level from interleaving. Flushing inside it
            // pushes each entry out before Log returns.
            lock (writer)
            {
                writer.Write(FormatEntry(entry));
                writer.Flush();
            }
            return this;
        }
    }
}
