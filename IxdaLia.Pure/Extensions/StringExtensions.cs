/*
 * Null-tolerant string comparisons and small text and formatting helpers, all written as extension
 * methods. The comparison helpers default to an ordinal case-insensitive match but accept any
 * StringComparison. A null on either side makes the Contains and StartsWith helpers return false
 * instead of throwing, while Equals treats two nulls as equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxdaLia.Pure.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// null、空串或只含空白字符
        /// </summary>
        public static bool IsNullOrBlank(this string? str) => string.IsNullOrWhiteSpace(str);

        /// <summary>
        /// Two nulls are equal and a null against a non-null is not, because string.Equals accepts
        /// nulls; a comparison argument replaces the default ordinal case-insensitive match.
        /// </summary>
        public static bool EqualsIgnoreCase(this string? str, string? other, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
            => string.Equals(str, other, comparison);

        /// <summary>
        /// null 既不包含也不被包含
        /// </summary>
        public static bool ContainsIgnoreCase(this string? str, string? value, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
            => str != null && value != null && str.Contains(value, comparison);

        /// <summary>
        /// A null on either side gives false; an empty value gives true for any non-null str, so
        /// "abc".StartsWithIgnoreCase("") is true.
        /// </summary>
        public static bool StartsWithIgnoreCase(this string? str, string? value, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
            => str != null && value != null && str.StartsWith(value, comparison);

        /// <summary>
        /// 去掉所有空白字符，例如 " a, b " 变为 "a,b"
        /// </summary>
        public static string TrimAllWhiteSpace(this string str) => new string(str.Where(c => !char.IsWhiteSpace(c)).ToArray());

        /// <summary>
        /// 以 '_'、'-' 或空格分词，每词首字母大写，例如 user_name 变为 UserName
        /// </summary>
        public static string ToPascal(this string str)
            => string.Concat(str.Split(new[] { '_', '-', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(word => char.ToUpperInvariant(word[0]) + word.Substring(1)));

        /// <summary>
        /// 以当前字符串为分隔符连接
        /// </summary>
        public static string Join<T>(this string separator, IEnumerable<T> values) => string.Join(separator, values);

        /// <summary>
        /// 取左侧至多 count 个字符
        /// </summary>
        public static string TryGetLeft(this string str, int count) => str.Length <= count ? str : str.Substring(0, count);

        /// <summary>
        /// 按名称取枚举值
        /// </summary>
        public static T Get<T>(this string name, bool ignoreCase) where T : Enum => (T)Enum.Parse(typeof(T), name, ignoreCase);

        /// <summary>
        /// 用 chars 包住当前字符串，例如 "{".PackInChar("\n") 为 "\n{\n"
        /// </summary>
        public static string PackInChar(this string str, string chars) => chars + str + chars;

        /// <summary>
        /// No format provider is passed, so the current culture applies; the default pattern gives
        /// 24-hour time with zero-padded fields.
        /// </summary>
        public static string FormatTime(this DateTime time, string format = "yyyy-MM-dd HH:mm:ss") => time.ToString(format);
    }
}
