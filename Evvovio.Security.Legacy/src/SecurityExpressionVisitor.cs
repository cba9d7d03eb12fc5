using System.Linq.Expressions;
using System.Reflection;
using Evvovio.Data;
using Evvovio.Data.Extensions;

namespace Evvovio.Security.Legacy;

/// <summary>
/// Applies an <see cref="AktenFilter"/> to the roots of a query whose element type has an ACL
/// expression: allowed or denied ACL ids as a Where, the SQL filter through FromSqlRaw. Case files
/// without an ACL id are the standard case files and pass with <see cref="AktenFilter.AreStandardAktenAllowed"/>.
/// </summary>
internal class SecurityExpressionVisitor : ExpressionVisitor
{
    private static readonly MethodInfo WhereMethod = typeof(Queryable).GetMethods()
        .First(x => x.Name == nameof(Queryable.Where) && x.GetParameters()[1].ParameterType.GetGenericArguments()[0].GetGenericArguments().Length == 2);

    private static readonly MethodInfo ContainsMethod = typeof(Enumerable).GetMethods()
        .First(x => x.Name == nameof(Enumerable.Contains) && x.GetParameters().Length == 2)
        .MakeGenericMethod(typeof(Guid));

    private static readonly MethodInfo FromSqlRawMethod = typeof(RelationalQueryableExtensions).GetMethod(nameof(RelationalQueryableExtensions.FromSqlRaw))!;

    private readonly AktenFilter filter;
    private readonly IDatabaseInformationProvider dbInformationProvider;
    private readonly Dictionary<Type, LambdaExpression> aclExpressions;

    public SecurityExpressionVisitor(AktenFilter filter, IDatabaseInformationProvider dbInformationProvider, Dictionary<Type, LambdaExpression> aclExpressions)
    {
        this.filter = filter;
        this.dbInformationProvider = dbInformationProvider;
        this.aclExpressions = aclExpressions;
    }

    public override Expression? Visit(Expression? node)
    {
        // A root is a queryable that is not built by a method call (a constant, a query root or a
        // member holding a queryable), or a raw SQL query.
        if (node is not null and not LambdaExpression
            && (node is not MethodCallExpression call || call.Method.Name == nameof(RelationalQueryableExtensions.FromSqlRaw))
            && GetElementType(node.Type) is { } elementType
            && aclExpressions.TryGetValue(elementType, out var aclExpression))
        {
            return filter.State == FilterState.SqlFilter
                ? ApplySqlFilter(node, elementType, aclExpression) ?? node
                : ApplyGuidFilter(node, elementType, aclExpression);
        }

        return base.Visit(node);
    }

    private static Type? GetElementType(Type type)
    {
        var queryable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IQueryable<>)
            ? type
            : type.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IQueryable<>));
        return queryable?.GetGenericArguments()[0];
    }

    /// <summary>
    /// The ACL id as Guid?: the expressions end in ".Value" of the nullable ACLID.
    /// </summary>
    private static Expression GetNullableAclId(LambdaExpression aclExpression)
    {
        return aclExpression.Body is MemberExpression { Member.Name: "Value", Expression: { } nullable } && Nullable.GetUnderlyingType(nullable.Type) == typeof(Guid)
            ? nullable
            : Expression.Convert(aclExpression.Body, typeof(Guid?));
    }

    private Expression ApplyGuidFilter(Expression root, Type elementType, LambdaExpression aclExpression)
    {
        var aclId = GetNullableAclId(aclExpression);
        var isNull = Expression.Equal(aclId, Expression.Constant(null, typeof(Guid?)));

        // The ids are read from a member of a constant, so the query passes them as a parameter.
        var guids = Expression.Property(Expression.Constant(filter), nameof(AktenFilter.Guids));
        Expression inList = Expression.Call(ContainsMethod, guids, Expression.Property(aclId, nameof(Nullable<Guid>.Value)));
        if (filter.State == FilterState.DeniedGuids)
        {
            inList = Expression.Not(inList);
        }

        var body = filter.AreStandardAktenAllowed
            ? Expression.OrElse(isNull, inList)
            : Expression.AndAlso(Expression.Not(isNull), inList);

        var predicate = Expression.Lambda(body, aclExpression.Parameters);
        return Expression.Call(WhereMethod.MakeGenericMethod(elementType), root, Expression.Quote(predicate));
    }

    /// <summary>
    /// The SQL filter names the ACLID column, so it applies to the tables that hold it (the ACL
    /// expression is a member of the entity itself) and not to a query that is raw SQL already;
    /// other roots are left as they are.
    /// </summary>
    private Expression? ApplySqlFilter(Expression root, Type elementType, LambdaExpression aclExpression)
    {
        if (root is MethodCallExpression
            || GetNullableAclId(aclExpression) is not MemberExpression { Expression: ParameterExpression } aclMember
            || dbInformationProvider.GetTableName(elementType) is not { } table)
        {
            return null;
        }

        var sql = $"SELECT * FROM {table} WHERE ({filter.SqlFilter})";
        if (filter.AreStandardAktenAllowed)
        {
            sql += $" OR {aclMember.Member.Name} IS NULL";
        }

        return Expression.Call(FromSqlRawMethod.MakeGenericMethod(elementType), root, Expression.Constant(sql), Expression.Constant(Array.Empty<object>()));
    }
}
