/*
 * Installer whose only core step is the OpenClaw install call. InstallerBase reports a failure
 * only if that call throws.
 */
using IxdaLia.Pure.Contracts;
using OpenClawInstaller.OpenClaws;
using System.Threading.Tasks;

namespace OpenClawInstaller.Deploy.Installers
{
    /// <summary>
    /// Green版本，直接安装OpenClaw
    /// </summary>
    internal class GreenInstaller : InstallerBase
    {
        public GreenInstaller(ILogger logger, IOpenClawInstaller install) : base(logger, install)
        {
        }

        protected override Task InstallAsyncCore()
        {
            return _install.InstallOpenClawAsync();
        }
    }
}
