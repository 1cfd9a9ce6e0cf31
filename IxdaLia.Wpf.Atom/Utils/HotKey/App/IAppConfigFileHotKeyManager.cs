using System.Windows.Input;
using IxdaLia.Pure.Contracts;

namespace IxdaLia.Wpf.Atom.Utils.HotKey.App
{
    /// <summary>
    /// 热键组保存在配置文件中的应用内热键管理器。
    /// </summary>
    public interface IAppConfigFileHotKeyManager : IHotKeyManager<Key, ModifierKeys>
    {
        /// <summary>
        /// 注册一个存储在配置文件<paramref name="sectionLocation"/>位置的热键组。
        /// </summary>
        bool TryRegister(string groupName, string[] sectionLocation, string? description = null);
    }
}
