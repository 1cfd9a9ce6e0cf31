/*
 * Shared core of the loggers. Log drops blank messages and levels below MinLogLevel and passes the
 * rest to the subclass's LogCore; the level helpers and the exception overload all go through Log.
 * Writers are kept one per level in _writers and are created on demand by CreateWriter through
 * EnsureWriter. DisposeCore disposes each writer and drops the dictionary.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Contracts.Log;
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Extensions;
using System;
using System.Collections.Generic;
using System.Text;

namespace IxdaLia.Pure.Utils.Logs
{
    public abstract class LoggerBase : DisposableBase, ILogger
    {
        protected readonly string _logName;
        protected Encoding? _encoding;

        /// <summary>
        /// Holds one writer per level. Null values are allowed and are skipped on dispose. The
        /// field is set to null once the logger is disposed.
        /// </summary>
        protected Dictionary<EnumLogLevel, IFlushWriter?>? _writers = new Dictionary<EnumLogLevel, IFlushWriter?>();

        /// <summary>
        /// 核心写方法
        /// </summary>
        protected abstract ILogger LogCore(string message, EnumLogLevel level = EnumLogLevel.Info);

        /// <summary>
        /// 创建写入器（子类必须实现）
        /// </summary>
        protected abstract IFlushWriter CreateWriter(LogEntry entry);

        public EnumLogLevel MinLogLevel { get; set; }
        protected LoggerBase(string logName, Encoding? encoding = null)
        {
            _logName = AppUtils.AssertArgumentNotNull(logName, nameof(logName));
            _encoding = encoding ?? Encoding.UTF8;
            MinLogLevel = EnumLogLevel.Debug;
        }

        public ILogger Log(string message, EnumLogLevel level = EnumLogLevel.Info)
        {
            // Levels compare by their byte values: an entry passes only when its level's value is
            // at least MinLogLevel's value.
            if (StringExtensions.IsNullOrBlank(message) || (byte)level < (byte)MinLogLevel)
            {
                return this;
            }
            return LogCore(message, level);
        }

        public ILogger Info(string message) => Log(message, EnumLogLevel.Info);
        public ILogger Warning(string message) => Log(message, EnumLogLevel.Warning);
        public ILogger Debug(string message) => Log(message, EnumLogLevel.Debug);
        public ILogger Error(string message) => Log(message, EnumLogLevel.Error);
        /// <summary>
        /// The message, if not blank, comes first, then the exception type name and
        /// exception.ToString(). All of it is logged as one Error entry, which MinLogLevel can
        /// still filter out.
        /// </summary>
        public virtual ILogger Error(Exception exception, string? message = null)
        {
            StringBuilder builder = new StringBuilder(512);
            if (!StringExtensions.IsNullOrBlank(message)) builder.Append(message).AppendLine();
            builder.Append("Exception: ").Append(exception.GetType().Name).AppendLine()
                   .Append(exception.ToString());
            Error(builder.ToString());
            return this;
        }

        /// <summary>
        /// Both the buffered and the immediate paths write exactly the text returned here, so
        /// overriding it changes every line written.
        /// </summary>
        protected virtual string FormatEntry(LogEntry entry) => entry.ToString();

        /// <summary>
        /// The first entry of a level decides the file its writer opens. Later entries of that
        /// level reuse the same writer. Callers hold their write lock, as the dictionary is not
        /// thread-safe.
        /// </summary>
        protected virtual IFlushWriter EnsureWriter(LogEntry entry)
        {
            // A missing level gets a writer from the subclass's CreateWriter. File writers take
            // their folder from the date of this first entry.
            if (!_writers!.TryGetValue(entry.Level, out var writer))
            {
                writer = CreateWriter(entry);
                _writers[entry.Level] = writer;
            }
            return writer!;
        }

        protected override void DisposeCore()
        {
            // Disposes the writers before clearing the dictionary. BufferLoggerBase stops and
            // waits for its writer thread before it calls this method.
            foreach (var writer in _writers!.Values)
            {
                writer?.Dispose();
            }
            _writers!.Clear();
            _writers = null;
            _encoding = null;

            base.DisposeCore();
        }
    }
}
