/*
 * Shared helpers for the installer. Usage events are only formatted into the application log, and
 * message boxes are marshalled to the UI thread. URLs and files open through the shell, and
 * downloads stream to disk, deleting any partial file on failure. The gateway is stopped by
 * finding node processes started from the bundled runtime. The logger is resolved from the Prism
 * container on every use, so these helpers need ILogger to be registered first, which
 * App.OnStartup does.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using Netpower.Analysis.Models;
using OpenClawInstaller.Common;
using OpenClawInstaller.Contracts;
using Prism.Ioc;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace OpenClawInstaller.Utils
{
    /// <summary>
    /// 程序自己的常用操作：统计、消息提示、打开网址或文件、下载、环境变量与网关进程
    /// </summary>
    internal static class MyAppUtils
    {
        /// <summary>
        /// One HttpClient is shared by all downloads for the life of the process instead of being
        /// created per call.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        private static ILogger Logger => ContainerLocator.Current.Resolve<ILogger>();

        #region 统计

        /// <summary>
        /// 记录统计事件：事件只写入程序日志，不发送到任何地方
        /// </summary>
        public static void Track(string eventName, CustomEventParams args)
        {
            // Each parameter becomes key=value and the pairs are joined with commas, e.g.
            // TrackDoc("Open") logs "[统计] OpenClawInstaller_Doc: Action=Open".
            Logger.Info($"[统计] {eventName}: {string.Join(", ", args.Select(p => $"{p.Key}={p.Value}"))}");
        }

        /// <summary>
        /// 记录只带一个动作的统计事件
        /// </summary>
        public static void TrackAction(string eventName, string action)
        {
            Track(eventName, new CustomEventParams { { "Action", action } });
        }

        /// <summary>
        /// 记录配置相关的动作
        /// </summary>
        public static void TrackConfig(string action) => TrackAction("OpenClawInstaller_Config", action);

        /// <summary>
        /// 记录打开文档的动作
        /// </summary>
        public static void TrackDoc(string action) => TrackAction("OpenClawInstaller_Doc", action);

        /// <summary>
        /// 初始化统计配置：没有远程统计服务，只在日志中记下统计事件所属的程序
        /// </summary>
        public static void InitTorlaVexConfig()
        {
            Logger.Info($"[统计] 事件只写入本地日志：{AppInformation.Current.PackageName} {AppInformation.Current.AppVersion} {AppInformation.Current.Platform}");
        }

        #endregion

        #region 消息

        /// <summary>
        /// 在当前活动窗口之上弹出模态消息框，关闭后才返回
        /// </summary>
        public static void ShowMessageDialog(string message)
        {
            // Invoke blocks the caller until the box is closed, and it can be called from any
            // thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The active window becomes the owner so the box stays above it; when no window is
                // active the box has no owner.
                var owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
                _ = owner is null ? MessageBox.Show(message, "提示") : MessageBox.Show(owner, message, "提示");
            });
        }

        /// <summary>
        /// 在界面线程弹出消息框，不等待其关闭
        /// </summary>
        public static void ShowMessage(string message)
        {
            // InvokeAsync queues the box and returns at once, so the caller cannot tell when it
            // closes.
            Application.Current.Dispatcher.InvokeAsync(() => MessageBox.Show(message, "提示"));
        }

        #endregion

        /// <summary>
        /// 用系统默认程序打开网址或文件
        /// </summary>
        public static void StartProcess(string urlOrFile)
        {
            try
            {
                // UseShellExecute lets the system choose the handler for a URL or a document; any
                // returned Process object is disposed at once without waiting.
                Process.Start(new ProcessStartInfo(urlOrFile) { UseShellExecute = true })?.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Error($"打开{urlOrFile}失败: {ex.Message}");
                ShowMessage($"打开失败: {urlOrFile}");
            }
        }

        /// <summary>
        /// 下载到文件
        /// </summary>
        /// <returns>是否下载成功；失败时不留下不完整的文件</returns>
        public static async Task<bool> DownloadToAsync(string url, string filePath)
        {
            try
            {
                // The folder is created before File.Create, which would fail on a missing
                // directory.
                Path.GetDirectoryName(filePath).TryCreateDir();
                // ResponseHeadersRead returns as soon as the headers arrive, so the body streams
                // into the file instead of being buffered in memory first.
                using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                // A non-success status throws here and is handled like any other failure.
                response.EnsureSuccessStatusCode();
                // The inner using closes the file before true is returned, so callers only ever
                // see a complete file.
                using (var fileStream = File.Create(filePath))
                {
                    await response.Content.CopyToAsync(fileStream).ConfigureAwait(false);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"下载{url}失败: {ex.Message}");
                // A failure to delete, e.g. a locked file, is ignored so the method still returns
                // false.
                try { File.Delete(filePath); } catch { }
                return false;
            }
        }

        /// <summary>
        /// 把目录加到当前进程的PATH最前面（已在PATH中时不再添加）
        /// </summary>
        public static void AddProcessEnvParamPath(string dir)
        {
            string currentPath = Environment.GetEnvironmentVariable("PATH") ?? "";
            // The comparison ignores case and trailing slashes, so C:\tools\ counts as already
            // present when PATH holds C:\tools.
            if (currentPath.Split(Path.PathSeparator).Any(p => p.TrimEnd('\\', '/').Equals(dir.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }
            // Only this process's PATH changes; child processes it starts inherit the change, but
            // the user and system PATH stay as they were.
            Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + currentPath, EnvironmentVariableTarget.Process);
        }

        /// <summary>
        /// 停止之前启动后仍在运行的网关：即部署包自带的node.exe运行的进程
        /// </summary>
        public static void TryKillBackProcess(ILogger logger)
        {
            // Only node processes whose executable is exactly this bundled node.exe are stopped;
            // any other node processes are left running.
            string nodeExe = Path.Combine(AppConstants.OpenClawEnvDir, AppConstants.ExtractZipDirName, "nodejs", "node.exe");
            foreach (var process in Process.GetProcessesByName("node"))
            {
                using (process)
                {
                    try
                    {
                        // MainModule can throw, for example for processes the user may not
                        // inspect; that falls into the catch and is logged at debug level.
                        if (string.Equals(process.MainModule?.FileName, nodeExe, StringComparison.OrdinalIgnoreCase))
                        {
                            // Kill(true) also stops every child process of the gateway.
                            process.Kill(true);
                            logger.Info($"已停止网关进程: {process.Id}");
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Debug($"停止网关进程{process.Id}失败: {ex.Message}");
                    }
                }
            }
        }
    }
}
