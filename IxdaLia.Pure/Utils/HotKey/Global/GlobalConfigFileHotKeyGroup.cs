/*
 * Binds the config-backed hot-key group to GlobalHotKey instances tied to one window handle. The
 * base constructor loads stored entries through LoadConfig before this class's fields are set, so
 * those keys are created with a zero handle. Initialized then writes the real handle into the
 * group and every member, and submits the group.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils.HotKey.Contracts;
using System;
using System.Collections.Generic;

namespace IxdaLia.Pure.Utils.HotKey.Global
{
    /// <summary>
    /// Global的HotKeyGroup，实现了将HotKey配置保存至文件，且文件内容写入时自动合并的功能。<br />
    /// <br />
    /// 可通过<see cref="GlobalConfigFileHotKeyManager"/>创建和管理该类型实例。
    /// </summary>
    public class GlobalConfigFileHotKeyGroup :
        ConfigFileHotKeyGroupBase<CustomKeys, CustomModifierKeys>, IGlobalConfigFileHotKeyGroup
    {
        IntPtr _hwnd;

        public GlobalConfigFileHotKeyGroup(IntPtr hwnd, IConfigManager configManager, string groupName, string[] sectionLocation, string? description = null)
            : this(hwnd, configManager, groupName, sectionLocation, Array.Empty<IHotKey<CustomKeys, CustomModifierKeys>>(), description)
        {
        }

        public GlobalConfigFileHotKeyGroup(IntPtr hwnd, IConfigManager configManager, string groupName, string[] sectionLocation, IEnumerable<IHotKey<CustomKeys, CustomModifierKeys>> hotKeys, string? description = null)
            : base(configManager, groupName, sectionLocation, hotKeys, description)
        {
            Initialized(hwnd);
        }

        /// <summary>
        /// Virtual and called from the constructor, so an override runs before any derived class's
        /// constructor body. Every member must be a GlobalHotKey, because the cast result is
        /// dereferenced without a check.
        /// </summary>
        protected virtual void Initialized(IntPtr hwnd)
        {
            _hwnd = hwnd;

            foreach (var item in this)
            {
                var hk = item as GlobalHotKey;
                hk!._hwnd = hwnd;
            }

            Submit();
        }

        /// <summary>
        /// Uses the group's _hwnd, so keys created after Initialized get the real handle directly.
        /// </summary>
        protected override IHotKey<CustomKeys, CustomModifierKeys> CreateHotKey(string name, CustomKeys key, CustomModifierKeys modifierKey, bool isUsable)
            => new GlobalHotKey(_hwnd, name, key, modifierKey, isUsable);

        /// <summary>
        /// Parses one stored text value; while the base constructor is still running, _hwnd is
        /// still zero here.
        /// </summary>
        protected override IHotKey<CustomKeys, CustomModifierKeys> LoadConfig(string configInfo)
            => new GlobalHotKey(_hwnd, configInfo);
    }
}
