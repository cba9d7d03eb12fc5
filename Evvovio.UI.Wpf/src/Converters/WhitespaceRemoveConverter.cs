/*
 * Value converter that strips space characters from strings in both directions, used through its
 * shared Instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Evvovio.UI.Wpf.Converters
{
	public class WhitespaceRemoveConverter : IValueConverter
	{
		public static readonly WhitespaceRemoveConverter Instance = new WhitespaceRemoveConverter();

		private WhitespaceRemoveConverter()
		{
		}
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only the space character is removed, not tabs or other whitespace; a non-string
			// value gives null.
			return (value as string)?.Replace(" ", string.Empty, StringComparison.Ordinal);
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Convert(value, targetType, parameter, culture);
		}
	}
}
