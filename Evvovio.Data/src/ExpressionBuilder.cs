/*
 * Builds predicate lambdas over an entity type for LINQ queries. One tests whether a value,
 * reached through an optional dotted property path, is in a list. The others compare that value
 * for equality with one or more constants joined by OR.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Extensions;

namespace Evvovio.Data
{
    public static class ExpressionBuilder
    {
        /// <summary>
        /// IList.Contains takes object, which is why the property value is boxed with Convert
        /// before the call.
        /// </summary>
        private static readonly MethodInfo ContainsMethod = typeof(IList).GetMethod(nameof(IList.Contains));

        public static Expression<Func<T, bool>> BuildContainsLambda<T>(IList values, string? propertyPath = null)
        {
            var parameter = Expression.Parameter(typeof(T), "e");
            Expression expression = parameter;

            // A null or empty path tests the entity itself.
            if (!string.IsNullOrEmpty(propertyPath))
            {
                foreach (PropertyInfo property in typeof(T).GetPropertiesOfPath(propertyPath))
                {
                    expression = Expression.Property(expression, property);
                }
            }

            ConstantExpression constant = Expression.Constant(values);
            expression = Expression.Convert(expression, typeof(object));
            MethodCallExpression containsExpression = Expression.Call(constant, ContainsMethod, expression);

            return Expression.Lambda<Func<T, bool>>(containsExpression, parameter);
        }

        public static Expression<Func<T, bool>> BuildCompareLamdba<T>(object compareValue, string? propertyPath = null)
        {
            // Single-value form, wrapping the value in a one-element array.
            return BuildORCompareLamdba<T>(new object[] { compareValue }, propertyPath);
        }

        public static Expression<Func<T, bool>> BuildORCompareLamdba<T>(IEnumerable<object> compareValues, string? propertyPath = null)
        {
            ArgumentGuard.ThrowIfNull(compareValues, nameof(compareValues));

            List<PropertyInfo> properties = new();
            Type type = typeof(T);

            if (!string.IsNullOrEmpty(propertyPath))
            {
                string[] propertyNames = propertyPath.Split('.');

                for (int i = 0; i < propertyNames.Length; i++)
                {
                    string propertyName = propertyNames[i];
                    PropertyInfo? pr = type.GetProperty(propertyName);

                    // When the type does not declare the property, the first of its interfaces
                    // that does is used. First throws if none declares it, so an unknown name
                    // fails here.
                    if (pr == null)
                    {
                        pr = type.GetInterfaces().Select(x => x.GetProperty(propertyName)).Where(x => x != null).First();
                    }

                    properties.Add(pr!);
                    // The last property's type becomes the type the constants are compared
                    // against.
                    type = pr!.PropertyType;
                }
            }

            BinaryExpression? expression = null;
            var parameter = Expression.Parameter(typeof(T), "e");

            foreach (var compareValue in compareValues)
            {
                Expression constant = Expression.Constant(compareValue);

                // A value of another runtime type is converted to the property type; for example,
                // an int 5 against a long property becomes Convert(5, long). Null values are not
                // converted.
                if (compareValue != null && type != compareValue.GetType())
                {
                    constant = Expression.Convert(constant, type);
                }

                Expression property = parameter;

                foreach (PropertyInfo pr in properties)
                {
                    property = Expression.Property(property, pr);
                }

                BinaryExpression equal = Expression.Equal(property, constant);
                // Comparisons chain left to right: values a, b, c give ((p == a) || (p == b)) ||
                // (p == c). With no values the body stays null, and Expression.Lambda throws.
                expression = expression == null ? equal : Expression.OrElse(expression, equal);
            }

            return Expression.Lambda<Func<T, bool>>(expression, parameter);
        }
    }
}
