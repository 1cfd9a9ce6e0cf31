/*
 * Exception type that InstallerBase.InstallAsync rethrows instead of turning it into a failed
 * CommandResult.
 */
using System;

namespace OpenClawInstaller.Contracts
{
    /// <summary>
    /// 对于整个应用集成异常
    /// </summary>
    internal class ShutdownException:Exception
    {
        public ShutdownException()
        {
            
        }
    }
}
