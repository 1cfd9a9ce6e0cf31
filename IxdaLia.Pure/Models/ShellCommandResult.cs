namespace IxdaLia.Pure.Models
{
    /// <summary>
    /// Shell 命令执行结果
    /// </summary>
    public class ShellCommandResult
    {
        /// <summary>
        /// 已等待退出时为退出码是否为 0，未等待时为进程是否已启动
        /// </summary>
        public bool IsSuccess { get; set; }

        public int? ExitCode { get; set; }

        public string Output { get; set; } = string.Empty;

        public string Error { get; set; } = string.Empty;
    }
}
