using System.Collections.Generic;
using System.Globalization;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Metadata;

namespace Evvovio.Validation
  {
  /// <summary>
  /// Represents a validator which validate minimum and maximum length of a sting value.
  /// </summary>
  public class StringLengthValidator : IMemberValidator
    {
    /// <summary>
    /// Length templates get {0} label and {1} the limit, not the value.
    /// </summary>
    private static readonly ILocalizationService Localizer = Validation.Localizer.Instance;
    private readonly int maximumLength;
    private readonly int minimumLength;
    private readonly string maximumMessageTemplate;
    private readonly string minimumMessageTemplate;
    private readonly ValidationLevel validationLevel;

    /// <summary>
    /// The default error message template used for minimum length validation.
    /// </summary>
    /// <example>
    /// Represents "{0}" and "{1}" in the template:
    /// "{0} muss mindestens {1} Zeichen lang sein."
    /// </example>
    public static string DefaultMessageTemplateMinimumError { get; set; } = Localizer.Localize("{0} muss mindestens {1} Zeichen lang sein.");

    /// <summary>
    /// The default warning message template used for minimum length validation.
    /// </summary>
    /// <example>
    /// Represents "{0}" and "{1}" in the template:
    /// "{0} sollte mindestens {1} Zeichen lang sein."
    /// </example>
    public static string DefaultMessageTemplateMinimumWarning { get; set; } = Localizer.Localize("{0} sollte mindestens {1} Zeichen lang sein.");

    /// <summary>
    /// The default error message template used for maximum length validation.
    /// </summary>
    /// <example>
    /// Represents "{0}" and "{1}" in the template:
    /// "{0} darf höchstens {1} Zeichen lang sein."
    /// </example>
    public static string DefaultMessageTemplateMaximumError { get; set; } = Localizer.Localize("{0} darf höchstens {1} Zeichen lang sein.");

    /// <summary>
    /// The default warning message template used for maximum length validation.
    /// </summary>
    /// <example>
    /// Represents "{0}" and "{1}" in the template:
    /// "{0} sollte höchstens {1} Zeichen lang sein."
    /// </example>
    public static string DefaultMessageTemplateMaximumWarning { get; set; } = Localizer.Localize("{0} sollte höchstens {1} Zeichen lang sein.");

    /// <summary>
    /// Gets event at least which should validator be used.
    /// </summary>
    public ValidationEvent MinimumValidationEvent { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="StringLengthValidator"/> class.
    /// </summary>
    /// <param name="minimumLength"> The minimum length. </param>
    /// <param name="maximumLength"> The maximum length. </param>
    /// <param name="minimumMessageTemplate"> 
    /// The message template to be used for generating minimum length message ({0} for label, {1} for minimum length). 
    /// </param>
    /// <param name="maximumMessageTemplate"> 
    /// The message template to be used for generating maximum length message ({0} for label, {1} for maximum length). 
    /// </param>
    /// <param name="validationLevel"> Validation level. </param>
    public StringLengthValidator(int minimumLength, int maximumLength, string minimumMessageTemplate, string maximumMessageTemplate, ValidationLevel validationLevel)
      {
      this.minimumLength = minimumLength;
      this.maximumLength = maximumLength;
      // An explicit template is used for both levels; otherwise Error picks "darf/muss" and other
      // levels "sollte".
      this.minimumMessageTemplate = minimumMessageTemplate ?? (validationLevel == ValidationLevel.Error ? DefaultMessageTemplateMinimumError : DefaultMessageTemplateMinimumWarning);
      this.maximumMessageTemplate = maximumMessageTemplate ?? (validationLevel == ValidationLevel.Error ? DefaultMessageTemplateMaximumError : DefaultMessageTemplateMaximumWarning);
      this.validationLevel = validationLevel;
      }

    /// <inheritdoc/>
    public IEnumerable<ValidationMessage> ValidateMember(object value, MemberMetadata memberMetadata, object item)
      {
      ArgumentGuard.ThrowIfNull(memberMetadata, "memberMetadata");

      // Value should be of type string.
      var stringValue = value as string;
      // Null and non-string values are skipped entirely, so even a minimum length does not report
      // a null value.
      if (stringValue == null)
        {
        yield break;
        }

      // Check maximum length (only if value is not null or empty).
      if (this.maximumLength > 0 && !string.IsNullOrEmpty(stringValue) && stringValue.Length > this.maximumLength)
        {
        // Prepare the error message.
        var messageText = string.Format(CultureInfo.CurrentCulture, this.maximumMessageTemplate, memberMetadata.Label, this.maximumLength);

        // Return the check result.
        yield return new ValidationMessage(this.validationLevel, messageText, memberMetadata.Name);
        }

      // Check minimum length.
      if (this.minimumLength > 0)
        {
        // Value should not be null or empty.
        if (string.IsNullOrEmpty(stringValue) || stringValue.Length < this.minimumLength)
          {
          // Prepare the error message.
          var messageText = string.Format(CultureInfo.CurrentCulture, this.minimumMessageTemplate, memberMetadata.Label, this.minimumLength);

          // Return the check result.
          yield return new ValidationMessage(this.validationLevel, messageText, memberMetadata.Name);
          }
        }
      }
    }
  }
