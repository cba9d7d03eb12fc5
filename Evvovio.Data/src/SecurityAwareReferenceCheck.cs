using Evvovio.Core.Extensions;
using Evvovio.Metadata.Attributes;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Evvovio.Data
{
    /// <summary>
    /// Checks a query Expression for its use of Include for a <see cref="SecurityAwareReferenceAttribute"/>.
    /// </summary>
    public static class SecurityAwareReferenceCheck
    {
        /// <summary>
        /// Checks an expression for its use of Include for a <see cref="SecurityAwareReferenceAttribute"/>.
        /// </summary>
        /// <param name="expression">The expression to check.</param>
        /// <returns>A <see cref="SecurityAwareReferenceCheckResult"/> indicating whether the expression contains an Include or Select for a <see cref="SecurityAwareReferenceAttribute"/></returns>
        public static SecurityAwareReferenceCheckResult HasSecurityAwareReferences(Expression expression)
        {
            // A new visitor per call, because Result builds up flags across the whole tree.
            var securityAwareReferenceVisitor = new SecurityAwareReferenceVisitor();
            securityAwareReferenceVisitor.Visit(expression);

            return securityAwareReferenceVisitor.Result;
        }

        private class SecurityAwareReferenceVisitor : ExpressionVisitor
        {
            /// <summary>
            /// Gets a value indicating in which methods a <see cref="SecurityAwareReferenceAttribute"/> has been used.
            /// </summary>
            /// <value>The flags of the methods (Include, Select) in which a <see cref="SecurityAwareReferenceAttribute"/> has been used.</value>
            public SecurityAwareReferenceCheckResult Result { get; private set; }

            /// <summary>
            /// Both checks run on the same node, and the base call then visits the nested calls, so
            /// every Include and Select in a chain adds its flag.
            /// </summary>
            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                if (node.Method.Name == "Include")
                {
                    if (ContainsSecurityAwareReference(node))
                    {
                        Result |= SecurityAwareReferenceCheckResult.Include;
                    }
                    else if (node.Arguments[1] is ConstantExpression constExpression &&
                        constExpression.Value is string includedProperty &&
                        node.Type.IsAssignableTo(typeof(IQueryable)))
                    {
                        // simulate by entering the path and then calling HasAttribute<SecurityAwareReferenceAttribute> on each property in the path
                        if (node.Type.GetGenericArguments()[0].GetPropertiesOfPath(includedProperty)
                            .Any(x => x.HasAttribute<SecurityAwareReferenceAttribute>()))
                        {
                            Result |= SecurityAwareReferenceCheckResult.Include;
                        }
                    }
                }

                if (node.Method.Name == "Select")
                {
                    if (ContainsSecurityAwareReference(node))
                    {
                        Result |= SecurityAwareReferenceCheckResult.Select;
                    }
                }

                return base.VisitMethodCall(node);
            }

            /// <summary>
            /// Expects the lambda as the second argument, wrapped in a Quote as in Queryable calls;
            /// a lambda not wrapped this way or a body that is not a member access counts as no
            /// match.
            /// </summary>
            private static bool ContainsSecurityAwareReference(MethodCallExpression node)
            {
                if (node.Arguments[1] is UnaryExpression unaryExpression)
                {
                    if (unaryExpression.Operand is LambdaExpression lambdaExpression)
                    {
                        if (lambdaExpression.Body is MemberExpression memberExpression)
                        {
                            if (HasSecurityAwareMember(memberExpression))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Walks down a member chain such as x.A.B.C, checking C, then B, then A, and stops at
            /// the first member that is not itself a member access.
            /// </summary>
            private static bool HasSecurityAwareMember(MemberExpression memberExpression)
            {
                if (memberExpression.Member.HasAttribute<SecurityAwareReferenceAttribute>())
                {
                    return true;
                }

                return memberExpression.Expression is MemberExpression deeperMemberExpression
                    && HasSecurityAwareMember(deeperMemberExpression);
            }
        }
    }
}
