/*
 * Parses the bound value and the binding parameter from their text as doubles and returns whether
 * the value is larger. Only the one-way direction is supported.
 */
namespace IxdaLia.Wpf.Core.Converters;

using System;
using System.Windows.Data;

/// <summary>
///     判断一个数字是否大于另外一个数字
/// </summary>
public class DigitMoreThanConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is not null && parameter is not null)
        {
            // With no culture argument, double.Parse reads both texts with the thread's current
            // culture, not the culture passed in, and throws on text that is not a number.
            // Example: "12" and "10" give true.
            return double.Parse(value.ToString()) > double.Parse(parameter.ToString());
        }
        return value;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
