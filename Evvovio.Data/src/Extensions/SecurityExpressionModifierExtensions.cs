using Evvovio.Core;

namespace Evvovio.Data.Extensions;

/// <summary>
/// Applies an <see cref="ISecurityExpressionModifier"/> to queries.
/// </summary>
public static class SecurityExpressionModifierExtensions
{
    /// <summary>
    /// Narrows the query to the rows the user may read; when the user may read none, the query
    /// returns nothing.
    /// </summary>
    public static IQueryable<T> ApplySecurityFilter<T>(this IQueryable<T> query, ISecurityExpressionModifier securityExpressionModifier, object userId)
    {
        ArgumentGuard.ThrowIfNull(query, nameof(query));
        ArgumentGuard.ThrowIfNull(securityExpressionModifier, nameof(securityExpressionModifier));

        var expression = securityExpressionModifier.ApplySecurityFilter(query.Expression, userId, out var allDenied);
        if (allDenied)
        {
            return Enumerable.Empty<T>().AsQueryable();
        }

        return query.Provider.CreateQuery<T>(expression);
    }
}
