using System;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 序列化器
    /// </summary>
    public interface ISerializer : IDisposable
    {
        /// <summary>
        /// 序列化对象为字符串
        /// </summary>
        string Serialize<T>(T obj);

        /// <summary>
        /// 反序列化字符串为对象
        /// </summary>
        T Deserialize<T>(string str);
    }
}
