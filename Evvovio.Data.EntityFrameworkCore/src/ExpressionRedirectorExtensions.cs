using System.Reflection;
using Evvovio.Core;
using Evvovio.Data.Extensions;
using Evvovio.Data.TypeMapping;
using Microsoft.EntityFrameworkCore;

namespace Evvovio.Data.EntityFrameworkCore
{
    /// <summary>
    /// ExpressionRedirector extension methods.
    /// </summary>
    public static class ExpressionRedirectorExtensions
    {
        /// <summary>
        /// Called to automatically map from Evvovio to entity framework core variables.
        /// </summary>
        /// <param name="expressionRedirector">The expression redirector.</param>
        public static void MapDataQueryableExtensionsToEntityFrameworkCore(this ExpressionRedirector expressionRedirector)
        {
            ArgumentGuard.ThrowIfNull(expressionRedirector, nameof(expressionRedirector));

            // Handle all standard queryables mapping.
            var entityFrameworkDataQueryableExtensionsMethods = typeof(EntityFrameworkQueryableExtensions).GetMethods();
            foreach (var method in typeof(DataQueryableExtensions).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                // SingleOrDefault throws if two ORM overloads match the same signature; methods
                // with no match are skipped.
                var entityFrameworkMethod = entityFrameworkDataQueryableExtensionsMethods.SingleOrDefault(x => AreMethodsEqual(method, x));
                if (entityFrameworkMethod != null)
                {
                    expressionRedirector.RegisterMethodMapping(method, entityFrameworkMethod);
                }
            }

            // Handle all relational queryables mapping.
            var methods = typeof(Microsoft.EntityFrameworkCore.RelationalQueryableExtensions).GetMethods();
            foreach (var method in typeof(Evvovio.Data.Extensions.RelationalQueryableExtensions).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                var entityFrameworkMethod = methods.SingleOrDefault(x => AreMethodsEqual(method, x));
                if (entityFrameworkMethod != null)
                {
                    expressionRedirector.RegisterMethodMapping(method, entityFrameworkMethod);
                }
            }

            // Handle sql queryables mapping.
            var fromSqlRaw = typeof(Microsoft.EntityFrameworkCore.RelationalQueryableExtensions).GetMethod("FromSqlRaw");
            var evvovioFromSqlRaw = typeof(Evvovio.Data.Extensions.RelationalQueryableExtensions).GetMethod("FromSqlRaw");
            // FromSqlRaw is registered explicitly, even when the loop above already mapped it.
            expressionRedirector.RegisterMethodMapping(evvovioFromSqlRaw, fromSqlRaw);

            // Make queryables map to its counterparts.
            expressionRedirector.RegisterTypeMapping(typeof(Evvovio.Data.Extensions.IIncludableQueryable<,>), typeof(Microsoft.EntityFrameworkCore.Query.IIncludableQueryable<,>));
            expressionRedirector.RegisterTypeMapping(typeof(Evvovio.Data.Extensions.DataQueryableExtensions), typeof(EntityFrameworkQueryableExtensions));
            expressionRedirector.RegisterTypeMapping(typeof(Evvovio.Data.Extensions.RelationalQueryableExtensions), typeof(Microsoft.EntityFrameworkCore.RelationalQueryableExtensions));
        }

        /// <summary>
        /// Called to automatically map from Evvovio to entity framework core variables.
        /// </summary>
        /// <param name="expressionRedirector">The expression redirector.</param>
        public static void MapDbFunctionsToEntityFrameworkCore(this ExpressionRedirector expressionRedirector)
        {
            ArgumentGuard.ThrowIfNull(expressionRedirector, nameof(expressionRedirector));

            // Handle all standard queryables mapping.
            var entityFrameworkDbFunctionsMethods = typeof(Microsoft.EntityFrameworkCore.DbFunctionsExtensions).GetMethods();
            var methods = typeof(Evvovio.Data.Extensions.DbFunctionsExtensions).GetMethods(BindingFlags.Public | BindingFlags.Static);
            foreach (var method in methods)
            {
                // Single requires every application function to have exactly one ORM counterpart,
                // otherwise setup fails.
                var entityFrameworkMethod = entityFrameworkDbFunctionsMethods.Single(x => AreMethodsEqual(method, x));
                expressionRedirector.RegisterMethodMapping(method, entityFrameworkMethod);
            }

            // Make queryables map to its counterparts.
            expressionRedirector.RegisterTypeMapping(typeof(Evvovio.Data.Extensions.DbFunctions), typeof(Microsoft.EntityFrameworkCore.DbFunctions));
            expressionRedirector.RegisterTypeMapping(typeof(Evvovio.Data.Extensions.DbFunctionsExtensions), typeof(Microsoft.EntityFrameworkCore.DbFunctionsExtensions));
        }

        /// <summary>
        /// Called to compare if a method and another is equal.
        /// </summary>
        /// <param name="method1">The first method.</param>
        /// <param name="method2">The second method.</param>
        /// <returns>True if they are equal; if not false.</returns>
        private static bool AreMethodsEqual(MethodInfo method1, MethodInfo method2)
        {
            if (method1.Name != method2.Name)
            {
                return false;
            }

            var method1Parameters = method1.GetParameters();
            var method2Parameters = method2.GetParameters();

            if (method1Parameters.Length != method2Parameters.Length)
            {
                return false;
            }

            for (int i = 0; i < method1Parameters.Length; i++)
            {
                if (!AreTypesEqual(method1Parameters[i].ParameterType, method2Parameters[i].ParameterType))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called to compare if a type and another is equal. If the type is a generic type then compare also those.
        /// </summary>
        /// <param name="type1">The first type.</param>
        /// <param name="type2">The second type.</param>
        /// <returns>True if they are equal; if not false.</returns>
        private static bool AreTypesEqual(Type type1, Type type2)
        {
            // Types are compared by name and generic arity, not identity, so an application type
            // and the ORM type with the same name are treated as equal.
            if (type1.Name != type2.Name)
            {
                return false;
            }

            // Identical types, including open generic parameters, end the recursion early.
            if (type1 == type2)
            {
                return true;
            }

            var type1Arguments = type1.GetGenericArguments();
            var type2Arguments = type2.GetGenericArguments();

            if (type1Arguments.Length != type2Arguments.Length)
            {
                return false;
            }

            for (int i = 0; i < type1Arguments.Length; i++)
            {
                if (!AreTypesEqual(type1Arguments[i], type2Arguments[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
