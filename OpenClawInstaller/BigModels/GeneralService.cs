/*
 * Passes model name, API key and base URL unchanged to BigModelBase and adds nothing else.
 */
namespace OpenClawInstaller.BigModels
{
    /// <summary>
    /// 兼容OpenAI接口的大模型服务，按模型名称、ApiKey和接口地址验证连接
    /// </summary>
    internal class GeneralService : BigModelBase
    {
        public GeneralService(string modelName, string apiKey, string baseUrl) : base(modelName, apiKey, baseUrl)
        {
        }
    }
}
