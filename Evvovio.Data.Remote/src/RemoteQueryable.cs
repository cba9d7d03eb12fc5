namespace Evvovio.Data.Remote
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Threading.Tasks;
    using Evvovio.Core.Extensions;

    /// <summary>
    /// A query of a <see cref="RemoteContext"/>. The root query is a constant of itself, which the
    /// expression serializer sends as "RootQuery"; queries built on it carry the root's element type
    /// as the type the server starts from.
    /// </summary>
    public class RemoteQueryable : IOrderedQueryable, IAsyncQueryProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteQueryable" /> class.
        /// </summary>
        /// <param name="remoteContext">The remote context.</param>
        /// <param name="rootType">The element type of the root query.</param>
        /// <param name="elementType">The element type.</param>
        /// <param name="expression">The expression, or null for the root query.</param>
        internal RemoteQueryable(RemoteContext remoteContext, Type rootType, Type elementType, Expression expression)
        {
            this.RemoteContext = remoteContext;
            this.RootType = rootType;
            this.ElementType = elementType;
            this.Expression = expression ?? Expression.Constant(this);
        }

        /// <inheritdoc />
        public Type ElementType { get; }

        /// <inheritdoc />
        public Expression Expression { get; }

        /// <inheritdoc />
        public IQueryProvider Provider => this;

        /// <summary>
        /// Gets the remote context.
        /// </summary>
        internal RemoteContext RemoteContext { get; }

        /// <summary>
        /// Gets the element type of the root query.
        /// </summary>
        internal Type RootType { get; }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable)this.Execute(this.Expression)).GetEnumerator();
        }

        /// <inheritdoc />
        public IQueryable CreateQuery(Expression expression)
        {
            var elementType = expression.Type.TryGetEnumerableItemType(out var itemType) ? itemType : expression.Type;
            return (IQueryable)Activator.CreateInstance(typeof(RemoteQueryable<>).MakeGenericType(elementType), this.RemoteContext, this.RootType, expression);
        }

        /// <inheritdoc />
        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new RemoteQueryable<TElement>(this.RemoteContext, this.RootType, expression);
        }

        /// <inheritdoc />
        public object Execute(Expression expression)
        {
            return this.ExecuteAsync(expression).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public TResult Execute<TResult>(Expression expression)
        {
            return (TResult)this.Execute(expression);
        }

        /// <inheritdoc />
        public async Task<TResult> ExecuteAsync<TResult>(Expression expression, CancellationToken cancellationToken = default)
        {
            return (TResult)await this.ExecuteAsync(expression, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task<object> ExecuteAsync(Expression expression, CancellationToken cancellationToken = default)
        {
            return this.RemoteContext.QueryAsync(expression, this.RootType, cancellationToken);
        }
    }
}
