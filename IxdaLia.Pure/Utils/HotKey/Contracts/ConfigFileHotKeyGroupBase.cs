/*
 * Builds a hot-key group whose members are saved under one section path of an IConfigManager. The
 * constructor reads that section as a name-to-text dictionary and turns each entry into a hot key
 * through the derived class's LoadConfig. It then offers the passed hot keys and finally
 * subscribes to the manager's SetConfig event. Whenever that event fires, every member is written
 * back to the same section as its ToString() text, which is the form LoadConfig receives on the
 * next load.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxdaLia.Pure.Utils.HotKey.Contracts
{
    /// <summary>
    /// 表示<see cref="IHotKeyGroup{EK, MK}"/>的基类，用于实现通过文件配置存储或实现类工厂<see cref="IHotKeyGroup{EK, MK}"/>。
    /// </summary>
    /// <typeparam name="EK">表示用于触发的按键的枚举类型。</typeparam>
    /// <typeparam name="MK">表示用作修饰使用的按键的枚举类型。</typeparam>
    [DebuggerDisplay("Count={Count}")]
    public abstract class ConfigFileHotKeyGroupBase<EK, MK> : HotKeyGroupBase<EK, MK>, IConfigFileHotKeyGroup<EK, MK>
        where EK : Enum
        where MK : Enum
    {
        IConfigManager _configManager;

        /// <summary>
        /// Receives one stored value, i.e. the ToString() text written by ConfigManager_Handler,
        /// and must return the hot key it describes.
        /// </summary>
        protected abstract IHotKey<EK, MK> LoadConfig(string configInfo);

        protected ConfigFileHotKeyGroupBase(IConfigManager configManager, string groupName, string[] sectionLocation, string? description = null)
            : this(configManager, groupName, sectionLocation, Array.Empty<IHotKey<EK, MK>>(), description)
        {
        }

        protected ConfigFileHotKeyGroupBase(IConfigManager configManager, string groupName, string[] sectionLocation, IEnumerable<IHotKey<EK, MK>> hotKeys, string? description = null)
            : base(groupName, hotKeys, description)
        {
            _configManager = configManager.AssertNotNull(nameof(IConfigManager));
            sectionLocation.AssertNotEmpty(nameof(sectionLocation));
            hotKeys.AssertNotNull(nameof(IEnumerable<IHotKey<EK, MK>>));

            SectionLocation = sectionLocation;

            var dict = configManager.ReadConfigNode<Dictionary<string, string>>(sectionLocation);
            if (!dict.IsNullOrEmpty())
            {
                foreach (var pair in dict)
                {
                    // Config entries are processed before the passed hot keys. The predicate
                    // matches names ignoring case, and LoadConfig runs inside the factory delegate
                    // rather than up front.
                    HotKeys.AddIfNotAnyWhile(key => key.Name.EqualsIgnoreCase(pair.Key, StringComparison.CurrentCultureIgnoreCase), () => LoadConfig(pair.Value));
                }
            }

            foreach (var item in hotKeys)
            {
                // Here the predicate uses the hot key's own Equals, which for HotKeyBase instances
                // also compares only names, ignoring case.
                HotKeys.AddIfNotAnyWhile(key => key.Equals(item), () => item);
            }

            // Subscribed last, after HotKeys has been filled; the subscription keeps this instance
            // referenced until DisposeCore detaches it.
            configManager.SetConfig += ConfigManager_Handler;
        }

        void ConfigManager_Handler(IConfigManager configManager)
        {
            // Rebuilt on every save, so the section holds exactly the current members; for
            // example, a key named Save with Ctrl and key S is stored as Save -> Save
            // (Control+S+True).
            var dict = new Dictionary<string, string>();

            foreach (var item in this)
            {
                dict.Add(item.Name, item.ToString());
            }

            configManager.WriteConfigNode(dict, SectionLocation);
        }

        /// <summary>
        /// 一个表示当前<see cref="ConfigFileHotKeyGroupBase{EK, MK}"/>实例在配置文件中应当所存储位置的文本<see cref="Array"/>。
        /// </summary>
        public string[] SectionLocation { get; }

        /// <summary>
        /// Left empty because this class adds the hot keys in its own constructor.
        /// </summary>
        protected override void Initialize(IEnumerable<IHotKey<EK, MK>> hotKeys)
        {
        }

        protected override void DisposeCore()
        {
            // Detached before the reference is cleared, since the handler can only be removed
            // through _configManager.
            _configManager.SetConfig -= ConfigManager_Handler;
            _configManager = null!;
            base.DisposeCore();
        }
    }
}
