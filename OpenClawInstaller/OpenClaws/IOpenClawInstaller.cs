/*
 * Installer operations used by the install steps. Each reports success as a bool, and each
 * instance is disposed by the InstallerBase that owns it. NpmInstaller calls the two presence
 * checks first and runs the matching install only when a check returns false. InstallManual uses
 * only ConfigOpenClawAsync, and GreenInstaller uses only InstallOpenClawAsync.
 */
using IxdaLia.Pure.Contracts;
using OpenClawInstaller.Deploy.Contracts;
using System;
using System.Threading.Tasks;

namespace OpenClawInstaller.OpenClaws
{
    /// <summary>
    /// 提供与OpenClaw相关的脚本
    /// </summary>
    internal interface IOpenClawInstaller:IDisposable
    {
        #region 安装相关

        Task<bool> IsNodeJsInstalledAsync();
        
        Task<bool> IsOpenClawInstalledAsync();

        /// <summary>
        /// 通过NPM安装OpenClaw
        /// </summary>
        Task<bool> InstallOpenClawAsync();

        Task<bool> InstallClawHubAsync();

        /// <summary>
        /// 安装NodeMsi
        /// </summary>
        Task<bool> InstallNodeMsiAsync(string installerPath, string targetDir);

        /// <summary>
        /// 使用系统环境变量中的安装目录使用默认配置，如果没有当前运行目录的配置信息，那就是重新配置，走与用户交互
        /// </summary>
        Task<bool> ConfigOpenClawAsync();

        #endregion
    }

}
