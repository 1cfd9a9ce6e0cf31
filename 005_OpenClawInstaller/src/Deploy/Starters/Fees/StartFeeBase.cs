using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Exceptions;
using OpenClawInstaller.Contracts;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.OpenClaws;
using OpenClawInstaller.Views;
using OpenClawInstaller.Views.Windows;
using System.Threading.Tasks;

namespace OpenClawInstaller.Deploy.Starters.Fees
{
    abstract class StartFeeBase : StartBase
    {
        protected StartFeeBase(ILogger logger, IOpenClawStarter starter) : base(logger, starter)
        {
        }

        public override Task<CommandResult> StartOpenClawAsyncCore(bool overwriteConfig)
        {
            TrackLaunch("LoadFeeDefaultConfig");
            TryLoadDefaultConfig(overwriteConfig);
            return Task.FromResult(CommandResult.GetSuccess());
        }
    }
}
