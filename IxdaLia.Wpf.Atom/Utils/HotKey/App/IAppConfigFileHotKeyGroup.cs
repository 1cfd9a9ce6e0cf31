using System.Windows.Input;
using IxdaLia.Pure.Contracts;

namespace IxdaLia.Wpf.Atom.Utils.HotKey.App
{
    /// <summary>
    /// 保存在配置文件中的应用内热键分组，按键为WPF的<see cref="Key"/>与<see cref="ModifierKeys"/>。
    /// </summary>
    public interface IAppConfigFileHotKeyGroup : IConfigFileHotKeyGroup<Key, ModifierKeys>
    {
    }
}
