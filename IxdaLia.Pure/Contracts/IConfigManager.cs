using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 可写配置项管理器
    /// </summary>
    /// <remarks>释放时依次触发PreSetConfig、SetConfig、PostSetConfig，然后保存配置文件</remarks>
    public interface IConfigManager : IReadOnlyConfigManager
    {
        /// <summary>
        /// 设置前
        /// </summary>
        event Action<IConfigManager> PreSetConfig;

        /// <summary>
        /// 设置
        /// </summary>
        event Action<IConfigManager> SetConfig;

        /// <summary>
        /// 设置后
        /// </summary>
        event Action<IConfigManager> PostSetConfig;

        /// <summary>
        /// 写入路径允许的最大层级
        /// </summary>
        int MaxDepth { get; }

        /// <summary>
        /// 写入配置项
        /// </summary>
        /// <remarks>键可逐个传入，如 WriteConfigNode(true, "HasConfig")</remarks>
        void WriteConfigNode<T>(T value, params IList<string> childKeys);

        /// <summary>
        /// 异步写入配置项
        /// </summary>
        Task WriteConfigNodeAsync<T>(T value, IList<string> childKeys);

        /// <summary>
        /// 删除节点
        /// </summary>
        void Remove(IList<string> childKeys);

        /// <summary>
        /// 异步删除节点
        /// </summary>
        Task RemoveAsync(IList<string> childKeys);

        /// <summary>
        /// 清空所有内容，仅保留根节点
        /// </summary>
        void CleanAll();

        /// <summary>
        /// 异步清空所有内容，仅保留根节点
        /// </summary>
        Task CleanAllAsync();
    }
}
