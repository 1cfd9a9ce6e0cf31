/*
 * Divides a bound double by a numeric binding parameter and rounds the result to two decimals.
 * ConvertBack multiplies by the parameter instead. Values that are not doubles, or a null
 * parameter, pass through unchanged.
 */
namespace IxdaLia.Wpf.Core.Converters;

using System;
using System.Windows.Data;

/// <summary>
/// 将一个Double的数字除以参数
/// </summary>
public class DigitDivisionConverter :IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is double d && parameter is not null)
        {
            // A parameter that does not parse leaves s at 0, so d / s gives infinity, or NaN when
            // d is also 0. Example: 7 with parameter "3" gives 2.33.
            double.TryParse(parameter.ToString(), out var s);
            return System.Math.Round(d / s, 2);
        }
        return value;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is double d && parameter is not null)
        {
            double.TryParse(parameter.ToString(), out var s);
            return System.Math.Round(d * s, 2);
        }
        return value;
    }
}
