using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxdaLia.Pure.Utils;

namespace IxdaLia.Pure.Extensions
{
    /// <summary>
    /// Helpers here mutate the passed collection in place and return it or what changed; none of
    /// them lock, so callers sharing a collection across threads must synchronise themselves.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// 判断集合是否为空
        /// </summary>
        /// <returns><c>true</c>, 如果集合为 null 或空集合，返回 <c>true</c>, 否则返回 <c>false</c>.</returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection) => collection == null || !collection.Any();

        /// <summary>
        /// 条件式过滤集合
        /// </summary>
        /// <param name="collection">集合</param>
        /// <param name="condition">过滤条件是否生效</param>
        /// <param name="filter">过滤条件</param>
        /// <typeparam name="T">集合元素类型</typeparam>
        /// <returns>过滤结果</returns>
        public static IEnumerable<T> WhereIf<T>(this IEnumerable<T> collection, bool condition, Func<T, bool> filter)
            => condition ? collection.Where(filter) : collection;

        /// <summary>
        /// 向集合对象中添加一个集合。
        /// </summary>
        /// <param name="collection">集合.</param>
        /// <param name="items">要添加的集合</param>
        /// <typeparam name="T">集合元素类型</typeparam>
        public static ICollection<T> AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            collection.AssertNotNull(nameof(collection));
            // An empty or null item sequence returns the collection untouched, so null items is
            // tolerated here, unlike the collection itself.
            if (items.IsNullOrEmpty()) return collection;

            // List<T>.AddRange can grow capacity once for the whole batch instead of once per Add;
            // other collections fall back to per-item Add.
            if (collection is List<T> list)
            {
                list.AddRange(items);
                return collection;
            }

            foreach (var item in items)
            {
                collection.Add(item);
            }

            return collection;
        }

        /// <summary>
        /// Adds a key/value pair to the <paramref name="dictionary"/> if key does not already exist.
        /// </summary>
        /// <typeparam name="K">Type of the key</typeparam>
        /// <typeparam name="V">Type of the value</typeparam>
        /// <param name="dictionary">A dictionary</param>
        /// <param name="key">Key to check and add</param>
        /// <param name="value">The value to add</param>
        /// <returns>Returns True if added, returns False if not.</returns>
        public static bool AddIfNotContainsKey<K, V>(this IDictionary<K, V> dictionary, K key, V value)
        {
            // The value is wrapped in a closure so both overloads share one check-then-add path.
            return dictionary.AddIfNotContainsKey(key, () => value);
        }

        /// <summary>
        /// Adds a key/value pair to the <paramref name="dictionary"/> if key does not already exist.
        /// </summary>
        /// <typeparam name="K">Type of the key</typeparam>
        /// <typeparam name="V">Type of the value</typeparam>
        /// <param name="dictionary">A dictionary</param>
        /// <param name="key">Key to check and add</param>
        /// <param name="valueProvider">A factory method used to create the value</param>
        /// <returns>Returns True if added, returns False if not.</returns>
        public static bool AddIfNotContainsKey<K, V>(this IDictionary<K, V> dictionary, K key, Func<V> valueProvider)
        {
            dictionary.AssertNotNull(nameof(dictionary));
            key.AssertNotNull(nameof(key));
            valueProvider.AssertNotNull(nameof(valueProvider));

            // ContainsKey then Add is two separate calls, so concurrent writers can race between
            // them and Add would then throw on the duplicate key.
            if (!dictionary.ContainsKey(key))
            {
                // The factory runs only when the key is missing, so an expensive value is not
                // built for keys already present.
                dictionary.Add(key, valueProvider());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a key/value pair to the <paramref name="dictionary"/> if key does not already exist.
        /// </summary>
        /// <typeparam name="K">Type of the key</typeparam>
        /// <typeparam name="V">Type of the value</typeparam>
        /// <param name="dictionary">A dictionary</param>
        /// <param name="key">Key to check and add</param>
        /// <param name="valueProvider">A factory method used to create the value</param>
        /// <returns>Returns True if added, returns False if not.</returns>
        public static async Task<bool> AddIfNotContainsKeyAsync<K, V>(this IDictionary<K, V> dictionary, K key, Func<Task<V>> valueProvider)
        {
            dictionary.AssertNotNull(nameof(dictionary));
            key.AssertNotNull(nameof(key));
            valueProvider.AssertNotNull(nameof(valueProvider));

            if (!dictionary.ContainsKey(key))
            {
                // The dictionary is touched again only after the await, so another caller may add
                // the same key in between and make Add throw.
                dictionary.Add(key, await valueProvider().ConfigureAwait(false));
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取字典中是否存在键未 <paramref name="key"/> 的值，如没有则使用预先方法添加一个并返回。
        /// </summary>
        /// <param name="dictionary">字典对象</param>
        /// <param name="key">键</param>
        /// <param name="factory">指定的获取或添加方法</param>
        /// <typeparam name="TKey">字典中键的类型</typeparam>
        /// <typeparam name="TValue">字典中值的类型</typeparam>
        /// <returns>字典中键为 <paramref name="key"/>的值</returns>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key,
                                               Func<TValue> factory)
        {
            // No null checks precede the lookup, so a null dictionary or key fails inside
            // TryGetValue rather than through AssertNotNull.
            if (dictionary.TryGetValue(key, out var value))
            {
                return value;
            }

            // The factory is checked only on a miss, so a null factory goes unnoticed while the
            // key is present.
            factory.AssertNotNull(nameof(factory));
            // The indexer is used instead of Add, so a key added meanwhile is overwritten rather
            // than throwing.
            return dictionary[key] = factory();
        }

        /// <summary>
        /// 获取字典中是否存在键未 <paramref name="key"/> 的值，如没有则使用预先方法添加一个并返回。
        /// </summary>
        /// <param name="dictionary">字典对象</param>
        /// <param name="key">键</param>
        /// <param name="factory">指定的获取或添加方法</param>
        /// <typeparam name="TKey">字典中键的类型</typeparam>
        /// <typeparam name="TValue">字典中值的类型</typeparam>
        /// <returns>字典中键为 <paramref name="key"/>的值</returns>
        public static async Task<TValue> GetOrAddAsync<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key,
                                                                  Func<Task<TValue>> factory)
        {
            if (dictionary.TryGetValue(key, out var value))
            {
                return value;
            }

            factory.AssertNotNull(nameof(factory));
            // After the await the indexer overwrites any value stored by another caller in the
            // meantime, and the last writer wins.
            return dictionary[key] = await factory().ConfigureAwait(false);
        }

        /// <summary>
        /// Extension method for ICollection. Returns the reference to the first element matching the expression, or if there
        /// is no such element it gets one from factory and adds it to the collection.
        /// </summary>
        /// <typeparam name="T">The type of the element</typeparam>
        /// <param name="source">ICollection instance</param>
        /// <param name="selector">Expression to match on</param>
        /// <param name="factory">Factory to generate a new element instance if there is no element</param>
        /// <returns>First matching element or a new element instance</returns>
        public static T GetOrAdd<T>(this ICollection<T> source, Func<T, bool> selector,
                                    Func<T> factory)
        {
            source.AssertNotNull(nameof(source));
            selector.AssertNotNull(nameof(selector));
            factory.AssertNotNull(nameof(factory));

            var matched = false;
            var element = source.FirstOrDefault(e => matched = selector(e));

            // A match test, not a null test, decides the add, so a missed match on a value type
            // (whose default is never null) adds too, and a matching null element is returned.
            if (!matched)
            {
                element = factory();
                source.Add(element);
            }

            return element;
        }

        /// <summary>
        /// 如果该元素不满足断言条件仍存在于集合，则向集合中添加该元素
        /// </summary>
        /// <param name="source">当前集合</param>
        /// <param name="item">尝试向该集合中加入的元素值</param>
        /// <param name="predicate">条件断言</param>
        /// <typeparam name="T"></typeparam>
        /// <returns>返回 true 如果该元素不存在集合当中，没有断言或断言返回 false 时向集合添加该元素并返回 true，否则返回 false</returns>
        public static bool AddIfItemNotWhileOrNotExists<T>(this ICollection<T> source, T item,
            Predicate<T> predicate = null)
        {
            source.AssertNotNull(nameof(source));
            item.AssertNotNull(nameof(item));

            // Without a predicate, plain Contains decides, using the collection's own equality;
            // the predicate returns true to mean skip the item.
            predicate = predicate ?? (i => source.Contains(i));
            if (predicate(item))
            {
                return false;
            }

            source.Add(item);
            return true;
        }

        /// <summary>
        /// 如果该元素不满足断言条件仍存在于集合，则向集合中添加该元素
        /// </summary>
        /// <param name="source">当前集合</param>
        /// <param name="items">尝试向该集合中加入的元素值</param>
        /// <param name="predicate">条件断言</param>
        /// <typeparam name="T"></typeparam>
        /// <returns>如果该元素不存在集合当中，没有断言或断言返回 false 时向集合添加该元素,否则不添加</returns>
        public static IEnumerable<T> AddIfItemsNotWhileOrNotContains<T>(this ICollection<T> source,
            IEnumerable<T> items, Predicate<T> predicate = null)
        {
            source.AssertNotNull(nameof(source));
            items.AssertNotNull(nameof(items));
            // The default predicate sees items added earlier in this same loop, so duplicates
            // inside items are added only once.
            predicate = predicate ?? (i => source.Contains(i));

            // Only the items actually added are collected, in input order, and returned as a
            // read-only view.
            var added = new List<T>();
            foreach (var item in items)
            {
                if (predicate(item)) continue;
                source.Add(item);
                added.Add(item);
            }

            return added.AsReadOnly();
        }

        /// <summary>
        /// 根据条件判断是否向集合中添加一个元素
        /// </summary>
        /// <param name="source">当前集合</param>
        /// <param name="predicate">判断是否需要添加某个元素的条件</param>
        /// <param name="itemFactory">元素工厂方法</param>
        /// <typeparam name="T"></typeparam>
        /// <returns>不存在满足条件的元素时添加元素并返回 true,否则返回 false</returns>
        public static bool AddIfNotAnyWhile<T>(this ICollection<T> source, Func<T, bool> predicate,
            Func<T> itemFactory)
        {
            source.AssertNotNull(nameof(source));
            predicate.AssertNotNull(nameof(predicate));
            itemFactory.AssertNotNull(nameof(itemFactory));

            // Any stops at the first match; the factory is called only when nothing matches.
            if (source.Any(predicate)) return false;

            source.Add(itemFactory());
            return true;
        }
        /// <summary>
        /// 删除所有满足给定条件的元素。
        /// </summary>
        public static IEnumerable<T> RemoveAll<T>(this ICollection<T> source, Func<T, bool> predicate)
        {
            source.AssertNotNull(nameof(source));
            predicate.AssertNotNull(nameof(predicate));

            // Matches are copied to an array first because removing while Where is still
            // enumerating the source would invalidate the enumerator.
            var removeItems = source.Where(predicate).ToArray();
            return source.RemoveAll(removeItems);
        }

        /// <summary>
        /// 删除所有在给定数组中存在相同引用的项目。
        /// </summary>
        public static IEnumerable<T> RemoveAll<T>(this ICollection<T> source, IEnumerable<T> items)
        {
            source.AssertNotNull(nameof(source));
            items.AssertNotNull(nameof(items));

            var removed = new List<T>();
            foreach (var item in items)
            {
                // Remove uses the collection's equality and removes one occurrence per call; items
                // not found are left out of the returned list.
                if (source.Remove(item))
                {
                    removed.Add(item);
                }
            }

            return removed.AsReadOnly();
        }

        /// <summary>
        /// 提供对集合中的每个元素执行指定动作的支持。
        /// </summary>
        /// <param name="source"></param>
        /// <param name="action">对每个元素执行的动作</param>
        /// <typeparam name="T"></typeparam>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            source.AssertNotNull(nameof(source));
            action.AssertNotNull(nameof(action));

            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// 调整一个集合的长度至 <paramref name="len"/> 个，并返回调整后对的数组。
        /// </summary>
        /// <param name="source">集合</param>
        /// <param name="len">调整后的数组长度</param>
        /// <param name="defaultValue">缺省值工厂</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T[] ReSizeToArray<T>(this IList<T> source, int len, Func<T> defaultValue)
        {
            source.AssertNotNull(nameof(source));
            (len > 0).Assert("目标数组长度应为正数");
            defaultValue.AssertNotNull(nameof(defaultValue));

            // A longer or equal source is truncated; the default factory is never called then.
            if (source.Count >= len) return source.Take(len).ToArray();

            var result = new T[len];
            // The factory is called once and the same value fills every padded slot; for a
            // reference type all padding slots share one instance. Example: source [a, b], len 4
            // gives [a, b, d, d].
            var defaultVal = defaultValue();
            for (var i = 0; i < result.Length; i++)
            {
                if (i < source.Count)
                {
                    result[i] = source[i];
                }
                else
                {
                    result[i] = defaultVal;
                }
            }

            return result;
        }

        /// <summary>
        /// 将当前这一个实例装入一个数组并返回。
        /// </summary>
        /// <param name="item">待装入数组的元素</param>
        /// <typeparam name="T"></typeparam>
        /// <returns>装入指定元素的数组实例</returns>
        public static T[] FillToArray<T>(this T item) => new[] { item.AssertNotNull(nameof(item)) };
    }
}
