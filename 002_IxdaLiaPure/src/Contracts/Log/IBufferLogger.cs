namespace IxdaLia.Pure.Contracts.Log
{
    /// <summary>
    /// 缓冲日志记录器，由后台线程批量写入
    /// </summary>
    public interface IBufferLogger : ILogger
    {
        /// <summary>
        /// 唤醒后台写入
        /// </summary>
        void Flush();
    }
}
