using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Metadata;

namespace Evvovio.Validation;

/// <summary>
/// Represents a validator which validates a value by its minimum and maximum value.
/// </summary>
public class RangeValidator : IMemberValidator
  {
  /// <summary>
  /// Templates use {0} label, {1} value, {2} minimum, {3} maximum.
  /// </summary>
  private static readonly ILocalizationService Localizer = Validation.Localizer.Instance;
  private readonly object minimumValue;
  private readonly bool excludeMinimumValue;
  private readonly object maximumValue;
  private readonly bool excludeMaximumValue;
  private readonly string messageTemplate;
  private readonly ValidationLevel validationLevel;

  /// <summary>
  /// Initializes a new instance of the <see cref="RangeValidator"/> class.
  /// </summary>
  /// <param name="minimumValue"> The minimum value. </param>
  /// <param name="maximumValue"> The maximum value. </param>
  /// <param name="excludeMinimumValue"> Value indicating whenever to exclude comparing by minimum value. </param>
  /// <param name="excludeMaximumValue"> Value indicating whenever to exclude comparing by maximum value. </param>
  /// <param name="messageTemplate">
  /// The message template ({0} for label, {1} for value, {2} for min value, {3} for max value).
  /// </param>
  /// <param name="validationLevel"> Validation level. </param>
  public RangeValidator(object minimumValue, object maximumValue, bool excludeMinimumValue, bool excludeMaximumValue, string messageTemplate, ValidationLevel validationLevel = ValidationLevel.Error)
    {
    this.minimumValue = minimumValue;
    this.maximumValue = maximumValue;
    this.excludeMinimumValue = excludeMinimumValue;
    this.excludeMaximumValue = excludeMaximumValue;
    // Only null selects a default; the four branches cover every combination of the two exclude
    // flags, so some template is always chosen.
    if (messageTemplate == null)
      {
      if (!excludeMinimumValue && !excludeMaximumValue)
        {
        messageTemplate = Localizer.Localize("{0} muss zwischen {2} und {3} sein.");
        }
      else if (!excludeMinimumValue && excludeMaximumValue)
        {
        messageTemplate = Localizer.Localize("{0} muss größer oder gleich {2} und kleiner als {3} sein.");
        }
      else if (excludeMinimumValue && !excludeMaximumValue)
        {
        messageTemplate = Localizer.Localize("{0} muss größer als {2} und kleiner oder gleich {3} sein.");
        }
      else if (excludeMinimumValue && excludeMaximumValue)
        {
        messageTemplate = Localizer.Localize("{0} muss größer als {2} und kleiner als {3} sein.");
        }
      }

    this.messageTemplate = messageTemplate;
    // Assigned last, but no earlier step in the constructor reads it.
    this.validationLevel = validationLevel;
    }

  /// <inheritdoc/>
  public ValidationEvent MinimumValidationEvent => ValidationEvent.PropertyChanged;

  /// <inheritdoc/>
  public IEnumerable<ValidationMessage> ValidateMember(object value, MemberMetadata memberMetadata, object item)
    {
    ArgumentGuard.ThrowIfNull(memberMetadata, nameof(memberMetadata));

    var comparer = Comparer.Default;
    // Both bounds are always compared; a null value sorts below the minimum and is reported.
    var compareToMin = comparer.Compare(value, this.minimumValue);
    var compareToMax = comparer.Compare(value, this.maximumValue);

    // One combined message for either bound: with range 1..10 and both bounds inclusive, 0 and 11
    // fail while 1 and 10 pass.
    if (compareToMin < 0 || (compareToMin == 0 && this.excludeMinimumValue) ||
        compareToMax > 0 || (compareToMax == 0 && this.excludeMaximumValue))
      {
      // Prepare the error message.
      var messageText = string.Format(CultureInfo.CurrentCulture, this.messageTemplate,
        memberMetadata.Label, value, this.minimumValue, this.maximumValue);

      // Return the check result.
      yield return new ValidationMessage(this.validationLevel, messageText, memberMetadata.Name);
      }
    }
  }
