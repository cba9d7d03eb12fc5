/*
 * Combines the values of a MultiBinding into one boolean. The shared AndOperation instance is true
 * only if every value is true, and OrOperation is true if at least one is. The constructor is
 * private, so these two static fields are the only instances, and back conversion is not
 * supported.
 */
namespace Evvovio.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Core.Localization;

public class MultiBoolConverter : IMultiValueConverter
{
    #region Felder

    public static readonly MultiBoolConverter AndOperation = new(LogicalOperation.And);
    public static readonly MultiBoolConverter OrOperation = new(LogicalOperation.Or);

    private static readonly ILocalizationService Localizer = Evvovio.UI.Wpf.Localization.Localizer.Instance;

    private readonly LogicalOperation logicalOperation;

    #endregion

    #region Konstruktoren

    private MultiBoolConverter(LogicalOperation logicalOperation)
    {
        this.logicalOperation = logicalOperation;
    }

    #endregion

    #region Methoden

    /// <inheritdoc/> 
    public object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
    {
        switch (logicalOperation)
        {
            case LogicalOperation.And:
                // Every value must be a boxed bool or Cast throws; an empty array gives true here
                // but false for Or.
                return values.Cast<bool>().All(x => x);
            
            case LogicalOperation.Or:
                return values.Cast<bool>().Any(x => x);
            
            default:
                // Reached for any LogicalOperation value other than And and Or.
                throw new NotSupportedException(Localizer.Localize("{0} is not supported.", logicalOperation));
        }
    }

    /// <inheritdoc/> 
    public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
    #endregion
}
