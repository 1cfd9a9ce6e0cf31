/*
 * Converts and tests arbitrary values. To<T> tries, in order, a value already of type T, then
 * dedicated Guid, DateTime and enum converters, then Convert.ChangeType with the invariant culture
 * for IConvertible values. It throws InvalidCastException when none of these applies. The
 * converters wrap any failure in their own exception carrying the offending value. The other
 * helpers cover range checks, membership, null tests and conditional actions that return their
 * input for chaining.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using IxdaLia.Pure.Utils;

namespace IxdaLia.Pure.Extensions
{
    public static class ObjectExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T As<T>(this object obj) where T : class => obj as T;

        public static T To<T>(this object obj)
        {
            T t = default;
            obj.AssertNotNull();

            // 如果已经是 T 类型，则直接返回
            if (obj is T typedValue) t = typedValue;
            else if (typeof(T) == typeof(Guid))
            {
                t = ConvertToGuid<T, T>(obj);
            }
            else if (typeof(T) == typeof(DateTime))
            {
                t = ConvertToDateTime<T, T>(obj);
            }
            else if (typeof(T).IsEnum) // 特殊处理枚举类型
            {
                t = ConvertToEnum<T, T>(obj);
            }
            else
            {
                // 如果对象支持 IConvertible，则尝试使用 Convert.ChangeType
                if (obj is IConvertible convertible)
                {
                    try
                    {
                        t = (T)Convert.ChangeType(convertible, typeof(T), CultureInfo.InvariantCulture);
                        return t;
                    }
                    catch (Exception ex) // 捕获任何转换异常
                    {
                        // Only these three exception types are rewrapped with the value and target
                        // type. Any other exception is swallowed and ends at the generic error
                        // below.
                        if (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
                        {
                            throw new InvalidCastException($"无法将类型 '{obj.GetType().Name}' 的值 '{obj}' 转换为类型 '{typeof(T).Name}'", ex);
                        }
                    }
                }

                // Also reached by any value that is not IConvertible, such as a byte[] converted
                // to int.
                throw new InvalidCastException($"对象类型 '{obj.GetType().Name}' 不支持转换为类型 '{typeof(T).Name}'");
            }

            return t;
        }

        /// <summary>
        /// Only TG is used, and To passes T for both. A byte array converts only when it is exactly
        /// 16 long. Any other length falls to the TypeConverter on its ToString() text, which fails
        /// and is wrapped in FormatException.
        /// </summary>
        internal static TG ConvertToGuid<T, TG>(object value)
        {
            Guid guid = default;
            try
            {
                switch (value)
                {
                    case Guid gov:
                        guid = gov;
                        break;
                    case string str:
                        return (TG)(object)Guid.Parse(str);
                    case byte[] bytes when bytes.Length == 16:
                        return (TG)(object)new Guid(bytes); 
                    default:
                        // 使用 TypeDescriptor 转换
                        TypeConverter converter = TypeDescriptor.GetConverter(typeof(TG));
                        return (TG)converter.ConvertFromInvariantString(value.ToString());
                }
                return (TG)(object)guid;
            }
            catch (Exception ex)
            {
                throw new FormatException($"无法将值 '{value}' 转换为 Guid 类型", ex);
            }
        }
        internal static TD ConvertToDateTime<T, TD>(object value)
        {          
            DateTime dt = default;
            try
            {
                switch (value)
                {
                    case DateTime dtv:
                        dt = dtv;
                        break;
                    case string str:
                        return (TD)(object)DateTime.Parse(str, CultureInfo.InvariantCulture);
                    // Only a boxed long is read as ticks. A boxed int misses this case, and
                    // Convert.ToDateTime rejects it, so it ends as a FormatException.
                    case long ticks:
                        return (TD)(object)new DateTime(ticks);
                    default:
                        // 使用通用转换
                        return (TD)(object)Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                }
                return (TD)(object)dt;
            }
            catch (Exception ex)
            {
                throw new FormatException($"无法将值 '{value}' 转换为 DateTime 类型", ex);
            }
        }

        internal static TE ConvertToEnum<T, TE>(object value)
        {
            TE tv = default;

            try
            {
                switch (value)
                {

                    case TE etv:
                        tv = etv;
                        break;
                    case string str:
                        // Names match case-insensitively, and Enum.Parse also accepts numeric text
                        // such as "2".
                        return (TE)Enum.Parse(typeof(TE), str, ignoreCase: true);
                    case int i:
                        return (TE)Enum.ToObject(typeof(TE), i);
                    // Other integral types such as long or byte convert by value. Anything else
                    // makes ToObject throw, which is rethrown as InvalidCastException.
                    default:
                        // 使用通用转换
                        return (TE)Enum.ToObject(typeof(TE), value);
                }
                return tv;
            }
            catch (Exception ex)
            {
                throw new InvalidCastException($"无法将值 '{value}' 转换为枚举类型 '{typeof(T).Name}'", ex);
            }
        }
         




        public static bool IsIn<T>(this T item, IEnumerable<T> items)
        {
            items.AssertNotNull();
            if (!items.Any()) return false;

            return items.Contains(item);
            
        }

        public static bool IsInRange<T>(this T value, T min, T max)
            where T : IComparable<T>
        {
            var minComparison = value.CompareTo(min);
            var maxComparison = value.CompareTo(max);
            // Both bounds are inclusive: with min 1 and max 5, both 1 and 5 return true.
            return minComparison >= 0 && maxComparison <= 0;
        }

        public static T LimitInRange<T>(this T value, T min, T max)
            where T : IComparable<T>
        {
            value.AssertNotNull();
            min.AssertNotNull();
            max.AssertNotNull();
            // Equal bounds are rejected as well, because the check is strict. Example: with min 0
            // and max 10, 12 returns 10, -3 returns 0 and 7 returns 7.
            AppUtils.AssertDataValidation((min.CompareTo(max) < 0), "min must be less than max");

            return value.CompareTo(min) < 0 ? min :
                value.CompareTo(max) > 0 ? max : value;
        }

        public static T DoIf<T>(this T obj, Action<T> action, bool condition)
        {
            action.AssertArgumentNotNull();
            if (condition) action.Invoke(obj);
            return obj;
        }

        public static T DoIf<T>(this T obj, Action<T> action, Predicate<T> predicate)
        {
            // The predicate runs once, before the action, and its result decides whether the
            // action runs.
            return obj.DoIf(action, predicate.AssertNotNull().Invoke(obj));
        }

        public static T DoIfNotNull<T>(this T obj, Action<T> action)
        {
            // The action is still checked for null even when obj is null and nothing runs.
            return obj.DoIf(action, obj != null);
        }

        public static bool IsNullOr<T>(this T obj, Predicate<T> predicate = null)
        {
            return obj == null || predicate?.Invoke(obj) == true;
        }

        public static bool IsNotNullAnd<T>(this T obj, Predicate<T> predicate = null)
        {
            // With no predicate the lifted comparison is null != false, which is true, so any
            // non-null object passes.
            return obj != null && predicate?.Invoke(obj) != false;
        }
    }
}
