using System.ComponentModel;

namespace OpenClawInstaller.Contracts.New
{
    /// <summary>
    /// 部署，配置状态(2026-03-27曾经进行了重大改革，以前的状态已作废)
    /// </summary>
    internal enum EnumNewStatus:byte
    {
        #region 部署，使用部署包（当前使用的默认部署方式）
        /// <summary>
        /// 随时可以部署
        /// </summary>
        [Description("随时可以部署")]
        ReadyToInstall,

        /// <summary>
        /// 下载并解压部署包中
        /// </summary>
        [Description("下载并解压部署包中")]
        Installing,

        /// <summary>
        /// 下载并解压部署包完成
        /// </summary>
        [Description("下载并解压部署包完成")]
        Installed,

        /// <summary>
        /// 下载或解压部署包失败
        /// </summary>
        [Description("部署失败")]
        InstallFailed=9,

        #endregion

        #region 配置

        /// <summary>
        /// 步骤1：介绍部署步骤
        /// </summary>
        [Description("介绍部署步骤")]
        Introduce=3,

        /// <summary>
        /// 步骤2：环境检查(暂时没有真的用到)
        /// </summary>
        [Description("环境检查")]
        CheckEnvironment,

        /// <summary>
        /// 步骤3：配置AI模型
        /// </summary>
        [Description("配置AI模型")]
        ConfigAIModel,

        /// <summary>
        /// 步骤4：配置工作空间路径
        /// </summary>
        [Description("配置工作空间路径")]
        ConfigWorkSpace,

        /// <summary>
        /// 配置完成，等待网关启动成功
        /// </summary>
        [Description("配置完成，等待网关启动成功")]
        WaitToUse,

        /// <summary>
        /// 已有配置的情况下，直接等待启动成功
        /// </summary>
        [Description("已有配置的情况下，直接等待启动成功")]
        WaittingStart = 11,

        /// <summary>
        /// 启动完成
        /// </summary>
        [Description("启动完成")]
        Started=8,

        /// <summary>
        /// 启动失败
        /// </summary>
        [Description("启动失败")]
        LunchFailed=10
        #endregion

    }
}
