namespace Evvovio.Validation;

/// <summary>
/// The occasion of a validation, from the least to the most strict; a validator runs when the
/// occasion reaches its <see cref="IMemberValidator.MinimumValidationEvent"/>.
/// </summary>
public enum ValidationEvent
  {
  /// <summary> A property has changed. </summary>
  PropertyChanged,

  /// <summary> The item is being saved by the user. </summary>
  Save,

  /// <summary> The item is about to be stored. </summary>
  BeforeSave,
  }
