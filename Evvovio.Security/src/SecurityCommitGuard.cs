/*
 * Checks each pending data change against the server security service and throws
 * DataSecurityException with a localized message naming the type and field when a right is
 * missing. SetUser supplies the id passed to every rights query, and SetDataContext supplies the
 * context used to load a new owner by id. Items reached through an owner property that points to a
 * collection on the owner count as collection members. Deleting them or changing their owner
 * checks Add or Remove rights on that collection instead of the item's own data rights.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Data;
using Evvovio.Data.Extensions;
using Evvovio.Data.TypeMapping;
using Evvovio.Metadata;
using Evvovio.Metadata.Extensions;
using Evvovio.Security.Model;

namespace Evvovio.Security;

public class SecurityCommitGuard : ISecurityCommitGuard {
    private static readonly ILocalizationService Localizer = Security.Localizer.Instance;

    private readonly ISecurityServerService securityService;
    private readonly IUserResolver? userResolver;
    private readonly IMetadataService? metadataService;
    private readonly ITypeMapping? typeMapping;

    private object? userId;
    private IDataContext? dataContext;

    /// <summary>
    /// Keyed by the items' own equality and caching null for items without an owner, so reflection
    /// runs once per such item; nothing in this class removes entries.
    /// </summary>
    private readonly Dictionary<object, OwnerEntry?> ownerCache = new ();

    public SecurityCommitGuard(ISecurityServerService securityService, IUserResolver? userResolver, IMetadataService? metadataService = null, ITypeMapping? typeMapping = null) {
        ArgumentGuard.ThrowIfNull(securityService, nameof(securityService));
        this.securityService = securityService;
        this.userResolver = userResolver;
        this.metadataService = metadataService;
        this.typeMapping = typeMapping;
    }

    public void SetUser(object? user) {
        // Without a resolver, or when it returns null, the user object itself becomes the id.
        this.userId = userResolver?.GetUserId(user) ?? user;
    }

    public void SetDataContext(IDataContext dataContext) {
        this.dataContext = dataContext;
    }

    public void CheckNewItem(object item) {
        ArgumentGuard.ThrowIfNull(item, nameof(item));

        // A collection member is checked against its owner's collection only when the owner
        // already has a filled id.
        if(TryGetOwnerCollection(item, out var entry)) {
            if(entry.Owner.TryGetId(out var ownerId) && ownerId.IsIdFilled()) {
                CheckCollectionAdd(entry.Owner, entry.CollectionProperty);
            }
        } else if(item.GetOwnerProperty()?.GetValue(item) is null) {
            if(!securityService.HasDataRight(item, DataAction.Create, userId)) {
                var typeLabel = GetLabels(item).Item1;
                throw new DataSecurityException(Localizer.Localize("User has no right to create item of type {0}", typeLabel));
            }
        }
    }

    public void CheckFieldModification(object item, string field, object? newValue) {
        ArgumentGuard.ThrowIfNull(item, nameof(item));

        if(TryGetOwnerCollection(item, out var entry)) {
            // Changing the owner reference or its id field counts as moving the item: remove right
            // on the old owner's collection, then add right on the new owner's collection unless
            // the new value is null.
            var isId = field == IdAccess.GetCorrespondingIdMemberName(entry.OwnerProperty);
            if(isId || field == entry.OwnerProperty) {
                CheckCollectionRemove(entry.Owner, entry.CollectionProperty);
                if(newValue != null) {
                    if(isId) {
                        if(dataContext == null) {
                            throw new InvalidOperationException($"DataContext is not set.");
                        }
                        var id = newValue;
                        var ownerType = entry.Owner.GetType();
                        // An id change carries only the id, so the new owner is loaded by the old
                        // owner's type before its collection is checked.
                        newValue = dataContext.FindById(newValue, entry.Owner.GetType());
                        if(newValue == null) {
                            throw new InvalidOperationException($"New owner of type {ownerType.Name} with id {id} is not found.");
                        }
                    }
                    CheckCollectionAdd(newValue, entry.CollectionProperty);
                }
                // Owner changes skip the field update and field value checks below.
                return;
            }

            // Other changes to a collection member need update right on the owner's collection
            // field, asked once per cached entry.
            if(!entry.UpdatedChecked) {
                if(!securityService.HasFieldRight(entry.Owner, FieldAction.Update, entry.CollectionProperty, userId)) {
                    var labels = GetLabels(entry.Owner, entry.CollectionProperty);
                    throw new DataSecurityException(Localizer.Localize("User has no right to update field {0} of type {1}", labels.Item2, labels.Item1));
                }
                entry.UpdatedChecked = true;
            }
        }

        if(!securityService.HasFieldRight(item, FieldAction.Update, field, userId)) {
            var labels = GetLabels(item, field);
            throw new DataSecurityException(Localizer.Localize("User has no right to update field {0} of type {1}", labels.Item2, labels.Item1));
        }
        if(!securityService.IsFieldValueAllowed(item, field, newValue, userId)) {
            var labels = GetLabels(item, field);
            throw new DataSecurityException(Localizer.Localize("User has no right to update field {0} of type {1} with value {2}", labels.Item2, labels.Item1, newValue));
        }
    }

    public void CheckCollectionAdd(object parent, string field) {
        ArgumentGuard.ThrowIfNull(parent, nameof(parent));
        if(!securityService.HasFieldRight(parent, FieldAction.Add, field, userId)) {
            var labels = GetLabels(parent, field);
            throw new DataSecurityException(Localizer.Localize("User has no right to add an item at collection {0} of type {1}", labels.Item2, labels.Item1));
        }
    }

    public void CheckCollectionRemove(object parent, string field) {
        ArgumentGuard.ThrowIfNull(parent, nameof(parent));
        if(!securityService.HasFieldRight(parent, FieldAction.Remove, field, userId)) {
            var labels = GetLabels(parent, field);
            throw new DataSecurityException(Localizer.Localize("User has no right to remove an item at collection {0} of type {1}", labels.Item2, labels.Item1));
        }
    }

    public void CheckDeletedItem(object item) {
        ArgumentGuard.ThrowIfNull(item, nameof(item));

        // Deleting a collection member is a removal from its owner's collection; only other items
        // need the delete data right.
        if(TryGetOwnerCollection(item, out var entry)) {
            CheckCollectionRemove(entry.Owner, entry.CollectionProperty);
        } else {
            if(!securityService.HasDataRight(item, DataAction.Delete, userId)) {
                var typeLabel = GetLabels(item).Item1;
                throw new DataSecurityException(Localizer.Localize("User has no right to delete item of type {0} with id {1}", typeLabel, IdAccess.GetId(item)));
            }
        }
    }

    private bool TryGetOwnerCollection(object item, [NotNullWhen(true)] out OwnerEntry? entry) {
        entry = null;

        if(ownerCache.TryGetValue(item, out var existing)) {
            entry = existing;
            return entry != null;
        }

        var ownerProp = item.GetOwnerProperty();
        if(ownerProp is null) {
            ownerCache[item] = null;
            return false;
        }

        var ownerPropName = ownerProp.Name;
        var owner = ownerProp.GetValue(item);
        if(owner is null) {
            ownerCache[item] = null;
            return false;
        }

        // The owner's first public property, in reflection order, whose type is assignable to
        // IEnumerable of the item type is taken as the collection; for example, an IList of the
        // item type matches.
        var collectionType = typeof(IEnumerable<>);
        collectionType = collectionType.MakeGenericType(item.GetType());
        var collectionProp = owner.GetType()
            .GetProperties()
            .FirstOrDefault(x => x.PropertyType.IsAssignableTo(collectionType))?.Name;
        // When no such property exists nothing is cached, so the lookup repeats on the next call
        // for this item.
        if(collectionProp != null) {
            entry = new OwnerEntry(owner, ownerPropName, collectionProp);
            ownerCache[item] = entry;
        }

        return entry != null;
    }

    /// <summary>
    /// Falls back to the type name and the raw path unless a type mapping, a metadata service and
    /// metadata for the mapped interface all exist; a field label is looked up only for a non-empty
    /// path.
    /// </summary>
    private (string, string?) GetLabels(object item, string? path = null) {
        var type = item.GetType();
        string? fieldLabel = null;
        var typeLabel = type.Name;
        if(typeMapping != null && metadataService != null) {
            var itemInterface = typeMapping.GetInterfaceType(type);
            var typeMetadata = metadataService.GetMetadata(itemInterface);
            if(typeMetadata != null) {
                typeLabel = typeMetadata.Label;
                if(!string.IsNullOrEmpty(path)) {
                    fieldLabel = typeMetadata.GetMemberByPath(path)?.Label;
                }
            }
        }
        fieldLabel ??= path;
        return (typeLabel, fieldLabel);
    }

    /// <summary>
    /// UpdatedChecked lives on the cached entry, so it persists across checks of the same item.
    /// </summary>
    private record OwnerEntry(object Owner, string OwnerProperty, string CollectionProperty) {
        public bool UpdatedChecked { get; set; }
    }
}
