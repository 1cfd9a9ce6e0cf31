namespace IxdaLia.Pure.Contracts.Log
{
    /// <summary>
    /// 立即写入的日志记录器
    /// </summary>
    public interface IImmediateLogger : ILogger
    {
    }
}
