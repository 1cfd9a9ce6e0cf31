using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace IxdaLia.Pure.Utils.Events;

/// <summary>
/// 事件管理类
/// </summary>
public class CustomEventManager : DisposableBase, IEventManager
{
    /// <summary>
    /// 当前的事件管理器
    /// </summary>
    private static IEventManager? _current;
    /// <summary>
    /// 获取当前的事件管理器
    /// </summary>
    public static IEventManager Current => LazyInitializer.EnsureInitialized(ref _current, () => new CustomEventManager());

    Lazy<ConcurrentDictionary<Type, IEventMark>> _dictionary = new Lazy<ConcurrentDictionary<Type, IEventMark>>();

    /// <summary>
    /// 获取或创建事件
    /// </summary>
    /// <typeparam name="E">事件类型</typeparam>
    /// <returns>返回创建后的事件</returns>
    /// <exception cref="OperationValidationException">如果<typeparamref name="E"/>是非实现类</exception>
    public E GetEvent<E>() where E : IEventMark, new()
    {
        AppUtils.AssertOperationValidation(!typeof(E).IsInterface && !typeof(E).IsAbstract, $"只允许实现类");
        if (_dictionary.Value.TryGetValue(typeof(E), out var value))
        {
            // Each key is only ever set to a new instance of its own type, so the cast holds.
            return (E)value;
        }
        else
        {
            // Two first requests at once keep the instance stored first; the other is disposed.
            E newEvent = new();
            var stored = _dictionary.Value.GetOrAdd(typeof(E), newEvent);
            if (!ReferenceEquals(stored, newEvent)) newEvent.Dispose();
            return (E)stored;
        }
    }

    /// <summary>
    /// 获取已创建事件的数量
    /// </summary>
    public int Count => _dictionary.Value.Count;

    /// <summary>
    /// 执行与释放或重置非托管资源关联的应用程序定义的任务。
    /// </summary>
    protected override void DisposeCore()
    {
        // Reading Value creates the dictionary if no event was ever requested. Afterwards the
        // field is null, so GetEvent and Count throw NullReferenceException.
        var dic = _dictionary.Value;
        foreach (var item in dic.Values)
        {
            item.Dispose();
        }
        dic.Clear();
        _dictionary = null!;
        base.DisposeCore();
    }
}

/// <summary>
/// 事件的基类
/// </summary>
public abstract class EventBase : DisposableBase, IEvent
{
    /// <summary>
    /// 事件执行信号
    /// </summary>
    public event Action? Execute;

    /// <summary>
    /// 执行事件
    /// </summary>
    public void Invoke() => Execute?.Invoke();

    /// <summary>
    /// 执行与释放或重置非托管资源关联的应用程序定义的任务。
    /// </summary>
    protected override void DisposeCore()
    {
        // Clearing the handlers drops the references to all subscribers.
        Execute = null;
        base.DisposeCore();
    }
}
/// <summary>
/// 事件的基本类
/// </summary>
/// <typeparam name="T">需要传递的参数</typeparam>
public abstract class EventBase<T> : DisposableBase, IEvent<T>
{

    /// <summary>
    /// 事件带参数执行信号
    /// </summary>
    public event Action<T>? ExecuteWith;

    /// <summary>
    /// 执行事件
    /// </summary>
    public void Invoke(T data) => ExecuteWith?.Invoke(data);

    /// <summary>
    /// 执行与释放或重置非托管资源关联的应用程序定义的任务。
    /// </summary>
    protected override void DisposeCore()
    {
        // Clearing the handlers drops the references to all subscribers.
        ExecuteWith = null;
        base.DisposeCore();
    }
}
