/*
 * Writes each log entry at once to one file per level under baseDir/logName/yyyyMMdd. EnsureWriter
 * closes all open writers when an entry's date differs from the last date seen, then defers to the
 * base class, which reuses or creates the writer for the level through CreateWriter.
 * ImmediateLoggerBase runs this inside its lock, which serializes the date switch and the write
 * that follows.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Contracts.Log;
using System;
using System.IO;
using System.Text;

namespace IxdaLia.Pure.Utils.Logs
{
    public interface IFileImmediateLogger : IFileLogger { }

    /// <summary>
    /// 文件立即记录器.
    /// </summary>
    public class FileImmediateLogger : ImmediateLoggerBase, IFileImmediateLogger
    {
        private readonly string _baseDir;
        private DateTime _currentDate;

        /// <summary>
        /// 创建文件日志记录器.
        /// </summary>
        /// <param name="logName">日志记录器名称.</param>
        /// <param name="baseDir">日志保存目录.</param>
        /// <param name="encoding">编码格式.</param>
        public FileImmediateLogger(string logName, string? baseDir = null, Encoding? encoding = null)
            : base(logName, encoding)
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
            // When an entry's date differs from the current one, every writer is disposed and
            // forgotten. Each level then reopens its writer in the new date's folder on its next
            // entry.
            if (entryDate != _currentDate)
            {
                foreach(var entryWriter in _writers.Values)
                {
                    entryWriter?.Dispose();
                }

                _writers.Clear();
                _currentDate= entryDate;
            }
            return base.EnsureWriter(entry);
        }

        /// <summary>
        /// 获取当前日期的文件路径
        /// </summary>
        public virtual string GetFilePath(EnumLogLevel level)
        {
            // Built from DateTime.Today, so it names today's file even while a writer is still
            // open on an earlier date's file.
            var dateDir = Path.Combine(_baseDir, _logName, DateTime.Today.ToString("yyyyMMdd")
            );
            return Path.Combine(dateDir, $"{_logName}_{level}.log");
        }
    }
}
