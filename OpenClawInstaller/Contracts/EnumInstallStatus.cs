namespace OpenClawInstaller.Contracts
{
    /// <summary>
    /// 安装状态
    /// </summary>
    internal enum EnumInstallStatus
    {
        /// <summary>
        /// 准备安装
        /// </summary>
        Ready,

        /// <summary>
        /// 安装中
        /// </summary>
        Installing,

        /// <summary>
        /// 安装完成
        /// </summary>
        Installed,

        /// <summary>
        /// 安装失败
        /// </summary>
        InstallFailed,

        /// <summary>
        /// 启动进行中
        /// </summary>
        Starting,

        /// <summary>
        /// 启动失败
        /// </summary>
        LunchFailed,

        /// <summary>
        /// 启动成功
        /// </summary>
        Started 
    }
}
