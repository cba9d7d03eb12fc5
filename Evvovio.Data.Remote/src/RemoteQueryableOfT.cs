namespace Evvovio.Data.Remote
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// A typed query of a <see cref="RemoteContext"/>.
    /// </summary>
    /// <typeparam name="T">The element type.</typeparam>
    public class RemoteQueryable<T> : RemoteQueryable, IOrderedQueryable<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteQueryable{T}" /> class.
        /// </summary>
        /// <param name="remoteContext">The remote context.</param>
        /// <param name="rootType">The element type of the root query.</param>
        /// <param name="expression">The expression, or null for the root query.</param>
        public RemoteQueryable(RemoteContext remoteContext, Type rootType, Expression expression)
            : base(remoteContext, rootType, typeof(T), expression)
        {
        }

        /// <inheritdoc />
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return ((IEnumerable<T>)this.Execute(this.Expression)).GetEnumerator();
        }
    }
}
