using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Metadata;

namespace Evvovio.Validation;

/// <summary>
/// Represents a validator which validates mandatory entries.
/// </summary>
public class RequiredValidator : IMemberValidator
  {
  private static readonly ILocalizationService Localizer = Validation.Localizer.Instance;
  private readonly ValidationLevel validationLevel;
  private readonly string messageTemplate;

  /// <summary>
  /// The default error message template used.
  /// </summary>
  /// <example>
  /// Represents "{0}" in the template:
  /// "{0} darf nicht leer sein."
  /// </example>
  public static string DefaultMessageErrorTemplate { get; set; } = Localizer.Localize("{0} darf nicht leer sein.");

  /// <summary>
  /// The default warning message template used.
  /// </summary>
  /// <example>
  /// Represents "{0}" in the template:
  /// "{0} sollte nicht leer sein."
  /// </example>
  public static string DefaultMessageWarningTemplate { get; set; } = Localizer.Localize("{0} sollte nicht leer sein.");

  /// <summary>
  /// Initializes a new instance of the <see cref="RequiredValidator"/> class.
  /// </summary>
  /// <param name="validationLevel"> The validation level. </param>
  /// <param name="messageTemplate"> The the message template </param>
  /// <example>
  /// Represents "{0}" in the template:
  /// "{0} darf nicht leer sein."
  /// </example>
  public RequiredValidator(ValidationLevel validationLevel, string messageTemplate = null)
    {
    this.validationLevel = validationLevel;
    // An explicit template wins; otherwise Error selects the "darf" text and every other level the
    // "sollte" text.
    this.messageTemplate = messageTemplate ?? (validationLevel == ValidationLevel.Error ? DefaultMessageErrorTemplate : DefaultMessageWarningTemplate);
    }

  /// <inheritdoc/>
  public ValidationEvent MinimumValidationEvent => ValidationEvent.PropertyChanged;

  /// <inheritdoc/>
  public IEnumerable<ValidationMessage> ValidateMember(object value, MemberMetadata memberMetadata, object item)
    {
    ArgumentGuard.ThrowIfNull(memberMetadata, nameof(memberMetadata));

    // Check the value and collect validation result. 
    if (!IsValid(value, item, memberMetadata))
      {
      // Prepare the error message.
      var messageText = string.Format(CultureInfo.CurrentCulture, this.messageTemplate, memberMetadata.Label, value);

      // Return the check result.
      yield return new ValidationMessage(this.validationLevel, messageText, memberMetadata.Name);
      }
    }

  private static bool IsValid(object value, object item, MemberMetadata memberMetadata)
    {
    // Value should not be null and should not be an empty string.
    if (value != null && !object.Equals(value, string.Empty))
      {
      return true;
      }

    // If property is a reference, then check whenever id property is set.
    var idPropertyInfo = memberMetadata.DeclaringType.GetProperty(memberMetadata.Name.GetCorrespondingIdMemberName());
    // GetValue uses the item passed to ValidateMember, so item must be an instance of
    // DeclaringType.
    if (idPropertyInfo != null && idPropertyInfo.GetValue(item).IsIdFilled())
      {
      return true;
      }

    return false;
    }
  }
