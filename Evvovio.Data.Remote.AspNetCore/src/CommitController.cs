/*
 * Receives a JSON commit payload by HTTP POST and applies it to the injected data context as a
 * single save. Updates are applied property by property and collection by collection to entities
 * loaded by id. Deletes run either by id or through a deserialized query expression, and inserted
 * objects are attached. An optional security guard gets the user and context first and is then
 * asked before each field change, collection change, delete and new entity, and a
 * DataSecurityException from it turns the request into a 403. After change detection, the added
 * and modified entities are validated, and the changes are saved only when no error-level message
 * is returned.
 */
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Evvovio.Data;
using Evvovio.Data.Extensions;
using Evvovio.Data.Remote.Json;
using Evvovio.Data.TypeMapping;
using Evvovio.Metadata;
using Evvovio.Validation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace Evvovio.Data.Remote.AspNetCore
{
    /// <summary>
    /// Served under crud/Commit, since the [controller] token takes the class name without its
    /// Controller suffix.
    /// </summary>
    [ApiController]
    [Route("crud/[controller]")]
    public class CommitController : ControllerBase
    {
        /// <summary>
        /// Request-scoped unit of work: every load, change, delete and attach in Post goes through
        /// it, and the changes are saved together once at the end.
        /// </summary>
        private readonly IDataContext dbContext;
        /// <summary>
        /// Maps payload type names to concrete model types and concrete entity types back to their
        /// interface types for validation; it is also handed to both deserializers.
        /// </summary>
        private readonly ITypeMapping typeMapping;
        private readonly IValidatorService validatorService;
        /// <summary>
        /// Used both to read the request body and to write every JsonSerializationResult.
        /// </summary>
        private readonly IJsonSerializer serializer;
        /// <summary>
        /// May be null, in which case every guard call in Post is skipped through the ?. operator
        /// or the null check.
        /// </summary>
        private readonly ISecurityCommitGuard securityCommitGuard;

        private static readonly Serilog.ILogger Log = Serilog.Log.Logger.ForCurrentClass();
        private static readonly ILocalizationService Localizer = AspNetCore.Localizer.Instance;

        /// <summary>
        /// CommitController requires a dependency injection registered IDataContext.
        /// </summary>
        /// <param name="context">
        /// dependency injected data context.
        /// </param>
        public CommitController(IDataContext context,
            ITypeMapping typeMapping,
            IJsonSerializer serializer,
            IValidatorService validatorService,
            ISecurityCommitGuard securityCommitGuard = null)
        {
            dbContext = context;
            this.typeMapping = typeMapping;
            this.validatorService = validatorService;
            this.serializer = serializer;
            // The null default on the guard parameter lets the container build the controller when
            // no guard is registered.
            this.securityCommitGuard = securityCommitGuard;
        }

        /// <summary>
        /// The cancellation token is passed only to the body copy and to the final save, not to the
        /// loads or the per-item work in between.
        /// </summary>
        [HttpPost]
        public virtual async Task<IActionResult> Post(CancellationToken cancellationToken)
        {
            Log.Debug("Commit data");
            var bufferStream = new MemoryStream();
            try
            {
                await Request.Body.CopyToAsync(bufferStream, cancellationToken).ConfigureAwait(false);
                // Rewinds the buffer after the copy; otherwise deserialization would start at the
                // end of the stream and find nothing.
                bufferStream.Position = 0;

                // The guard receives the user and the context before deserialization and before
                // any of its Check methods is called.
                securityCommitGuard?.SetUser(User);
                securityCommitGuard?.SetDataContext(dbContext);

                // The same options are used to read the request and to write the validation-error
                // and success results, so the CommitResultSerializer registered here applies to
                // both.
                var expressionDeserializer = new ExpressionDeserializer(typeMapping, dbContext);
                var jsonOptions = new JsonOptions
                {
                    DeserializationConverters =
                        {
                            new CommitDataDeserializer(typeMapping),
                            expressionDeserializer
                        },
                    SerializationConverters =
                        {
                            new CommitResultSerializer()
                        }
                };
                var commitData = serializer.Deserialize<CommitData>(bufferStream, jsonOptions);
                // A body that deserializes to null stops the request with a 400 before anything is
                // loaded.
                if (commitData == null) return BadRequest(Localizer.Localize("Commit data was not set."));

                // Disable autodetect changes (see https://docs.microsoft.com/en-us/ef/core/querying/tracking for explanation)
                // This has the side effect that navigation properties internally all are unloaded.
                // This fixes issues with inconsistent relationship modifications (i.e. an order has sometimes to be removed from an product AND from the productgroup.
                var changeTrackerEx = dbContext.ChangeTracker as IChangeTrackerWithConfigurableAutoDetection;
                // When the tracker does not support configurable detection, nothing is switched
                // off, and the explicit DetectChanges call after the operations is skipped as
                // well.
                if (changeTrackerEx != null)
                {
                    changeTrackerEx.IsAutoDetectChangesEnabled = false;
                }

                // Collects each entity loaded for an update so that it can be returned when
                // WriteBack is set, whatever state the tracker reports for it.
                var updatedObjects = new List<object>();
                try
                {
                    // The order is fixed: first updates, then deletes, then inserts, all before
                    // any validation or save.
                    foreach (var modifiedItem in commitData.UpdateOperations)
                    {
                        var (item, message) = await TryGetItemAsync(modifiedItem).ConfigureAwait(false);
                        // A missing type name, a missing id or an entity that is not found stops
                        // the whole commit with a 400 flagged as a concurrency error; changes
                        // already applied to the tracker are never saved because SaveChangesAsync
                        // is not reached.
                        if (item == null) return BadRequest(message, true);
                        updatedObjects.Add(item);

                        foreach (var updateValue in modifiedItem.UpdateValues)
                        {
                            var value = updateValue.Value;
                            // Properties is the path from the root entity to the changed member:
                            // for a path Address then City, the Address instance is the target and
                            // City is set on it.
                            var targetItem = ResolvePropertyPath(item, updateValue.Properties);
                            // The guard sees the root entity and the full path before the setter
                            // runs, so a denial leaves this value unchanged.
                            securityCommitGuard?.CheckFieldModification(item, updateValue.PropertyPath, value);
                            updateValue.Properties[^1].SetValue(targetItem, value);
                        }

                        foreach (var collectionModification in modifiedItem.UpdateCollections)
                        {
                            var ownerItem = ResolvePropertyPath(item, collectionModification.Properties);
                            var collection = collectionModification.Properties[^1].GetValue(ownerItem);
                            // The property must hold a non-null instance of a generic type whose
                            // first type argument is the item type, for example List<Order>.
                            var collectionItemType = collection.GetType().GetGenericArguments()[0];

                            // Adding objects or ids triggers the add check, and clearing or
                            // removing ids triggers the remove check; a single modification can
                            // trigger both.
                            if (securityCommitGuard != null)
                            {
                                if (collectionModification.AddedObjects.Any() || collectionModification.AddedIds.Any())
                                {
                                    securityCommitGuard.CheckCollectionAdd(item, collectionModification.PropertyPath);
                                }
                                if (collectionModification.IsCleared || collectionModification.RemovedIds.Any())
                                {
                                    securityCommitGuard.CheckCollectionRemove(item, collectionModification.PropertyPath);
                                }
                            }

                            // The generic helper is closed over the runtime item type by
                            // reflection, so the collection must implement ICollection<T> for that
                            // same T.
                            ApplyCollectionModificationMethod.MakeGenericMethod(collectionItemType)
                                .Invoke(this, new[] { collectionModification, collection });
                        }
                    }

                    foreach (var deleteItem in commitData.DeleteOperations)
                    {
                        if (deleteItem.Expression != null)
                        {
                            // A delete expression is typed as a generic query sequence such as
                            // IQueryable<Order>, so its first type argument gives the entity type
                            // whose query provider executes it.
                            var type = deleteItem.Expression.Type.GetGenericArguments()[0];
                            var query = dbContext.Query(type);
                            var items = query.Provider.CreateQuery(deleteItem.Expression);
                            // Each entity matched by the expression is checked and deleted one at
                            // a time.
                            foreach (var item in items)
                            {
                                securityCommitGuard?.CheckDeletedItem(item);
                                dbContext.Delete(item);
                            }
                        }
                        else
                        {
                            var item = await LoadItemByIdAsync(deleteItem.TypeName, deleteItem.ObjectId).ConfigureAwait(false);
                            // A delete by id that finds nothing is ignored, unlike an update by
                            // id, which fails the commit.
                            if (item != null)
                            {
                                securityCommitGuard?.CheckDeletedItem(item);
                                dbContext.Delete(item);
                            }
                        }
                    }

                    foreach (var insertItem in commitData.InsertOperations)
                    {
                        if (insertItem.Value == null)
                        {
                            return BadRequest(Localizer.Localize("A null reference has been send with the new items."));
                        }
                        // This should always be attached prior to commit.
                        if (dbContext.ChangeTracker.Entity(insertItem.Value).State == EntityState.Detached)
                        {
                            dbContext.Attach(insertItem.Value);
                        }
                        // Check permission for new entities
                        if (insertItem.Value.IsEntity())
                        {
                            securityCommitGuard?.CheckNewItem(insertItem.Value);
                        }
                    }
                }
                catch (DataSecurityException ex)
                {
                    Log.Information(ex, "User {user} tried to commit data that was denied by security.", User);
                    return StatusCode(StatusCodes.Status403Forbidden, "Security error: " + ex.Message);
                }

                // With automatic detection switched off, changes made through the reflected
                // setters are found only by this call, and it has to come before validation and
                // WriteBack because both of them read entity states.
                changeTrackerEx?.DetectChanges();

                var result = new CommitResult();

                // Only Validate Data, when data is not deleted.
                result.ValidationErrors.AddRange(ValidateCommit().Where(x => x.Level == ValidationLevel.Error));
                // Warnings and other non-error levels have already been filtered out; any
                // remaining error blocks the save and is returned as a 400 CommitResult.
                if (result.ValidationErrors.Any())
                {
                    return new JsonSerializationResult(result, this.serializer, jsonOptions) { HttpStatusCode = HttpStatusCode.BadRequest };
                }

                // Disable LazyLoading for corresponding Entity Mapping, we don't want to have the complete dataset loaded due to serialization.
                dbContext.ChangeTracker.IsLazyLoadingEnabled = false;
                // The lists are filled before the save, so they reflect the Added and Modified
                // states produced by this commit.
                if (commitData.WriteBack)
                {
                    result.InsertedObjects.AddRange(commitData.InsertOperations.Select(x => x.Value));
                    result.UpdatedObjects.AddRange(dbContext.ChangeTracker.Entities.Where(x => x.State == EntityState.Modified).Select(x => x.Entity));
                    result.UpdatedObjects.AddRange(updatedObjects);
                }

                try
                {
                    await dbContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (DataSaveConcurrencyException ex)
                {
                    return BadRequest(ex.JoinMessages(), true);
                }
                catch (Exception ex)
                {
                    // Any other save failure becomes a 400 whose localized message joins the
                    // exception messages.
                    return BadRequest(Localizer.Localize("Saving Changes throws Exception: {0}", ex.JoinMessages()));
                }

                return new JsonSerializationResult(result, this.serializer, jsonOptions);
            }
            finally
            {
                // Disposes the buffer on every exit path, including the early BadRequest returns.
                bufferStream?.Dispose();
            }
        }

        /// <summary>
        /// Method ValidateCommit validates all Changed or Added entities within the change tracker.
        /// </summary>
        /// <returns>Returns a list of validation messages.</returns>
        protected virtual IEnumerable<ValidationMessage> ValidateCommit()
        {
            // Runs lazily as AddRange enumerates it, over a ToList snapshot of the tracker
            // entries, and validates only Added or Modified entities of mapped types against their
            // interface type with the BeforeSave event.
            foreach (var item in dbContext.ChangeTracker.Entities.ToList())
            {
                if (item.State.IsIn(EntityState.Added, EntityState.Modified) && typeMapping.IsMappedType(item.Entity.GetType()))
                {
                    var objectType = typeMapping.GetInterfaceType(item.Entity.GetType());
                    foreach (var validationMessage in validatorService.ValidateObject(item.Entity, objectType, ValidationEvent.BeforeSave))
                    {
                        yield return validationMessage;
                    }
                }
            }
        }

        /// <summary>
        /// Walks every property except the last one, starting at item; with one property the item
        /// itself is returned, and with Address then City the result is item.Address.
        /// </summary>
        private static object ResolvePropertyPath(object item, IList<PropertyInfo> properties)
        {
            var targetItem = item;
            if (properties.Count > 1)
            {
                for (var i = 0; i < (properties.Count - 1); i++)
                {
                    targetItem = properties[i].GetValue(targetItem);
                }
            }
            return targetItem;
        }

        /// <summary>
        /// Resolves the payload type name to a concrete model type and looks the id up in the
        /// context; callers treat a null result as not found.
        /// </summary>
        private async Task<object> LoadItemByIdAsync(string typeName, object id)
        {
            var modelType = typeMapping.GetConcreteType(typeName);
            return await dbContext.FindByIdAsync(id, modelType).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns either the loaded entity with a null message or null with the reason, and the
        /// message is used directly as the BadRequest text.
        /// </summary>
        private async Task<(object, string)> TryGetItemAsync(CommitUpdateOperation modifiedItem)
        {
            if (string.IsNullOrEmpty(modifiedItem.TypeName))
            {
                return (default, "An item to update without an typename was send.");
            }

            if (modifiedItem.ObjectId == null)
            {
                return (default, "An item to update without an id was send.");
            }

            var item = await LoadItemByIdAsync(modifiedItem.TypeName, modifiedItem.ObjectId).ConfigureAwait(false);
            if (item == null)
            {
                return (null, $"Item of type {modifiedItem.TypeName} with id {modifiedItem.ObjectId} not found.");
            }

            return (item, null);
        }

        /// <summary>
        /// Applied in order: clear, add the given objects not already present, add the entities
        /// found for AddedIds while skipping ids that match nothing, then remove by id. For
        /// example, IsCleared with AddedIds [5] leaves only entity 5.
        /// </summary>
        private void ApplyCollectionModification<T>(CommitCollectionUpdate collectionModification, ICollection<T> collection)
            where T : class
        {
            if (collectionModification.IsCleared)
            {
                collection.Clear();
            }

            foreach (T item in collectionModification.AddedObjects)
            {
                if (!collection.Contains(item))
                {
                    collection.Add(item);
                }
            }

            var idProperty = IdAccess.GetIdProperty(typeof(T));
            foreach (var id in collectionModification.AddedIds)
            {
                var item = this.dbContext.FindById<T>(id);
                if (item != null)
                {
                    collection.Add(item);
                }
            }

            foreach (var removedId in collectionModification.RemovedIds)
            {
                // Object.Equals compares boxed values, so a removed id only matches when its
                // runtime type equals that of the entity's id, for example an int 5 does not match
                // a long 5.
                var item = collection.FirstOrDefault(x => Object.Equals(IdAccess.GetId(x), removedId));
                if (item != null)
                {
                    collection.Remove(item);
                }
            }
        }

        /// <summary>
        /// Looked up by name, so renaming ApplyCollectionModification or changing its visibility
        /// would make this null and break every collection update.
        /// </summary>
        private readonly static MethodInfo ApplyCollectionModificationMethod = typeof(CommitController).GetMethod("ApplyCollectionModification", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Takes precedence over ControllerBase.BadRequest for string arguments and serializes
        /// without the request's JSON options.
        /// </summary>
        private IActionResult BadRequest(string errorMessage, bool isConcurrencyError = false)
        {
            return new JsonSerializationResult(new CommitResult { GeneralError = errorMessage, IsConcurrencyError = isConcurrencyError }, serializer) { HttpStatusCode = HttpStatusCode.BadRequest };
        }
    }
}
