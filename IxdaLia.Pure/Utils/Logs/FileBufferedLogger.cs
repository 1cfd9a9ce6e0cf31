/*
 * Writes buffered log entries to one file per level under baseDir/logName/yyyyMMdd. CreateWriter
 * opens an appending FileWriter for an entry. EnsureWriter first closes every open writer when the
 * entry's date differs from the last date seen, then lets the base class reuse or create the
 * writer for that level. BufferLoggerBase calls EnsureWriter while it holds its write lock, so the
 * date switch and the shared writer dictionary are never changed by two threads at once.
 */
using System;
using System.IO;
using System.Text;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Contracts.Log;

namespace IxdaLia.Pure.Utils.Logs
{
    public interface IFileBufferLogger : IFileLogger { }

    /// <summary>
    /// 文件缓冲日志记录器.
    /// </summary>
    public class FileBufferedLogger : BufferLoggerBase, IFileBufferLogger
    {
        protected readonly string _baseDir;
        private DateTime _currentDate;

        /// <summary>
        /// 创建文件日志记录器.
        /// </summary>
        /// <param name="logName">日志记录器名称.</param>
        /// <param name="baseDir">日志保存目录.</param>
        /// <param name="maxBatchCount">最大批量写入数量.</param>
        /// <param name="encoding">编码格式.</param>
        public FileBufferedLogger(string logName, string? baseDir = null, int maxBatchCount = 1000, Encoding? encoding = null)
            : base(logName, maxBatchCount, encoding)
        {
            _currentDate = DateTime.Today;
            // When baseDir is null, logs go to a Logs folder under AppStatics.ExeDirectory.
            _baseDir = baseDir ?? Path.Combine(AppStatics.ExeDirectory, "Logs");
        }

        protected override IFlushWriter CreateWriter(LogEntry entry) =>
            new FileWriter(_logName, entry, _baseDir, true, _encoding);

        protected override IFlushWriter EnsureWriter(LogEntry entry)
        {
            var entryDate = entry.Time.Date;
            // Any change of date, forward or back, closes the writers of all levels. The next
            // entry of each level then opens a file in the folder for the new date.
            if (entryDate != _currentDate)
            {
                foreach (var entryWriter in _writers.Values)
                {
                    entryWriter?.Dispose();
                }
                _writers.Clear();
                _currentDate = entryDate;
            }
            return base.EnsureWriter(entry);
        }

        /// <summary>
        /// 获取当前日期的文件路径
        /// </summary>
        public virtual string GetFilePath(EnumLogLevel level)
        {
            // Uses DateTime.Today rather than the date of the open writers, so this path can
            // differ from the file still receiving entries queued on the previous day.
            var dateDir = Path.Combine(_baseDir, _logName, DateTime.Today.ToString("yyyyMMdd"));
            return Path.Combine(dateDir, $"{_logName}_{level}.log");
        }
    }
}
