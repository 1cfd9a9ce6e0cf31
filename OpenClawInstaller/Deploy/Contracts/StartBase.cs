/*
 * Starts OpenClaw in two stages. StartOpenClawAsync records two launch events, runs the
 * overridable StartOpenClawAsyncCore hook, and only if that succeeds asks the IOpenClawStarter to
 * start the gateway. The constructor fixes the target config path to openclaw.json under <user
 * profile>\.openclaw and creates that folder. Disposal tears down the starter, then the logger,
 * then the base.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using Newtonsoft.Json.Linq;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.OpenClaws;
using OpenClawInstaller.Utils;
using System;
using System.IO;
using System.Threading.Tasks;

namespace OpenClawInstaller.Deploy.Contracts
{
    /// <summary>
    /// 启动操作的基类
    /// </summary>
    internal abstract class StartBase : DeployBase, IStart
    {
        protected readonly string _configTargetDir;

        protected readonly string _configTargetPath;

        protected IOpenClawStarter _starter { get; private set; }

        public StartBase(ILogger logger, IOpenClawStarter starter) : base(logger)
        {
            _starter = AppUtils.AssertArgumentNotNull(starter, "没有注册IOpenClawStarter实现类");
            _configTargetDir = AppConstants.GetDefaultConfigDir();
            _configTargetDir.TryCreateDir();
            _configTargetPath = Path.Combine(_configTargetDir, AppConstants.OpenClawConfigFileName);
        }

        /// <summary>
        /// 加载默认配置文件并写入目标目录
        /// </summary>
        protected abstract bool TryLoadDefaultConfig(bool overwriteConfig);

        public async Task<CommandResult> StartOpenClawAsync(bool overwriteConfig)
        {
            TrackLaunch("LaunchOpenclaw");
            TrackLaunch("LaunchGateway");

            var result = await StartOpenClawAsyncCore(overwriteConfig);
            if (!result.Success)
            {
                // The hook's Error is copied into a new failed result, and the gateway is not
                // started.
                return CommandResult.GetFailed(result.Error);
            }

            bool isSuccess = await _starter.StartGateway();
            if (!isSuccess)
            {
                return CommandResult.GetFailed("网关启动失败");
            }

            return CommandResult.GetSuccess();
        }

        /// <summary>
        /// 写入默认的网关端口
        /// </summary>
        protected void WriteDefaultPortToConfig(JObject jObject)
        {
            // The JSON must already contain a gateway object; otherwise the indexer returns null
            // and the assignment throws. The port is set to 51739 from AppConstants.
            jObject["gateway"]["port"] = AppConstants.GatewayPort;
        }

        public virtual Task<CommandResult> StartOpenClawAsyncCore(bool overwriteConfig)
        {
            return Task.FromResult(CommandResult.GetSuccess());
        }

        protected void TrackLaunch(string action)
        {
            action = action ?? "Unknown";
            MyAppUtils.TrackAction("OpenClawInstaller_Launch", action);
        }

        protected override void DisposeCore()
        {
            _starter.Dispose();
            _starter = null;

            // Runs while _logger is still set, because base.DisposeCore clears it. The logger is
            // disposed only after it writes its final message.
            MyAppUtils.TryKillBackProcess(_logger);
            _logger.Info("程序退出，释放安装程序资源...");
            ((IDisposable)_logger).Dispose();

            base.DisposeCore();
        }
    }
}
