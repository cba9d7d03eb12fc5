/*
 * Validates persons on save. When the Sterbedatum member is checked and both dates are set, a
 * birth date after the death date yields one error on Sterbedatum.
 */
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Metadata;
using Evvovio.Validation;
using System.Collections.Generic;

namespace Evvovio.BusinessModel.Validators;

public class PersonenValidator : CustomObjectValidator<IPerson>
{
    private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;

    public override ValidationEvent MinimumValidationEvent => ValidationEvent.Save;

    public override IEnumerable<ValidationMessage> ValidateMember(IPerson item, MemberMetadata memberMetadata)
    {
        // Because this is an iterator, these checks throw only once enumeration starts, not when
        // ValidateMember is called.
        ArgumentGuard.ThrowIfNull(item, nameof(item));
        ArgumentGuard.ThrowIfNull(memberMetadata, nameof(memberMetadata));

        switch (memberMetadata.Name)
        {
            case nameof(IPerson.Sterbedatum):
                if (item.Geburtsdatum != null)
                {
                    if (item.Sterbedatum != null)
                    {
                        // Equal dates pass, and a missing date on either side skips the check.
                        if (item.Geburtsdatum > item.Sterbedatum)
                        {
                            yield return new ValidationMessage(ValidationLevel.Error, Localizer.Localize($"Das Sterbedatum darf nicht vor dem Geburtsdatum liegen."), nameof(IPerson.Sterbedatum));
                        }
                    }
                }
                break;
        }
    }
}
