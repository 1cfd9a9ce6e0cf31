/*
 * Self-key DouBao setup: reads the OpenClawConfigs\Fee\DouBao template and fills the volcengine
 * provider node, so a model name M becomes the primary model volcengine/M.
 */
using IxdaLia.Pure.Contracts;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.OpenClaws;

namespace OpenClawInstaller.Deploy.Starters.Fees.SelfFees
{
    /// <summary>
    /// 豆包
    /// </summary>
    internal class DouBaoSelfFee : StartSelfFeeBase
    {
        public DouBaoSelfFee(ILogger logger, IOpenClawStarter starter) : base(logger, starter, "DouBao")
        {
        }

        protected override string PrimaryModelPath => "volcengine/{0}";

        protected override string NodeName => "volcengine";
    }
}
