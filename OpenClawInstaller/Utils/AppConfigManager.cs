/*
 * JSON configuration manager whose only addition is saving when the process exits.
 */
using IxdaLia.Atom.Utils.Configs;
using System;

namespace OpenClawInstaller.Utils
{
    /// <summary>
    /// 程序的配置：程序目录下的appsettings.json，释放时保存
    /// </summary>
    internal class AppConfigManager : JsonConfigManagerBase
    {
        /// <summary>
        /// 进程结束时释放（即保存），程序退出时已释放过则不再重复
        /// </summary>
        protected override void DisposeWhenAppExit()
        {
            // The handler lives for the whole process, so it also fires after App.OnExit has
            // already disposed this manager.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
        }
    }
}
