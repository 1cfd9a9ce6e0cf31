/*
 * Base for installer and starter steps. It holds the logger, maps status messages to Info and
 * debug messages to Debug, prepends a Node folder to the process PATH, and forwards analytics
 * events. DisposeCore clears the logger, so subclasses must finish logging before they call
 * base.DisposeCore.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Utils;
using Netpower.Analysis.Models;
using OpenClawInstaller.Utils;
using System;

namespace OpenClawInstaller.Contracts
{
    /// <summary>
    /// 安装前的准备操作
    /// </summary>
    internal abstract class DeployBase : DisposableBase
    {
        protected ILogger _logger { get; private set; }

        protected DeployBase(ILogger logger)
        {
            _logger = AppUtils.AssertArgumentNotNull(logger, "没有注册ILogger实现类");
        }

        /// <summary>
        /// 注入node环境变量
        /// </summary>
        /// <param name="nodeDir">node目录</param>
        protected void SetNodeEnvParam(string nodeDir)
        {
            // 获取当前 PATH 并追加 Node 路径（兼容不同 Windows 版本）
            string currentPath = Environment.GetEnvironmentVariable("PATH") ?? "";
            string newPath = nodeDir + ";" + currentPath;
            Environment.SetEnvironmentVariable("PATH", newPath, EnvironmentVariableTarget.Process);
        }

        /// <summary>
        /// 更新状态文本（UI显示）
        /// </summary>
        protected void UpdateStatus(string message)
        {
            _logger.Info(message);
        }

        /// <summary>
        /// 输出日志到文件（用于调试）
        /// </summary>
        protected void LogToFile(string message)
        {
            _logger.Debug(message);
        }

        protected override void DisposeCore()
        {
            _logger = null;
            base.DisposeCore();
        }



        protected void TrackEvent(string eventName, CustomEventParams args) => MyAppUtils.Track(eventName,args);
    }
}
