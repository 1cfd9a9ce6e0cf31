namespace IxdaLia.Pure.Contracts.Log
{
    /// <summary>
    /// 缓冲日志记录器，由后台线程批量写入
    /// </summary>
    public interface IBufferLogger : ILogger
    {
        /// <summary>
        /// 将已排队的日志全部写入后返回
        /// </summary>
        void Flush();
    }
}
