/*
 * Composes several value converters into one. Convert passes the value through the converters in
 * constructor order, and each converter receives the previous result. ConvertBack runs them in
 * reverse, so the last forward step is undone first. Target type, parameter and culture go
 * unchanged to every step, and with no converters both directions return the input as is.
 */
namespace Evvovio.UI.Wpf.Converters;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

public class ChainedValueConverter : IValueConverter
{
    #region Felder

    private readonly IEnumerable<IValueConverter> valueConverters;

    #endregion

    #region Konstruktoren

    public ChainedValueConverter(params IValueConverter[] valueConverters)
    {
        this.valueConverters = valueConverters;
    }

    #endregion

    #region Methoden

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var result = value;

        foreach (var valueConverter in valueConverters)
        {
            result = valueConverter.Convert(result, targetType, parameter, culture);
        }

        return result;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var result = value;

        foreach (var valueConverter in valueConverters.Reverse())
        {
            result = valueConverter.ConvertBack(result, targetType, parameter, culture);
        }

        return result;
    }
    #endregion
}
