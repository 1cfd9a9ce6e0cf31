namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 池化对象策略接口
    /// </summary>
    public interface IPooledObjectPolicy<T>
    {
        /// <summary>
        /// 创建对象
        /// </summary>
        T Create();

        /// <summary>
        /// 容量
        /// </summary>
        int Capacity { get; }

        /// <summary>
        /// 过期定时间隔(s)
        /// </summary>
        uint ExpireIntervalSeconds { get; }

        /// <summary>
        /// 是否允许回收
        /// </summary>
        bool AllowRecycle(T obj);
    }
}
