using System;
using System.Collections.Generic;

namespace Evvovio.Validation;

/// <summary>
/// Validates items by the validators that apply to their type.
/// </summary>
public interface IValidatorService
  {
  /// <summary>
  /// Validates all members of the item and the item as a whole.
  /// </summary>
  IEnumerable<ValidationMessage> ValidateObject(object item, Type type, ValidationEvent validationEvent);

  /// <summary>
  /// Validates one member of the item.
  /// </summary>
  IEnumerable<ValidationMessage> ValidateMember(object item, Type type, string propertyName, ValidationEvent validationEvent);
  }
