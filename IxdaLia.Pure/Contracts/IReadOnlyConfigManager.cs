using System;
using System.Collections.Generic;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 只读配置项管理器
    /// </summary>
    /// <remarks>键为BaseNodes根节点之下的子节点xpath</remarks>
    public interface IReadOnlyConfigManager : IDisposable
    {
        /// <summary>
        /// 读取布尔型配置项
        /// </summary>
        bool IsTrue(IList<string> childKeys, bool defaultValue = false);

        /// <summary>
        /// 读取BaseNodes下一级的布尔型配置项
        /// </summary>
        bool IsTrue(string childKey, bool defaultValue = false) => IsTrue(new[] { childKey }, defaultValue);

        /// <summary>
        /// 读取配置项并转换为目标类型，未找到时返回默认值
        /// </summary>
        T ReadConfigNode<T>(IList<string> childKeys, T defaultValue = default);
    }
}
