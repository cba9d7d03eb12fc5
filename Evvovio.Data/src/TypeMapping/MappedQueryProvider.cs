/*
 * Acts as the LINQ query provider for mapped queryables: query-building calls wrap each new
 * expression in a MappedQueryable that shares this provider's underlying queryable, redirector,
 * root-query lookup and expression formatter. Nothing runs until Execute, which rewrites the
 * expression with the ExpressionRedirector, using GetRootQuery to resolve root sources, and hands
 * it to the underlying queryable's own provider. The typed Execute then turns the untyped result
 * into the requested type.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Serilog;

namespace Evvovio.Data.TypeMapping
{
    public class MappedQueryProvider : IQueryProvider
    {
        private static readonly ILocalizationService Localizer = Data.Localizer.Instance;
        private readonly ExpressionRedirector expressionRedirector;
        private readonly Func<Expression, string> expressionToString;

        public MappedQueryProvider(IQueryable queryable, ExpressionRedirector expressionRedirector,
            Func<Type, IQueryable> getRootQuery, Func<Expression, string> expressionToString, Func<object, object> converter)
        {
            this.expressionRedirector = expressionRedirector;
            this.Queryable = queryable;
            this.GetRootQuery = getRootQuery;
            this.expressionToString = expressionToString;
            this.Converter = converter;
        }

        public Func<Type, IQueryable> GetRootQuery { get; }

        public IQueryable Queryable { get; }

        protected Func<object, object> Converter { get; }

        protected ExpressionRedirector ExpressionRedirector => this.expressionRedirector;

        protected Func<Expression, string> ExpressionToString => this.expressionToString;

        public virtual IQueryable CreateQuery(Expression expression)
        {
            ArgumentGuard.ThrowIfNull(expression, nameof(expression));
            // The element type is taken from the first generic argument of the expression's type,
            // so the expression must be typed as a generic sequence such as IQueryable<T>; a
            // non-generic type fails on the index.
            var queryableInstance = Activator.CreateInstance(
                typeof(MappedQueryable<>).MakeGenericType(expression.Type.GetGenericArguments()[0]),
                this.Queryable, expression, this.expressionRedirector, this.GetRootQuery, this.expressionToString);
            if (queryableInstance == null)
                throw new InvalidOperationException(Localizer.Localize("Instance is null."));
            return (IQueryable)queryableInstance;
        }

        public virtual IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new MappedQueryable<TElement>(this.Queryable, expression, this.expressionRedirector, this.GetRootQuery,
                this.expressionToString);
        }

        public object Execute(Expression expression)
        {
            var redirectedExpression = this.expressionRedirector.Convert(expression, this.GetRootQuery);

            try
            {
                return this.Queryable.Provider.Execute(redirectedExpression);
            }
            catch (Exception ex)
            {
                // The message shows the redirected expression, since that is what the underlying
                // provider ran; the failure is logged and rethrown with the original exception as
                // the inner one.
                var errorMessage = $"Error while executing expression '{this.expressionToString(redirectedExpression)}'";
                Log.Error(ex, errorMessage);
                throw new DataQueryException(errorMessage, ex);
            }
        }

        public TResult Execute<TResult>(Expression expression)
        {
            var result = this.Execute(expression);

            // A matching result is returned as is, null becomes default (0 for int), a generic
            // target such as a list goes through Converter, and any other mismatch, such as a long
            // result for int, throws.
            if (result is TResult r)
                return r;
            if (result == null)
                return default;
            if (typeof(TResult).IsGenericType)
                return (TResult)this.Converter(result);
            throw new InvalidCastException(Localizer.Localize("Type {0} cannot be casted to {1}",
                result.GetType().Name,
                typeof(TResult).FullName));
        }
    }
}
