using System;
using System.Linq;
using System.Windows.Input;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using IxdaLia.Pure.Utils.HotKey.Contracts;

namespace IxdaLia.Wpf.Atom.Utils.HotKey.App
{
    /// <summary>
    /// 表示一个应用内的HotKey，触发按键为WPF的<see cref="Key"/>，修饰按键为<see cref="ModifierKeys"/>。
    /// </summary>
    public class AppHotKey : HotKeyBase<Key, ModifierKeys>
    {
        /// <summary>
        /// 通过文本字符串来初始化<see cref="AppHotKey"/>类的新实例。
        /// </summary>
        /// <param name="configInfo">形如"Open (Control+O+True)"的文本，即<see cref="HotKeyBase{EK, MK}.ToString"/>所写的格式。</param>
        /// <param name="defaultUsable">文本中未写明是否应用时所取的值。</param>
        public AppHotKey(string configInfo, bool defaultUsable = true) : this(Parse(configInfo, defaultUsable))
        {
        }

        /// <summary>
        /// 通过其他参数来初始化<see cref="AppHotKey"/>类的新实例。
        /// </summary>
        /// <param name="name">热键名称。</param>
        /// <param name="defaultSelectdKey">默认被选中的按键。</param>
        /// <param name="defaultModifierKeys">默认被选中的修饰按键。</param>
        /// <param name="defaultUsable">默认是否应用这一个热键。</param>
        public AppHotKey(string name, Key defaultSelectdKey, ModifierKeys defaultModifierKeys, bool defaultUsable = true)
            : base(name, defaultModifierKeys.HasFlag(ModifierKeys.Control), defaultModifierKeys.HasFlag(ModifierKeys.Shift), defaultModifierKeys.HasFlag(ModifierKeys.Alt), defaultSelectdKey, defaultUsable)
        {
        }

        AppHotKey((string Name, Key Key, ModifierKeys Modifiers, bool Usable) p) : this(p.Name, p.Key, p.Modifiers, p.Usable)
        {
        }

        static (string, Key, ModifierKeys, bool) Parse(string configInfo, bool defaultUsable)
        {
            configInfo.AssertNotNull(nameof(configInfo));
            // "Open (Control+O+True)" splits into "Open ", "Control", "O", "True" and an empty entry.
            var skeys = configInfo.Split('(', '+', ')');
            AppUtils.Assert(skeys.Length > 2, "数据不合法");

            var key = Key.None;
            var modifierKeys = ModifierKeys.None;
            var isUsable = defaultUsable;
            foreach (var item in skeys.Skip(1).Select(s => s.Trim()).Where(s => s.Length > 0))
            {
                // The stored usable flag is read, so a hotkey saved as disabled stays disabled.
                if (bool.TryParse(item, out var usable))
                {
                    isUsable = usable;
                }
                else if (Enum.TryParse(item, true, out ModifierKeys modifier) && modifier != ModifierKeys.None)
                {
                    modifierKeys |= modifier;
                }
                else if (Enum.TryParse(item, out Key value))
                {
                    key = value;
                }
            }
            return (skeys[0].Trim(), key, modifierKeys, isUsable);
        }

        /// <summary>
        /// 返回修饰按键<see cref="ModifierKeys"/>。
        /// </summary>
        public override ModifierKeys ModifierKey
            => (IsSelectCtrl ? ModifierKeys.Control : 0)
            | (IsSelectShift ? ModifierKeys.Shift : 0)
            | (IsSelectAlt ? ModifierKeys.Alt : 0);
    }
}
