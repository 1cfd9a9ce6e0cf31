using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Contracts.Data;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace IxdaLia.Pure.Utils.Datas
{
    /// <summary>
    /// 缓存写入器
    /// </summary>
    /// <remarks>
    /// 带有定时任务，按 间隔+批次 自动写入到目标（文件、数据库...）
    /// 理由：在此类商业软件默认树莓派或低配版Linux运行时，频繁写文件或库，可能会对设备或存储介质造成一定的寿命影响。
    /// </remarks>
    public abstract class BufferRecorderBase : ScheduledTaskBase, IBufferRecorder
    {
        #region Properties

        /// <summary>
        /// 批次数
        /// </summary>
        /// <remarks>到达此值时，进行一次写入动作</remarks>
        public virtual int MaxBatchCount => 1000;

        #endregion

        #region Fields

        /// <summary>
        /// Reused across runs of Execute as the current batch and cleared after each write.
        /// </summary>
        private IList<DataEntry> _entries = new List<DataEntry>();
        private ConcurrentQueue<DataEntry> _dataQueue;
        protected IFlushWriter _flushWriter;
        protected readonly string _name;
        protected readonly Encoding? _encoding;

        #endregion

        #region Constructors

        public BufferRecorderBase(string name, Encoding encoding = null)
        {
            _name = name.AssertArgumentNotNull(nameof(name));
            _encoding = encoding;
            _dataQueue = new ConcurrentQueue<DataEntry>();
        }

        #endregion

        #region Methods

        #region 初始化IFlushWriter

        protected abstract string FormatEntry(DataEntry entry);
        protected abstract IFlushWriter CreateWriter(DataEntry entry);

        #endregion

        #region 对外接口Write


        public virtual IBufferRecorder Write(object data)
        {
            // Writes are dropped once the task cannot run, and null data is never queued.
            if (!base.CanExecute || data.IsNullOr(null)) return this;

            // The time is taken at enqueue, not at write, so entries keep the moment they arrived
            // even when flushed later.
            _dataQueue.Enqueue(new DataEntry(DateTime.Now, data));

            return this;
        }
        #endregion

        #region 重写父类的功能


        /// <summary>
        /// Stays runnable while the queue still holds entries, so a backlog is drained even after
        /// the base task stops.
        /// </summary>
        protected override bool CanExecute =>
            base.CanExecute || _dataQueue.IsNotNullAnd(a => !a.IsEmpty);

        protected override int IntervalMills
        {
            get
            {
                int maxMills = 500;
                if (_dataQueue.IsNullOrEmpty()) return maxMills;

                int minMills = 50;

                // 按积压程度缩短刷新时间（队列越满，时间越短）
                double load = Math.Min(1.0, _dataQueue.Count / (double)MaxBatchCount);

                // The interval shrinks with queue size: 500 ms when empty, and with MaxBatchCount
                // 1000 and 500 queued, load 0.5 gives 500 - 225 = 275 ms; at 1000 or more it
                // bottoms out at 50 ms.
                return maxMills - (int)(load * (maxMills - minMills));
            }
        }

        #endregion

        #region 内部实现——重写父类，实现队列写入

        protected override void Execute()
        {
            if (_dataQueue.IsNullOrEmpty()) return;

            // At most MaxBatchCount entries are taken per run; the rest wait for the next run,
            // which comes sooner because of IntervalMills.
            while (_dataQueue.TryDequeue(out var entry))
            {
                _entries.Add(entry);
                if (_entries.Count >= MaxBatchCount)
                    break;
            }

            if (_entries.Count > 0)
            {
                // Cleared even when writing throws, so a failed batch is not taken up again.
                try
                {
                    WriteEntries(_entries);
                }
                finally
                {
                    _entries.Clear();
                }
            }
        }

        /// <summary>
        /// 确保写入器已创建
        /// </summary>
        protected virtual IFlushWriter EnsureWriter(DataEntry entry)
        {
            _flushWriter ??= CreateWriter(entry);
            return _flushWriter;
        }

        private void WriteEntries(IList<DataEntry> entries)
        {
            foreach (var entry in entries)
            {
                // The writer is checked per entry so a subclass can swap it mid-batch, for example
                // when the date changes; each line is written before the next entry can swap it.
                _flushWriter = EnsureWriter(entry);
                _flushWriter.Write(FormatEntry(entry));
            }

            // Only the flush's IOException is caught here; other failures reach the task loop,
            // which logs them. A failed batch is not retried, since the batch is cleared afterwards.
            try
            {
                _flushWriter.Flush();
            }
            catch (IOException ex)
            {
                Debug.WriteLine($"日志写入失败: {ex.Message}");
            }
        }

        #endregion

        #region Implement disposable pattern

        protected override void DisposeCore()
        {
            // The base waits for the loop, which runs on while the queue holds entries, so the
            // backlog is written first; only what is queued after that is thrown away.
            base.DisposeCore();

            // ConcurrentQueue<T> 本身是线程安全的，不需要自行实现lock
            while (_dataQueue.TryDequeue(out var entry))
            {
                // 丢弃未写入的数据
            }
            _dataQueue = null;

            _entries.Clear();
            _entries = null;

            _flushWriter?.Dispose();
            _flushWriter = null;
        }

        #endregion

        #endregion
    }


    /// <summary>
    /// 数据实体
    /// </summary>
    public readonly struct DataEntry
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="time">时间</param>
        /// <param name="data">数据</param>
        public DataEntry(DateTime time, object data)
        {
            Time = time;
            Data = data;
        }

        /// <summary>
        /// 数据时间
        /// </summary>
        public DateTime Time { get; }

        /// <summary>
        /// 数据
        /// </summary>
        public object Data { get; }
    }
}
