/*
 * Lets a method marked with this attribute be replaced inside an expression tree by the expression
 * of the IQueryable it returns. It does this by evaluating the call's target and arguments now and
 * invoking the method through reflection.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using Evvovio.Core;
using Evvovio.Core.Extensions;

namespace Evvovio.Data
{
    /// <summary>
    /// Marks an enumerable extension method that can be evaluated at the server.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ConvertToExpressionAttribute : Attribute
    {
        #region Methods

        public static bool TryGetQueryExpression(MethodCallExpression methodExpression, [NotNullWhen(true)] out Expression? queryExpression)
        {
            ArgumentGuard.ThrowIfNull(methodExpression, nameof(methodExpression));

            // Unmarked methods are left alone, and the out value is null.
            if (!methodExpression.Method.HasAttribute<ConvertToExpressionAttribute>())
            {
                queryExpression = null;
                return false;
            }

            // Each argument is evaluated to its current value before the call, so the method runs
            // here rather than being translated. Its result must be an IQueryable, or the cast
            // throws.
            var parameters = methodExpression.Arguments.Select(x => x.Evaluate()).ToArray();
            var queryTarget = methodExpression.Object.Evaluate();
            var query = (IQueryable)methodExpression.Method.Invoke(queryTarget, parameters);

            queryExpression = query.Expression;
            return true;
        }

        #endregion      
    }
}
