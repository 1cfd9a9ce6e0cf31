/*
 * Keeps hotkey groups in a dictionary keyed by group name and raises collection-change
 * notifications when groups are added or removed. Every registration path first tries an add that
 * checks the group name, then announces the group, then calls its Submit. Removal finds the
 * group's position in enumeration order for the Remove notification, then takes the group out and
 * disposes it. Disposing the manager disposes every held group and empties the dictionary, and
 * ContainsKey and TryGetValue call CheckDispose before each lookup.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;

namespace IxdaLia.Pure.Utils.HotKey.Contracts;

/// <summary>
/// 键盘热键管理类的基类，创建具体的热键管理类请继承此类
/// </summary>
/// <typeparam name="EK">键盘按键类型</typeparam>
/// <typeparam name="MK">修饰按键类型</typeparam>
[DebuggerDisplay("Count={Count}")]
public abstract class HotKeyManagerBase<EK, MK> : DisposableBase, IHotKeyManager<EK, MK>
    where EK : Enum
    where MK : Enum
{
    #region Implement Interface

    /// <summary>
    /// 注册热键分组
    /// </summary>
    /// <param name="groupName">热键分组名称</param>
    /// <param name="description">热键分组的描述</param>
    /// <returns>是否注册成功</returns>
    public abstract bool TryRegister(string groupName, string? description = default);

    /// <summary>
    /// 注册热键分组
    /// </summary>
    /// <param name="groupName">热键分组名称</param>
    /// <param name="func">生成热键分组的方法</param>
    /// <returns>是否注册成功</returns>
    public bool TryRegister(string groupName, Func<IHotKeyGroup<EK, MK>> func)
    {
        AppUtils.AssertNotNull(groupName, nameof(groupName));
        AppUtils.AssertNotNull(func, nameof(func));
        // Only the name passed here is checked, so the factory runs only when that name is free;
        // the group it builds is then checked again under its own GroupName. For example, a free
        // name "A" whose factory returns a group named "B" that is already held gives false.
        if (!_groups.ContainsKey(groupName))
        {
            return TryRegister(func.Invoke());
        }
        return false;
    }

    /// <summary>
    /// 注册热键分组
    /// </summary>
    /// <param name="group">要注册的热键分组对象</param>
    /// <returns>是否注册成功</returns>
    public bool TryRegister(IHotKeyGroup<EK, MK> group)
    {
        // Announcing and submitting happen only when this add reports success; a duplicate name
        // leaves the held group as it is.
        bool register = _groups.AddIfNotContainsKey(group.GroupName, group);
        if (register)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, group));
            // The keys that Submit reports as failed are dropped, so this returns true even when
            // some keys in the group could not be registered.
            group.Submit();
            return true;
        }
        return false;
    }

    /// <summary>
    /// 注册热键分组
    /// </summary>
    /// <param name="items">热键分组集合对象</param>
    /// <returns>注册失败的对象</returns>
    public IEnumerable<IHotKeyGroup<EK, MK>> TryRegisterRange(IEnumerable<IHotKeyGroup<EK, MK>> items)
    {
        AppUtils.AssertNotNull(items, nameof(items));
        List<IHotKeyGroup<EK, MK>> failedItems = [];
        foreach (var item in items)
        {
            // Each added group is announced on its own, before Submit, as TryRegister(group) does.
            if (!_groups.AddIfNotContainsKey(item.GroupName, () => item))
            {
                failedItems.Add(item);
            }
            else
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
                item.Submit();
            }
        }

        return failedItems;
    }

    /// <inheritdoc/>
    public virtual bool TryDispose(string groupName)
    {
        if (TryGetValue(groupName, out var value))
        {
            // Counts the enumeration position of the matching key for the Remove notification. For
            // example, with keys A, B and C and groupName B, the loop stops at index 1. The
            // earlier TryGetValue success means the loop always reaches a match.
            int oldIndex = -1;
            foreach (var item in _groups)
            {
                oldIndex++;
                if (item.Key == groupName)
                {
                    break;
                }
            }
            if (_groups.Remove(groupName))
            {
                // The Remove notification goes out before Dispose, so handlers still see a live
                // group.
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, value, oldIndex));
                value.Dispose();
                return true;
            }
        }
        return false;
    }

    /// <inheritdoc/>
    public IEnumerable<IHotKeyGroup<EK, MK>> Reset()
    {
        List<IHotKeyGroup<EK, MK>> failedItems = [];
        foreach (var item in Values)
        {
            // A group counts as failed when any of its keys failed to reset; the group is
            // returned, not the failing keys.
            if (item.Reset().Any())
            {
                failedItems.Add(item);
            }
        }
        return failedItems;
    }

    #endregion Implement Interface

    /// <inheritdoc/>
    protected override void DisposeCore()
    {
        // No Remove notification is raised here, and handlers are dropped after the groups are
        // disposed.
        foreach (var item in _groups.Values)
        {
            item.Dispose();
        }
        _groups.Clear();
        _groups = null!;
        CollectionChanged = null;
        base.DisposeCore();
    }

    #region 重写集合添加

    private IDictionary<string, IHotKeyGroup<EK, MK>> _groups;

    #region INotifyCollectionChanged​ 接口实现

    /// <inheritdoc/>
    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    #endregion INotifyCollectionChanged​ 接口实现

    /// <summary>
    /// 初始化热键注册管理器的新实例
    /// </summary>
    protected HotKeyManagerBase() : base()
    {
        _groups = new Dictionary<string, IHotKeyGroup<EK, MK>>();
    }

    /// <summary>
    /// 获取热键注册组数量
    /// </summary>
    public int Count => _groups.Count;

    /// <summary>
    /// 获取所有热键注册组名称
    /// </summary>
    public IEnumerable<string> Keys => _groups.Keys;


    /// <summary>
    /// 获取所有热键注册组集合
    /// </summary>
    public IEnumerable<IHotKeyGroup<EK, MK>> Values => _groups.Values;

    /// <summary>
    /// 从集合中获取指定索引下的热键注册组
    /// </summary>
    /// <param name="key">指定的热键注册组名称</param>
    /// <returns><paramref name="key" />中的值</returns>
    public IHotKeyGroup<EK, MK> this[string key] => _groups[key];

    /// <inheritdoc/>
    public bool ContainsKey(string key)
    {
        CheckDispose();
        return _groups.ContainsKey(key);
    }

    /// <inheritdoc/>
    public bool TryGetValue(string key, out IHotKeyGroup<EK, MK> value)
    {
        CheckDispose();
        return _groups.TryGetValue(key, out value!);
    }

    #endregion 重写集合类代码

    #region 屏蔽一些不安全的接口实现

    /// <summary>
    /// The typed interface enumerates name and group pairs, while the public GetEnumerator below
    /// yields only the groups, so a plain foreach over the manager sees groups as objects.
    /// </summary>
    IEnumerator<KeyValuePair<string, IHotKeyGroup<EK, MK>>> IEnumerable<KeyValuePair<string, IHotKeyGroup<EK, MK>>>.GetEnumerator() => _groups.GetEnumerator();

    /// <summary>
    /// 返回一个循环访问集合的枚举器
    /// </summary>
    public IEnumerator GetEnumerator() => _groups.Values.GetEnumerator();

    #endregion 屏蔽一些不安全的接口实现

}
