using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Metadata;

namespace Evvovio.Validation;

/// <summary>
/// Represents a validator which validates a value by its maximum value.
/// </summary>
public class MaximumValidator : IMemberValidator
  {
  /// <summary>
  /// Templates use {0} label, {1} value, {2} maximum, matching the string.Format call in
  /// ValidateMember.
  /// </summary>
  private static readonly ILocalizationService Localizer = Validation.Localizer.Instance;
  private readonly object maximumValue;
  private readonly bool excludeMaximumValue;
  private readonly string messageTemplate;
  private readonly ValidationLevel validationLevel;

  /// <summary>
  /// Initializes a new instance of the <see cref="MaximumValidator"/> class.
  /// </summary>
  /// <param name="maximumValue"> The maximum value. </param>
  /// <param name="excludeMaximumValue"> Value indicating whenever to exclude comparing by maximum value. </param>
  /// <param name="messageTemplate"> 
  /// The message template ({0} for label, {1} for value, {2} for max value).
  /// </param>
  /// <param name="validationLevel"> Validation level. </param>
  public MaximumValidator(object maximumValue, bool excludeMaximumValue, string messageTemplate, ValidationLevel validationLevel = ValidationLevel.Error)
    {
    this.maximumValue = maximumValue;
    this.excludeMaximumValue = excludeMaximumValue;
    this.validationLevel = validationLevel;
    // Both null and empty select the default, unlike MinimumValidator, where only null does.
    if (!string.IsNullOrEmpty(messageTemplate))
      {
      this.messageTemplate = messageTemplate;
      }
    else if (validationLevel == ValidationLevel.Error)
      {
#pragma warning disable S3358 // Ternary operators should not be nested
      // Error level uses "muss" wording; the else branch below uses "sollte" for every other
      // level.
      this.messageTemplate = this.excludeMaximumValue ? Localizer.Localize("{0} muss kleiner als {2} sein.") : Localizer.Localize("{0} muss kleiner oder gleich {2} sein.");
#pragma warning restore S3358 // Ternary operators should not be nested
      }
    else
      {
#pragma warning disable S3358 // Ternary operators should not be nested
      this.messageTemplate = this.excludeMaximumValue ? Localizer.Localize("{0} sollte kleiner als {2} sein.") : Localizer.Localize("{0} sollte kleiner oder gleich {2} sein.");
#pragma warning restore S3358 // Ternary operators should not be nested
      }
    }

  /// <inheritdoc/>
  public ValidationEvent MinimumValidationEvent => ValidationEvent.PropertyChanged;

  /// <inheritdoc/>
  public IEnumerable<ValidationMessage> ValidateMember(object value, MemberMetadata memberMetadata, object item)
    {
    ArgumentGuard.ThrowIfNull(memberMetadata, "memberMetadata");

    var comparer = Comparer.Default;
    // Comparer.Default orders null before any value, so a null value is never above the maximum.
    // Value and maximum should be the same comparable type, otherwise Compare throws
    // ArgumentException.
    var compareToMax = comparer.Compare(value, this.maximumValue);

    // Exclusive bound: with maximum 10, value 10 fails only when excludeMaximumValue is set; 11
    // always fails.
    if (compareToMax > 0 || (compareToMax == 0 && this.excludeMaximumValue))
      {
      // Prepare the error message.
      var messageText = string.Format(CultureInfo.CurrentCulture, this.messageTemplate, memberMetadata.Label, value, this.maximumValue);

      // Return the check result.
      yield return new ValidationMessage(this.validationLevel, messageText, memberMetadata.Name);
      }
    }
  }
