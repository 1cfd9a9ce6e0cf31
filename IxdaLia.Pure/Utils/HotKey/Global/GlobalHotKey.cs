/*
 * Implements a system-wide hot key by calling user32 RegisterHotKey and UnregisterHotKey for a
 * window handle. A key is built either from explicit values or by parsing the Name
 * (Control+Key+True) text that ToString writes. Each instance and each registration takes a fresh
 * id from one static counter. Code holds the id of the registration currently in effect, and
 * _registered tells whether one exists.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils.HotKey.Contracts;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace IxdaLia.Pure.Utils.HotKey.Global
{
    /// <summary>
    /// 表示一个HotKey，可以通过组合按钮来设置用于触发的快捷键。
    /// </summary>
    public class GlobalHotKey : HotKeyBase<CustomKeys, CustomModifierKeys>, IGlobalHotKey
    {
        /// <summary>
        /// Internal so GlobalConfigFileHotKeyGroup can set the handle after construction.
        /// </summary>
        internal IntPtr _hwnd;
        /// <summary>
        /// Shared by all instances and incremented atomically, so ids differ across instances until
        /// the int wraps around.
        /// </summary>
        static int _lastCode;
        bool _registered;

        /// <summary>
        /// SetLastError lets a caller read the Win32 error with Marshal.GetLastWin32Error after a
        /// false result; the enum arguments are passed as their numeric values.
        /// </summary>
        [DllImport("user32", SetLastError = true)]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, CustomModifierKeys fsModifiers, CustomKeys vk);

        [DllImport("user32", SetLastError = true)]
        static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// 通过文本字符串来初始化<see cref="GlobalHotKey"/>类的新实例。
        /// </summary>
        /// <param name="hwnd">装载了全局热键功能的窗口句柄。</param>
        /// <param name="configInfo">用来定义或描述GlobalHotKey信息的文本<see cref="string"/>。</param>
        /// <param name="defaultUsable">默认是否应用这一个热键。</param>
        public GlobalHotKey(IntPtr hwnd, string configInfo, bool defaultUsable = true)
        {
            configInfo.AssertNotNull(nameof(configInfo));

            // Example: Save (Control+Shift+S+True) splits into "Save ", Control, Shift, S, True
            // and a trailing empty string, and blank pieces are skipped below. A name containing
            // '(' or '+' is cut at that character.
            var skeys = configInfo.Split(new Char[] { '(', '+', ')' });
            AppUtils.Assert(skeys.Length > 2, "数据不合法");

            string? name = skeys[0].Trim();

            var key = CustomKeys.None;
            var modifierkey = CustomModifierKeys.None;
            // The stored usable flag ("True"/"False") is read; defaultUsable applies only when the
            // text has none.
            var isUsable = defaultUsable;

            foreach (var item in skeys.Skip(1).Where(s => !s.IsNullOrBlank()))
            {
                // Modifier names match ignoring case, but Enum.TryParse for the key is
                // case-sensitive and also accepts numeric text. Each token is tried as a key
                // before being tried as a bool, unrecognised tokens are ignored, and when several
                // tokens parse as keys the last one wins.
                if (CustomModifierKeys.Control.ToString().EqualsIgnoreCase(item, StringComparison.CurrentCultureIgnoreCase))
                {
                    modifierkey |= CustomModifierKeys.Control;
                }
                else if (CustomModifierKeys.Shift.ToString().EqualsIgnoreCase(item, StringComparison.CurrentCultureIgnoreCase))
                {
                    modifierkey |= CustomModifierKeys.Shift;
                }
                else if (CustomModifierKeys.Alt.ToString().EqualsIgnoreCase(item, StringComparison.CurrentCultureIgnoreCase))
                {
                    modifierkey |= CustomModifierKeys.Alt;
                }
                else if (Enum.TryParse(item, out CustomKeys value))
                {
                    key = value;
                }
                else if (bool.TryParse(item, out var usable))
                {
                    isUsable = usable;
                }
            }

            // The parsed values also become the defaults, so Reset returns to what the text
            // described.
            Name = name;

            _defaultSelectCtrl = modifierkey.HasFlag(CustomModifierKeys.Control);
            IsSelectCtrl = _defaultSelectCtrl;

            _defaultSelectShift = modifierkey.HasFlag(CustomModifierKeys.Shift);
            IsSelectShift = _defaultSelectShift;

            _defaultSelectAlt = modifierkey.HasFlag(CustomModifierKeys.Alt);
            IsSelectAlt = _defaultSelectAlt;

            SelectedKey = _defaultSelectdKey = key;

            _defaultUsable = isUsable;
            IsUsable = _defaultUsable;

            _hwnd = hwnd;
        }

        /// <summary>
        /// 通过其他参数来初始化<see cref="GlobalHotKey"/>类的新实例。
        /// </summary>
        /// <param name="hwnd">装载了全局热键功能的窗口句柄。</param>
        /// <param name="name">热键名称。</param>
        /// <param name="defaultSelectdKey">默认被选中的按键。</param>
        /// <param name="defaultModifierKeys">默认被选中的修饰按键。</param>
        /// <param name="defaultUsable">默认是否应用这一个热键。</param>
        public GlobalHotKey(IntPtr hwnd, string name, CustomKeys defaultSelectdKey, CustomModifierKeys defaultModifierKeys, bool defaultUsable = true)
            : base(name, defaultModifierKeys.HasFlag(CustomModifierKeys.Control), defaultModifierKeys.HasFlag(CustomModifierKeys.Shift), defaultModifierKeys.HasFlag(CustomModifierKeys.Alt), defaultSelectdKey, defaultUsable)
        {
            _hwnd = hwnd;
        }

        /// <summary>
        /// 此GlobalHotKey的Code。
        /// </summary>
        public int Code { get; private set; } = Interlocked.Increment(ref _lastCode);

        /// <summary>
        /// 以新的Code向窗口注册当前的组合键，成功后才注销旧组合键，因此被拒绝时旧组合键仍然有效，<see cref="Code"/>始终对应生效的注册。
        /// </summary>
        protected override bool TryRegisterInternal()
        {
            // Example: with Code 3 registered, a new id such as 7 is registered, then id 3 is
            // released through TryUnRegisterInternal while Code still holds 3, and only then does
            // Code become 7. Swapping the last two steps would release the new registration
            // instead.
            var code = Interlocked.Increment(ref _lastCode);
            if (!RegisterHotKey(_hwnd, code, ModifierKey, SelectedKey)) return false;
            TryUnRegisterInternal();
            Code = code;
            return _registered = true;
        }

        /// <summary>
        /// 注销以<see cref="Code"/>注册的组合键，尚未注册时直接返回<see langword="true"/>。
        /// </summary>
        protected override bool TryUnRegisterInternal()
        {
            if (_registered)
            {
                // _registered stays true when UnregisterHotKey fails, so the method returns false
                // and a later call can retry with the same Code.
                _registered = !UnregisterHotKey(_hwnd, Code);
            }
            return !_registered;
        }

        /// <summary>
        /// 返回修饰按键<see cref="CustomModifierKeys"/>。
        /// </summary>
        public override CustomModifierKeys ModifierKey
            => (IsSelectCtrl ? CustomModifierKeys.Control : 0)
            | (IsSelectShift ? CustomModifierKeys.Shift : 0)
            | (IsSelectAlt ? CustomModifierKeys.Alt : 0);
    }
}
