/*
 * Writes openclaw.json for a provider the user pays for with their own key. Config stores the
 * model name and workspace, creates the workspace folder, and sets DASHSCOPE_API_KEY for the
 * process. TryLoadDefaultConfig then loads the openclaw.json template from
 * OpenClawConfigs\Fee\<provider>, which must already contain the models.providers.<NodeName> and
 * agents.defaults.model nodes, and fills them in. Subclasses supply only the provider folder,
 * NodeName and the PrimaryModelPath format.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.OpenClaws;
using System;
using System.IO;
using System.Text;
using System.Windows;

namespace OpenClawInstaller.Deploy.Starters.Fees.SelfFees
{
    /// <summary>
    /// 自定义的Fee，参数支持工作空间，模型名称，ApiKey，需要你知道该模型的配置格式，以及支持Openclaw
    /// </summary>
    internal abstract class StartSelfFeeBase : StartFeeBase, ISelfFee
    {

        private string _configOriginDir;

        private string _workspacePath;
        private string _modelName;

        /// <summary>
        /// Format string with one {0} slot for the model name.
        /// </summary>
        protected abstract string PrimaryModelPath { get; }

        protected abstract string NodeName { get; }

        protected StartSelfFeeBase(ILogger logger, IOpenClawStarter starter, string providerDirName) : base(logger,starter)
        {
            _configOriginDir = Path.Combine("OpenClawConfigs", "Fee", AppUtils.AssertArgumentNotNull(providerDirName, nameof(providerDirName)));
        }

        public void Config(string workspacePath, string modelName, string apiKey)
        {
            _modelName = AppUtils.AssertArgumentNotNull(modelName, nameof(modelName));
            _workspacePath = AppUtils.AssertArgumentNotNull(workspacePath, nameof(workspacePath));
            _workspacePath.TryCreateDir();

            Environment.SetEnvironmentVariable("DASHSCOPE_API_KEY", AppUtils.AssertArgumentNotNull(apiKey, nameof(apiKey)), EnvironmentVariableTarget.Process);
        }



        /// <summary>
        /// 加载默认配置文件并写入目标目录
        /// </summary>
        protected override bool TryLoadDefaultConfig(bool overwriteConfig)
        {
            try
            {
                // An existing config is kept unless overwriteConfig is true.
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

                // Replaces the provider's model list with a single entry. For Qwen with qwen-plus,
                // models.providers.bailian.models becomes
                // [{"id":"qwen-plus","name":"qwen-plus","reasoning":false}].
                json["models"]["providers"][NodeName]["models"] = JToken.FromObject(new[] { new ModelInfo() { id = _modelName } });
                // The same example gives a primary model of bailian/qwen-plus, so the agent
                // default points at the single listed model.
                json["agents"]["defaults"]["model"]["primary"] = string.Format( PrimaryModelPath,_modelName);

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
                UpdateStatus($"❌ 加载默认配置文件失败: {ex.Message}");
                LogToFile($"LoadDefaultConfig异常: {ex}");
                return false;
            }
        }

    }
    /// <summary>
    /// Serialised shape of one model entry: name mirrors id, and reasoning is always false.
    /// </summary>
    class ModelInfo
    {
        public string id { get; set; }

        public string name => id;

        public bool reasoning { get; } = false;
    }
}
