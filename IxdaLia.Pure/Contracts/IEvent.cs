using System;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 无参事件
    /// </summary>
    public interface IEvent : IEventMark
    {
        /// <summary>
        /// 事件执行信号
        /// </summary>
        event Action? Execute;

        /// <summary>
        /// 执行事件
        /// </summary>
        void Invoke();
    }

    /// <summary>
    /// 带参事件
    /// </summary>
    /// <typeparam name="T">需要传递的参数</typeparam>
    public interface IEvent<T> : IEventMark
    {
        /// <summary>
        /// 事件带参数执行信号
        /// </summary>
        event Action<T>? ExecuteWith;

        /// <summary>
        /// 执行事件
        /// </summary>
        void Invoke(T data);
    }
}
