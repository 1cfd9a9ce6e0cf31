namespace IxdaLia.Pure.Contracts.Log
{
    /// <summary>
    /// 日志级别
    /// </summary>
    /// <remarks>按byte值比较：Debug &lt; Info &lt; Warning &lt; Error</remarks>
    public enum EnumLogLevel : byte
    {
        /// <summary>
        /// 调试
        /// </summary>
        Debug = 0,

        /// <summary>
        /// 信息
        /// </summary>
        Info = 1,

        /// <summary>
        /// 警告
        /// </summary>
        Warning = 2,

        /// <summary>
        /// 错误
        /// </summary>
        Error = 3,
    }
}
