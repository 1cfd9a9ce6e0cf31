/*
 * Converts a value to ushort, int, double or long by parsing its text, picking the type from the
 * targetType handed in, in both directions. This lets boxed numbers or text feed a property of any
 * of these four types. A null value or empty text passes through unchanged.
 */
namespace IxdaLia.Wpf.Core.Converters;

using System;
using System.Windows.Data;

/// <summary>
///     将Object类型的数字转换成对应的数字类型
/// </summary>
public class DigitToDigitConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is not null)
        {
            var str = value.ToString();
            if (!string.IsNullOrEmpty(str))
            {
                // A nullable target such as int? is matched by its underlying type.
                targetType = Nullable.GetUnderlyingType(targetType) ?? targetType;
                // Types are compared by full name, and a target outside the four listed types
                // reaches the NotImplementedException below. Parse throws on text that is out of
                // range or not a number, for example "70000" for ushort or "1.5" for int.
                if (targetType.FullName == typeof(ushort).FullName)
                {
                    return ushort.Parse(str);
                }

                if (targetType.FullName == typeof(int).FullName)
                {
                    return int.Parse(str);
                }

                if (targetType.FullName == typeof(double).FullName)
                {
                    return double.Parse(str);
                }

                if(targetType.FullName == typeof(long).FullName)
                {
                    return long.Parse(str);
                }

                throw new NotImplementedException();
            }
        }
        return value;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // ConvertBack repeats the same dispatch with the source property's type as targetType.
        // Example: text "42" bound back to an int? property parses to 42.
        if (value is not null)
        {
            var str = value.ToString();
            if (!string.IsNullOrEmpty(str))
            {
                // Unwrapping means a nullable source gets the underlying value. Empty text still
                // returns the original value rather than null.
                targetType = Nullable.GetUnderlyingType(targetType) ?? targetType;
                if (targetType.FullName == typeof(ushort).FullName)
                {
                    return ushort.Parse(str);
                }

                if (targetType.FullName == typeof(int).FullName)
                {
                    return int.Parse(str);
                }

                if (targetType.FullName == typeof(double).FullName)
                {
                    return double.Parse(str);
                }

                if (targetType.FullName == typeof(long).FullName)
                {
                    return long.Parse(str);
                }

                throw new NotImplementedException();
            }
        }
        return value;
    }
}
