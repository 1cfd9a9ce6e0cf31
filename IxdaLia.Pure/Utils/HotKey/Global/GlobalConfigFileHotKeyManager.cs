/*
 * Extends the window-bound hot-key manager so that it can create config-backed groups, and
 * disposing a group also deletes that group's stored section.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using System;
using System.Collections.Generic;

namespace IxdaLia.Pure.Utils.HotKey.Global
{
    /// <summary>
    /// HotKey管理器，用于创建和维护<see cref="GlobalConfigFileHotKeyGroup"/>实例。
    /// </summary>
    public class GlobalConfigFileHotKeyManager : GlobalHotKeyManager, IGlobalConfigFileHotKeyManager
    {
        IConfigManager _configManager;

        public GlobalConfigFileHotKeyManager(IntPtr hwnd, IConfigManager configManager)
            : base(hwnd)
        {
            _configManager = configManager.AssertNotNull(nameof(IConfigManager));
        }

        /// <summary>
        /// The group is built inside a delegate handed to the base TryRegister, so nothing is
        /// constructed or read from config here.
        /// </summary>
        public bool TryRegister(string groupName, string[] sectionLocation, string? description = null)
            => TryRegister(groupName, () => new GlobalConfigFileHotKeyGroup(_hwnd, _configManager, groupName, sectionLocation, description));

        public override bool TryDispose(string groupName)
        {
            // Returns false, deleting nothing, when the name is unknown or the group is not
            // config-backed; otherwise the section is removed from the config before
            // base.TryDispose runs.
            if (TryGetValue(groupName, out var group) && group is IConfigFileHotKeyGroup<CustomKeys, CustomModifierKeys> cfg)
            {
                _configManager.Remove(cfg.SectionLocation);
                return base.TryDispose(groupName);
            }
            return false;
        }

        protected override void DisposeCore()
        {
            _configManager = null!;
            base.DisposeCore();
        }
    }
}
