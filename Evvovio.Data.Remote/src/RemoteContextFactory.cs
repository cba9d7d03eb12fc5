namespace Evvovio.Data.Remote
{
    using System;
    using Evvovio.Data.TypeMapping;

    /// <summary>
    /// Creates remote contexts and forwards each context's save events to subscribers of the
    /// factory. The generated factory fills the interface class mapping and creates the context.
    /// </summary>
    /// <inheritdoc />
    public abstract class RemoteContextFactory : IDataContextFactory
    {
        /// <inheritdoc />
        public event EventHandler<BeforeSaveEventArgs> Saving;

        /// <inheritdoc />
        public event EventHandler<SaveEventArgs> Saved;

        /// <summary>
        /// Gets the type mapping.
        /// </summary>
        public ITypeMapping TypeMapping => this.InterfaceClassMapper;

        /// <summary>
        /// Gets the model description.
        /// </summary>
        public RemoteModelDescription ModelDescription { get; } = new RemoteModelDescription();

        /// <summary>
        /// Gets or sets the entity cache.
        /// </summary>
        public IEntityCache EntityCache { get; set; }

        /// <summary>
        /// Gets or sets the factory of the handler each new context talks to the server with.
        /// </summary>
        public Func<IRemoteCrudHandler> CrudHandlerFactory { get; set; }

        /// <summary>
        /// Gets the interface class mapper.
        /// </summary>
        protected InterfaceClassMapper InterfaceClassMapper { get; } = new InterfaceClassMapper();

        /// <summary>
        /// Creates the context.
        /// </summary>
        /// <returns>The remote context.</returns>
        public RemoteContext CreateContext()
        {
            var dataContext = this.CreateContextInternal();
            dataContext.Saving += (s, e) => this.Saving?.Invoke(this, e);
            dataContext.Saved += (s, e) => this.Saved?.Invoke(this, e);
            return dataContext;
        }

        /// <inheritdoc />
        public bool SupportsEntityType(Type type) => this.TypeMapping.IsMappedType(type);

        /// <inheritdoc />
        IDataContext IDataContextFactory.CreateContext() => this.CreateContext();

        /// <summary>
        /// Creates the context internally.
        /// </summary>
        /// <returns>The remote context.</returns>
        protected abstract RemoteContext CreateContextInternal();
    }
}
