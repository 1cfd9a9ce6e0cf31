/*
 * Keeps named hot-key groups for one window handle and runs batch operations over all of them:
 * GoBack rolls back every group, and Submit submits every group and reports which ones returned a
 * result.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils.HotKey.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxdaLia.Pure.Utils.HotKey.Global
{
    /// <summary>
    /// HotKey管理器，用于创建和维护<see cref="GlobalHotKeyGroup"/>实例。
    /// </summary>
    public class GlobalHotKeyManager :
        HotKeyManagerBase<CustomKeys, CustomModifierKeys>, IGlobalHotKeyManager
    {
        /// <summary>
        /// 装载了全局热键功能的窗口句柄。
        /// </summary>
        protected readonly IntPtr _hwnd;

        public GlobalHotKeyManager(IntPtr hwnd)
        {
            _hwnd = hwnd;
        }

        /// <summary>
        /// 将热键管理器下包含的所有热键组恢复至上一次成功注册后的状态，指示指定的热键组列表未发生成功注册操作的热键将保持不变。
        /// </summary>
        public void GoBack()
        {
            // Applies to every group and returns nothing, so a caller cannot tell which groups
            // actually changed.
            foreach (var item in Values)
            {
                item.GoBack();
            }
        }

        /// <summary>
        /// 提交所有热键组中已注册的热键并返回包含这些提交过热键的热键组列表。
        /// </summary>
        public IEnumerable<IHotKeyGroup<CustomKeys, CustomModifierKeys>> Submit()
        {
            var groups = new List<IHotKeyGroup<CustomKeys, CustomModifierKeys>>();

            // Every group is submitted, but a group is listed only when its Submit result has at
            // least one element; groups with an empty result are left out.
            foreach (var item in Values)
            {
                if (item.Submit().Any())
                {
                    groups.Add(item);
                }
            }

            return groups;
        }

        /// <summary>
        /// Creates plain GlobalHotKeyGroup instances; GlobalConfigFileHotKeyManager adds its own
        /// overload for config-backed groups.
        /// </summary>
        public override bool TryRegister(string groupName, string? description = null)
            => TryRegister(groupName, () => new GlobalHotKeyGroup(_hwnd, groupName, description));
    }
}
