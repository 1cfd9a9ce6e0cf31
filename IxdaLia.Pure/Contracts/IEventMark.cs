using System;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 事件标记，<see cref="IEventManager"/>管理的事件都实现此接口
    /// </summary>
    public interface IEventMark : IDisposable
    {
    }
}
