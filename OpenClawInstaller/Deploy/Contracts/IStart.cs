using IxdaLia.Pure.Contracts;
using OpenClawInstaller.OpenClaws;
using System;
using System.Threading.Tasks;

namespace OpenClawInstaller.Deploy.Contracts
{
    /// <summary>
    /// 启动操作脚本
    /// </summary>
    internal interface IStart : IDisposable
    {
        /// <summary>
        /// 启动OpenClaw
        /// </summary>
        /// <param name="overwriteConfig">是否覆盖已有的配置文件</param>
        Task<CommandResult> StartOpenClawAsync(bool overwriteConfig);

    }
}
