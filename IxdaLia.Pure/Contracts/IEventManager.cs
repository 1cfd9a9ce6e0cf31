namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 事件管理器
    /// </summary>
    public interface IEventManager
    {
        /// <summary>
        /// 获取或创建事件，每个事件类型只有一个实例
        /// </summary>
        /// <typeparam name="E">事件类型</typeparam>
        E GetEvent<E>() where E : IEventMark, new();

        /// <summary>
        /// 已创建事件的数量
        /// </summary>
        int Count { get; }
    }
}
