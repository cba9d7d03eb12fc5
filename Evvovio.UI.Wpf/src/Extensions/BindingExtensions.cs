/*
 * Produces a copy of an existing Binding with an extra converter attached. The copy takes over the
 * original's path, converter culture and parameter, async and delay settings, validation, fallback
 * and null values, mode, format, trigger and notification flags. If the original already had a
 * converter, both run through a ChainedValueConverter. Only one source specification is carried
 * over, because a Binding accepts just one of Source, RelativeSource and ElementName.
 */
namespace Evvovio.UI.Wpf.Extensions;

using System;
using System.Windows.Data;
using Core;
using JetBrains.Annotations;
using Converters;

public static class BindingExtensions
{
    #region Methoden

    /// <summary>
    /// Erstellt ein neues Binding und fügt den neu übergeben <see cref="IValueConverter"/> ein. Ist eine <see cref="IValueConverter"/> bereits vorhanden wird eine <see cref="ChainedValueConverter"/> verewndet. 
    /// </summary>
    /// <param name="binding"></param>
    /// <param name="valueConverter"></param>
    /// <returns></returns>
    [PublicAPI]
    public static Binding CloneWithConverter(this Binding binding, IValueConverter? valueConverter)
    {
        ArgumentGuard.ThrowIfNull(binding, nameof(binding));

        var converter = valueConverter;

        // The existing converter stays first in the chain, so the new one receives its output in
        // Convert and acts first in ConvertBack. Without an existing converter, the given one is
        // used alone.
        if (binding.Converter is not null)
        {
            converter = new ChainedValueConverter(binding.Converter, converter);
        }

        // A new Binding is built instead of editing the original, because WPF refuses changes to a
        // binding once it has been used.
        var result = new Binding
                     {
                         Path                        = binding.Path,
                         Converter                   = converter,
                         IsAsync                     = binding.IsAsync,
                         AsyncState                  = binding.AsyncState,
                         ConverterCulture            = binding.ConverterCulture,
                         ConverterParameter          = binding.ConverterParameter,
                         Delay                       = binding.Delay,
                         BindsDirectlyToSource       = binding.BindsDirectlyToSource,
                         ValidatesOnDataErrors       = binding.ValidatesOnDataErrors,
                         ValidatesOnExceptions       = binding.ValidatesOnExceptions,
                         ValidatesOnNotifyDataErrors = binding.ValidatesOnNotifyDataErrors,
                         FallbackValue               = binding.FallbackValue,
                         NotifyOnValidationError     = binding.NotifyOnValidationError,
                         Mode                        = binding.Mode,
                         XPath                       = binding.XPath,
                         StringFormat                = binding.StringFormat,
                         UpdateSourceTrigger         = binding.UpdateSourceTrigger,
                         TargetNullValue             = binding.TargetNullValue,
                         UpdateSourceExceptionFilter = binding.UpdateSourceExceptionFilter,
                         NotifyOnSourceUpdated       = binding.NotifyOnSourceUpdated,
                         NotifyOnTargetUpdated       = binding.NotifyOnTargetUpdated,
                     };

        // Setting more than one source kind makes WPF throw, so the order of preference is Source,
        // then RelativeSource, then ElementName.
        if (binding.Source is not null)
        {
            result.Source = binding.Source;
        }
        else
        {
            if (binding.RelativeSource is not null)
            {
                result.RelativeSource = binding.RelativeSource;
            }
            else
            {
                result.ElementName = binding.ElementName;
            }

            // BindingGroupName is copied only on this branch, when the original has no explicit
            // Source.
            result.BindingGroupName = binding.BindingGroupName;
        }

        return result;
    }
    #endregion
}
