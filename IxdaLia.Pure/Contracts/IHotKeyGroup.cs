using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 表示一个键盘热键分组，只能通过方法修改其包含的热键。
    /// </summary>
    /// <typeparam name="EK">键盘按键类型</typeparam>
    /// <typeparam name="MK">修饰按键类型</typeparam>
    public interface IHotKeyGroup<EK, MK> : IReadOnlyCollection<IHotKey<EK, MK>>, INotifyCollectionChanged, IDisposable
        where EK : Enum
        where MK : Enum
    {
        /// <summary>
        /// 获取组名称
        /// </summary>
        string GroupName { get; }

        /// <summary>
        /// 获取组描述
        /// </summary>
        string Description { get; }

        /// <summary>
        /// 提交分组内的所有热键
        /// </summary>
        /// <returns>提交失败的热键</returns>
        IEnumerable<IHotKey<EK, MK>> Submit();

        /// <summary>
        /// 将分组内的所有热键恢复至默认值并提交
        /// </summary>
        /// <returns>重置失败的热键</returns>
        IEnumerable<IHotKey<EK, MK>> Reset();

        /// <summary>
        /// 将分组内的所有热键恢复至上一次提交的状态
        /// </summary>
        void GoBack();

        /// <summary>
        /// 批量注册热键
        /// </summary>
        /// <returns>注册失败的热键</returns>
        IEnumerable<IHotKey<EK, MK>> TryRegisterBatch(IEnumerable<IHotKey<EK, MK>> items);

        /// <summary>
        /// 注册热键，分组中已有同名热键时注册已有的热键
        /// </summary>
        bool TryRegister(IHotKey<EK, MK> item);

        /// <summary>
        /// 尝试注册一个新的热键
        /// </summary>
        bool TryRegister(string name, EK key, MK modifierKey, bool isUsable);
    }
}
