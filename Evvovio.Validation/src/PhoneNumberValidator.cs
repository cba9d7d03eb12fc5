using Evvovio.Core.Localization;
using Evvovio.Metadata;

namespace Evvovio.Validation;

/// <summary>
/// Represents a validator which validates phone number syntax.
/// </summary>
public class PhoneNumberValidator : MemberValidatorBase
  {
  /// <summary>
  /// The default template shows the entered value ({1}) in quotes, not the label.
  /// </summary>
  private static readonly ILocalizationService Localizer = Validation.Localizer.Instance;

  /// <summary>
  /// The default message template used.
  /// </summary>
  /// <example>
  /// Represents "{0}" in the template:
  /// "{0} ist keine gültige Telefonnummer."
  /// </example>
  public static string DefaultMessageTemplate { get; set; } = Localizer.Localize("'{1}' ist keine gültige Telefonnummer.");

  /// <summary>
  /// Initializes a new instance of the <see cref="PhoneNumberValidator"/> class.
  /// </summary>
  /// <param name="validationLevel"> The validation level. </param>
  /// <param name="messageTemplate"> The the message template </param>
  /// <example>
  /// Represents "{0}" in the template:
  /// "{0} ist keine gültige Telefonnummer."
  /// </example>
  public PhoneNumberValidator(ValidationLevel validationLevel, string messageTemplate)
    : base(validationLevel, messageTemplate ?? DefaultMessageTemplate)
    {
    }

  /// <inheritdoc/>
  public override ValidationEvent MinimumValidationEvent => ValidationEvent.PropertyChanged;

  /// <inheritdoc/>
  public override bool IsValid(object value)
    {
    // A PhoneNumber instance validates itself.
    if (value is Core.ComponentModel.PhoneNumber phoneNumber)
      {
      return phoneNumber.IsValid();
      }

    if (value is string stringValue)
      {
      // Empty text passes, as does null; any other non-string other than PhoneNumber falls through to
      // false.
      return string.IsNullOrEmpty(stringValue) || new Core.ComponentModel.PhoneNumber(stringValue).IsValid();
      }

    return value is null;
    }
  }
