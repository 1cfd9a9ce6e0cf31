/*
 * Self-key Qwen setup on the bailian provider node using the OpenClawConfigs\Fee\Qwen template;
 * choosing qwen3-max, for example, makes the primary model bailian/qwen3-max.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.OpenClaws;
using System.Windows;

namespace OpenClawInstaller.Deploy.Starters.Fees.SelfFees
{
    /// <summary>
    /// Qwen自定义模型
    /// </summary>
    internal class QwenSelfFee : StartSelfFeeBase
    {
        public QwenSelfFee(ILogger logger, IOpenClawStarter starter) : base(logger, starter, "Qwen")
        {
        }

        protected override string PrimaryModelPath => "bailian/{0}";

        protected override string NodeName => "bailian";
    }
}
