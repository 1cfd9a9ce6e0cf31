/*
 * Base class for pooled objects that go back to their pool on Dispose. SetHirer links the object
 * to a pool once, Dispose asks that pool to take it back, and Offer resets the flags when the pool
 * hands it out again. Each Refresh moves ExpiredTime PeriodSecond seconds ahead, and the pool's
 * timer compares that time to decide what to drop. DisConnAndDispose breaks the link first, so
 * Dispose does not return the object to the pool.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Extensions;
using System;

namespace IxdaLia.Pure.Utils.ObjectPool
{
    /// <summary>
    /// 可回收对象
    /// </summary>
    public abstract class AbstractRecyclable<T> : DisposableBase where T : AbstractRecyclable<T>
    {
        private volatile IObjectPool<T>? _hirer;

        /// <summary>
        /// 回收器是否存在
        /// </summary>
        public bool CanRecycle => _hirer.IsNotNullAnd((a) => !a.HasDisposed);

        /// <summary>
        /// 刷新周期
        /// </summary>
        public uint PeriodSecond { get; }

        /// <summary>
        /// 过期时间
        /// </summary>
        public DateTime ExpiredTime { get; private set; }

        /// <summary>
        /// 标记资源是否已回收
        /// </summary>
        public bool Recycled { get; private set; }

        /// <summary>
        /// 构建可回收对象
        /// </summary>
        /// <param name="periodSecond">如果池启动刷新器，该值将控制对象一个生命周期，单位：s</param>
        public AbstractRecyclable(uint periodSecond = 300)
        {
            PeriodSecond = periodSecond;
            // Sets ExpiredTime at construction. Recycle sets it again on every return to the pool.
            Refresh();
        }

        /// <summary>
        /// An object handed out again is neither recycled nor disposed.
        /// </summary>
        internal AbstractRecyclable<T> Offer()
        {
            Recycled = false;
            IsDisposed = false;
            return this;
        }

        internal AbstractRecyclable<T> Recycle()
        {
            Recycled = true;
            return Refresh();
        }

        protected virtual AbstractRecyclable<T> Refresh()
        {
            // With PeriodSecond set to 300, a return at 10:00:00 gives an ExpiredTime of 10:05:00.
            ExpiredTime = DateTime.Now.AddSeconds(PeriodSecond);
            return this;
        }

        /// <summary>
        /// 设置回收器
        /// </summary>
        internal AbstractRecyclable<T> SetHirer(IObjectPool<T> hirer)
        {
            // Only the first pool is kept. A later call with another pool leaves the link
            // unchanged.
            if (_hirer is null)
            {
                _hirer = hirer;
            }
            return this;
        }

        protected override void DisposeCore()
        {
            if (CanRecycle)
            {
                // If the pool refuses the object (not allowed, already recycled, over capacity or
                // pool disposed), the link is dropped, so later disposals no longer try to return
                // it. base.DisposeCore runs in both cases.
                if (_hirer.IsNotNullAnd((a) => !a.RecycleObject((T)this)))
                {
                    _hirer = null;
                }
            }
            else
            {
                _hirer = null;
            }
            base.DisposeCore();
        }

        internal void DisConnAndDispose()
        {
            _hirer = null;
            Dispose();
        }
    }
}
