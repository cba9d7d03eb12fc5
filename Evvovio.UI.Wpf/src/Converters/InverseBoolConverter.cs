/*
 * Negates a boolean in both directions, so a two-way binding stays consistent.
 */
namespace Evvovio.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;

[ValueConversion(typeof(bool), typeof(bool))]
public class InverseBoolConverter : IValueConverter
{
    #region Methoden

    ///  <inheritdoc/>
    public Object Convert(Object? value, Type targetType, Object? parameter, CultureInfo culture)
    {
        // A null or non-bool value makes the unboxing cast throw.
        return !(bool) value;
    }

    /// <inheritdoc/>
    public Object ConvertBack(Object? value, Type targetType, Object? parameter, CultureInfo culture)
    {
        return !(bool)value;
    }
    #endregion
}
