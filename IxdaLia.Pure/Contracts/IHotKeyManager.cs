using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 键盘热键管理器，以组名称维护<see cref="IHotKeyGroup{EK, MK}"/>。
    /// </summary>
    /// <typeparam name="EK">键盘按键类型</typeparam>
    /// <typeparam name="MK">修饰按键类型</typeparam>
    public interface IHotKeyManager<EK, MK> : IReadOnlyDictionary<string, IHotKeyGroup<EK, MK>>, INotifyCollectionChanged, IDisposable
        where EK : Enum
        where MK : Enum
    {
        /// <summary>
        /// 注册热键分组
        /// </summary>
        bool TryRegister(string groupName, string? description = default);

        /// <summary>
        /// 注册热键分组，名称未被占用时才调用<paramref name="func"/>生成分组
        /// </summary>
        bool TryRegister(string groupName, Func<IHotKeyGroup<EK, MK>> func);

        /// <summary>
        /// 注册热键分组
        /// </summary>
        bool TryRegister(IHotKeyGroup<EK, MK> group);

        /// <summary>
        /// 注册多个热键分组
        /// </summary>
        /// <returns>注册失败的对象</returns>
        IEnumerable<IHotKeyGroup<EK, MK>> TryRegisterRange(IEnumerable<IHotKeyGroup<EK, MK>> items);

        /// <summary>
        /// 移除并释放指定名称的热键分组
        /// </summary>
        bool TryDispose(string groupName);

        /// <summary>
        /// 将所有热键分组恢复至默认值并提交
        /// </summary>
        /// <returns>存在重置失败热键的分组</returns>
        IEnumerable<IHotKeyGroup<EK, MK>> Reset();
    }
}
