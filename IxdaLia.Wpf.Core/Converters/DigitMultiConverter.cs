/*
 * Multiplies a bound double by a numeric binding parameter and rounds the result to two decimals.
 * ConvertBack divides by the parameter instead. Values that are not doubles, or a null parameter,
 * pass through unchanged.
 */
namespace IxdaLia.Wpf.Core.Converters;

using System;
using System.Windows.Data;

/// <summary>
///     将一个Double的数字乘以参数
/// </summary>
public class DigitMultiConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is double d && parameter is not null)
        {
            // A parameter that does not parse leaves s at 0, so the product is 0 and every value
            // maps to 0. Example: 1.234 with "2" gives 2.47.
            double.TryParse(parameter.ToString(), out var s);
            return System.Math.Round(d * s, 2);
        }
        return value;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is double d && parameter is not null)
        {
            double.TryParse(parameter.ToString(), out var s);
            return System.Math.Round(d / s, 2);
        }
        return value;
    }
}
