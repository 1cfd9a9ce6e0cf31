/*
 * Installs the OpenClaw command-line tool globally through pnpm, first installing pnpm through npm
 * when pnpm --version fails. It starts the gateway on the fixed port from AppConstants. Install
 * failures are logged and thrown, so InstallOpenClawAsync returns true or throws.
 */
using IxdaLia.Pure.Contracts;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Deploy.Contracts;
using Prism.Events;
using System;
using System.Threading.Tasks;

namespace OpenClawInstaller.OpenClaws
{
    internal class OpenClawCN : OpenClawBase
    {
        public OpenClawCN(ILogger logger, IEventAggregator eventAggregator) : base(logger, eventAggregator)
        {
        }

        protected override string OpenClawCliName => "openclaw-cn";

        public override async Task<bool> InstallOpenClawAsync()
        {
            Info("步骤 2.2: npm安装openclaw-cn...");
            CommandResult checkResult = await RunCommandAsync("pnpm", "--version", showOutput: true, showWindow: false);
            if (!checkResult.Success)
            {
                // 未检测到pnpm时先通过npm安装
                checkResult = await RunCommandAsync("npm", "install -g pnpm", showOutput: true, showWindow: false);
                if (!checkResult.Success)
                {
                    _logger.Error("❌ pnpm安装失败: " + checkResult.Error);
                    throw new Exception("❌ pnpm安装失败: " + checkResult.Error);
                }
            }

            // Always installs the latest published openclaw-cn, even when a version is already
            // present.
            checkResult = await RunCommandAsync("pnpm", "install -g openclaw-cn@latest", showOutput: true, showWindow: false);
            if (!checkResult.Success)
            {
                _logger.Error("❌ openclaw-cn安装失败: " + checkResult.Error);
                throw new Exception("❌ openclaw-cn安装失败: " + checkResult.Error);
            }
            return true;
        }

        public override async Task<bool> StartGateway()
        {
            Info("步骤 4: 启动网关...");
            // Unlike the other steps, this runs through the library's ExecuteShellCommandAsync
            // with cmd.exe as the shell, and that call's IsSuccess becomes the return value.
            var result = await IxdaLia.Pure.Utils.AppUtils.ExecuteShellCommandAsync($"{OpenClawCliName} gateway --port {AppConstants.GatewayPort}", true, false, "cmd.exe");
            return result.IsSuccess;
        }
    }
}
