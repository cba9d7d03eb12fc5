/*
 * Turns an expression tree node into the runtime value it stands for, without compiling when it
 * can. GetValue picks a handler by node type, and the member and method-call handlers call
 * GetValue again on their sub-expressions, so nested accesses resolve from the inside out. Any
 * other node is compiled and invoked.
 */
namespace Evvovio.Legacy.Ipc.Utilities;

using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using Serilog;

/// <summary>
/// Unterstützt den Zugriff auf Expressions.
/// </summary>
[ComVisible(false)]
public static class ExpressionUtilities
{
    /// <summary>
    /// Gets the value of the specified expression.
    /// </summary>
    /// <param name="expression">Expression to extract value from</param>
    /// <returns>Value represented by expression</returns>
    public static object GetValue(Expression expression)
    {
        // A null node yields null, which lets static members and static method calls pass a null
        // target on to reflection.
        return expression switch
        {
            null => null,
            ConstantExpression constantExpression => GetConstantExpressionValue(constantExpression),
            MemberExpression memberExpression => GetMemberExpressionValue(memberExpression),
            MethodCallExpression methodCallExpression => GetMethodCallExpressionValue(methodCallExpression),
            _ => GetValueUsingCompile(expression)
        };
    }

    /// <summary>
    /// Values come back in the same order as the expressions, so the array lines up with the
    /// method's parameter positions.
    /// </summary>
    private static object[] GetValues(IEnumerable<Expression> expressions)
    {
        var values = new List<object>();
        foreach (var expression in expressions)
        {
            var value = GetValue(expression);
            values.Add(value);
        }

        return values.ToArray();
    }

    private static object GetConstantExpressionValue(ConstantExpression constantExpression) => constantExpression.Value;

    private static object GetMemberExpressionValue(MemberExpression memberExpression)
    {
        // For a captured local such as x in f => f.M(x), the owner is a ConstantExpression holding
        // the closure object, and the field read below returns x's current value.
        var value = GetValue(memberExpression.Expression);
        var member = memberExpression.Member;

        return member switch
        {
            System.Reflection.FieldInfo field => field.GetValue(value),
            System.Reflection.PropertyInfo property => InvokePropertyInfoGetMethod(property),
            _ => throw new System.ArgumentException($"Unknown member type: {member.GetType()}")
        };

        object InvokePropertyInfoGetMethod(System.Reflection.PropertyInfo property)
        {
            try
            {
                return property.GetValue(value);
            }
            catch (System.Reflection.TargetInvocationException exception)
            {
                throw exception.InnerException;
            }
        }
    }

    private static object GetMethodCallExpressionValue(MethodCallExpression methodCallExpression)
    {
        var arguments = GetValues(methodCallExpression.Arguments);

        var value = GetValue(methodCallExpression.Object);

        try
        {
            return methodCallExpression.Method.Invoke(value, arguments);
        }
        catch (System.Reflection.TargetInvocationException exception)
        {
            throw exception.InnerException;
        }
    }

    private static object GetValueUsingCompile(Expression expression)
    {
        // The lambda takes no parameters, so this path only works for expressions that do not
        // refer to lambda parameters.
        var lambdaExpression = Expression.Lambda(expression);
        var dele = lambdaExpression.Compile();
        return dele.DynamicInvoke();
    }
}
