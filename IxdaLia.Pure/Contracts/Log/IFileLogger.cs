namespace IxdaLia.Pure.Contracts.Log
{
    /// <summary>
    /// 文件日志记录器
    /// </summary>
    public interface IFileLogger : ILogger
    {
        /// <summary>
        /// 获取当前日期下指定级别的日志文件路径
        /// </summary>
        string GetFilePath(EnumLogLevel level);
    }
}
