/*
 * Shared base for the classes that install and start OpenClaw by driving Node.js, npm and the
 * OpenClaw command-line tool as child processes. Every check, install and login step goes through
 * RunCommandAsync. That method runs a command either hidden through cmd.exe with captured output
 * or in a visible shell window, then turns the exit code into a CommandResult. Subclasses supply
 * the tool name and implement installation and gateway start. The Node.js check passes the bundled
 * Node.js folder to AddProcessEnvParamPath between its two attempts.
 */
using Newtonsoft.Json;
using OpenClawInstaller.Contracts;
using IxdaLia.Pure.Utils;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.Events;
using OpenClawInstaller.Models;
using OpenClawInstaller.Utils;
using Prism.Ioc;
using System.Diagnostics;
using System.IO;
using OpenClawInstaller.Helpers;
using Microsoft.Win32;
using System.Windows;
using OpenClawInstaller.Pay;
using OpenClawInstaller.BigModels;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Threading;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using Prism.Events;

namespace OpenClawInstaller.OpenClaws
{
    /// <summary>
    /// Implements both the installer and the starter contracts, so one instance serves the install
    /// flow and the start flow.
    /// </summary>
    internal abstract class OpenClawBase : DisposableBase, IOpenClawInstaller, IOpenClawStarter
    {
        protected IEventAggregator _eventAggregator;
        protected ILogger _logger { get; private set; }

        public OpenClawBase(ILogger logger, IEventAggregator eventAggregator)
        {
            _logger = logger.AssertArgumentNotNull("ILogger");
            _eventAggregator = eventAggregator.AssertArgumentNotNull("IEventAggregator");
        }

        /// <summary>
        /// Accepts only Node.js 22 or newer. Example: the output "v22.11.0" loses the v, splits on
        /// dots to "22" and passes, while "v18.19.0" gives 18 and fails.
        /// </summary>
        public async Task<bool> IsNodeJsInstalledAsync()
        {
            // Two passes: after the first, the bundled Node.js folder is handed to
            // AddProcessEnvParamPath and the check runs once more.
            for (int n = 0; n < 2; n++)
            {
                // 检查Node.js
                CommandResult nodeResult = await RunCommandAsync("node", "-v", showOutput: true, showWindow: false);
                if (nodeResult.Success)
                {
                    string versionStr = nodeResult.Output.Replace("v", "").Split('.')[0];
                    // When parsing fails, majorVersion is 0, so the message below shows v0.x.
                    if (int.TryParse(versionStr, out int majorVersion) && majorVersion >= 22)
                    {
                        Info($"✅ 检测到系统已安装Node.js v{majorVersion}.x");
                        return true;
                    }
                    else
                    {
                        Info($"⚠️ 系统Node.js版本过低 (v{majorVersion}.x)，需要安装新版本");
                    }
                }
                if (n == 0)
                {
                    MyAppUtils.AddProcessEnvParamPath(AppConstants.NodeJsDir);
                }
            }
            return false;        
        }

        /// <summary>
        /// A zero exit code from --version counts as installed. The version text is only logged.
        /// </summary>
        public async Task<bool> IsOpenClawInstalledAsync()
        {
            Debug("检查Openclaw版本...");
            // 第一步：检查openclaw是否安装
            Info("步骤 2.1: 检查openclaw版本...");
            CommandResult checkResult = await RunCommandAsync(OpenClawCliName, "--version", showOutput: true, showWindow: false);
            if (checkResult.Success)
            {
                Info($"✅ OpenClaw已安装: " + checkResult.Output.Trim());
                return true;
            }
            Debug("Openclaw未安装，准备安装");
            return false;
        }

        public async Task<bool> InstallClawHubAsync()
        {
            // 第三步：安装clawhub（技能仓库）
            Info("步骤 2.3: npm安装clawhub...");
            CommandResult installResult = CommandResult.GetFailed("ClawHub Cli安装失败");
            // Makes up to three npm attempts. The third failure is logged and thrown, so the
            // method returns true or throws and never returns false.
            for (int i = 0; i < 3; i++)
            {
                installResult = await RunCommandAsync("npm", "install -g clawhub@latest", showOutput: false, showWindow: false);
                if (installResult.Success)
                {
                    break;
                }
                if (!installResult.Success && i == 2)
                {
                    _logger.Error("❌ ClawHub安装失败: " + installResult.Error);
                    throw new Exception("❌ ClawHub安装失败: " + installResult.Error);
                }
            }
            Debug("✅ OpenClaw 技能仓库安装完成。");
            return installResult.Success;
        }

        public async Task<bool> InstallNodeMsiAsync(string installerPath, string targetDir)
        {
            // 第二步：通过MSI安装Node.js (静默安装)
            Info($"步骤 1.2.2: 安装Node.js...");
            // msiexec /qn installs without any UI, and INSTALLDIR points Node.js at targetDir.
            // Both paths are quoted so spaces in them survive.
            var result = await IxdaLia.Pure.Utils.AppUtils.ExecuteShellCommandAsync($"msiexec /i \"{installerPath}\" INSTALLDIR=\"{targetDir}\" /qn");
            if (!result.IsSuccess)
            {
                // 安装失败时删除安装程序（可能已损坏），下次重新下载
                try { File.Delete(installerPath); } catch { }
                _logger.Error($"❌ Node.js安装失败({result.ExitCode}): {result.Error}");
                return false;
            }
            // 安装完成后最多等待60秒，直到node可用
            bool shouldWait = true;
            // Polls node -v once a second for up to 60 tries and succeeds on any output starting
            // with v. shouldWait doubles as the result, so after 60 misses the method returns
            // false and the installer file is kept.
            for (int i = 0; shouldWait && i < 60; i++)
            {
                CommandResult nodeResult = await RunCommandAsync("node", "-v", showOutput: true, showWindow: false);
                if (nodeResult.Output.StartsWithIgnoreCase("v", StringComparison.CurrentCultureIgnoreCase))
                {
                    shouldWait = false;
                    //然后删除安装程序
                    try { File.Delete(installerPath); } catch { }
                    Info("✅ Node.js安装完成");
                    break;
                }
                await Task.Delay(1000);
            }
            return !shouldWait;
        }

        /// <summary>
        /// A timeout of 0 waits without limit. Any other value is in milliseconds: 90000 gives a
        /// 90-second limit and the text 90秒 in the timeout error.
        /// </summary>
        protected async Task<CommandResult> RunCommandAsync(string command, string arguments, bool showOutput = true, int timeout = 0, bool showWindow = false)
        {
            CommandResult result = new CommandResult();
            StringBuilder outputBuilder = new StringBuilder();
            StringBuilder errorBuilder = new StringBuilder();

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = command,
                Arguments = arguments,
                WindowStyle = showWindow ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden,
                Verb = "runas",//始终以管理员身份运行
            };

            // Showing a window needs UseShellExecute true, which rules out stream redirection.
            // That is why output is captured only in the hidden branch.
            if (showWindow)
            {
                // 显示窗口时直接运行
                startInfo.UseShellExecute = true;
                startInfo.CreateNoWindow = false;
            }
            else
            {
                // 隐藏窗口时重定向输出
                startInfo.FileName = "cmd.exe";
                // 构建完整命令，包括arguments参数
                string fullCommand = command;
                if (!string.IsNullOrEmpty(arguments))
                {
                    fullCommand += $" {arguments}";
                }
                // Example: npm with install -g clawhub@latest becomes /c "npm install -g
                // clawhub@latest", so cmd.exe resolves and runs the whole line.
                startInfo.Arguments = $"/c \"{fullCommand}\"";
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.WorkingDirectory = Environment.CurrentDirectory;
            }

            Process process = new Process { StartInfo = startInfo };

            try
            {
                if (!process.Start())
                {
                    result.Error = "进程启动失败";
                    return result;
                }
                if (!showWindow)
                {
                    // 异步读取输出
                    Task<string> outputTask = process.StandardOutput.ReadToEndAsync();
                    // Both reads are started before waiting for exit. This keeps the pipes
                    // drained, so a child writing more than a pipe buffer holds cannot stall while
                    // this side waits.
                    Task<string> errorTask = process.StandardError.ReadToEndAsync();

                    if (timeout == 0)
                    {
                        // 使用默认超时
                        await Task.Run(() => process.WaitForExit());
                    }
                    else
                    {
                        // 使用指定超时
                        bool exited = await Task.Run(() => process.WaitForExit(timeout));
                        // On timeout the process is killed and the method returns before reading
                        // the streams, so the result carries only the timeout message.
                        if (!exited)
                        {
                            process.Kill();
                            result.Error = $"命令{command} {arguments}执行超时 ({timeout / 1000}秒)";
                            return result;
                        }
                    }

                    result.Output = await outputTask;
                    result.Error = await errorTask;
                    if (showOutput)
                    {
                        if (!string.IsNullOrEmpty(result.Output)) Debug($"[CMD输出] {result.Output}");
                        if (!string.IsNullOrEmpty(result.Error)) Debug($"[CMD错误] {result.Error}");
                    }
                }
                else
                {
                    // 显示窗口时，等待进程完成但不捕获输出
                    if (timeout == 0)
                    {
                        // 使用默认超时
                        await Task.Run(() => process.WaitForExit());
                    }
                    else
                    {
                        // 使用指定超时
                        bool exited = await Task.Run(() => process.WaitForExit(timeout));
                        if (!exited)
                        {
                            process.Kill();
                            result.Error = $"命令{command} {arguments}执行超时 ({timeout / 1000}秒)";
                            return result;
                        }
                    }
                }

                // Success means exit code 0. The code is recorded in both branches.
                result.Success = process.ExitCode == 0;
                result.ExitCode = process.ExitCode;
                return result;
            }
            catch (ShutdownException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Debug($"执行命令 {command} {arguments}出错: {ex.Message}");
                return CommandResult.GetFailed(ex.Message);
            }
            finally
            {
                // Runs on every path, including the early returns after a failed start or a
                // timeout.
                process.Close();
                process.Dispose();
            }
        }

        protected void Info(string message)
        {
            _logger.Info(message);
        }

        protected void Debug(string message)
        {
            _logger.Debug(message);
        }

        public virtual async Task<bool> IsAuthExpiredAsync()
        {
            // 第四步：执行验证命令 openclaw models status
            CommandResult result = await RunCommandAsync(OpenClawCliName, "models status", showOutput: true, showWindow: false);
            // Counts as expired when the status output ends in "expires in 0m" plus a newline, or
            // lacks "expires in" entirely. Example: "expires in 12m\n" is valid, while "expires in
            // 0m\n" or output with neither phrase is expired.
            bool isAuthExpired = result.Output.EndsWith("expires in 0m\n") || !result.Output.Contains("expires in");
            return isAuthExpired;
        }

        public virtual async Task<bool> AuthQwenAsync()
        {
            bool isAuthed = false;
            int retryCount = 0;
            int maxRetryCount = 3;
            CommandResult commandResult = new CommandResult { Success = false };
            // Up to three login attempts, each limited to 90 seconds, stopping at the first zero
            // exit code. Only the last attempt's output and error are logged on failure.
            while (!isAuthed && retryCount < maxRetryCount)
            {
                commandResult = await RunCommandAsync(OpenClawCliName, "models auth login --provider qwen-portal", showOutput: true, timeout: 90 * 1000, showWindow: false);
                isAuthed = commandResult.Success;
                retryCount++;
            }
            if (!commandResult.Success)
            {
                _logger.Error("认证失败: Output:" + commandResult.Output + " Error:" + commandResult.Error);
            }
            return commandResult.Success;
        }

        public async Task<bool> ConfigOpenClawAsync()
        {
            // 第六步：执行配置命令 openclaw onboard --install-daemon
            Info("步骤 3.1: openclaw手动配置...");
            // Runs in a visible window, so nothing is captured and the result depends only on the
            // exit code.
            CommandResult installResult = await RunCommandAsync(OpenClawCliName, "onboard --install-daemon", showOutput: true, showWindow: true);
            return installResult.Success;
        }

        public abstract Task<bool> StartGateway();

        public abstract Task<bool> InstallOpenClawAsync();

        /// <summary>
        /// Tool name used by every OpenClaw command here. OpenClawCN and OpenClawGreen both return
        /// openclaw-cn.
        /// </summary>
        protected abstract string OpenClawCliName { get; }

        protected override void DisposeCore()
        {
            // After disposal the logger is null, so the logging helpers and the steps that use
            // them cannot run anymore.
            _logger = null;
            _eventAggregator = null;
            base.DisposeCore();
        }
    }
}
