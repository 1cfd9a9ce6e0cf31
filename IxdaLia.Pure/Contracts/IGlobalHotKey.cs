namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 表示一个向系统注册的全局热键。
    /// </summary>
    public interface IGlobalHotKey : IHotKey<CustomKeys, CustomModifierKeys>
    {
        /// <summary>
        /// 此热键向系统注册时使用的Code，WM_HOTKEY消息以它标识该热键。
        /// </summary>
        int Code { get; }
    }
}
