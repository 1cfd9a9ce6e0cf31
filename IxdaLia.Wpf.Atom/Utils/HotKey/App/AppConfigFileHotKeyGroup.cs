/*
 * Binds the generic config-file hot-key group base to WPF Key and ModifierKeys. It supplies
 * AppHotKey instances both for keys built from parts and for keys parsed from a stored config
 * string. The shorter constructor forwards to the longer one with an empty hot-key sequence, so
 * every construction path ends by calling Submit.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using IxdaLia.Pure.Utils.HotKey.Contracts;

namespace IxdaLia.Wpf.Atom.Utils.HotKey.App
{
    public class AppConfigFileHotKeyGroup : ConfigFileHotKeyGroupBase<Key, ModifierKeys>, IAppConfigFileHotKeyGroup
    {
        public AppConfigFileHotKeyGroup(
            IConfigManager configManager,
            string groupName, string[] sectionLocation,
            string description = null) :
            this(configManager, groupName, sectionLocation, Array.Empty<IHotKey<Key, ModifierKeys>>(), description)
        {

        }

        public AppConfigFileHotKeyGroup(
            IConfigManager configManager,
            string groupName, string[] sectionLocation,
            IEnumerable<IHotKey<Key, ModifierKeys>> hotKeys, 
            string description = null) : 
            base(configManager, groupName, sectionLocation, hotKeys, description)
        {
            // Called last, after the base constructor has received every argument, including the
            // empty sequence from the shorter overload.
            Submit();
        }

        protected override IHotKey<Key, ModifierKeys> CreateHotKey(
            string name, Key key, ModifierKeys modifierKey, bool isUsable)
            => new AppHotKey(name, key, modifierKey, isUsable);

        /// <summary>
        /// Every hot key read back from a config string is built with true as its second argument.
        /// </summary>
        protected override IHotKey<Key, ModifierKeys> LoadConfig(string configInfo)
            => new AppHotKey(configInfo, true);
    }
}
