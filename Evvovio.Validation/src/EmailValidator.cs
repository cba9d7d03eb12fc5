using System;
using Evvovio.Core.Localization;
using Evvovio.Metadata;

namespace Evvovio.Validation
  {
  /// <summary>
  /// Represents a validator which validates email adreseses syntax.
  /// </summary>
  public class EmailValidator : MemberValidatorBase
    {
    /// <summary>
    /// Static initializers below run Localize once per type, so a template is fixed in the culture
    /// active at first use unless reassigned.
    /// </summary>
    private static readonly ILocalizationService Localizer = Validation.Localizer.Instance;

    /// <summary>
    /// The default message template used.
    /// </summary>
    /// <example>
    /// Represents "Email" in the template:
    /// "Email ist keine gültige Email-Adresse."
    /// </example>
    public static string DefaultMessageTemplate { get; set; } = Localizer.Localize("'{1}' ist keine gültige Email-Adresse.");

    /// <summary>
    /// Initializes a new instance of the <see cref="EmailValidator"/> class.
    /// </summary>
    /// <param name="validationLevel"> The validation level. </param>
    /// <param name="messageTemplate"> The the message template </param>
    /// <example>
    /// Represents "Email" in the template:
    /// "Email ist keine gültige Email-Adresse."
    /// </example>
    public EmailValidator(ValidationLevel validationLevel, string messageTemplate)
      : base(validationLevel, messageTemplate ?? DefaultMessageTemplate)
      {
      }

    /// <inheritdoc/>
    public override ValidationEvent MinimumValidationEvent => ValidationEvent.PropertyChanged;

    /// <inheritdoc/>
    public override bool IsValid(object value)
      {
      // An EmailAddress instance decides for itself, including when it holds an empty value.
      if (value is Core.ComponentModel.EmailAddress emailAddress)
        {
        return emailAddress.IsValid();
        }

      if (value is string stringValue)
        {
        // Empty text counts as valid so an optional field without input raises no message;
        // RequiredValidator covers emptiness.
        return string.IsNullOrEmpty(stringValue) || new Core.ComponentModel.EmailAddress(stringValue).IsValid();
        }

      // Null is accepted like empty text; any other type is a configuration error and throws.
      if (value == null)
        {
        return true;
        }

      throw new ArgumentException("Invalid value type for email.");
      }
    }
  }
