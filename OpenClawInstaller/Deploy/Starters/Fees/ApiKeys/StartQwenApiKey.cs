/*
 * Qwen variant: reads its template from OpenClawConfigs\ApiKey\Qwen and passes a fixed key string
 * for DASHSCOPE_API_KEY.
 */
using IxdaLia.Pure.Contracts;
using OpenClawInstaller.OpenClaws;

namespace OpenClawInstaller.Deploy.Starters.Fees.ApiKeys
{
    internal class StartQwenApiKey : StartApiKeyBase
    {
        public StartQwenApiKey(ILogger logger, IOpenClawStarter starter) : base(logger, starter,"Qwen","YOUR_QWEN_API_KEY")
        {
        }
    }
}
