/*
 * Turns a double size into an EllipseGeometry that fills a square of that size from the origin,
 * for use as a circular clip. ConvertBack recovers the size as twice the X radius.
 */
namespace IxdaLia.Wpf.Core.Converters;

using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

/// <summary>
/// 将数字转换成一个圆的剪裁
/// </summary>
public class DigitToCircleClipConverter : IValueConverter
{

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is double d)
        {
            // Example: 40 gives an ellipse centred at (20, 20) with both radii 20.
            return new EllipseGeometry(new Rect(0, 0, d, d));
        }

        return value;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is EllipseGeometry geometry)
        {
            return geometry.RadiusX * 2;
        }
        return value;
    }
}
