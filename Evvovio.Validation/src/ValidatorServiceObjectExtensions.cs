using System.Collections;
using Evvovio.Core;
using Evvovio.Metadata;

namespace Evvovio.Validation;

/// <summary>
/// Extension methods for <see cref="IValidatorServiceObject"/>.
/// </summary>
public static class ValidatorServiceObjectExtensions
  {
  /// <summary>
  /// Sets the validator service of the item and of the items it owns.
  /// </summary>
  public static void SetValidatorService(this IValidatorServiceObject item, IMetadataService metadataService, IValidatorService validatorService)
    {
    ArgumentGuard.ThrowIfNull(item, nameof(item));
    ArgumentGuard.ThrowIfNull(metadataService, nameof(metadataService));

    // An item that already has this service is done, which also ends cycles.
    if (ReferenceEquals(item.ValidatorService, validatorService))
      {
      return;
      }

    item.ValidatorService = validatorService;

    // The metadata is kept for the entity interfaces, not for the generated classes.
    foreach (var itf in item.GetType().GetInterfaces())
      {
      foreach (var member in metadataService.GetMetadata(itf).Members.Where(x => x.IsOwner))
        {
        switch (member.GetValue(item))
          {
          case IValidatorServiceObject owned:
            owned.SetValidatorService(metadataService, validatorService);
            break;
          case IEnumerable ownedItems:
            foreach (var owned in ownedItems.OfType<IValidatorServiceObject>())
              {
              owned.SetValidatorService(metadataService, validatorService);
              }

            break;
          }
        }
      }
    }
  }
