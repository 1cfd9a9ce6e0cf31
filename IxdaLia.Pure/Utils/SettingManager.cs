/*
 * A string-keyed dictionary of settings with null-checked writes. AddOrUpdate overwrites an
 * existing key, TryAdd adds only when the key is absent, and Dispose just empties the dictionary.
 * SettingManager fixes the value type to string.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using System;
using System.Collections.Generic;

namespace IxdaLia.Pure.Utils
{
    public class SettingManager<T> : Dictionary<string, T>, ISettingManager<T>
    {
        /// <summary>
        /// 创建或更改一个字符串
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public void AddOrUpdate(string key, T value)
        {
            AppUtils.AssertNotNull(key, nameof(key));
            AppUtils.AssertNotNull(value, nameof(value));
            // The indexer adds a new key or replaces an existing one. Null keys and values have
            // already been refused above.
            this[key] = value;
        }

        /// <summary>
        /// 创建或更改一个字符串
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public void AddOrUpdate(string key, Func<T> func)
        {
            // The factory is invoked as the argument, so it runs before the key and its result are
            // checked. It runs even when the key then turns out to be null.
            AddOrUpdate(key, AppUtils.AssertNotNull(func, nameof(func)).Invoke());
        }

        /// <summary>
        /// 创建一个记录
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public bool TryAdd(string key, Func<T> func)
        {
            AppUtils.AssertNotNull(key, nameof(key));
            AppUtils.AssertNotNull(func, nameof(func));
            // The factory runs only when the key is missing. Its result goes straight to Add, with
            // no null check on the value.
            if (!ContainsKey(key))
            {
                Add(key, func());
                return true;
            }
            return false;
        }

        /// <summary>
        /// 释放管理器
        /// </summary>
        public void Dispose()
        {
            Clear();
        }
    }

    public class SettingManager : SettingManager<string>, ISettingManager
    {

    }
}
