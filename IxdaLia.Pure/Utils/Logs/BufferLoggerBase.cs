using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Contracts.Log;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IxdaLia.Pure.Utils.Logs
{
    /// <summary>
    /// Callers only enqueue. A single background task writes the entries in batches.
    /// </summary>
    public abstract class BufferLoggerBase : LoggerBase, IBufferLogger
    {
        private ConcurrentQueue<LogEntry>? _logQueue;
        private AutoResetEvent? _writeEvent;
        private volatile bool _isRunning;
        private Task? _writeTask;
        private readonly object _writeLock = new object();

        public int MaxBatchCount { get; }

        public BufferLoggerBase(string logName, int maxBatchCount = 1000, Encoding? encoding = null)
                    : base(logName, encoding)
        {
            _logQueue = new ConcurrentQueue<LogEntry>();
            _writeEvent = new AutoResetEvent(false);
            _isRunning = true;
            MaxBatchCount = maxBatchCount;
            _writeTask = Task.Run(WriterLoop);
        }

        protected override ILogger LogCore(string message, EnumLogLevel level = EnumLogLevel.Info)
        {
            // Once disposal has begun, new messages are dropped silently.
            if (!_isRunning)
            {
                return this;
            }

            _logQueue?.Enqueue(new LogEntry(level, message));
            return this;
        }

        /// <summary>
        /// Writes every queued entry before it returns.
        /// </summary>
        public void Flush()
        {
            var batch = new List<LogEntry>();
            while (WriteBatch(batch)) { }
        }

        protected override void DisposeCore()
        {
            // Order matters: stop accepting, write what is queued, wake the loop so it ends, wait
            // for it to end before the queue and the writers it uses go away.
            _isRunning = false;
            Flush();
            _writeEvent!.Set();
            try
            {
                _writeTask!.Wait();
            }
            finally
            {
                _logQueue = null;
                _writeEvent.Dispose();
                _writeEvent = null;

                try
                {
                    // Task.Dispose throws for a task that has not completed.
                    _writeTask!.Dispose();
                }
                catch { }
                _writeTask = null;

                base.DisposeCore();
            }
        }

        /// <summary>
        /// 写线程
        /// </summary>
        /// <exception cref="ObjectDisposedException"></exception>
        private void WriterLoop()
        {
            var batch = new List<LogEntry>();
            // The loop keeps running after _isRunning turns false until the queue is empty, so
            // entries queued before disposal still get written.
            while (_isRunning || !_logQueue!.IsEmpty)
            {
                _writeEvent!.WaitOne(CalculateWaitTime());
                WriteBatch(batch);
            }
        }

        /// <summary>
        /// Takes and writes one batch. The lock keeps Flush and the writer thread from using the
        /// writers at once.
        /// </summary>
        /// <returns>whether any entry was written</returns>
        private bool WriteBatch(List<LogEntry> batch)
        {
            lock (_writeLock)
            {
                // A batch also ends where the day changes: the new day's first entry closes the
                // writers the earlier entries of the batch are grouped under.
                while (_logQueue!.TryPeek(out var next) && (batch.Count == 0 || next.Time.Date == batch[0].Time.Date)
                       && _logQueue.TryDequeue(out var entry))
                {
                    batch.Add(entry);
                    // A batch holds at most MaxBatchCount entries; the rest wait for the next
                    // pass.
                    if (batch.Count >= this.MaxBatchCount)
                        break;
                }

                if (batch.Count == 0)
                    return false;
                WriteEntries(batch);
                batch.Clear();
                return true;
            }
        }

        /// <summary>
        /// Groups entries per writer so each file is flushed once per batch. An IOException loses
        /// only that writer's part.
        /// </summary>
        private void WriteEntries(List<LogEntry> entries)
        {
            Dictionary<IFlushWriter, List<string>> logs = new Dictionary<IFlushWriter, List<string>>();

            foreach (var entry in entries)
            {
                var writer = EnsureWriter(entry);
                if (!logs.TryGetValue(writer, out var batch))
                {
                    batch = new List<string>();
                    logs[writer] = batch;
                }
                batch.Add(FormatEntry(entry));
            }
            foreach (var batch in logs)
            {
                try
                {
                    foreach (var log in batch.Value)
                    {
                        batch.Key.Write(log);
                    }
                    batch.Key.Flush();
                }
                catch (IOException ex)
                {
                    System.Diagnostics.Debug.WriteLine("日志写入失败: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// 计算当前等待时间
        /// </summary>
        private int CalculateWaitTime()
        {
            // The wait shrinks linearly from 500 ms to 50 ms as the queue fills; e.g.
            // MaxBatchCount 1000 with 500 queued gives 500 - 225 = 275 ms.
            if (_logQueue!.IsEmpty)
                return 500;

            double ratio = Math.Min(1.0, (double)_logQueue.Count / MaxBatchCount);
            return 500 - (int)(ratio * 450);
        }
    }
}
