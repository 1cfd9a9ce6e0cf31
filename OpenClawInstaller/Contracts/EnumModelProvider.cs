using System.ComponentModel;

namespace OpenClawInstaller.Contracts
{
    /// <summary>
    /// Values follow declaration order from 0, so inserting or reordering members changes stored
    /// numbers; Description holds display text.
    /// </summary>
    internal enum EnumModelProvider
    {
        /// <summary>
        /// 智谱AI
        /// </summary>
        [Description("智谱")]
        ZhipuAI,

        /// <summary>
        /// 阿里云百炼
        /// </summary>
        [Description("通义千问")]
        Qwen,

        /// <summary>
        /// 深度求索
        /// </summary>
        [Description("DeepSeek")]
        DeepSeek,

        /// <summary>
        /// 字节跳动
        /// </summary>
        [Description("豆包")]
        DouBao,

        /// <summary>
        /// 网络强国
        /// </summary>
        [Description("网幂")]
        NetPower
    }
}
