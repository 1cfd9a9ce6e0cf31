using System;

namespace IxdaLia.Pure.Contracts.Data
{
    /// <summary>
    /// 缓存写入器：写入的数据先排队，由后台按批次写入目标
    /// </summary>
    public interface IBufferRecorder : IDisposable
    {
        /// <summary>
        /// 写入一条数据
        /// </summary>
        /// <returns>写入器本身</returns>
        IBufferRecorder Write(object data);
    }
}
