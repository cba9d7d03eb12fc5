using System.Linq.Expressions;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Data.TypeMapping;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query.Internal;

namespace Evvovio.Data.EntityFrameworkCore
{
    /// <summary>
    /// Creates contexts and forwards each context's save events to subscribers of the factory.
    /// </summary>
    public abstract class DbContextFactory : IDataContextFactory
    {
        /// <summary>
        ///     The include method.
        /// </summary>
        private static readonly MethodInfo IncludeMethod = typeof(EntityFrameworkQueryableExtensions).GetMethods()
            .Where(x => x.Name == nameof(EntityFrameworkQueryableExtensions.Include))
            .Last();

        /// <summary>
        ///     Gets the expression redirector.
        /// </summary>
        public ExpressionRedirector ExpressionRedirector { get; } = new();

        /// <summary>
        ///     Gets the interface class mapper.
        /// </summary>
        protected InterfaceClassMapper InterfaceClassMapper { get; } = new();

        /// <summary>
        ///     Creates the data context internally.
        /// </summary>
        /// <returns>The database context.</returns>
        protected abstract DbContext CreateContextInternal();

        /// <summary>
        ///     Fires just before saving changes.
        /// </summary>
        public event EventHandler<BeforeSaveEventArgs>? Saving;

        /// <summary>
        ///     Fires just after saving changes.
        /// </summary>
        public event EventHandler<SaveEventArgs>? Saved;

        /// <summary>
        ///     Gets the type mapping.
        /// </summary>
        public ITypeMapping TypeMapping => InterfaceClassMapper;

        /// <summary>
        ///     Gets or sets the context options.
        /// </summary>
        public DbContextOptions? ContextOptions { get; set; }

        /// <summary>
        ///     Creates the context.
        /// </summary>
        /// <returns>returns</returns>
        public DbContext CreateContext()
        {
            var dataContext = CreateContextInternal();
            // The sender is replaced by the factory, while the event arguments still point at the
            // context that saved.
            dataContext.Saving += (s, e) => Saving?.Invoke(this, e);
            dataContext.Saved += (s, e) => Saved?.Invoke(this, e);
            return dataContext;
        }

        /// <summary>
        ///     Simple implementation.
        /// </summary>
        public bool SupportsEntityType(Type type)
            => TypeMapping.IsMappedType(type);

        /// <summary>
        ///     Creates the data context.
        /// </summary>
        /// <returns>The data context.</returns>
        IDataContext IDataContextFactory.CreateContext()
            => CreateContext();

        /// <summary>
        ///     Creates the include expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="entityType">The entity type of the expression.</param>
        /// <param name="includePaths">The include paths.</param>
        /// <returns>The include expression.</returns>
        protected static Expression CreateIncludeExpression(Expression expression,
            Type entityType,
            params string[] includePaths)
        {
            ArgumentGuard.ThrowIfNull(expression, nameof(expression));
            ArgumentGuard.ThrowIfNull(entityType, nameof(entityType));
            ArgumentGuard.ThrowIfNull(includePaths, nameof(includePaths));

            // Check so the input is an queryable of given type.
            if (!expression.Type.IsGenericTypeOf(typeof(EntityQueryable<>)))
            {
                // Expressions that are not entity queries are returned unchanged rather than
                // rejected.
                return expression;
            }

            // Check so the queryable is of given type.
            if (entityType != expression.Type.GetGenericArguments()[0])
            {
                // Only the exact entity type gets the includes; a base or derived type's query
                // passes through.
                return expression;
            }

            // Made the method generic.
            var method = IncludeMethod.MakeGenericMethod(entityType);

            // Each path wraps the previous call, so the includes chain in array order; an empty
            // array leaves the expression unchanged.
            foreach (var includePath in includePaths)
            {
                // Create a function that invokes the include method with the given include path.
                expression = Expression.Call(method, expression, Expression.Constant(includePath));
            }

            return expression;
        }
    }
}
