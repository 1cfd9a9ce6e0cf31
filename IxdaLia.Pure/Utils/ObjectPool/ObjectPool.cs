using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.BaseModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace IxdaLia.Pure.Utils.ObjectPool
{
    /// <summary>
    /// 对象池
    /// </summary>
    public class ObjectPool<T> : DisposableBase, IObjectPool<T> where T : AbstractRecyclable<T>
    {
        private ConcurrentQueue<T>? _buffer;

        /// <summary>
        /// 供给
        /// </summary>
        private Func<T>? _supply;

        /// <summary>
        /// 是否允许回收资源
        /// </summary>
        private Func<T, bool>? _allowRecycle;

        /// <summary>
        /// 快路径
        /// </summary>
        private T? _fastItem;

        /// <summary>
        /// 过期刷新定时器，失效后默认关闭
        /// </summary>
        private System.Timers.Timer? _expireTimer;

        /// <summary>
        /// 数量
        /// </summary>
        private volatile int _count;

        /// <summary>
        /// 标记对象池是否已释放
        /// </summary>
        public bool HasDisposed => IsDisposed;

        /// <summary>
        /// 创建对象池
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public ObjectPool(IPooledObjectPolicy<T> pooledObjectPolicy)
        {
            AppUtils.AssertNotNull(pooledObjectPolicy, nameof(IPooledObjectPolicy<T>));
            // Capacity must be positive and the expiry interval nonzero.
            AppUtils.AssertDataValidation(pooledObjectPolicy.Capacity > 0, "ObjectPool容量不允许为非正数");
            AppUtils.AssertDataValidation(pooledObjectPolicy.ExpireIntervalSeconds != 0, "ObjectPool过期间隔不允许为非正数");
            _buffer = new ConcurrentQueue<T>();
            _supply = pooledObjectPolicy.Create;
            _allowRecycle = pooledObjectPolicy.AllowRecycle;
            Capacity = pooledObjectPolicy.Capacity;
            // The interval is given in seconds and the timer takes milliseconds; e.g. 300 becomes
            // 300000. The timer starts disabled and is switched on only by RefreshState.
            _expireTimer = new System.Timers.Timer(pooledObjectPolicy.ExpireIntervalSeconds * 1000);
            _expireTimer.Elapsed += (object? sender, ElapsedEventArgs args) =>
            {
                DateTime currentTime = DateTime.Now;
                var fastItem = _fastItem;
                // The fast slot is only cleared, not disposed. CompareExchange leaves it alone if
                // a caller took or replaced it in the meantime.
                if (fastItem != null && fastItem.ExpiredTime < currentTime)
                {
                    Interlocked.CompareExchange(ref _fastItem, null, fastItem);
                }
                // The sweep runs only when at least one queued object has expired.
                if (_buffer.IsEmpty || !_buffer.Any((i) => i.ExpiredTime < currentTime))
                {
                    return;
                }
                // Each object queued now is taken once: an unexpired one goes back to the queue, an
                // expired one is disposed unlinked.
                for (int n = _buffer.Count; n > 0 && _buffer.TryDequeue(out var item); n--)
                {
                    if (item.ExpiredTime > currentTime)
                    {
                        _buffer.Enqueue(item);
                        continue;
                    }
                    item.DisConnAndDispose();
                    Interlocked.Decrement(ref _count);
                }
                RefreshState();
            };
        }

        /// <summary>
        /// 对象池容量
        /// </summary>
        public int Capacity { get; }

        /// <summary>
        /// 对象池已分配实例数量
        /// </summary>
        public int Count => _count;

        /// <summary>
        /// The expiry timer runs only while objects are queued, so an empty pool gets no ticks.
        /// </summary>
        private void RefreshState() => _expireTimer!.Enabled = !_buffer!.IsEmpty;

        /// <summary>
        /// 借出对象
        /// </summary>
        public T OfferObject()
        {
            CheckDispose();
            var item = _fastItem;
            // The single fast slot is taken with CompareExchange, so two callers never receive the
            // same object. A lost race falls through to the queue.
            if (item is null || Interlocked.CompareExchange(ref _fastItem, null, item) != item)
            {
                if (_buffer!.TryDequeue(out item))
                {
                    Interlocked.Decrement(ref _count);
                    // Clears Recycled and IsDisposed so the object can be used and returned again.
                    item.Offer();
                    RefreshState();
                    return item!;
                }
                // When the queue is empty a new object is created and tied to this pool. _count
                // counts queued objects only, so it is not incremented here.
                return (T)_supply!().SetHirer(this);
            }
            return (T)item.Offer();
        }

        /// <summary>
        /// 回收对象
        /// </summary>
        public bool RecycleObject(T obj)
        {
            if (IsDisposed)
            {
                // Returning false makes the object drop its link and finish disposing.
                return false;
            }

            AppUtils.AssertNotNull(obj, nameof(AbstractRecyclable<T>));
            if (!_allowRecycle!(obj))
            {
                return false;
            }
            if (obj.Recycled)
            {
                // An object already queued is refused, so a double return cannot enqueue it twice.
                return false;
            }
            // A single pass: each break jumps to the shared return true.
            do
            {
                // The empty fast slot is preferred. Its object is not marked Recycled; it takes one
                // place of Capacity.
                if (_fastItem is null && Interlocked.CompareExchange(ref _fastItem, obj, null!) is null)
                {
                    break;
                }
                // Reserves a count slot first. When the fast slot and the queue would hold more than
                // Capacity the reservation is undone and false is returned, so the object drops its
                // link and its own Dispose finishes (its clean-up runs once). E.g. with Capacity 8,
                // the fast slot and 7 queued, the next return is refused.
                if (Interlocked.Increment(ref _count) >= Capacity)
                {
                    Interlocked.Decrement(ref _count);
                    return false;
                }
                _buffer!.Enqueue((T)obj.Recycle());
                RefreshState();
            }
            while (false);
            return true;
        }

        /// <summary>
        /// Enumerates queued objects only, not the fast slot.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => _buffer!.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        protected override void DisposeCore()
        {
            // The timer is disposed first so no further ticks are scheduled while the queue is
            // drained.
            _expireTimer!.Dispose();
            _expireTimer = null;

            while (_buffer!.TryDequeue(out var item))
            {
                // Queued objects are disposed unlinked; an object in the fast slot is left as it
                // is.
                item.DisConnAndDispose();
                Interlocked.Decrement(ref _count);
            }

            _buffer = null;
            _supply = null;
            _allowRecycle = null;
            base.DisposeCore();
        }
    }
}
