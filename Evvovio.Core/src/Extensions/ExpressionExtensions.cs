/*
 * Evaluates simple expression trees without compiling them. Constants are read directly, and
 * chains of field or property accesses rooted in a constant, such as a captured closure variable,
 * are read through reflection.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;

namespace Evvovio.Core.Extensions;

public static class ExpressionExtensions
{
    public static bool TryEvaluate(this Expression expression, out object value)
    {
        // A null expression counts as success with a null value. This lets a static member access,
        // whose Expression is null, be read against a null target.
        if (expression == null)
        {
            value = null;
            return true;
        }

        if (expression is ConstantExpression constantExpression)
        {
            value = constantExpression.Value;
            return true;
        }

        if (expression is MemberExpression memeberExpression
            && memeberExpression.Member.MemberType.IsIn(MemberTypes.Field, MemberTypes.Property)
            && memeberExpression.Expression.TryEvaluate(out object assignableValue))
        {
            if (memeberExpression.Member is FieldInfo field)
            {
                value = field.GetValue(assignableValue);
                return true;
            }

            if (memeberExpression.Member is PropertyInfo property)
            {
                value = property.GetValue(assignableValue);
                return true;
            }
        }

        value = null;
        // Any other shape, such as a method call, arithmetic or a member that is neither field nor
        // property, reports failure.
        return false;
    }

    public static object Evaluate(this Expression expression)
    {
        if (!(expression.TryEvaluate(out object value)))
        {
            throw new InvalidOperationException("Cannot evaluate expression");
        }

        return value;
    }
}
