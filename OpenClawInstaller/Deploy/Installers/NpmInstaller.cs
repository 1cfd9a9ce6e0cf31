/*
 * Installs OpenClaw through npm in three steps: ensure Node.js, ensure the OpenClaw and ClawHub
 * CLIs, then run the InitOpenClaw hook. Each step asks IOpenClawInstaller whether its piece is
 * present and installs only when it is not. Progress jumps to 30 after the Node.js step. If the
 * Node.js install returns false, an exception is thrown, which InstallerBase turns into a failed
 * result.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.OpenClaws;
using OpenClawInstaller.Utils;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace OpenClawInstaller.Deploy.Installers
{
    /// <summary>
    /// 通过NPM安装OpenClaw
    /// </summary>
    internal class NpmInstaller : InstallerBase, IInstall
    {
        public NpmInstaller(ILogger logger, IOpenClawInstaller install) : base(logger, install)
        {
        }

        protected override async Task InstallAsyncCore()
        {
            // 步骤1: 设置Node运行时
            UpdateStatus("步骤 1: 准备Node运行环境...");
            await PrepareNodeJsEnvironment();
            OnProgressChanged(30);


            UpdateStatus("步骤 2: 准备Openclaw环境...");
            await CheckOpenClawCli();

            UpdateStatus("步骤 3: 初始化Openclaw环境...");
            await InitOpenClaw();
        }

        /// <summary>
        /// 准备NodeJS运行环境
        /// </summary>
        private async Task<bool> PrepareNodeJsEnvironment()
        {
            UpdateStatus("步骤 1.1: 检查Node版本...");

            bool isNodeJsInstalled = await _install.IsNodeJsInstalledAsync();
            if (isNodeJsInstalled)
            {
                return true;
            }

            UpdateStatus("步骤 1.2: 下载并安装Node.js...");
            if (!await InstallNodeJs())
            {
                throw new Exception("❌ Node.js下载失败");
            }

            return true;
        }

        private async Task<bool> CheckOpenClawCli()
        {
            //检查OpenClaw版本
            bool isOpenClawInstalled = await _install.IsOpenClawInstalledAsync();
            if (isOpenClawInstalled)
            {
                return true;
            }

            //需要安装
            TrackInstall("InstallOpenclaw");
            await _install.InstallOpenClawAsync();
            TrackInstall("InstallClawhub");
            await _install.InstallClawHubAsync();

            return true;
        }

        /// <summary>
        /// The default hook only logs a message and succeeds; subclasses can override it to add an
        /// initialisation step.
        /// </summary>
        protected virtual Task<CommandResult> InitOpenClaw()
        {
            UpdateStatus("步骤 3.1: 初始化Openclaw...");
            return Task.FromResult(CommandResult.GetSuccess());
        }

        private async Task<bool> InstallNodeJs()
        {
            UpdateStatus("步骤 1.2.1: 下载Node.js安装程序...");
            string nodeUrl = "https://cdn.npmmirror.com/binaries/node/v24.13.0/node-v24.13.0-x64.msi";
            var installerPath = AppConstants.GetTmpMsi("node-installer.msi");
            // An installer already at %TEMP%\node-installer.msi is reused without a fresh
            // download.
            if (!installerPath.IsFileExists())
            {
                TrackInstall("DownloadNodeJs");
                await MyAppUtils.DownloadToAsync(nodeUrl, installerPath);
            }

            TrackInstall("InstallNodeJs");
            // Installs the MSI into <user profile>\NodeJS. The boolean result decides whether
            // PrepareNodeJsEnvironment throws.
            return await _install.InstallNodeMsiAsync(installerPath, AppConstants.NodeJsDir);
        }
    }
}
