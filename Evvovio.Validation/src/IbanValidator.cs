using Evvovio.Core.Localization;
using Evvovio.Metadata;

namespace Evvovio.Validation
  {
  /// <summary>
  /// IBAN validator.
  /// </summary>
  public class IbanValidator : MemberValidatorBase
    {
    private static readonly ILocalizationService Localizer = Validation.Localizer.Instance;

    /// <summary>
    /// The default message template used.
    /// </summary>
    /// <example>
    /// Represents "{0}" in the template:
    /// "{0} ist keine gültige IBAN."
    /// </example>
    public static string DefaultMessageTemplate { get; set; } = Localizer.Localize("'{1}' ist keine gültige IBAN.");

    /// <summary>
    /// Initializes a new instance of the <see cref="IbanValidator"/> class.
    /// </summary>
    /// <param name="validationLevel"> The validation level. </param>
    /// <param name="messageTemplate"> The the message template </param>
    /// <example>
    /// Represents "{0}" in the template:
    /// "{0} ist keine gültige IBAN."
    /// </example>
    public IbanValidator(ValidationLevel validationLevel, string messageTemplate)
      : base(validationLevel, messageTemplate ?? DefaultMessageTemplate)
      {
      }

    /// <inheritdoc/>
    public override ValidationEvent MinimumValidationEvent => ValidationEvent.PropertyChanged;

    /// <inheritdoc/>
    public override bool IsValid(object value)
      {
      // Unlike EmailValidator, a value of any other type falls through to false rather than
      // throwing.
      if (value is Core.ComponentModel.Iban iban)
        {
        return iban.IsValid();
        }

      if (value is string stringValue)
        {
        // Empty text is valid here; only non-empty text is parsed as an IBAN.
        return string.IsNullOrEmpty(stringValue) || new Core.ComponentModel.Iban(stringValue).IsValid();
        }

      // Null is accepted like empty text; a value of any other type is invalid.
      return value is null;
      }
    }
  }
