using System.Collections.Generic;
using Evvovio.Metadata;

namespace Evvovio.Validation;

/// <summary>
/// Validates the members of an item and the item as a whole.
/// </summary>
public interface IObjectValidator
  {
  /// <summary>
  /// Gets the least strict event at which the validator runs.
  /// </summary>
  ValidationEvent MinimumValidationEvent { get; }

  IEnumerable<ValidationMessage> ValidateMember(object item, MemberMetadata memberMetadata);

  IEnumerable<ValidationMessage> ValidateObject(object item, TypeMetadata typeMetadata);
  }
