/*
 * Installs a prepackaged OpenClaw environment instead of using npm. It fetches a small JSON reply
 * holding the package URL, downloads the zip to the temp folder, extracts it into the environment
 * folder and deletes the zip. Progress is published on InstallActionChangedEvent and tracked
 * through MyAppUtils. Any failure removes the temp zip and the extracted package folder and
 * rethrows with context, so a later run starts over. The gateway is started without waiting for it
 * to exit.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using Newtonsoft.Json;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Events;
using OpenClawInstaller.Helpers;
using OpenClawInstaller.Models;
using OpenClawInstaller.Utils;
using Prism.Events;
using System;
using System.IO;
using System.Threading.Tasks;

namespace OpenClawInstaller.OpenClaws
{
    internal class OpenClawGreen : OpenClawBase, IGreen
    {
        public OpenClawGreen(ILogger logger, IEventAggregator eventAggregator) : base(logger, eventAggregator)
        {
            // 部署包的目录在第一条openclaw-cn命令（免费模式的models status与登录）之前就要在PATH中
            MyAppUtils.AddProcessEnvParamPath(Path.Combine(AppConstants.OpenClawEnvDir, "openclaw-cn", "nodejs"));
            MyAppUtils.AddProcessEnvParamPath(Path.Combine(AppConstants.OpenClawEnvDir, "openclaw-cn", "nodejs", "node_modules"));
        }

        protected override string OpenClawCliName => "openclaw-cn";

        public override async Task<bool> InstallOpenClawAsync()
        {
            Info("步骤 2.2: 下载openclaw-cn部署包...");
            // 失败时只删除部署包自己的目录，不能删除整个本地应用数据目录
            string targetDirPath = Path.Combine(AppConstants.OpenClawEnvDir, AppConstants.ExtractZipDirName);
            // When AppConstants.IsOpenClawInstalled is set, download and extraction are skipped
            // entirely.
            if (AppConstants.IsOpenClawInstalled)
            {
                Info("OpenClaw环境已存在，跳过下载和解压。");
                Debug("✅ OpenClaw基础安装完成。");
                return true;
            }

            // The temp path is fixed, so a zip left by an earlier run skips the URL lookup and
            // download and goes straight to extraction.
            string tempZipPath = Path.Combine(Path.GetTempPath(), "openclaw-cn.zip");
            try
            {
                if (!tempZipPath.IsFileExists())
                {
                    // 先获取部署包的下载地址
                    string configUrl = "https://downloads.example/pull/record/getAliCDNDownloadInfo?bucketName=windows-aimodel&filePath=openclaw/openclaw-cn.zip";
                    string dataFilePath = Path.Combine(Path.GetTempPath(), "openclaw-cn-zip-url.json");
                    if (!await MyAppUtils.DownloadToAsync(configUrl, dataFilePath))
                    {
                        throw new Exception("部署包的配置文件下载失败");
                    }

                    ConfigModel model = JsonConvert.DeserializeObject<ConfigModel>(File.ReadAllText(dataFilePath));
                    string envZipUrl = model.data;
                    // A blank URL stops the install before the large download begins.
                    if (envZipUrl.IsNullOrBlank())
                    {
                        throw new Exception("部署包的链接获取失败");
                    }

                    _eventAggregator.GetEvent<InstallActionChangedEvent>().Publish("正在下载需要的部署包");
                    MyAppUtils.TrackAction("Download_OpenClaw_Zip", "下载OpenClaw部署包");
                    Info("开始下载OpenClaw环境包: " + envZipUrl);
                    if (!await MyAppUtils.DownloadToAsync(envZipUrl, tempZipPath))
                    {
                        throw new Exception("部署包下载失败");
                    }
                    Info("下载完成，开始解压...");
                    // The URL reply file is deleted only after the zip download succeeds.
                    if (dataFilePath.IsFileExists())
                    {
                        File.Delete(dataFilePath);
                    }
                }

                _eventAggregator.GetEvent<InstallActionChangedEvent>().Publish("下载完成，开始解压");
                MyAppUtils.TrackAction("Extract_OpenClaw_Zip", "下载OpenClaw部署包");
                // Extraction runs on a thread-pool thread, which keeps the caller's thread free
                // while files are written into OpenClawEnvDir.
                await Task.Run(() => ZipHelper.ExtractZipWithLongPathSupport(tempZipPath, AppConstants.OpenClawEnvDir, true));
                Info("解压完成，文件已保存到: " + targetDirPath);

                // 解压成功后清理压缩包
                try
                {
                    if (File.Exists(tempZipPath))
                    {
                        File.Delete(tempZipPath);
                    }
                }
                catch (Exception deleteEx)
                {
                    _logger.Error("解压成功后压缩包删除失败: " + deleteEx.Message);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("下载或解压失败: " + ex.Message);
                // Cleanup errors are logged but never replace the original error, which is
                // rethrown below with ex as its inner exception.
                try
                {
                    // 损坏的部署包不留在临时目录，下次重新下载
                    if (tempZipPath.IsFileExists())
                    {
                        File.Delete(tempZipPath);
                    }
                    if (targetDirPath.IsDirectoryExists())
                    {
                        Directory.Delete(targetDirPath, true);
                    }
                }
                catch (Exception cleanupEx)
                {
                    _logger.Error("下载或解压失败后尝试删除解压的目录也失败: " + cleanupEx.Message);
                }
                throw new Exception("OpenClaw环境安装失败: " + ex.Message, ex);
            }

            Debug("✅ OpenClaw基础安装完成。");
            return true;
        }

        /// <summary>
        /// Stops any background process through TryKillBackProcess first, then starts the gateway
        /// hidden and returns true at once. The task is not awaited, so a gateway that fails to
        /// start is not reported here.
        /// </summary>
        public override Task<bool> StartGateway()
        {
            Info("步骤 4: 启动网关...");
            MyAppUtils.TryKillBackProcess(_logger);
            // 网关常驻运行，不等待其退出
            RunCommandAsync("openclaw-cn", "gateway", showOutput: true, showWindow: false);
            return Task.FromResult(true);
        }
    }
}
