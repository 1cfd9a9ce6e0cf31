/*
 * Selectable entry for one model provider. It holds the provider's fixed URLs and image, the
 * chosen model name and API key, and a validity flag. The model name starts as the first
 * predefined model for the provider. Changing the model name or the key clears the flag, and
 * ValidateApiKeyAsync sets it from a single live call through GeneralService against the
 * provider's fixed base URL, showing the outcome in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using OpenClawInstaller.BigModels;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Utils;

namespace OpenClawInstaller.Models
{
    internal class ModelInfoModel : NotifyBase
    {
        private bool _isSelected;
        private string _modelName;
        private string _apiKey;
        private bool _isValid;

        public EnumModelProvider ModelProvider { get; }

        public string ApiUrl { get; }
        
        public string BackImage { get; }

        public ModelInfoModel(EnumModelProvider modelProvider, string apiUrl, string backImage, string cuXiao, string getAccountUrl, string getApiKeyUrl) : base(false)
        {
            ModelProvider = modelProvider;
            ApiUrl = apiUrl.AssertArgumentNotNull(nameof(apiUrl));
            BackImage = backImage.AssertArgumentNotNull(nameof(backImage));
            CuXiao = cuXiao.AssertArgumentNotNull(nameof(cuXiao));
            GetAccountUrl = getAccountUrl.AssertArgumentNotNull(nameof(getAccountUrl));
            GetApiKeyUrl = getApiKeyUrl.AssertArgumentNotNull(nameof(getApiKeyUrl));
            // ModelName is seeded from the first entry, so the list for the provider must hold at
            // least one name.
            PreDefineModels = AppConstants.PredefineModels[modelProvider];
            ModelName =PreDefineModels[0];
        }

        public string CuXiao { get; }
        
        public string GetAccountUrl { get; }

        public string GetApiKeyUrl { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => this.SetProperty(ref _isSelected, value);
        }

        public string ModelName
        {
            get => _modelName;
            set
            {
                // Validity is cleared only when SetProperty reports a change, so assigning the
                // same name again keeps an earlier successful validation.
                if (this.SetProperty(ref _modelName, value))
                {
                    IsValid = false;
                }
            }
        }

        public IList<string> PreDefineModels { get; private set; }

        public string ApiKey
        {
            get => _apiKey;
            set
            {
                if (this.SetProperty(ref _apiKey, value))
                {
                    IsValid = false;
                }
            }
        }

        public bool IsValid
        {
            get => _isValid;
            // Outside this assembly the flag is read-only, so a validation result cannot be faked
            // through the public surface.
            internal set => this.SetProperty(ref _isValid, value);
        }

        /// <summary>
        /// A blank URL or key shows a dialog and returns false without touching IsValid. Otherwise
        /// it makes one connection attempt with the current model name and key.
        /// </summary>
        public async Task<bool> ValidateApiKeyAsync()
        {
            if (String.IsNullOrWhiteSpace(ApiUrl))
            {
                MyAppUtils.ShowMessageDialog("API 地址为空，请先选择模型。");
                return false;
            }

            if (String.IsNullOrWhiteSpace(ApiKey))
            {
                MyAppUtils.ShowMessageDialog("请先输入 API Key。");
                return false;
            }

            // 实际校验：使用大模型测试
            ApiResponse response = ApiResponse.Failure("尚未执行");
            // Each of the four providers maps to its own base URL. Any other provider throws
            // NotSupportedException instead of returning false.
            switch (ModelProvider)
            {
                case EnumModelProvider.ZhipuAI:
                    response = await new GeneralService(ModelName, ApiKey, "https://open.bigmodel.cn/api/paas/v4/").ConnectAsync();
                    break;
                case EnumModelProvider.Qwen:
                    response = await new GeneralService(ModelName, ApiKey, "https://dashscope.aliyuncs.com/compatible-mode/v1").ConnectAsync();
                    break;
                case EnumModelProvider.DeepSeek:
                    response = await new GeneralService(ModelName, ApiKey, "https://api.deepseek.com").ConnectAsync();
                    break;
                case EnumModelProvider.DouBao:
                    response = await new GeneralService(ModelName, ApiKey, "https://ark.cn-beijing.volces.com/api/v3/").ConnectAsync();
                    break;
                default:
                    throw new NotSupportedException();
            }

            // The flag follows the response, so a failed attempt also clears an earlier success.
            IsValid = response.IsSuccess;
            if (response.IsSuccess)
            {
                MyAppUtils.ShowMessageDialog("验证成功！");
            }
            else
            {
                MyAppUtils.ShowMessageDialog("验证失败：" + response.Message);
            }

            // Tracks the model name and outcome after the dialog, but not the key.
            MyAppUtils.TrackConfig("验证模型可用性：模型名：" + ModelName + " 结果: " + (IsValid ? "成功" : "失败"));
            return IsValid;
        }

        /// <summary>
        /// Clears and drops the predefined list before the base dispose. PreDefineModels is null
        /// afterwards, so members that read it must not run after disposal.
        /// </summary>
        protected override void DisposeCore()
        {
            PreDefineModels.Clear();
            PreDefineModels = null;
            base.DisposeCore();
        }
    }
}
