using System.Collections.Generic;
using Evvovio.Metadata;

namespace Evvovio.Validation;

/// <summary>
/// Validates the value of one member.
/// </summary>
public interface IMemberValidator
  {
  /// <summary>
  /// Gets the least strict event at which the validator runs.
  /// </summary>
  ValidationEvent MinimumValidationEvent { get; }

  /// <summary>
  /// Validates the value of the member of the item.
  /// </summary>
  IEnumerable<ValidationMessage> ValidateMember(object value, MemberMetadata memberMetadata, object item);
  }
