namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 热键组保存在配置文件中的全局热键管理器。
    /// </summary>
    public interface IGlobalConfigFileHotKeyManager : IGlobalHotKeyManager
    {
        /// <summary>
        /// 注册一个存储在配置文件<paramref name="sectionLocation"/>位置的热键组。
        /// </summary>
        bool TryRegister(string groupName, string[] sectionLocation, string? description = null);
    }
}
