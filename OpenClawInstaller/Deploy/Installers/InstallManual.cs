/*
 * Runs only the OpenClaw configuration step. A false result is passed to AppUtils.Assert together
 * with an exception to raise, and InstallerBase.InstallAsync catches that exception and returns it
 * as a failed CommandResult.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Utils;
using OpenClawInstaller.OpenClaws;
using System;
using System.Threading.Tasks;

namespace OpenClawInstaller.Deploy.Installers
{
    /// <summary>
    /// 单纯初始化配置
    /// </summary>
    internal class InstallManual : InstallerBase
    {
        public InstallManual(ILogger logger, IOpenClawInstaller install) : base(logger, install)
        {
        }

        protected override async Task InstallAsyncCore()
        {
            var isSucceed=await _install.ConfigOpenClawAsync();
            AppUtils.Assert(isSucceed,new Exception("配置OpenClaw失败"));
        }
    }
}
