/*
 * Keeps hot-key groups whose settings live in configuration sections, creating each group through
 * a factory handed to the base registration so that it shares the injected config manager.
 * Registration by name alone throws NotSupportedException, because a section location is needed.
 * Disposing a group first removes its configuration section and then lets the base dispose it.
 * Disposing the manager drops its config manager reference.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using IxdaLia.Pure.Utils.HotKey.Contracts;

namespace IxdaLia.Wpf.Atom.Utils.HotKey.App
{
    public class AppConfigFileHotKeyManager : HotKeyManagerBase<Key, ModifierKeys>, IAppConfigFileHotKeyManager
    {
        private IConfigManager _configManager;

        public AppConfigFileHotKeyManager(IConfigManager configManager)
        {
            _configManager = AppUtils.AssertNotNull(configManager, nameof(IConfigManager));
        }

        /// <summary>
        /// 尝试注册快捷键组
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="sectionLocation"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public bool TryRegister(string groupName, string[] sectionLocation, string? description = null)
            => TryRegister(groupName, () => new AppConfigFileHotKeyGroup(_configManager, groupName, sectionLocation, description));

        [Obsolete]
        public override bool TryRegister(string groupName, string description = null!)
            => throw new NotSupportedException();

        public override bool TryDispose(string groupName)
        {
            // Only a registered group that is a config-file group goes further; an unknown name or
            // another group type returns false without calling the base, so nothing is removed or
            // disposed.
            if (TryGetValue(groupName, out var model) &&
                model is IConfigFileHotKeyGroup<Key, ModifierKeys> config)
            {
                // The section is removed before the base disposes the group, while config still
                // gives access to its SectionLocation.
                _configManager.Remove(config.SectionLocation);
                return base.TryDispose(groupName);
            }
            return false;
        }

        protected override void DisposeCore()
        {
            // The reference is cleared before the base teardown runs.
            _configManager = null;
            base.DisposeCore();
        }
    }

}
