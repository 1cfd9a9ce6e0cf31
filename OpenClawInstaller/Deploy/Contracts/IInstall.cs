using System;
using System.Threading.Tasks;

namespace OpenClawInstaller.Deploy.Contracts
{
    /// <summary>
    /// 部署脚本
    /// </summary>
    internal interface IInstall : IDisposable
    {
        /// <summary>
        /// 第一行安装
        /// </summary>
        Task<CommandResult> InstallAsync();

        /// <summary>
        /// 进度更新事件（0-100），用于驱动实时进度条
        /// </summary>
        event Action<double> ProgressChanged;
    }
}
