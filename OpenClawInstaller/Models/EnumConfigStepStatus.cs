namespace OpenClawInstaller.Models
{
    /// <summary>
    /// “配置”界面的子步骤的状态枚举
    /// </summary>
    internal enum EnumConfigStepStatus
    {
        //未开始
        Ready,

        /// <summary>
        /// 正在配置中
        /// </summary>
        During,

        /// <summary>
        /// 该步骤稳健完成
        /// </summary>
        Finish
    }
}
