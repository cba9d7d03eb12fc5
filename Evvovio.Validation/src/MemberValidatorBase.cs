using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Evvovio.Core;
using Evvovio.Metadata;

namespace Evvovio.Validation;

/// <summary>
/// Base implementation of a member validator which uses message template.
/// </summary>
public abstract class MemberValidatorBase : IMemberValidator
  {
  /// <summary>
  /// Shared by every derived validator: the template gets {0} label and {1} value, nothing else.
  /// </summary>
  private readonly ValidationLevel validationLevel;
  private readonly string messageTemplate;

  /// <inheritdoc/>
  public abstract ValidationEvent MinimumValidationEvent { get; }

  /// <summary>
  /// Abstract method to be implemented in a derived class, determines whenever the value should be valid.
  /// </summary>
  /// <param name="value"> The value to be checked. </param>
  /// <returns> Value indicating whenever the value is considered valid. </returns> 
  public abstract bool IsValid(object value);

  /// <summary>
  /// Initializes a new instance of the <see cref="MemberValidatorBase"/> class.
  /// </summary>
  /// <param name="validationLevel"> Validation level. </param>
  /// <param name="messageTemplate"> The message template ({0} for label, {1} for value). </param>
  protected MemberValidatorBase(ValidationLevel validationLevel, string messageTemplate)
    {
    this.validationLevel = validationLevel;
    this.messageTemplate = messageTemplate;
    }

  /// <inheritdoc/>
  public IEnumerable<ValidationMessage> ValidateMember(object value, MemberMetadata memberMetadata, object item)
    {
    // Label and Name are read from the metadata when formatting, so null metadata is rejected
    // before IsValid runs.
    ArgumentGuard.ThrowIfNull(memberMetadata, "memberMetadata");

    // Check the value and collect validation result. 
    if (!this.IsValid(value))
      {
      // Prepare the error message.
      var messageText = string.Format(System.Globalization.CultureInfo.CurrentCulture, this.messageTemplate, memberMetadata.Label, value);

      // Return the check result.
      yield return new ValidationMessage(this.validationLevel, messageText, memberMetadata.Name);
      }
    }
  }
