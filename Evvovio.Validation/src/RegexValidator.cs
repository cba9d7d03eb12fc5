using System.Text.RegularExpressions;
using Evvovio.Core.Localization;
using Evvovio.Metadata;

namespace Evvovio.Validation
  {
  /// <summary>
  /// Represents a validator which validates a value by regular expression match.
  /// </summary>
  public class RegexValidator : MemberValidatorBase
    {
    /// <summary>
    /// The default template shows the value ({1}), not the label.
    /// </summary>
    private static readonly ILocalizationService Localizer = Validation.Localizer.Instance;
    private readonly Regex regex;

    /// <summary>
    /// The default message template used.
    /// </summary>
    /// <example>
    /// Represents "{1}" in the template:
    /// "{1} ist kein gültiger Wert."
    /// </example>
    public static string DefaultMessageTemplate { get; set; } = Localizer.Localize("{1} ist kein gültiger Wert.");

    /// <summary>
    /// Initializes a new instance of the <see cref="RegexValidator"/> class.
    /// </summary>
    /// <param name="validationLevel"> The validation level. </param>
    /// <param name="messageTemplate"> The the message template </param>
    /// <param name="regex"> The regular expression to be checked for match. </param>
    /// <example>
    /// Represents "{1}" in the template:
    /// "E-Mail-Adresse ist kein gültiger Wert."
    /// </example>
    public RegexValidator(ValidationLevel validationLevel, string messageTemplate, Regex regex)
      : base(validationLevel, messageTemplate ?? DefaultMessageTemplate)
      {
      // IsValid dereferences this without a check, so a null regex fails at the first non-empty
      // value.
      this.regex = regex;
      }

    /// <inheritdoc/>
    public override ValidationEvent MinimumValidationEvent => ValidationEvent.PropertyChanged;

    /// <inheritdoc/>
    public override bool IsValid(object value)
      {
      // Value should be of type string,
      var stringValue = (string)value;

      // and a valid regular expression
      return string.IsNullOrEmpty(stringValue) || this.regex.IsMatch(stringValue);
      }
    }
  }
