/*
 * Outcome of an install or start step. GetSuccess sets only Success. GetFailed sets Success to
 * false and puts the message in Error. In both cases Output stays "" and ExitCode stays 0.
 */
namespace OpenClawInstaller.Deploy.Contracts
{
    /// <summary>
    /// 命令执行结果
    /// </summary>
    internal class CommandResult
    {
        public bool Success { get; set; }
        public string Output { get; set; } = "";
        public string Error { get; set; } = "";
        public int ExitCode { get; set; }

        public static CommandResult GetSuccess()
        {
            return new CommandResult() { Success = true };
        }

        public static CommandResult GetFailed(string message)
        {
            return new CommandResult() { Success = false, Error = message };
        }
    }
}
