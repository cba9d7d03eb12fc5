/*
 * Binds to the State property of the given condition, so a target property follows it, with the
 * optional converter applied to that value.
 */
namespace Evvovio.UI.Wpf.Extensions;

using System.Windows.Data;
using Core.Conditions;
using JetBrains.Annotations;

public static class ConditionExtensions
{
    #region Methoden

    [PublicAPI]
    public static Binding AsBinding(this ICondition condition, IValueConverter? valueConverter = null)
    {
        return new Binding(nameof(ICondition.State))
               {
                   Source    = condition,
                   Converter = valueConverter
               };
    }
    #endregion
}
