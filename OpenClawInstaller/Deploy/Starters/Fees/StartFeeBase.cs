/*
 * Paid-mode start step: it records a launch event, asks the inherited TryLoadDefaultConfig to
 * place the default config, and fails only when no usable config file is left.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Exceptions;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.OpenClaws;
using OpenClawInstaller.Views;
using OpenClawInstaller.Views.Windows;
using System.IO;
using System.Threading.Tasks;

namespace OpenClawInstaller.Deploy.Starters.Fees
{
    abstract class StartFeeBase : StartBase
    {
        protected StartFeeBase(ILogger logger, IOpenClawStarter starter) : base(logger, starter)
        {
        }

        /// <summary>
        /// Runs synchronously and wraps the outcome in a completed task. For example, a false load
        /// result with overwriteConfig true fails, while the same result with overwriteConfig false
        /// and an existing file succeeds.
        /// </summary>
        public override Task<CommandResult> StartOpenClawAsyncCore(bool overwriteConfig)
        {
            TrackLaunch("LoadFeeDefaultConfig");
            // False without an exception only keeps a config that is already there.
            if (!TryLoadDefaultConfig(overwriteConfig) && (overwriteConfig || !File.Exists(_configTargetPath)))
            {
                return Task.FromResult(CommandResult.GetFailed("加载默认配置文件失败"));
            }
            return Task.FromResult(CommandResult.GetSuccess());
        }
    }
}
