using System.Collections.Generic;
using Evvovio.Core.Localization;
using Evvovio.Metadata;

namespace Evvovio.Validation;

/// <summary>
/// Represents a custom validator which can be validate both object and member values.
/// </summary>
/// <typeparam name="T"> type of validated object. </typeparam>
/// <remarks>
/// <para> 
/// The methods of this class are calling when corresponding us used in a view model.
/// </para>
/// <para>
/// MinimumValidationEvent should return the least stricted validation event being calling corresponding method.
/// For example, if the methods need to be calling only when item saving, this property should return ValidationEvent.BeforeSave.
/// </para>
/// </remarks>
public abstract class CustomObjectValidator<T> : IObjectValidator
  {
  /// <summary>
  /// Overridden in a derived class, this property determines which actions should call custom methods.
  /// </summary>
  public abstract ValidationEvent MinimumValidationEvent { get; }

  /// <summary>
  /// Validates the specified member.
  /// </summary>
  /// <param name="item"> The item which owns the member. </param>
  /// <param name="memberMetadata"> The member metadata. </param>
  /// <returns> The error message. </returns>
  public IEnumerable<ValidationMessage> ValidateMember(object item, MemberMetadata memberMetadata)
    {
    // The cast throws InvalidCastException when item is not a T; a null item passes through as
    // null when T is a reference type.
    return this.ValidateMember((T)item, memberMetadata);
    }

  /// <summary>
  /// Overridden in a derived class, validates the specified implement.
  /// </summary>
  /// <param name="item"> The item to be validated. </param>
  /// <param name="memberMetadata"> The member metadata. </param>
  /// <returns> The error message. </returns>
  public virtual IEnumerable<ValidationMessage> ValidateMember(T item, MemberMetadata memberMetadata)
    {
    // Empty by default, so a derived class overrides only the member or object check it needs and
    // the other yields no messages.
    yield break;
    }

  /// <summary>
  /// Validates the specified item.
  /// </summary>
  /// <param name="item"> The item to validate. </param>
  /// <param name="typeMetadata"> The type metadata. </param>
  /// <returns> The error message. </returns>
  public IEnumerable<ValidationMessage> ValidateObject(object item, TypeMetadata typeMetadata)
    {
    // Same cast rule as ValidateMember: a wrong item type throws here instead of being skipped.
    return this.ValidateObject((T)item, typeMetadata);
    }

  /// <summary>
  /// Overridden in a derived class, validates the specified item.
  /// </summary>
  /// <param name="item"> The item to validate. </param>
  /// <param name="typeMetadata"> The type metadata. </param>
  /// <returns> The error message. </returns>
  public virtual IEnumerable<ValidationMessage> ValidateObject(T item, TypeMetadata typeMetadata)
    {
    yield break;
    }
  }
