namespace IxdaLia.Wpf.Core.Converters;

using System;
using System.Windows.Data;

/// <summary>
///     将数字转换成字符串
/// </summary>
public class DigitToStringConverter : IValueConverter
{
	/// <inheritdoc />
	public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		// A null value gives null, not an empty string.
		return value?.ToString();
	}

	/// <inheritdoc />
	public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		// The string is parsed into the source type with the current culture; text that does not
		// parse throws FormatException.
		if (value is not null)
		{
            var str = value.ToString();
            if(!string.IsNullOrEmpty(str))
            {
                // A nullable source such as int? is matched by its underlying type.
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

                if(targetType.FullName == typeof(long).FullName)
                {
                    return long.Parse(str);
                }

                // A source type other than ushort, int, double or long throws.
                throw new NotImplementedException();
            }
		}
		// Null or empty text gives the source type's default (0, or null for a nullable source).
		return targetType.IsValueType ? Activator.CreateInstance(targetType)! : 0;
	}
}
