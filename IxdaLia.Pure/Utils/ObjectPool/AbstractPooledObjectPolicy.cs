using IxdaLia.Pure.Contracts;
using System;

namespace IxdaLia.Pure.Utils.ObjectPool
{
    /// <summary>
    /// 池化对象基础接口
    /// </summary>
    public abstract class AbstractPooledObjectPolicy<T> : IPooledObjectPolicy<T> where T : AbstractRecyclable<T>
    {
        /// <summary>
        /// 创建对象
        /// </summary>
        public abstract T Create();

        /// <summary>
        /// 容量(默认CPU核心数 * 2)
        /// </summary>
        public int Capacity { get; protected set; } = Environment.ProcessorCount << 1;

        /// <summary>
        /// 过期定时间隔(s)(默认300s)
        /// </summary>
        public uint ExpireIntervalSeconds { get; protected set; } = 300;

        /// <summary>
        /// 是否允许回收
        /// </summary>
        public virtual bool AllowRecycle(T obj) => true;
    }
}
