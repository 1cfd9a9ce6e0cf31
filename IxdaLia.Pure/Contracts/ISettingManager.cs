using System;
using System.Collections.Generic;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 设置项管理器
    /// </summary>
    /// <typeparam name="T">设置值类型</typeparam>
    public interface ISettingManager<T> : IDictionary<string, T>, IDisposable
    {
        /// <summary>
        /// 创建或更改一个设置项
        /// </summary>
        void AddOrUpdate(string key, T value);

        /// <summary>
        /// 创建或更改一个设置项，值由工厂生成
        /// </summary>
        void AddOrUpdate(string key, Func<T> func);

        /// <summary>
        /// 键不存在时创建一个设置项
        /// </summary>
        /// <returns>是否已创建</returns>
        bool TryAdd(string key, Func<T> func);
    }

    /// <summary>
    /// 字符串设置项管理器
    /// </summary>
    public interface ISettingManager : ISettingManager<string>
    {
    }
}
