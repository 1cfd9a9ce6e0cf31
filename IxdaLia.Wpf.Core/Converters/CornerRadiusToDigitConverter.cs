/*
 * Converts a CornerRadius to one double and back, the reverse of DigitToCornerRadiusConverter.
 * Convert reads one corner and multiplies it by a factor. The factor is 2 unless the parameter
 * supplies another one. ConvertBack divides a double by that same factor and puts the result on
 * the chosen corners, so each method undoes the other for a given parameter. The parameter may be
 * an EnumCornerRadius flag set, a CornerRadiusParameterWrapper holding flags and a divisor, or
 * anything whose text parses as a number.
 */
namespace IxdaLia.Wpf.Core.Converters;

using System;
using System.Windows;
using System.Windows.Data;

/// <summary>
///     圆角大小转数字大小
/// </summary>
public class CornerRadiusToDigitConverter : IValueConverter
{
    #region Implementation of IValueConverter

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // This is the mirror of DigitToCornerRadiusConverter, and it picks the first flagged
        // corner in the same order.
        if (value is CornerRadius cornerRadius)
        {
            // With several flags set only one corner is read, so LeftBottom | RightTop returns
            // TopRight * 2.
            if (parameter is EnumCornerRadius dir)
            {
                if ((dir & EnumCornerRadius.LeftTop) != 0)
                {
                    return cornerRadius.TopLeft * 2;
                }
                else if ((dir & EnumCornerRadius.RightTop) != 0)
                {
                    return cornerRadius.TopRight * 2;
                }
                else if ((dir & EnumCornerRadius.RightBottom) != 0)
                {
                    return cornerRadius.BottomRight * 2;
                }
                else if ((dir & EnumCornerRadius.LeftBottom) != 0)
                {
                    return cornerRadius.BottomLeft * 2;
                }
            }
            else if (parameter is CornerRadiusParameterWrapper wrapper)
            {
                // The multiplier starts at 2 to undo the default half-value radius.
                double multiplier = 2;
                // A divisor of zero or one that does not parse keeps the multiplier of 2.
                if (wrapper.Divisor is not null
                    && double.TryParse(wrapper.Divisor.ToString(), out var m) && m != 0) { multiplier = m; }

                // A direction with no flags set matches no branch here and falls to the top-left
                // fallback times 2, not times the wrapper's divisor.
                var direction = wrapper.Direction;
                if ((direction & EnumCornerRadius.LeftTop) != 0)
                {
                    return cornerRadius.TopLeft * multiplier;
                }
                else if ((direction & EnumCornerRadius.RightTop) != 0)
                {
                    return cornerRadius.TopRight * multiplier;
                }
                else if ((direction & EnumCornerRadius.RightBottom) != 0)
                {
                    return cornerRadius.BottomRight * multiplier;
                }
                else if ((direction & EnumCornerRadius.LeftBottom) != 0)
                {
                    return cornerRadius.BottomLeft * multiplier;
                }
            }
            else if (parameter is not null
                && double.TryParse(parameter.ToString(), out var multiplier)
                && multiplier != 0)
            {
                // A plain number scales only the top-left corner, so a TopLeft of 5 with parameter
                // "4" gives 20.
                return cornerRadius.TopLeft * multiplier;
            }

            // Reached for a null, unparsable or zero parameter, or for flags that match no corner.
            return cornerRadius.TopLeft * 2;
        }

        // Values that are not a CornerRadius, null included, are returned as they came.
        return value;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Only a boxed double is converted, so an int or a string value comes back unchanged.
        if (value is double d)
        {
            // ConvertBack halves the value by default, for example 40 gives corners of 20.
            var radius = d / 2;
            if (parameter is EnumCornerRadius dir)
            {
                // Unflagged corners get 0, so LeftTop | RightTop with 40 gives corners of 20, 20,
                // 0, 0.
                return new CornerRadius(
                    (dir & EnumCornerRadius.LeftTop) != 0 ? radius : 0,
                    (dir & EnumCornerRadius.RightTop) != 0 ? radius : 0,
                    (dir & EnumCornerRadius.RightBottom) != 0 ? radius : 0,
                    (dir & EnumCornerRadius.LeftBottom) != 0 ? radius : 0);
            }

            if (parameter is CornerRadiusParameterWrapper wrapper)
            {
                // A divisor of zero or one that does not parse keeps the half-value radius.
                if (wrapper.Divisor is not null
                    && double.TryParse(wrapper.Divisor.ToString(), out var d2)
                    && d2 != 0)
                {
                    // For example, a value of 30 with divisor "3" puts 10 on each flagged corner.
                    radius = d / d2;
                }

                var direction = wrapper.Direction;
                return new CornerRadius(
                    (direction & EnumCornerRadius.LeftTop) != 0 ? radius : 0,
                    (direction & EnumCornerRadius.RightTop) != 0 ? radius : 0,
                    (direction & EnumCornerRadius.RightBottom) != 0 ? radius : 0,
                    (direction & EnumCornerRadius.LeftBottom) != 0 ? radius : 0);
            }

            if (parameter is not null
                && double.TryParse(parameter.ToString(), out var divisor)
                 && divisor != 0)
            {
                radius = d / divisor;
                // All four corners get the quotient, so 30 with parameter "6" gives a uniform
                // radius of 5.
                return new CornerRadius(radius);
            }

            // A null, unparsable or zero parameter gives all four corners the half value.
            return new CornerRadius(radius);
        }
        return value;
    }

    #endregion
}
