/*
 * Writes an openclaw.json built from a template that ships as an application resource under
 * OpenClawConfigs\ApiKey\<modelDirName>. The constructor puts the API key into the process-level
 * DASHSCOPE_API_KEY variable. TryLoadDefaultConfig fills in the workspace and the gateway port,
 * then saves the result as indented UTF-8 at the path StartBase fixed.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.OpenClaws;
using System;
using System.IO;
using System.Text;
using System.Windows;

namespace OpenClawInstaller.Deploy.Starters.Fees.ApiKeys
{
    internal class StartApiKeyBase : StartFeeBase
    {
        private string _configOriginDir;

        public StartApiKeyBase(ILogger logger, IOpenClawStarter starter,string modelDirName,string apiKey) : base(logger, starter)
        {
            _configOriginDir = Path.Combine("OpenClawConfigs","ApiKey", AppUtils.AssertArgumentNotNull(modelDirName, nameof(modelDirName)));

            Environment.SetEnvironmentVariable("DASHSCOPE_API_KEY", AppUtils.AssertArgumentNotNull(apiKey, nameof(apiKey)), EnvironmentVariableTarget.Process);
        }



        /// <summary>
        /// 加载默认配置文件并写入目标目录
        /// </summary>
        protected override bool TryLoadDefaultConfig(bool overwriteConfig)
        {
            try
            {
                // A false return means either that an existing config was kept or that loading
                // failed; the value alone does not tell the two cases apart.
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
                _configTargetDir.TryCreateDir();
                var json = JObject.Parse(configJson);
                // The workspace is always the workspace folder beside the config, for example
                // <user profile>\.openclaw\workspace, rather than a folder the user chooses.
                json["agents"]["defaults"]["workspace"] = Path.Combine(_configTargetDir, "workspace");
                WriteDefaultPortToConfig(json);

                configJson = json.ToString(Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(_configTargetPath, configJson, Encoding.UTF8);
                UpdateStatus($"✅ 默认配置文件已加载: {_configTargetPath}");
                LogToFile($"默认配置文件已写入: {_configTargetPath}");
                return true;
            }
            catch (Exception ex)
            {
                // Any error while reading, parsing, editing or writing lands here and is reported
                // as false rather than thrown.
                UpdateStatus($"❌ 加载默认配置文件失败: {ex.Message}");
                LogToFile($"LoadDefaultConfig异常: {ex}");
                return false;
            }
        }
    }
}
