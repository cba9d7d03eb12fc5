/*
 * Checks single member validators against fixed values, and checks which validators
 * ValidatorService runs for each ValidationEvent. Each rule row is a validator, a value and
 * whether that value passes, where passing means the validator returns no messages. The service
 * test combines the default validators with a custom object validator. It then compares the member
 * names in the returned messages.
 */
using System.Text.RegularExpressions;
using Evvovio.Metadata;
using Evvovio.Validation;
using Microsoft.Extensions.DependencyInjection;

namespace Evvovio.Data.Tests;

public class ValidationTests
{
    /// <summary>
    /// One metadata entry, for IKunde.Name, is handed to every validator row together with a new
    /// Kunde as the item.
    /// </summary>
    private static readonly MemberMetadata Name = new PropertyMetadata(typeof(IKunde).GetProperty(nameof(IKunde.Name)));

    /// <summary>
    /// The rows trace the bounds: StringLengthValidator(2, 3) rejects "a" (length 1) and "abcd"
    /// (length 4) and accepts "abc" (length 3). With the flags shown, RangeValidator(1, 10) rejects
    /// 10 and accepts 1, MinimumValidator(5, true) rejects 5, and MaximumValidator(10, false)
    /// accepts 10.
    /// </summary>
    public static TheoryData<IMemberValidator, object, bool> Rules => new()
    {
        { new RequiredValidator(ValidationLevel.Error), "", false },
        { new RequiredValidator(ValidationLevel.Error), "x", true },
        { new StringLengthValidator(2, 3, null, null, ValidationLevel.Error), "abcd", false },
        { new StringLengthValidator(2, 3, null, null, ValidationLevel.Error), "a", false },
        { new StringLengthValidator(2, 3, null, null, ValidationLevel.Error), "abc", true },
        { new EmailValidator(ValidationLevel.Error, null), "max.example.at", false },
        { new EmailValidator(ValidationLevel.Error, null), "max@example.at", true },
        { new IbanValidator(ValidationLevel.Error, null), "DE00370400440532013000", false },
        { new IbanValidator(ValidationLevel.Error, null), "DE89370400440532013000", true },
        { new PhoneNumberValidator(ValidationLevel.Error, null), "12a", false },
        { new PhoneNumberValidator(ValidationLevel.Error, null), "+43 1 234567", true },
        { new RegexValidator(ValidationLevel.Error, null, new Regex(@"^\d+$")), "12a", false },
        { new RangeValidator(1, 10, false, true, null), 10, false },
        { new RangeValidator(1, 10, false, true, null), 1, true },
        { new MinimumValidator(5, true, null), 5, false },
        { new MaximumValidator(10, false, null), 10, true },
        { new TrailingWhitespaceValidator(), "a ", false },
    };

    [Theory]
    [MemberData(nameof(Rules))]
    public void Validator_AppliesItsRule(IMemberValidator validator, object value, bool valid)
    {
        Assert.Equal(valid, !validator.ValidateMember(value, Name, new Kunde()).Any());
    }

    [Fact]
    public void ValidatorService_RunsTheValidatorsThatTheEventReaches()
    {
        using var factory = new TestFactory();
        factory.AddKunde("A");
        var service = new ValidatorService(DataTests.CreateMetadataService());
        // The provider carries the test factory as IDataContextFactory, so a default validator
        // that resolves a data context factory gets this one.
        service.RegisterDefaultValidators(new ServiceCollection().AddSingleton<IDataContextFactory>(factory).BuildServiceProvider());
        service.RegisterObjectValidator<IAuftrag>(new AuftragValidator());
        // The value "A " ends in a blank, while the customer stored above is named "A".
        var auftrag = new Auftrag { Kundenname = "A " };

        // Object-level messages have no member and appear as "*", which sorts before member names;
        // sorting makes the comparison independent of the order in which validators run.
        string[] Members(ValidationEvent validationEvent) =>
            service.ValidateObject(auftrag, typeof(IAuftrag), validationEvent).Select(x => x.Member ?? "*").Order().ToArray();

        // The message set grows with the event; AuftragValidator starts at Save and also reports
        // at BeforeSave, so BeforeSave ranks at or above Save.
        Assert.Equal(new[] { "Kundenname" }, Members(ValidationEvent.PropertyChanged));
        Assert.Equal(new[] { "*", "Kundenname" }, Members(ValidationEvent.Save));
        Assert.Equal(new[] { "*", "Kundenname", "Kundenname" }, Members(ValidationEvent.BeforeSave));
    }

    private sealed class AuftragValidator : CustomObjectValidator<IAuftrag>
    {
        /// <summary>
        /// For an event below Save, such as PropertyChanged, the service leaves this validator out.
        /// </summary>
        public override ValidationEvent MinimumValidationEvent => ValidationEvent.Save;

        public override IEnumerable<ValidationMessage> ValidateObject(IAuftrag item, TypeMetadata typeMetadata)
        {
            yield return new ValidationMessage(ValidationLevel.Warning, "Auftrag");
        }
    }
}
