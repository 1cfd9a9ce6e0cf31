/*
 * Connects WPF windows and key events to hot-key models. RegisterHotKeyManager hooks a window's
 * message processing and forwards the identifier of each WM_HOTKEY message to a callback. It
 * returns the window handle that hot keys can be registered against. Fill copies a pressed key
 * combination from a KeyEventArgs into an IHotKey model. It sets the modifier flags first, then
 * stores the key itself, matched by name onto the model's key enum.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;

namespace IxdaLia.Wpf.Atom.Utils.HotKey
{
    public static class HotKeyExtensions
    {
        /// <summary>
        /// 注册全局快捷键管理器
        /// </summary>
        /// <param name="window"></param>
        /// <param name="msgResolver"></param>
        /// <returns></returns>
        public static IntPtr RegisterHotKeyManager(this Window window, Action<int> msgResolver)
        {
            AppUtils.AssertNotNull(window, nameof(Window));
            AppUtils.AssertNotNull(msgResolver, nameof(msgResolver));
            // The handle is zero until the window has a native window; HwndSource.FromHwnd then
            // returns null, and the assertion below checks for that.
            var handle = new WindowInteropHelper(window).Handle;
            AppUtils.AssertNotNull(HwndSource.FromHwnd(handle), "Window Handle").
                AddHook((IntPtr hWnd, int msg, IntPtr wideParam, IntPtr longParam, ref bool handled) =>
                {
                    switch (msg)
                    {
                        // wParam of WM_HOTKEY carries the identifier given when the hot key was
                        // registered; it reaches the callback unchanged and the message is marked
                        // handled, while every other message passes through with handled
                        // untouched.
                        case 0x0312: // WM_HOTKEY
                            {
                                var msgId = wideParam.ToInt32();
                                msgResolver?.Invoke(msgId);
                                handled = true;
                                break;
                            }
                    }
                    return IntPtr.Zero;
                });
            return handle;
        }

        /// <summary>
        /// 填充数据开箱即用
        /// </summary>
        /// <typeparam name="EK"></typeparam>
        /// <typeparam name="MK"></typeparam>
        /// <param name="model"></param>
        /// <param name="e"></param>
        public static void Fill<EK, MK>(this IHotKey<EK, MK> model, KeyEventArgs e)
            where EK : Enum
            where MK : Enum
        {
            AppUtils.AssertNotNull(model, nameof(IHotKey<EK, MK>));
            AppUtils.AssertNotNull(e, nameof(KeyEventArgs));

            // The flags come from the keyboard's current modifier state, so Ctrl+Shift+S sets Ctrl
            // and Shift before S is stored as the key.
            model.IsSelectCtrl = e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control);
            model.IsSelectShift = e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift);
            model.IsSelectAlt = e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Alt);

            // Alt combinations arrive as Key.System with the real key in SystemKey, so Alt+F
            // stores F rather than System.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            switch (key)
            {
                // Windows keys change nothing beyond the flags already set.
                case Key.LWin:
                case Key.RWin:
                    {
                        return;
                    }
                // A modifier key on its own only sets its flag and returns, so SelectedKey keeps
                // its previous value.
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    {
                        model.IsSelectCtrl = true;
                        return;
                    }
                case Key.LeftShift:
                case Key.RightShift:
                    {
                        model.IsSelectShift = true;
                        return;
                    }
                case Key.LeftAlt:
                case Key.RightAlt:
                    {
                        model.IsSelectAlt = true;
                        return;
                    }
                default:
                    {
                        break;
                    }
            }

            // The key is matched by its enum name, for example Key.F5 becomes "F5", which is
            // parsed into EK.
            model.SelectedKey = key.ToString().Get<EK>(true);
        }
    }

}
