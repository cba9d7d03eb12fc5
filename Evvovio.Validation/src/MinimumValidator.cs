using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Metadata;

namespace Evvovio.Validation;

/// <summary>
/// Represents a validator which validates a value by its minimum value.
/// </summary>
public class MinimumValidator : IMemberValidator
  {
  /// <summary>
  /// Templates use {0} label, {1} value, {2} minimum.
  /// </summary>
  private static readonly ILocalizationService Localizer = Validation.Localizer.Instance;
  private readonly object minimumValue;
  private readonly bool excludeMinimumValue;
  private readonly string messageTemplate;
  private readonly ValidationLevel validationLevel;

  /// <summary>
  /// Initializes a new instance of the <see cref="MinimumValidator"/> class.
  /// </summary>
  /// <param name="minimumValue"> The minimum value. </param>
  /// <param name="excludeMinimumValue"> Value indicating whenever to exclude comparing by minimum value. </param>
  /// <param name="messageTemplate"> 
  /// The message template ({0} for label, {1} for value, {2} for min value).
  /// </param>
  /// <param name="validationLevel"> Validation level. </param>
  public MinimumValidator(object minimumValue, bool excludeMinimumValue, string messageTemplate, ValidationLevel validationLevel = ValidationLevel.Error)
    {
    this.minimumValue = minimumValue;
    this.excludeMinimumValue = excludeMinimumValue;
    this.validationLevel = validationLevel;
    // Only null selects a default; an empty string is kept and yields an empty message.
    if (messageTemplate == null)
      {
      if (validationLevel == ValidationLevel.Error)
        {
#pragma warning disable S3358 // Ternary operators should not be nested
        messageTemplate = excludeMinimumValue ? Localizer.Localize("{0} muss größer als {2} sein.") : Localizer.Localize("{0} muss größer oder gleich {2} sein.");
#pragma warning restore S3358 // Ternary operators should not be nested
        }
      else
        {
#pragma warning disable S3358 // Ternary operators should not be nested
        messageTemplate = excludeMinimumValue ? Localizer.Localize("{0} sollte größer als {2} sein.") : Localizer.Localize("{0} sollte größer oder gleich {2} sein.");
#pragma warning restore S3358 // Ternary operators should not be nested
        }
      }

    this.messageTemplate = messageTemplate;
    }

  /// <inheritdoc/>
  public ValidationEvent MinimumValidationEvent => ValidationEvent.PropertyChanged;

  /// <inheritdoc/>
  public IEnumerable<ValidationMessage> ValidateMember(object value, MemberMetadata memberMetadata, object item)
    {
    ArgumentGuard.ThrowIfNull(memberMetadata, "memberMetadata");

    var comparer = Comparer.Default;
    // Comparer.Default orders null before any value, so a null value always counts as below the
    // minimum and is reported.
    var compareToMin = comparer.Compare(value, this.minimumValue);

    // With minimum 5, value 5 fails only when excludeMinimumValue is set; 4 always fails.
    if (compareToMin < 0 || (compareToMin == 0 && this.excludeMinimumValue))
      {
      // Prepare the error message.
      var messageText = string.Format(CultureInfo.CurrentCulture, this.messageTemplate, memberMetadata.Label, value, this.minimumValue);

      // Return the check result.
      yield return new ValidationMessage(this.validationLevel, messageText, memberMetadata.Name);
      }
    }
  }
