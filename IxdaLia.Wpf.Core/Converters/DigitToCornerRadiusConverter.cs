/*
 * Builds a CornerRadius from a double size and reads a size back from one, with the parameter
 * choosing the mode. An EnumCornerRadius flag set rounds only the flagged corners with half the
 * size. A CornerRadiusParameterWrapper combines flags with its own divisor. Any other parsable
 * nonzero number divides the size and rounds all four corners. ConvertBack follows the same three
 * modes, reading one corner and multiplying it back.
 */
namespace IxdaLia.Wpf.Core.Converters;

using System;
using System.Windows;
using System.Windows.Data;

/// <summary>
///     Double类型元素包装器
/// </summary>
public struct CornerRadiusParameterWrapper
{
    /// <summary>
    ///     转角方向
    /// </summary>
    public EnumCornerRadius Direction { get; set; }

    /// <summary>
    ///     除数
    /// </summary>
    public object Divisor { get; set; }
}

/// <summary>
/// 数字转圆角的大小转换器
/// </summary>
public class DigitToCornerRadiusConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is double d)
        {
            // Half the size is the default, so an element 40 high gets radius 20 and its ends look
            // round.
            var radius = d / 2;
            // Corners follow flag bits, so combined flags round several corners. Example: size 40
            // with LeftTop and RightTop gives (20, 20, 0, 0).
            if (parameter is EnumCornerRadius dir)
            {
                return new CornerRadius(
                    (dir & EnumCornerRadius.LeftTop) != 0 ? radius : 0,
                    (dir & EnumCornerRadius.RightTop) != 0 ? radius : 0,
                    (dir & EnumCornerRadius.RightBottom) != 0 ? radius : 0,
                    (dir & EnumCornerRadius.LeftBottom) != 0 ? radius : 0);
            }

            if (parameter is CornerRadiusParameterWrapper wrapper)
            {
                // A missing, unparsable or zero divisor keeps the half-size radius. Example: size
                // 30 with divisor 3 gives radius 10 on the flagged corners.
                if (wrapper.Divisor is not null
                    && double.TryParse(wrapper.Divisor.ToString(), out var d2)
                    && d2 != 0)
                {
                    radius = d / d2;
                }

                var direction = wrapper.Direction;
                return new CornerRadius(
                    (direction & EnumCornerRadius.LeftTop) != 0 ? radius : 0,
                    (direction & EnumCornerRadius.RightTop) != 0 ? radius : 0,
                    (direction & EnumCornerRadius.RightBottom) != 0 ? radius : 0,
                    (direction & EnumCornerRadius.LeftBottom) != 0 ? radius : 0);
            }

            // Any other non-null parameter whose text parses to a nonzero number divides the size
            // for all four corners. Example: 60 with "4" gives 15.
            if (parameter is not null
                && double.TryParse(parameter.ToString(), out var divisor)
                && divisor != 0)
            {
                radius = d / divisor;
                return new CornerRadius(radius);
            }

            // A null, unparsable or zero parameter leaves all four corners at half the size.
            return new CornerRadius(radius);
        }
        return value;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // ConvertBack returns twice the first flagged corner, checked in the order LeftTop, RightTop,
        // RightBottom, LeftBottom.
        if (value is CornerRadius cornerRadius)
        {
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
                double multiplier = 2;
                // A divisor of zero or one that does not parse keeps the multiplier of 2.
                if (wrapper.Divisor is not null
                    && double.TryParse(wrapper.Divisor.ToString(), out var m) && m != 0) { multiplier = m; }

                // Only the first flagged corner is read, in the same order as the enum case, and
                // it is scaled by the divisor. So Convert followed by ConvertBack with the same
                // wrapper returns the original size when that corner is flagged.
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
                // This mode reads TopLeft because Convert set all four corners to the same radius.
                // Example: 15 with "4" gives 60.
                return cornerRadius.TopLeft * multiplier;
            }

            // Any other parameter, or a direction with no flag set, returns twice the top-left radius.
            return cornerRadius.TopLeft * 2;
        }

        // Values that are not a CornerRadius pass through unchanged.
        return value;
    }
}
