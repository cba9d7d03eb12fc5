/*
 * Registers one PersonenValidator instance for IPerson and one TerminValidator instance for
 * ITermin with the given validator service; a null service throws.
 */
using Evvovio.Core;
using Evvovio.Validation;

namespace Evvovio.BusinessModel.Validators;

public static class ValidatorServiceExtensions
{
    public static void RegisterEvvovioValidators(this ValidatorService validatorService)
    {
        ArgumentGuard.ThrowIfNull(validatorService, nameof(validatorService));

        validatorService.RegisterObjectValidator<IPerson>(new PersonenValidator());
        validatorService.RegisterObjectValidator<ITermin>(new TerminValidator());
    }
}
