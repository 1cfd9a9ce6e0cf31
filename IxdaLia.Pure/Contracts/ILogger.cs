using IxdaLia.Pure.Contracts.Log;
using System;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 日志记录器
    /// </summary>
    /// <remarks>每个方法返回记录器本身，便于链式调用</remarks>
    public interface ILogger
    {
        /// <summary>
        /// 最低记录级别，低于此级别的日志被忽略
        /// </summary>
        EnumLogLevel MinLogLevel { get; set; }

        /// <summary>
        /// 按级别记录日志
        /// </summary>
        ILogger Log(string message, EnumLogLevel level = EnumLogLevel.Info);

        /// <summary>
        /// 记录信息
        /// </summary>
        ILogger Info(string message);

        /// <summary>
        /// 记录警告
        /// </summary>
        ILogger Warning(string message);

        /// <summary>
        /// 记录调试信息
        /// </summary>
        ILogger Debug(string message);

        /// <summary>
        /// 记录错误
        /// </summary>
        ILogger Error(string message);

        /// <summary>
        /// 记录异常
        /// </summary>
        ILogger Error(Exception exception, string? message = null);
    }
}
