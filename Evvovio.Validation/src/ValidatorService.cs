using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Evvovio.Core;
using Evvovio.Core.ComponentModel;
using Evvovio.Data;
using Evvovio.Metadata;
using Evvovio.Metadata.Attributes;
using Microsoft.Extensions.DependencyInjection;

namespace Evvovio.Validation;

/// <summary>
/// Validates items by the validators of their members, built from the members' attributes and
/// types, and by the object validators registered for their type. Only the validators whose
/// MinimumValidationEvent the validation event reaches are run.
/// </summary>
public class ValidatorService : IValidatorService
  {
  private readonly IMetadataService metadataService;
  private readonly List<Func<MemberMetadata, IEnumerable<IMemberValidator>>> memberValidatorProviders = new();
  private readonly ConcurrentDictionary<MemberMetadata, IMemberValidator[]> memberValidators = new();
  private readonly List<(Type Type, IObjectValidator Validator)> objectValidators = new();

  /// <summary>
  /// Initializes a new instance of the <see cref="ValidatorService"/> class.
  /// </summary>
  /// <param name="metadataService"> The metadata service giving the members of a type. </param>
  public ValidatorService(IMetadataService metadataService)
    {
    this.metadataService = ArgumentGuard.ThrowIfNull(metadataService, nameof(metadataService));
    }

  /// <summary>
  /// Registers the validators built from the attributes (Required, StringLength, References) and
  /// the types (Iban, EmailAddress, PhoneNumber, string) of the members. References are checked
  /// only when the service provider has an <see cref="IDataContextFactory"/>.
  /// </summary>
  public void RegisterDefaultValidators(IServiceProvider serviceProvider)
    {
    ArgumentGuard.ThrowIfNull(serviceProvider, nameof(serviceProvider));

    var dataContextFactory = serviceProvider.GetService<IDataContextFactory>();

    this.memberValidatorProviders.Add(member => member.Attributes.OfType<RequiredAttribute>()
      .Select(x => new RequiredValidator(x.ValidationLevel)));
    this.memberValidatorProviders.Add(member => member.Attributes.OfType<StringLengthAttribute>()
      .Select(x => new StringLengthValidator(x.MinimumLength, x.MaximumLength, null, null, x.ValidationLevel)));
    if (dataContextFactory != null)
      {
      this.memberValidatorProviders.Add(member => member.Attributes.OfType<ReferencesAttribute>()
        .Select(x => new ReferencesValidator(x, dataContextFactory)));
      }

    this.memberValidatorProviders.Add(GetTypeValidators);
    this.memberValidators.Clear();
    }

  /// <summary>
  /// Registers a validator for items of type <typeparamref name="T"/>.
  /// </summary>
  public void RegisterObjectValidator<T>(IObjectValidator objectValidator)
    {
    ArgumentGuard.ThrowIfNull(objectValidator, nameof(objectValidator));

    this.objectValidators.Add((typeof(T), objectValidator));
    }

  /// <inheritdoc/>
  public IEnumerable<ValidationMessage> ValidateObject(object item, Type type, ValidationEvent validationEvent)
    {
    ArgumentGuard.ThrowIfNull(item, nameof(item));
    ArgumentGuard.ThrowIfNull(type, nameof(type));

    var typeMetadata = this.metadataService.GetMetadata(type);
    var objectValidators = this.GetObjectValidators(type, validationEvent);

    foreach (var member in typeMetadata.Members)
      {
      foreach (var message in this.ValidateMember(item, member, objectValidators, validationEvent))
        {
        yield return message;
        }
      }

    foreach (var message in objectValidators.SelectMany(x => x.ValidateObject(item, typeMetadata)))
      {
      yield return message;
      }
    }

  /// <inheritdoc/>
  public IEnumerable<ValidationMessage> ValidateMember(object item, Type type, string propertyName, ValidationEvent validationEvent)
    {
    ArgumentGuard.ThrowIfNull(item, nameof(item));
    ArgumentGuard.ThrowIfNull(type, nameof(type));

    var member = this.metadataService.GetMetadata(type).Members.FirstOrDefault(x => x.Name == propertyName);
    if (member == null)
      {
      return Enumerable.Empty<ValidationMessage>();
      }

    return this.ValidateMember(item, member, this.GetObjectValidators(type, validationEvent), validationEvent);
    }

  private static IEnumerable<IMemberValidator> GetTypeValidators(MemberMetadata member)
    {
    if (member.MemberType == typeof(Iban))
      {
      yield return new IbanValidator(ValidationLevel.Error, null);
      }
    else if (member.MemberType == typeof(EmailAddress))
      {
      yield return new EmailValidator(ValidationLevel.Error, null);
      }
    else if (member.MemberType == typeof(PhoneNumber))
      {
      yield return new PhoneNumberValidator(ValidationLevel.Error, null);
      }
    else if (member.MemberType == typeof(string))
      {
      yield return new TrailingWhitespaceValidator();
      }
    }

  private IEnumerable<ValidationMessage> ValidateMember(object item, MemberMetadata member, IReadOnlyList<IObjectValidator> objectValidators, ValidationEvent validationEvent)
    {
    var validators = this.memberValidators.GetOrAdd(member, x => this.memberValidatorProviders.SelectMany(provider => provider(x)).ToArray())
      .Where(x => validationEvent >= x.MinimumValidationEvent)
      .ToList();

    // The value is read only when a validator needs it, so no lazy load runs for nothing.
    if (validators.Count > 0)
      {
      var value = member.GetValue(item);
      foreach (var message in validators.SelectMany(x => x.ValidateMember(value, member, item)))
        {
        yield return message;
        }
      }

    foreach (var message in objectValidators.SelectMany(x => x.ValidateMember(item, member)))
      {
      yield return message;
      }
    }

  private IReadOnlyList<IObjectValidator> GetObjectValidators(Type type, ValidationEvent validationEvent)
    {
    return this.objectValidators
      .Where(x => x.Type.IsAssignableFrom(type) && validationEvent >= x.Validator.MinimumValidationEvent)
      .Select(x => x.Validator)
      .ToList();
    }
  }
