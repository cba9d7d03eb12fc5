/*
 * Checks that a member value matches an existing record of the referenced type, yielding one
 * message at the attribute's validation level when no record is found. ValidateMember skips null
 * values and attributes that allow custom values. Otherwise it closes the private generic
 * ReferenceExists over the referenced type at runtime and invokes it by reflection.
 * ReferenceExists opens its own data context, filters by the referenced property and an optional
 * filter property, and asks whether any row remains.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Data;
using Evvovio.Metadata;
using Evvovio.Metadata.Attributes;

namespace Evvovio.Validation;

/// <summary>
/// Represents a validator which validates member value by referenced data context items.
/// </summary>
public class ReferencesValidator : IMemberValidator
  {
  /// <summary>
  /// Resolved once as an open generic method definition; ValidateMember closes it with the
  /// referenced type on each call.
  /// </summary>
  private static readonly MethodInfo ReferenceExistsMethod = typeof(ReferencesValidator)
    .GetMethod(nameof(ReferenceExists), BindingFlags.NonPublic | BindingFlags.Instance);

  private readonly IDataContextFactory dataContextFactory;
  private readonly ReferencesAttribute referencesAttribute;

  /// <summary>
  /// Initializes a new instance of the <see cref="ReferencesValidator"/> class.
  /// </summary>
  /// <param name="referencesAttribute"> The references attribute. </param>
  /// <param name="dataContextFactory"> The data context factory. </param>
  public ReferencesValidator(ReferencesAttribute referencesAttribute, IDataContextFactory dataContextFactory)
    {
    this.referencesAttribute = ArgumentGuard.ThrowIfNull(referencesAttribute, nameof(ReferencesValidator.referencesAttribute));
    this.dataContextFactory = ArgumentGuard.ThrowIfNull(dataContextFactory, nameof(ReferencesValidator.dataContextFactory));
    }

  /// <inheritdoc/>
  public ValidationEvent MinimumValidationEvent => ValidationEvent.BeforeSave;

  /// <inheritdoc/>
  public IEnumerable<ValidationMessage> ValidateMember(object value, MemberMetadata memberMetadata, object item)
    {
    ArgumentGuard.ThrowIfNull(memberMetadata, nameof(memberMetadata));

    // Do not validate null values.
    if (value == null || this.referencesAttribute.AllowCustomValue)
      {
      yield break;
      }

    // The referenced type is only known at runtime, so the generic method is built here and
    // invoked on this instance with the value as its single argument.
    var method = ReferenceExistsMethod.MakeGenericMethod(this.referencesAttribute.ReferencedType);
    var result = (bool)method.Invoke(this, new[] { value });
    if (!result)
      {
      // Prepare the error message.
      var messageText = string.Format(CultureInfo.CurrentCulture,
        "Kein Datensatz mit dem Wert '{0}' gefunden.",
        value);

      // Return the check result.
      yield return new ValidationMessage(this.referencesAttribute.ValidationLevel, messageText, memberMetadata.Name);
      }
    }

  private bool ReferenceExists<T>(object value)
    {
    // A fresh context is created and disposed for every check, so no results are kept between
    // validations.
    using var context = this.dataContextFactory.CreateContext();
    var queryable = context.Query<T>().Where(ExpressionBuilder.BuildCompareLamdba<T>(value, this.referencesAttribute.ReferencedProperty));
    if (!string.IsNullOrEmpty(this.referencesAttribute.FilterProperty))
      {
      // An object array goes to the OR builder; any other filter value, null included, is compared
      // as a single value.
      if (this.referencesAttribute.FilterValue is object[] filterValues)
        {
        queryable = queryable.Where(ExpressionBuilder.BuildORCompareLamdba<T>(filterValues, this.referencesAttribute.FilterProperty));
        }
      else
        {
        queryable = queryable.Where(ExpressionBuilder.BuildCompareLamdba<T>(this.referencesAttribute.FilterValue, this.referencesAttribute.FilterProperty));
        }
      }

    // Chained Where calls combine with AND, so a row must match the referenced value and the
    // filter.
    return queryable.Any();
    }
  }
