using System;

namespace OpenClawInstaller.Common
{
    /// <summary>
    /// 程序信息
    /// </summary>
    internal class AppInformation
    {
        public static AppInformation Current { get; } = new AppInformation();

        /// <summary>
        /// 程序包名
        /// </summary>
        public string PackageName { get; } = typeof(AppInformation).Assembly.GetName().Name!;

        /// <summary>
        /// 程序版本
        /// </summary>
        public string AppVersion { get; } = typeof(AppInformation).Assembly.GetName().Version!.ToString();

        /// <summary>
        /// 程序运行的平台
        /// </summary>
        public PlatformID Platform => Environment.OSVersion.Platform;

        /// <summary>
        /// 厂商登录服务颁发的授权密钥：这里没有该服务，不生成密钥，始终为null
        /// </summary>
        public string? AuthKey => null;
    }
}
