/*
 * Validates appointments on save, requiring Dauer and Alarm, when they are set, to be shorter than
 * one day; other members produce no messages.
 */
using Evvovio.Core.Localization;
using Evvovio.Metadata;
using Evvovio.Validation;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Evvovio.BusinessModel.Validators
{
    public class TerminValidator : CustomObjectValidator<ITermin>
    {
        private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;

        public override ValidationEvent MinimumValidationEvent => ValidationEvent.Save;

        /// <summary>
        /// The NotNull attributes only annotate and no argument check runs here, so callers must
        /// pass non-null values.
        /// </summary>
        public override IEnumerable<ValidationMessage> ValidateMember([NotNull]ITermin item, [NotNull]MemberMetadata memberMetadata)
        {
            switch (memberMetadata.Name)
            {
                case nameof(ITermin.Dauer):
                    if (item.Dauer == null) { yield break; }
                    // The limit is exclusive: 23:59 passes, while exactly 24 hours or more yields
                    // one error.
                    if (item.Dauer >= TimeSpan.FromDays(1))
                    {
                        yield return new ValidationMessage(ValidationLevel.Error, Localizer.Localize("Die Dauer muss unter einem Tag sein."), nameof(ITermin.Dauer));
                        yield break;
                    }
                    break;
                case nameof(ITermin.Alarm):
                    // A null Alarm is valid and produces no message, the same as a null Dauer.
                    if (item.Alarm == null) yield break;
                    if (item.Alarm >= TimeSpan.FromDays(1))
                    {
                        yield return new ValidationMessage(ValidationLevel.Error, Localizer.Localize("Der Alarm muss unter einem Tag sein."), nameof(ITermin.Alarm));
                    }
                    break;
            }
        }
    }
}
