/*
 * Free-mode start step. It asks the starter whether the current login has expired. When it has, it
 * writes the bundled free-mode openclaw.json and auth-profiles.json into the target config folder
 * and reports failure, which StartQwenFree takes as its cue to log in. The constructor fixes the
 * resource folder from the model directory name and creates the agent auth folder up front.
 * TryLoadDefaultConfig reads both files from application resources, rewrites the workspace path
 * and port in openclaw.json, and turns any exception into false.
 */
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.Utils;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Exceptions;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using Newtonsoft.Json.Linq;
using OpenClawInstaller.Models;
using OpenClawInstaller.OpenClaws;
using OpenClawInstaller.Views.Windows;
using OpenClawInstaller.Helpers;

namespace OpenClawInstaller.Deploy.Starters.Frees
{
    internal abstract class StartFreeBase : StartBase
    {
        /// <summary>
        /// Relative resource folder that both bundled files are read from, for example
        /// OpenClawConfigs\Free\Qwen when the model directory name is Qwen.
        /// </summary>
        private string _configOriginDir;

        /// <summary>
        /// Holds auth-profiles.json under agents\main\agent of the target config folder. The folder
        /// is created in the constructor, so the later write does not depend on it already
        /// existing.
        /// </summary>
        private string _authConfigDir;
        private string _authConfigPath;


        public StartFreeBase(ILogger logger, IOpenClawStarter starter, string modelDirName) : base(logger, starter)
        {
            _configOriginDir = Path.Combine("OpenClawConfigs", "Free", modelDirName.AssertArgumentNotNull(nameof(modelDirName)));
            //免费配置文件小龙虾会自动读取，所以这里先初始化好qwen免费模式的默认配置文件
            _authConfigDir = Path.Combine(_configTargetDir, "agents", "main", "agent");
            _authConfigDir.TryCreateDir();
            _authConfigPath = Path.Combine(_authConfigDir, "auth-profiles.json");
        }

        /// <summary>
        /// Succeeds only while the login is still valid. Otherwise it refreshes the default files
        /// and returns a failed result even when the write worked.
        /// </summary>
        public override async Task<CommandResult> StartOpenClawAsyncCore(bool overwriteConfig)
        {
            TrackLaunch("AuthQwenIsOrNotExpired");
            bool isAuthExpired = await _starter.IsAuthExpiredAsync();
            if (!isAuthExpired)
            {
                //如果认证没有过期，说明已经认证过且没有过期，无需继续
                return CommandResult.GetSuccess();
            }
            else
            {
                TrackLaunch("LoadFreeDefaultConfig");
                // The boolean result is ignored here because write errors are already shown and
                // logged inside TryLoadDefaultConfig.
                TryLoadDefaultConfig(overwriteConfig);
                _logger.Debug("免费认证已过期");
                return CommandResult.GetFailed("免费认证已过期");
            }
        }

        protected override bool TryLoadDefaultConfig(bool overwriteConfig)
        {
            try
            {
                // Existing files are kept only when both are present. If either one is missing,
                // both are rewritten, so a lone openclaw.json is replaced as well.
                if (!overwriteConfig && File.Exists(_configTargetPath) && File.Exists(_authConfigPath))
                {
                    return false;
                }

                UpdateStatus("正在加载默认配置文件...");

                // ===== 1. 写 openclaw.json =====
                string openclawContent = null;

                // If this resource is not found, the content stays null and JObject.Parse below
                // throws, which ends in the catch with a false result.
                var openclawRes = Application.GetResourceStream(
                    new Uri(Path.Combine(_configOriginDir, "openclaw.json"), UriKind.Relative));
                if (openclawRes != null)
                {
                    using (var reader = new StreamReader(openclawRes.Stream))
                    {
                        openclawContent = reader.ReadToEnd();
                    }
                }

                _configTargetDir.TryCreateDir();

                // If agents or defaults is absent from the bundled JSON, the chained indexers
                // throw and the catch returns false. The workspace is pointed at a workspace
                // folder inside the target config folder.
                JObject config = JObject.Parse(openclawContent);
                //免费配置文件小龙虾会自动读取，所以这里先初始化好qwen免费模式的默认配置文件
                config["agents"]["defaults"]["workspace"] = Path.Combine(_configTargetDir, "workspace");
                // The base class edits the same JObject before serialization, so its change ends
                // up in the written file.
                WriteDefaultPortToConfig(config);

                openclawContent = config.ToString(Newtonsoft.Json.Formatting.Indented);
                // Encoding.UTF8 writes a byte-order mark here, while auth-profiles.json below is
                // written with UTF8Encoding(false), which writes none.
                File.WriteAllText(_configTargetPath, openclawContent, Encoding.UTF8);

                LogToFile($"默认配置文件已写入: {_configTargetPath}");

                // ===== 2. 写 auth-profiles.json =====
                string authContent = null;

                var authRes = Application.GetResourceStream(
                    new Uri(Path.Combine(_configOriginDir, "auth-profiles.json"), UriKind.Relative));
                if (authRes != null)
                {
                    using (var reader = new StreamReader(authRes.Stream))
                    {
                        authContent = reader.ReadToEnd();
                    }
                }
                // This is reached only after openclaw.json is written. A failure here therefore
                // leaves the new openclaw.json in place while the method returns false.
                File.WriteAllText(_authConfigPath, authContent, new UTF8Encoding(false));
                LogToFile($"默认配置文件已写入: {_authConfigPath}");

                return true;
            }
            catch (Exception ex)
            {
                // A missing resource, malformed JSON or I/O error is shown in the status and
                // logged in full, and the caller sees only false.
                UpdateStatus($"❌ 加载默认配置文件失败: {ex.Message}");
                LogToFile($"LoadDefaultConfig异常: {ex}");
                return false;
            }
        }
    }
}
