using System;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 可刷新的文本写入器
    /// </summary>
    /// <remarks><see cref="System.IO.StreamWriter"/>已满足此接口</remarks>
    public interface IFlushWriter : IDisposable
    {
        /// <summary>
        /// 写入文本
        /// </summary>
        void Write(string value);

        /// <summary>
        /// 将缓冲的内容写入目标
        /// </summary>
        void Flush();
    }
}
