using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace IxdaLia.Pure.Utils.HotKey.Contracts;

/// <summary>
/// 表示一个键盘热键分组类，作为热键集合的具体实现基类，实现相关接口和方法
/// </summary>
/// <typeparam name="EK">键盘按键类型</typeparam>
/// <typeparam name="MK">修饰按键类型</typeparam>
public abstract class HotKeyGroupBase<EK, MK> : NotifyBase, IHotKeyGroup<EK, MK>
    where EK : Enum
    where MK : Enum
{
    /// <summary>
    /// 创建热键
    /// </summary>
    /// <param name="name">热键的名称</param>
    /// <param name="key">键盘按键</param>
    /// <param name="modifierKey">修饰按键</param>
    /// <param name="isUsable">设置热键初始是否可用</param>
    /// <returns>返回创建后的热键</returns>
    protected abstract IHotKey<EK, MK> CreateHotKey(string name, EK key, MK modifierKey, bool isUsable);

    /// <summary>
    /// 初始化分组的新实例
    /// </summary>
    /// <param name="groupName">分组的名称</param>
    /// <param name="description">分组的描述</param>
    protected HotKeyGroupBase(string groupName, string? description = default) : this(groupName, [], description)
    {
    }

    /// <summary>
    /// 初始化分组的新实例
    /// </summary>
    /// <param name="groupName">分组的名称</param>
    /// <param name="hotKeys">热键集合</param>
    /// <param name="description">分组的描述</param>
    protected HotKeyGroupBase(string groupName, IEnumerable<IHotKey<EK, MK>> hotKeys, string? description = default) : base(false)
    {
        GroupName = AppUtils.AssertNotNull(groupName, nameof(groupName));
        Description = description ?? string.Empty;
        // HotKeys must exist before Initialize runs, because Initialize adds into it. Initialize
        // is virtual and called from this constructor, so an override runs before the derived
        // constructor body.
        HotKeys = [];
        Initialize(AppUtils.AssertNotNull(hotKeys, nameof(hotKeys)));
    }

    /// <summary>
    /// 初始化分组的热键
    /// </summary>
    /// <param name="hotKeys">热键容器</param>
    protected virtual void Initialize(IEnumerable<IHotKey<EK, MK>> hotKeys)
    {
        AppUtils.AssertNotNull(hotKeys, nameof(hotKeys));
        foreach (var item in hotKeys)
        {
            HotKeys.AddIfNotAnyWhile(i => i.Equals(item), () => item);
        }
        // Every key gathered from the constructor is submitted once. The failed keys that Submit
        // returns are not kept here.
        Submit();
    }

    #region Implement Interface (隐藏集合属性，让外部需要调用方法才能修改集合)

    /// <inheritdoc />
    public IEnumerable<IHotKey<EK, MK>> Submit()
    {
        List<IHotKey<EK, MK>> failedKeys = [];
        // This enumerates through GetEnumerator, which calls CheckDispose first, so it goes
        // through the same disposal check as any outside enumeration.
        foreach (var item in this)
        {
            if (!item.Submit())
            {
                failedKeys.Add(item);
            }
        }
        return failedKeys;
    }

    /// <inheritdoc />
    public IEnumerable<IHotKey<EK, MK>> Reset()
    {
        List<IHotKey<EK, MK>> failedKeys = [];
        foreach (var item in this)
        {
            if (!item.Reset())
            {
                failedKeys.Add(item);
            }
        }
        return failedKeys;
    }

    /// <inheritdoc />
    public void GoBack()
    {
        foreach (var item in this)
        {
            item.GoBack();
        }
    }

    /// <inheritdoc />
    public IEnumerable<IHotKey<EK, MK>> TryRegisterBatch(IEnumerable<IHotKey<EK, MK>> items)
    {
        List<IHotKey<EK, MK>> failedItems = [];
        foreach (var item in items)
        {
            if (!TryRegister(item))
            {
                failedItems.Add(item);
            }
        }
        // Each newly added key has already been announced by TryRegister, once; a key already held
        // is not announced again.
        return failedItems;
    }

    /// <inheritdoc />
    public bool TryRegister(IHotKey<EK, MK> item)
    {
        AppUtils.AssertNotNull(item, "IHotKey");
        // Lookup is by Equals. If an equal key is already held, that held instance is registered
        // and the passed one is dropped.
        var hotKey = HotKeys.FirstOrDefault(i => i.Equals(item));
        if (hotKey == default)
        {
            HotKeys.Add(hotKey = item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, hotKey));
        }
        // The key stays in the collection even when its registration fails.
        return hotKey.TryRegister();
    }

    /// <summary>
    /// 尝试注册一个新的热键
    /// </summary>
    /// <param name="name">热键的名称</param>
    /// <param name="key">键盘按键</param>
    /// <param name="modifierKey">修饰按键</param>
    /// <param name="isUsable">设置热键初始是否可用</param>
    public bool TryRegister(string name, EK key, MK modifierKey, bool isUsable) => TryRegister(CreateHotKey(AppUtils.AssertNotNull(name, nameof(name)), key, modifierKey, isUsable));

    #endregion Implement Interface

    /// <summary>
    /// 获取组名称
    /// </summary>
    public string GroupName { get; }

    /// <summary>
    /// 获取组描述
    /// </summary>
    public string Description { get; }

    #region 重写集合类代码

    /// <summary>
    /// 包含的热键
    /// </summary>
    protected IList<IHotKey<EK, MK>> HotKeys { get; private set; }

    /// <inheritdoc />
    public int Count => HotKeys.Count;

    /// <inheritdoc />
    public event NotifyCollectionChangedEventHandler? CollectionChanged;


    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();


    /// <inheritdoc />
    public IEnumerator<IHotKey<EK, MK>> GetEnumerator()
    {
        CheckDispose();
        return HotKeys.GetEnumerator();
    }

    #endregion 重写集合类代码

    /// <inheritdoc />
    protected override void DisposeCore()
    {
        // Hotkeys still registered are released with the group, so their combinations are free
        // to be registered again.
        foreach (var item in HotKeys)
        {
            item.IsUsable = false;
            item.Submit();
        }
        HotKeys.Clear();
        // After disposal HotKeys is null, so Count throws NullReferenceException.
        HotKeys = null!;
        CollectionChanged = null;
        base.DisposeCore();
    }

}
