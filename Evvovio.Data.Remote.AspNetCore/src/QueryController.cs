/*
 * Exposes a data context over HTTP: a POST receives a serialized query expression for a named
 * type, maps the name to a concrete type, may rewrite the expression with a security filter,
 * executes it and writes the result as JSON. A GET on LazyLoad loads one navigation property of an
 * owner entity, choosing among three strategies by collection-ness and security needs. Both
 * actions first disable tracking and lazy loading on the shared context. Element types are only
 * known at runtime, so generic helpers are closed and invoked by reflection and their results
 * awaited as Task<object?>.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Evvovio.Data;
using Evvovio.Data.Extensions;
using Evvovio.Data.Remote.AspNetCore;
using Evvovio.Data.Remote.Json;
using Evvovio.Data.TypeMapping;
using Evvovio.Metadata.Attributes;
using Microsoft.AspNetCore.Mvc;
using Serilog;

namespace Evvovio.Data.Remote.AspNetCore;

/// <summary>
/// Provides an ApiController to expose an IDataContext via HTTP.
/// </summary>
[ApiController]
[Route("crud/[controller]")]
public class QueryController : ControllerBase
{
    private static readonly ILocalizationService Localizer = Remote.AspNetCore.Localizer.Instance;
    private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();
    /// <summary>
    /// Open generic ToListAsync, closed per element type after a query result turns out to be a
    /// queryable.
    /// </summary>
    private static readonly MethodInfo ToListAsyncMethod = typeof(DataQueryableExtensions).GetMethod(nameof(DataQueryableExtensions.ToListAsync), BindingFlags.Public | BindingFlags.Static);
    /// <summary>
    /// Private generic loader, closed in LazyLoad with the runtime entity type because T cannot be
    /// named statically there.
    /// </summary>
    private static readonly MethodInfo LoadByIdIncludingPathMethod = typeof(QueryController).GetMethod(nameof(LoadByIdIncludingPath), BindingFlags.Instance | BindingFlags.NonPublic);
    private readonly IDataContext dbContext;
    private readonly ITypeMapping typeMapping;
    private readonly ISecurityExpressionModifier? expressionModifier;
    private readonly IJsonSerializer jsonSerializer;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public QueryController(IDataContext context, ITypeMapping typeMapping, IJsonSerializer serializer, ISecurityExpressionModifier? expressionModifier = null)
    {
        this.dbContext = context;
        this.typeMapping = typeMapping;
        this.expressionModifier = expressionModifier;
        this.jsonSerializer = serializer;
    }

    /// <summary>
    /// Gets a string message to tell the caller to use POST instead.
    /// </summary>
    [HttpGet]
    public IActionResult Get(CancellationToken cancellationToken)
    {
        return this.Ok("Execute queries on this url.");
    }

    /// <summary>
    /// Executes the query that the client has submitted.
    /// </summary>
    /// <param name="type">The type to query</param>
    /// <param name="cancellationToken">Optional: A CancellationToken</param>
    [HttpPost]
    public async Task<IActionResult> Post([FromQuery] string type, CancellationToken cancellationToken)
    {
        Log.Debug("Queried data for type " + type);
        this.dbContext.DisableTrackingAndLazyLoading();
        var interfaceType = this.typeMapping.GetTypeByName(type);
        var concreteType = this.typeMapping.GetConcreteType(interfaceType);
        var queryable = this.dbContext.Query(concreteType);
        // The request body is deserialized into an expression tree, using the type mapping and the
        // context to resolve types.
        var expression = await this.Request.GetExpression(this.jsonSerializer, this.typeMapping, this.dbContext).ConfigureAwait(false);
        // An expression typed as a queryable is a sequence query to be built; any other type (for
        // example the result of First or Count) is a single value that must be executed.
        var isSingle = !typeof(IQueryable).IsAssignableFrom(expression.Type);
        // The expression is passed by ref so a security-filtered version replaces it and is what
        // runs below; a non-null return ends the request early.
        var securityResult = this.ApplySecurity(ref expression, interfaceType, isSingle);
        if (securityResult is not null)
        {
            return securityResult;
        }

        object? result;
        if (isSingle)
        {
            // Execute query asynchronously, we maybe want to cancel it
            // And await the result ourselves, to maintain the type of `expression.Type`
            result = ((IAsyncQueryProvider)queryable.Provider).ExecuteAsync(expression, cancellationToken);
        }
        else
        {
            // We only want to build the query, and NOT execute it. This is, because the programmer may call `.Include()` on it, which wouldn't work if the query was already executed.
            result = queryable.Provider.CreateQuery(expression);
        }

        // Both branches go through this one await: the single-value task is unwrapped, and the
        // helper's result is cast to Task<object?> in the sequence case as well.
        result = await ((Task<object?>)result!.AwaitAndGetResultIfAwaitable()).ConfigureAwait(false); // Async query provider returns tasks.

        // The first generic argument of the runtime queryable type closes ToListAsync, so an
        // IQueryable<Order> runs ToListAsync<Order> and a list is serialized.
        if (result is IQueryable resultQueryable)
        {
            // SerializationResult doesn't serialize IQueryable, but rather tries to serialize the provider, resulting in errors. So we must reexecute.
            result = await ((Task<object?>)ToListAsyncMethod.MakeGenericMethod(resultQueryable.GetType().GetGenericArguments()[0]).Invoke(null, new object[] { result, cancellationToken }).AwaitAndGetResultIfAwaitable()).ConfigureAwait(false);
        }

        return new JsonSerializationResult(result, this.jsonSerializer);
    }

    /// <summary>
    /// Lazy loads the specified property with respect to security.
    /// </summary>
    /// <param name="ownerType">The type with the property</param>
    /// <param name="path">The path to load. Simple properties or paths of properties with simple type.</param>
    /// <param name="ownerId">The id of the instance</param>
    /// <param name="id">The id of the related instance(s).</param>
    /// <param name="cancellationToken">Optional: A CancellationToken</param>
    [HttpGet]
    [Route("LazyLoad")]
    public async Task<IActionResult> LazyLoad([FromQuery] string ownerType, [FromQuery] string path, [FromQuery] string ownerId, [FromQuery] string id, CancellationToken cancellationToken)
    {
        this.dbContext.DisableTrackingAndLazyLoading();
        var type = this.typeMapping.GetConcreteType(ownerType);
        // The path is resolved into its chain of properties; the last one is the property to load.
        var properties = type.GetPropertiesOfPath(path).ToList();
        var lazyLoadProperty = properties.Last();
        // if we need the interface
        lazyLoadProperty = lazyLoadProperty.DeclaringType!.GetInterfaces().Select(x => x.GetProperty(lazyLoadProperty.Name)).WhereNotNull().First();
        var lazyLoadType = lazyLoadProperty.PropertyType;
        // For collections the element type is what security is checked against, e.g.
        // ICollection<IOrder> becomes IOrder.
        var isCollection = lazyLoadType.IsGenericCollection(); // unpacks IQueryable too!
        if (isCollection)
        {
            lazyLoadType = lazyLoadType.GetGenericArguments()[0];
        }

        // With no expression modifier registered, no security filter is ever applied.
        var needsSecurityFilter = this.expressionModifier?.NeedsSecurityFilter(lazyLoadType, this.User) ?? false;
        var isSecurityAwareReference = needsSecurityFilter && lazyLoadProperty.HasAttribute<SecurityAwareReferenceAttribute>();
        if (isCollection && isSecurityAwareReference)
        {
            throw new InvalidOperationException($"SecurityAwareReference is not allowed for collections. Property: {lazyLoadProperty}");
        }

        // A filtered single reference is loaded by its own id with the filter applied to the
        // related entity itself.
        if (isSecurityAwareReference)
        {
            if (!IdAccess.TryParseId(lazyLoadProperty.PropertyType, id, out var parsedId))
            {
                return this.BadRequest(Localizer.Localize("Id {0} cannot be parsed for type {1}.", id, lazyLoadProperty.PropertyType.Name));
            }

            // A null path makes the loader skip Include, so only the related entity is queried.
            dynamic resultDynamic = await ((Task<object?>)LoadByIdIncludingPathMethod.MakeGenericMethod(lazyLoadType).Invoke(this, new object[] { parsedId, null, needsSecurityFilter }).AwaitAndGetResultIfAwaitable()).ConfigureAwait(false);
            return new JsonSerializationResult(resultDynamic, this.jsonSerializer);
        }
        else if (isCollection || needsSecurityFilter)
        {
            // Collections and filtered references load the owner with the path included and
            // filtered, then read the property chain off it.
            if (!IdAccess.TryParseId(type, ownerId, out var parsedId))
            {
                return this.BadRequest(Localizer.Localize("Id {0} cannot be parsed for type {1}.", ownerId, type.Name));
            }

            dynamic resultDynamic = await ((Task<object?>)LoadByIdIncludingPathMethod.MakeGenericMethod(type).Invoke(this, new object[] { parsedId, path, needsSecurityFilter }).AwaitAndGetResultIfAwaitable()).ConfigureAwait(false);
            if (resultDynamic is null)
            {
                // A missing owner, or one removed by the security filter, yields a null JSON
                // result.
                return new JsonSerializationResult(resultDynamic, this.jsonSerializer);
            }

            // Reads the loaded value off the owner one step at a time, e.g. path Customer.Orders
            // reads owner.Customer, then its Orders.
            foreach (var prop in properties)
            {
                resultDynamic = prop.GetValue(resultDynamic);
            }

            return new JsonSerializationResult(resultDynamic, this.jsonSerializer);
        }
        else
        {
            // An unfiltered single reference is fetched directly by the related id, without
            // loading the owner.
            if (!IdAccess.TryParseId(lazyLoadProperty.PropertyType, id, out var parsedId))
            {
                return this.BadRequest(Localizer.Localize("Id {0} cannot be parsed for type {1}.", id, lazyLoadProperty.PropertyType.Name));
            }

            var result = await this.dbContext.FindByIdAsync(parsedId, lazyLoadProperty.PropertyType, cancellationToken).ConfigureAwait(false);
            return new JsonSerializationResult(result, this.jsonSerializer);
        }
    }

    /// <summary>
    /// Returns null to let the caller execute the expression, BadRequest when the expression
    /// selects or includes security-aware references, or a ready JSON result when the filter denies
    /// everything.
    /// </summary>
    private IActionResult? ApplySecurity(ref System.Linq.Expressions.Expression expression, Type interfaceType, bool isSingle)
    {
        if (this.expressionModifier is null)
        {
            return null;
        }

        var referenceCheck = SecurityAwareReferenceCheck.HasSecurityAwareReferences(expression);
        if (referenceCheck != SecurityAwareReferenceCheckResult.None)
        {
            return this.BadRequest(Localizer.Localize($"Expression must not select or include security aware references"));
        }

        if (this.expressionModifier!.NeedsSecurityFilter(interfaceType, this.User))
        {
            // The filter rewrites the whole expression; allDenied signals that no row could pass,
            // so the query is not run.
            expression = this.expressionModifier.ApplySecurityFilter(expression, this.User, out var allDenied);
            if (allDenied)
            {
                object? result = null;
                if (isSingle)
                {
                    // A denied single value of value type serializes as its default, e.g. a Count
                    // query returns 0; reference types give null.
                    result = expression.Type.IsValueType ? Activator.CreateInstance(expression.Type) : null;
                }
                else
                {
                    // A denied sequence query serializes as an empty array.
                    result = Enumerable.Empty<object>();
                }

                return new JsonSerializationResult(result, this.jsonSerializer);
            }
        }

        return null;
    }

    /// <summary>
    /// Builds Where(x =&gt; x.Id == id), adds Include(path) when a path is given, applies the
    /// security filter when requested, and returns the first match or null; null is also returned
    /// when the filter denies all.
    /// </summary>
    private async Task<T?> LoadByIdIncludingPath<T>(object id, string path, bool needsSecurity)
        where T : class
    {
        var expression = ExpressionBuilder.BuildCompareLamdba<T>(id, "Id");
        var filteredQuery = this.dbContext.Query<T>().Where(expression);
        if (!string.IsNullOrEmpty(path))
        {
            filteredQuery = filteredQuery.Include(path);
        }

        var finalExpression = filteredQuery.Expression;
        if (needsSecurity)
        {
            finalExpression = this.expressionModifier!.ApplySecurityFilter(finalExpression, this.User, out var allDenied);
            if (allDenied)
            {
                return null;
            }
        }

        // The query is rebuilt from the possibly filtered expression; filteredQuery only supplies
        // its provider, so the filter is not bypassed.
        return await filteredQuery.Provider.CreateQuery<T>(finalExpression).FirstOrDefaultAsync().ConfigureAwait(false);
    }
}
