/*
 * Template for an install run. InstallAsync logs a start message, awaits the subclass's
 * InstallAsyncCore, and logs completion. Subclasses report 0-100 progress through
 * OnProgressChanged, which raises ProgressChanged for any listeners. Disposal disposes the
 * IOpenClawInstaller before the base clears the logger.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Utils;
using Netpower.Analysis.Models;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.OpenClaws;
using OpenClawInstaller.Utils;
using System;
using System.Threading.Tasks;

namespace OpenClawInstaller.Deploy.Installers
{
    /// <summary>
    /// 本质是部署脚本编写类
    /// </summary>
    internal abstract class InstallerBase : DeployBase, IInstall
    {
        protected IOpenClawInstaller _install { get; private set; }

        public InstallerBase(ILogger logger, IOpenClawInstaller install) : base(logger)
        {
            _install = AppUtils.AssertArgumentNotNull(install, nameof(install));
        }

        protected abstract Task InstallAsyncCore();

        public event Action<double> ProgressChanged;
        protected void OnProgressChanged(double progress)
        {
            // NpmInstaller, for example, reports 30 once Node.js is ready.
            ProgressChanged?.Invoke(progress);
        }


        public async Task<CommandResult> InstallAsync()
        {
            try
            {
                UpdateStatus("🚀 开始为您全自动部署AI助手...");

                // Because of ConfigureAwait(false), the final status message and the return may
                // run off the caller's synchronization context.
                await InstallAsyncCore().ConfigureAwait(false);

                UpdateStatus("✅ 所有设置已完成！AI助手已就绪。");
                return CommandResult.GetSuccess();
            }
            catch (ShutdownException)
            {
                // ShutdownException propagates unchanged. Every other exception becomes a failed
                // CommandResult that carries its message.
                throw;
            }
            catch (Exception ex)
            {
                UpdateStatus($"💥 安装过程发生意外错误: {ex.Message}");
                return CommandResult.GetFailed(ex.Message);
            }
        }

        protected void TrackInstall(string action)
        {
            action = action ?? "Unknown";
            MyAppUtils.TrackAction("OpenClawInstaller_Install", action);
        }

        protected override void DisposeCore()
        {
            _install.Dispose();
            _install = null;

            base.DisposeCore();
        }
    }
}
