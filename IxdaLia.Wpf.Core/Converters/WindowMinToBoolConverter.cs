/*
 * Two-way binding converter between a window state and a bool that is true only when the state is
 * Minimized.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxdaLia.Wpf.Core.Converters
{
    public class WindowMinToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Any value that is not a WindowState, null included, yields false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => 
            value is WindowState state ? state == WindowState.Minimized : false;

        /// <summary>
        /// False and any non-bool input both map back to Normal, so Maximized never round-trips.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool flag ? flag ? WindowState.Minimized : WindowState.Normal : WindowState.Normal;
    }
}
