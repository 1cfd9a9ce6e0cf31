/*
 * Configures OpenClaw to call models through the NetPower proxy URL instead of a user key. Config
 * must run first: it stores and creates the workspace folder, builds a token from the logged-in
 * account and app details, and sets DASHSCOPE_API_KEY and BASE_URL for this process.
 * TryLoadDefaultConfig then reads the OpenClawConfigs\NetPower template, points its workspace at
 * that folder, sets the gateway port, and writes openclaw.json.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Netpower.AppBase;
using Netpower.Models.App;
using OpenClawInstaller.Common;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.OpenClaws;
using OpenClawInstaller.Pay;
using OpenClawInstaller.Utils;
using System;
using System.IO;
using System.Text;
using System.Windows;

namespace OpenClawInstaller.Deploy.Starters.Fees.NetPower
{
    /// <summary>
    /// 网络强国大佬提供的API模式
    /// </summary>
    internal class NetPowerFee : StartFeeBase, INetPowerFee
    {
        private string _configOriginDir;


        private string _workspacePath;

        public NetPowerFee(ILogger logger, IOpenClawStarter starter) : base(logger, starter)
        {
            _configOriginDir = Path.Combine("OpenClawConfigs", "NetPower");
        }

        public void Config(string workspacePath)
        {
            _workspacePath = AppUtils.AssertArgumentNotNull(workspacePath, nameof(workspacePath));
            _workspacePath.TryCreateDir();

            var id = AppManager.Current.Account.User.LoginId;
            var package = AppInformation.Current.PackageName;
            var appVersion = AppInformation.Current.AppVersion;
            var platform = AppInformation.Current.Platform.ToString();
            var key = AppInformation.Current.AuthKey;
            var loginType = AccountTypeEx.GetLoginPlatformString(AppManager.Current.Account.User.AccountType);

            // Joins six fields with semicolons in the order login id, package, version, platform,
            // auth key, login type, so the result has five separators. This string is stored where
            // a plain API key would otherwise go.
            var token = string.Join(";", id, package, appVersion, platform, key, loginType);
            Environment.SetEnvironmentVariable("DASHSCOPE_API_KEY", AppUtils.AssertArgumentNotNull(token, "apiKey"), EnvironmentVariableTarget.Process);
            // BASE_URL is the OpenClawProxyBaseUrl value from appsettings.json, read through the
            // config manager at this moment.
            Environment.SetEnvironmentVariable("BASE_URL",AppConstants.OpenClawProxyBaseUrl, EnvironmentVariableTarget.Process);

            _logger.Debug("写入ApiKey");
            MyAppUtils.TrackConfig($"验证通过的信息保存填充到配置文件：工作目录: {_workspacePath}");
        }



        /// <summary>
        /// 加载默认配置文件并写入目标目录
        /// </summary>
        protected override bool TryLoadDefaultConfig(bool overwriteConfig)
        {
            try
            {
                // An existing openclaw.json is kept unless overwriteConfig is true; in that case
                // false means nothing was written.
                if (!overwriteConfig && File.Exists(_configTargetPath))
                {
                    return false;
                }

                UpdateStatus($"正在加载默认配置文件...");
                string configJson = null;
                var configFileUri = Path.Combine(_configOriginDir, "openclaw.json");
                var streamResourceInfo = Application.GetResourceStream(new Uri(configFileUri, UriKind.Relative));
                if (streamResourceInfo != null)
                {
                    // Assembly is a program file, open a stream on it
                    using (var configFileStream = new StreamReader(streamResourceInfo.Stream))
                    {
                        configJson = configFileStream.ReadToEnd();
                    }
                }

                var json = JObject.Parse(configJson);



                // Uses the path stored by Config; if Config has not run, this field is still null.
                json["agents"]["defaults"]["workspace"] = _workspacePath;
                WriteDefaultPortToConfig(json);
                
                configJson = json.ToString(Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(_configTargetPath, configJson, Encoding.UTF8);
                UpdateStatus($"✅ 默认配置文件已加载: {_configTargetPath}");
                LogToFile($"默认配置文件已写入: {_configTargetPath}");
                return true;
            }
            catch (Exception ex)
            {
                // Any read, parse or write error is logged and returned as false.
                UpdateStatus($"❌ 加载默认配置文件失败: {ex.Message}");
                LogToFile($"LoadDefaultConfig异常: {ex}");
                return false;
            }
        }
    }
}
