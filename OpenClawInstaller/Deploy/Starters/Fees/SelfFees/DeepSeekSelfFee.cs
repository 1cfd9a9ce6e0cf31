/*
 * Sets up the self-fee start flow for the DeepSeek provider. It passes the name "DeepSeek" to
 * StartSelfFeeBase and overrides the node name and the primary-model path pattern that the base
 * class reads.
 */
using IxdaLia.Pure.Contracts;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.OpenClaws;
using System.IO.Ports;
using OpenClawInstaller.Models;
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using Newtonsoft.Json.Linq;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Utils;
using System.Windows;
using System.Windows.Controls;
using OpenClawInstaller.Deploy.Starters.Fees;

namespace OpenClawInstaller.Deploy.Starters.Fees.SelfFees
{
    class DeepSeekSelfFee : StartSelfFeeBase
    {
        public DeepSeekSelfFee(ILogger logger, IOpenClawStarter starter) : base(logger, starter, "DeepSeek")
        {
        }

        /// <summary>
        /// The {0} is a composite-format slot: formatted with string.Format and the model name
        /// deepseek-chat, it gives deepseek/deepseek-chat.
        /// </summary>
        protected override string PrimaryModelPath => "deepseek/{0}";

        protected override string NodeName => "deepseek";
    }
}
