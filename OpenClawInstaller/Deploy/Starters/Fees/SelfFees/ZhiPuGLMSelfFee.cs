/*
 * Self-key Zhipu setup using the OpenClawConfigs\Fee\ZhiPuGLM template and the zhipu provider
 * node; choosing GLM-5 makes the primary model zhipu/GLM-5.
 */
using IxdaLia.Pure.Contracts;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.OpenClaws;

namespace OpenClawInstaller.Deploy.Starters.Fees.SelfFees
{
    /// <summary>
    /// 智谱自定义Token
    /// </summary>
    internal class ZhiPuGLMSelfFee : StartSelfFeeBase
    {
        public ZhiPuGLMSelfFee(ILogger logger, IOpenClawStarter starter) : base(logger, starter, "ZhiPuGLM")
        {
        }

        protected override string PrimaryModelPath => "zhipu/{0}";

        protected override string NodeName => "zhipu";
    }
}
