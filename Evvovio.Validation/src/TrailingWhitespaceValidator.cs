using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Metadata;

namespace Evvovio.Validation;

/// <summary>
/// Represents a validator which validates that string does not end with trailing whitespaces.
/// </summary>
public class TrailingWhitespaceValidator : MemberValidatorBase
  {
  /// <summary>
  /// Always a warning with a fixed template; nothing passed in changes either.
  /// </summary>
  private static readonly ILocalizationService Localizer = Validation.Localizer.Instance;

  /// <summary>
  /// Initializes a new instance of the <see cref="TrailingWhitespaceValidator"/> class.
  /// </summary>
  public TrailingWhitespaceValidator()
    : base(ValidationLevel.Warning, Localizer.Localize("{0} endet mit Leerzeichen."))
    {
    }

  /// <inheritdoc/>
  public override ValidationEvent MinimumValidationEvent => ValidationEvent.PropertyChanged;

  /// <inheritdoc/>
  public override bool IsValid(object value)
    {
    // Value should be of type string,
    var stringValue = (string)value;

    // and not null or empty
    return string.IsNullOrEmpty(stringValue) || !stringValue[stringValue.Length - 1].IsIn(' ', '\t');
    }
  }
