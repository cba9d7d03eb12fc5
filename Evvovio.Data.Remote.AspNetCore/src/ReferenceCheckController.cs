/*
 * Serves three GET/POST endpoints that check whether an entity is referenced by others. Each
 * request names the type as the type mapping knows it, which is resolved to a runtime type.
 * IsInUse and FindUsages also parse the id into that type's id type and call the reference check.
 * FindUnused cannot call a generic method directly, so it reads a filter from the body and closes
 * the private FindUnusedAsync over the resolved type by reflection. FindUsages and FindUnusedAsync
 * switch the shared context off tracking and lazy loading before querying.
 */
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Data.Extensions;
using Evvovio.Data.Remote.Json;
using Evvovio.Data.TypeMapping;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Evvovio.Data.Remote.AspNetCore
{
    /// <summary>
    /// Exposes the <see cref="IReferenceCheck"/> via HTTP. Types are named as in crud/query (the
    /// interface name); ids come as strings and are parsed to the type's id type.
    /// </summary>
    [ApiController]
    [Route("crud/[controller]")]
    public class ReferenceCheckController : ControllerBase
    {
        /// <summary>
        /// Looked up once per process; FindUnused closes it over the runtime entity type, because
        /// FindUnusedAsync needs T at compile time for the typed filter.
        /// </summary>
        private static readonly MethodInfo FindUnusedMethod = typeof(ReferenceCheckController).GetMethod(nameof(FindUnusedAsync), BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly IReferenceCheck referenceCheck;
        private readonly IDataContext dbContext;
        private readonly ITypeMapping typeMapping;
        private readonly IJsonSerializer jsonSerializer;
        /// <summary>
        /// Optional; it stays null when no modifier is injected and is then passed on as null to
        /// the secure lookup.
        /// </summary>
        private readonly ISecurityExpressionModifier expressionModifier;

        public ReferenceCheckController(IReferenceCheck referenceCheck, IDataContext context, ITypeMapping typeMapping, IJsonSerializer serializer, ISecurityExpressionModifier expressionModifier = null)
        {
            this.referenceCheck = referenceCheck;
            this.dbContext = context;
            this.typeMapping = typeMapping;
            this.jsonSerializer = serializer;
            this.expressionModifier = expressionModifier;
        }

        /// <summary>
        /// Returns whether the entity is referenced by any other entity.
        /// </summary>
        [HttpGet("IsInUse")]
        public async Task<IActionResult> IsInUse([FromQuery] string type, [FromQuery] string id, CancellationToken cancellationToken)
        {
            var entityType = this.typeMapping.GetTypeByName(type);
            // A failed parse ends the request with 400, so the reference check only gets an id of
            // the right type.
            if (!IdAccess.TryParseId(entityType, id, out var parsedId))
            {
                return this.BadRequest($"Id {id} cannot be parsed for type {type}.");
            }

            return this.Ok(await this.referenceCheck.IsInUseAsnyc(entityType, parsedId, cancellationToken).ConfigureAwait(false));
        }

        /// <summary>
        /// Returns the ids (as <see cref="EntityId"/>) of the entities referencing the entity.
        /// </summary>
        [HttpGet("FindUsages")]
        public async Task<IActionResult> FindUsages([FromQuery] string type, [FromQuery] string id, CancellationToken cancellationToken)
        {
            var entityType = this.typeMapping.GetTypeByName(type);
            if (!IdAccess.TryParseId(entityType, id, out var parsedId))
            {
                return this.BadRequest($"Id {id} cannot be parsed for type {type}.");
            }

            // Must come before the lookup, because the same context is handed to FindUsagesAsync.
            this.dbContext.DisableTrackingAndLazyLoading();
            var usages = await this.referenceCheck.FindUsagesAsync(entityType, parsedId, this.dbContext, cancellationToken).ConfigureAwait(false);
            // Each usage becomes its interface type name plus its id. The cast to object makes the
            // list a List<object> for the serializer.
            var entityIds = usages.Select(x => (object)new EntityId { TypeName = this.typeMapping.GetInterfaceType(x.GetType()).Name, Id = x.GetId() }).ToList();
            // The extra EntityIdSerializer converter controls how each EntityId is written.
            return new JsonSerializationResult(entityIds, this.jsonSerializer, new JsonOptions { SerializationConverters = { new EntityIdSerializer() } });
        }

        /// <summary>
        /// Returns the entities of the type that no other entity references, optionally filtered by
        /// the predicate in the body (serialized like a query), with the user's security filter.
        /// </summary>
        [HttpPost("FindUnused")]
        public async Task<IActionResult> FindUnused([FromQuery] string type, CancellationToken cancellationToken)
        {
            var entityType = this.typeMapping.GetTypeByName(type);
            // The body carries the filter predicate, read with the same serializer, mapping and
            // context the query endpoint uses.
            var filter = await this.Request.GetExpression(this.jsonSerializer, this.typeMapping, this.dbContext).ConfigureAwait(false);
            // Invoke returns the Task from FindUnusedAsync<T> as an object;
            // AwaitAndGetResultIfAwaitable awaits it and yields its result untyped.
            var result = await ((Task<object>)FindUnusedMethod.MakeGenericMethod(entityType).Invoke(this, new object[] { filter, cancellationToken }).AwaitAndGetResultIfAwaitable()).ConfigureAwait(false);
            return new JsonSerializationResult(result, this.jsonSerializer);
        }

        private Task<IEnumerable<T>> FindUnusedAsync<T>(Expression<Func<T, bool>> filter, CancellationToken cancellationToken)
            where T : class
        {
            this.dbContext.DisableTrackingAndLazyLoading();
            // Only the concrete ReferenceCheck gets the security modifier and the current user.
            // Any other implementation runs the plain lookup without a security filter.
            return this.referenceCheck is ReferenceCheck secureReferenceCheck
                ? secureReferenceCheck.FindUnusedSecureAsync(this.expressionModifier, this.User, filter, this.dbContext, cancellationToken)
                : this.referenceCheck.FindUnusedAsync(filter, this.dbContext, cancellationToken);
        }
    }
}
