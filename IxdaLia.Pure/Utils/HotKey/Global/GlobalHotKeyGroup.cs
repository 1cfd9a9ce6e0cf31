/*
 * Provides a hot-key group without a config section, whose CreateHotKey makes GlobalHotKey
 * instances bound to the group's window handle.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Utils.HotKey.Contracts;
using System;
using System.Collections.Generic;

namespace IxdaLia.Pure.Utils.HotKey.Global
{
    /// <summary>
    /// Global的HotKeyGroup。<br />
    /// <br />
    /// 可通过<see cref="GlobalHotKeyManager"/>创建和管理该类型实例。
    /// </summary>
    public class GlobalHotKeyGroup :
        HotKeyGroupBase<CustomKeys, CustomModifierKeys>, IGlobalHotKeyGroup
    {
        IntPtr _hwnd;

        public GlobalHotKeyGroup(IntPtr hwnd, string groupName, string? description = null)
            : this(hwnd, groupName, Array.Empty<IHotKey<CustomKeys, CustomModifierKeys>>(), description)
        {
        }

        public GlobalHotKeyGroup(IntPtr hwnd, string groupName, IEnumerable<IHotKey<CustomKeys, CustomModifierKeys>> hotKeys, string? description = null)
            : base(groupName, hotKeys, description)
        {
            // The handle is stored only after the base constructor returns, so a CreateHotKey call
            // made during base construction would see a zero handle.
            _hwnd = hwnd;
        }

        /// <summary>
        /// isUsable becomes the new key's default usable flag, which its Reset later restores.
        /// </summary>
        protected override IHotKey<CustomKeys, CustomModifierKeys> CreateHotKey(string name, CustomKeys key, CustomModifierKeys modifierKey, bool isUsable)
            => new GlobalHotKey(_hwnd, name, key, modifierKey, isUsable);
    }
}
