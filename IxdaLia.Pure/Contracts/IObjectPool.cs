using System;
using System.Collections.Generic;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 对象池接口
    /// </summary>
    public interface IObjectPool<T> : IEnumerable<T>, IDisposable
    {
        /// <summary>
        /// 标记对象池是否已释放
        /// </summary>
        bool HasDisposed { get; }

        /// <summary>
        /// 对象池容量
        /// </summary>
        int Capacity { get; }

        /// <summary>
        /// 对象池已分配实例数量
        /// </summary>
        int Count { get; }

        /// <summary>
        /// 借出对象
        /// </summary>
        T OfferObject();

        /// <summary>
        /// 回收对象
        /// </summary>
        /// <returns>对象池是否接收了该对象</returns>
        bool RecycleObject(T obj);
    }
}
