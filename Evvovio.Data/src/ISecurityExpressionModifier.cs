using System.Linq.Expressions;

namespace Evvovio.Data;

/// <summary>
/// Narrows queries to the rows a user may read.
/// </summary>
public interface ISecurityExpressionModifier
{
    /// <summary>
    /// Returns the query expression with the user's read filter applied; <paramref name="allDenied"/>
    /// tells that the user may read no row at all.
    /// </summary>
    Expression ApplySecurityFilter(Expression expression, object userId, out bool allDenied);

    bool NeedsSecurityFilter(Type type, object user);
}
