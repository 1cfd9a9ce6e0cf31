/*
 * Subtracts either one parsed number or every double in a sequence from a bound double, and
 * ConvertBack adds the same amounts back. Other values pass through unchanged. The text check runs
 * first, so a sequence parameter is only reached when its ToString text does not parse.
 */
namespace IxdaLia.Wpf.Core.Converters;

using System;
using System.Windows.Data;

/// <summary>
///     Double减去参数
/// </summary>
public class DigitSubConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is double d && parameter is not null)
        {
            // Example: 10 with parameter "3" gives 7. Unlike the multiply and divide converters,
            // the result is not rounded.
            if (double.TryParse(parameter.ToString(), out var p))
            {
                return d - p;
            }

            // A parameter that is neither parsable text nor an IEnumerable<double> falls through
            // and returns the value unchanged. Example: 10 with {2, 3} gives 5.
            if (parameter is System.Collections.Generic.IEnumerable<double> collection)
            {
                foreach (var item in collection)
                {
                    d -= item;
                }

                return d;
            }
        }
        return value;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is double d && parameter is not null)
        {
            if (double.TryParse(parameter.ToString(), out var p))
            {
                return d + p;
            }

            // Mirrors Convert, so a value of 5 with {2, 3} comes back as 10.
            if (parameter is System.Collections.Generic.IEnumerable<double> collection)
            {
                foreach (var item in collection)
                {
                    d += item;
                }

                return d;
            }
        }
        return value;
    }
}
